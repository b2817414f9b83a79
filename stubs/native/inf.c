/* Stand-in support: the INF reader behind the setupapi.dll stand-in and rundll32 ([sections],
   key = value lines, comma-separated fields, quoted strings, ';' comments, %name% from [Strings]). */
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include "state.h"
#include "inf.h"

/* One line into its key and fields: quotes kept literal text ("" is a quote), unquoted blanks
   around a field dropped, ';' outside quotes starts a comment. */
static infline parse(const char *c)
{
    infline ln = { 0, calloc(1, sizeof(char *)) };
    char buf[4096];
    int len = 0, keep = 0, quoted = 0, any = 0;
    for (;; c++) {
        int eol = !*c || (!quoted && *c == ';');
        if (!eol && *c == '"') {
            if (quoted && c[1] == '"')
                buf[len++] = *c++;
            else
                quoted = !quoted, any = 1;
            keep = len;
        } else if (eol || (!quoted && (*c == ',' || (*c == '=' && !ln.nf && !ln.f[0])))) {
            buf[keep] = 0;
            if (*c == '=')
                ln.f[0] = strdup(buf);
            else if (!eol || ln.nf || ln.f[0] || any || keep) {
                ln.f = realloc(ln.f, (++ln.nf + 1) * sizeof(char *));
                ln.f[ln.nf] = strdup(buf);
            }
            len = keep = any = 0;
            if (eol)
                return ln;
        } else if (len < (int)sizeof buf - 2 && (quoted || len || !isspace((unsigned char)*c))) {
            buf[len++] = *c;
            if (quoted || !isspace((unsigned char)*c))
                keep = len;
        }
    }
}

/* %name% replaced by the [Strings] value, %% by %; unknown names stay as they are. */
static char *subst(inf *h, int strs, char *s)
{
    char out[4096], *q;
    size_t o = 0;
    if (!s || !strchr(s, '%'))
        return s;
    for (char *p = s; *p && o < sizeof out - 1;) {
        if (*p == '%' && (q = strchr(p + 1, '%'))) {
            const char *v = q == p + 1 ? "%" : NULL;
            if (!v) {
                *q = 0;
                for (int l = 0; l < h->s[strs].n && !v; l++)
                    if (!strcasecmp(inf_get(h, strs, l, 0), p + 1))
                        v = h->s[strs].l[l].nf ? h->s[strs].l[l].f[1] : "";
                *q = '%';
            }
            size_t n = v ? strlen(v) : (size_t)(q - p + 1);
            if (n > sizeof out - 1 - o)
                n = sizeof out - 1 - o;
            memcpy(out + o, v ? v : p, n);
            o += n;
            p = q + 1;
        } else
            out[o++] = *p++;
    }
    out[o] = 0;
    free(s);
    return strdup(out);
}

inf *inf_load(const char *path)
{
    size_t n;
    char *raw = slurp(path, &n), *c, *e;
    if (!raw)
        return NULL;
    c = raw;
    if (n >= 2 && (unsigned char)raw[0] == 0xFF && (unsigned char)raw[1] == 0xFE) {
        uint16_t *w = calloc(n / 2 + 1, 2);
        memcpy(w, raw + 2, n - 2);
        c = raw = realloc(raw, 2 * n + 8);
        w2u(w, raw, 2 * n + 8);
        free(w);
    } else if (n >= 3 && !memcmp(raw, "\xEF\xBB\xBF", 3))
        c += 3;

    inf *h = calloc(1, sizeof *h);
    int cur = -1;
    for (; *c; c = e) {
        e = c + strcspn(c, "\r\n");
        if (*e)
            *e++ = 0;
        while (isspace((unsigned char)*c))
            c++;
        if (*c == '[') {
            char *end = strchr(c, ']');
            if (!end)
                continue;
            *end = 0;
            infline name = parse(c + 1);
            const char *nm = name.nf ? name.f[1] : "";
            if ((cur = inf_sect(h, nm)) < 0) {
                h->s = realloc(h->s, (h->n + 1) * sizeof *h->s);
                h->s[cur = h->n++] = (infsect){ strdup(nm), 0, NULL };
            }
            continue;
        }
        infline ln = parse(c);
        if (cur < 0 || (!ln.nf && !ln.f[0]))
            continue;
        infsect *s = &h->s[cur];
        s->l = realloc(s->l, (s->n + 1) * sizeof *s->l);
        s->l[s->n++] = ln;
    }
    free(raw);

    int strs = inf_sect(h, "Strings");
    for (int i = 0; strs >= 0 && i < h->n; i++)
        for (int l = 0; i != strs && l < h->s[i].n; l++)
            for (int k = 0; k <= h->s[i].l[l].nf; k++)
                h->s[i].l[l].f[k] = subst(h, strs, h->s[i].l[l].f[k]);
    return h;
}

int inf_sect(inf *h, const char *name)
{
    for (int i = 0; name && i < h->n; i++)
        if (!strcasecmp(h->s[i].name, name))
            return i;
    return -1;
}

const char *inf_get(inf *h, int s, int l, int k)
{
    if (s < 0 || s >= h->n || l < 0 || l >= h->s[s].n || k < 0)
        return NULL;
    infline *ln = &h->s[s].l[l];
    if (k == 0 && !ln->f[0])
        return ln->nf ? ln->f[1] : NULL;
    return k <= ln->nf ? ln->f[k] : NULL;
}

const char *inf_value(inf *h, const char *sect, const char *key, int k)
{
    int s = inf_sect(h, sect);
    for (int l = 0; s >= 0 && l < h->s[s].n; l++)
        if (h->s[s].l[l].f[0] && !strcasecmp(h->s[s].l[l].f[0], key))
            return inf_get(h, s, l, k);
    return NULL;
}
