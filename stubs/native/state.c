/* Stand-in support for the native stand-ins (libhoststubs.so, rundll32): the simulated Windows
   machine folder ($DRIVERWIZARD_MACHINE), its spooler.txt / network.txt, files and path/UTF-16 helpers. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <unistd.h>
#include "state.h"

char *mpath(char *out, const char *rel)
{
    const char *m = getenv("DRIVERWIZARD_MACHINE"), *home = getenv("HOME");
    if (m && *m)
        snprintf(out, PATH_MAX, "%s/%s", m, rel);
    else
        snprintf(out, PATH_MAX, "%s/.driverwizard/machine/%s", home ? home : "", rel);
    return out;
}

void load(const char *rel, lines *t)
{
    char p[PATH_MAX], *s, *e;
    t->n = 0;
    t->l = NULL;
    if (!(s = slurp(mpath(p, rel), NULL)))
        return;
    for (char *c = s; *c; c = e) {
        e = c + strcspn(c, "\n");
        if (*e)
            *e++ = 0;
        size_t len = strlen(c);
        if (len && c[len - 1] == '\r')
            c[len - 1] = 0;
        if (*c || *e)
            set(t, -1, "%s", c);
    }
    free(s);
}

int save(const char *rel, lines *t)
{
    char p[PATH_MAX];
    FILE *f = fopen(mpath(p, rel), "w");
    for (int i = 0; f && i < t->n; i++)
        fprintf(f, "%s\n", t->l[i]);
    drop(t);
    return f && fclose(f) == 0 ? 0 : -1;
}

void drop(lines *t)
{
    for (int i = 0; i < t->n; i++)
        free(t->l[i]);
    free(t->l);
    t->n = 0;
    t->l = NULL;
}

void set(lines *t, int i, const char *fmt, ...)
{
    va_list ap;
    char *s;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0)
        s = strdup("");
    va_end(ap);
    if (i < 0) {
        t->l = realloc(t->l, (t->n + 1) * sizeof *t->l);
        i = t->n++;
    } else
        free(t->l[i]);
    t->l[i] = s;
}

void del(lines *t, int i)
{
    free(t->l[i]);
    memmove(t->l + i, t->l + i + 1, (t->n - i - 1) * sizeof *t->l);
    t->n--;
}

char *fld(const char *line, int k, char *out, size_t n)
{
    for (; k > 0; k--)
        if (!(line = strchr(line, '|')))
            return NULL;
        else
            line++;
    size_t len = strcspn(line, "|");
    if (len >= n)
        len = n - 1;
    memcpy(out, line, len);
    out[len] = 0;
    return out;
}

int find(lines *t, int from, const char *kind, const char *name)
{
    char a[1024], b[1024];
    for (int i = from; i < t->n; i++)
        if (fld(t->l[i], 0, a, sizeof a) && !strcmp(a, kind) &&
            (!name || (fld(t->l[i], 1, b, sizeof b) && !strcasecmp(b, name))))
            return i;
    return -1;
}

void unixpath(char *p)
{
    for (; *p; p++)
        if (*p == '\\')
            *p = '/';
}

char *slurp(const char *path, size_t *n)
{
    FILE *f = fopen(path, "rb");
    char *s = NULL;
    size_t len = 0, got;
    if (!f)
        return NULL;
    do {
        s = realloc(s, len + 4097);
        got = fread(s + len, 1, 4096, f);
        len += got;
    } while (got > 0);
    fclose(f);
    s[len] = 0;
    if (n)
        *n = len;
    return s;
}

int copyfile(const char *src, const char *dst)
{
    size_t n;
    char *s = slurp(src, &n);
    FILE *f = s ? fopen(dst, "wb") : NULL;
    int ok = f && fwrite(s, 1, n, f) == n;
    if (f && fclose(f))
        ok = 0;
    free(s);
    return ok ? 0 : -1;
}

int samefile(const char *a, const char *b)
{
    size_t na, nb;
    char *sa = slurp(a, &na), *sb = slurp(b, &nb);
    int same = sa && sb && na == nb && !memcmp(sa, sb, na);
    free(sa);
    free(sb);
    return same;
}

int exists(const char *path)
{
    return access(path, F_OK) == 0;
}

void w2u(const uint16_t *w, char *out, size_t n)
{
    size_t o = 0;
    for (; *w && o + 5 < n; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        if (c < 0x80)
            out[o++] = c;
        else if (c < 0x800)
            out[o++] = 0xC0 | c >> 6, out[o++] = 0x80 | (c & 0x3F);
        else if (c < 0x10000)
            out[o++] = 0xE0 | c >> 12, out[o++] = 0x80 | (c >> 6 & 0x3F), out[o++] = 0x80 | (c & 0x3F);
        else
            out[o++] = 0xF0 | c >> 18, out[o++] = 0x80 | (c >> 12 & 0x3F),
            out[o++] = 0x80 | (c >> 6 & 0x3F), out[o++] = 0x80 | (c & 0x3F);
    }
    out[o] = 0;
}

int u2w(const char *s, uint16_t *out, int n)
{
    const unsigned char *u = (const unsigned char *)s;
    int o = 0;
    while (*u && o + 2 < n) {
        uint32_t c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        for (; more && (*u & 0xC0) == 0x80; more--)
            c = c << 6 | (*u++ & 0x3F);
        if (c >= 0x10000)
            out[o++] = 0xD800 + ((c - 0x10000) >> 10), c = 0xDC00 + (c & 0x3FF);
        out[o++] = c;
    }
    return o;
}
