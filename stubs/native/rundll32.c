/* Stand-in for rundll32 running printui.dll,PrintUIEntry against the simulated spooler:
   /if /b NAME /f INF /r PORT /m MODEL adds a printer (its driver, and the language monitor the INF
   names, copied to System32 as the spooler does); /dl /n NAME deletes a printer.
   Exit 0 on success, 1 on failure with nothing changed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "state.h"
#include "inf.h"

/* The install section of MODEL in the models sections named by [Manufacturer], or NULL. */
static const char *install_section(inf *h, const char *model)
{
    char name[1024];
    int m = inf_sect(h, "Manufacturer");
    for (int l = 0; m >= 0 && l < h->s[m].n; l++)
        for (int k = 1; k <= h->s[m].l[l].nf; k++) {
            const char *base = h->s[m].l[l].f[1];
            if (k == 1)
                snprintf(name, sizeof name, "%s", base);
            else
                snprintf(name, sizeof name, "%s.%s", base, h->s[m].l[l].f[k]);
            int s = inf_sect(h, name);
            for (int i = 0; s >= 0 && i < h->s[s].n; i++)
                if (h->s[s].l[i].f[0] && !strcasecmp(h->s[s].l[i].f[0], model))
                    return inf_get(h, s, i, 1);
        }
    return NULL;
}

/* Looks for file in the INF's folder, then in its SourceDisksNames* folders (field 4). */
static int find_source(inf *h, const char *dir, const char *file, char *out)
{
    snprintf(out, PATH_MAX, "%s/%s", dir, file);
    for (int s = 0; !exists(out) && s < h->n; s++)
        for (int l = 0; !strncasecmp(h->s[s].name, "SourceDisksNames", 16) && l < h->s[s].n; l++) {
            const char *sub = inf_get(h, s, l, 4);
            snprintf(out, PATH_MAX, "%s/%s/%s", dir, sub ? sub : "", file);
            unixpath(out);
            if (exists(out))
                break;
        }
    return exists(out);
}

static int add_printer(const char *name, const char *path, const char *port, const char *model)
{
    char infpath[PATH_MAX], dir[PATH_MAX], src[PATH_MAX], dst[PATH_MAX], rel[PATH_MAX], env[256];
    lines t;
    inf *h;
    snprintf(infpath, sizeof infpath, "%s", path);
    unixpath(infpath);
    snprintf(dir, sizeof dir, "%s", infpath);
    *(strrchr(dir, '/') ? strrchr(dir, '/') : dir) = 0;
    if (!*dir && infpath[0] == '/')
        strcpy(dir, "/");
    else if (!*dir)
        strcpy(dir, ".");

    const char *section = (h = inf_load(infpath)) ? install_section(h, model) : NULL;
    if (!section)
        return 1;
    const char *version = inf_value(h, "Version", "DriverVer", 2);
    const char *mon = NULL, *dll = NULL;
    char monitor[512];
    int s = inf_sect(h, section);
    for (int l = 0; s >= 0 && l < h->s[s].n && !mon; l++)
        if (h->s[s].l[l].f[0] && !strcasecmp(h->s[s].l[l].f[0], "LanguageMonitor"))
            mon = inf_get(h, s, l, 1), dll = inf_get(h, s, l, 2);
    /* Usually one quoted field, "name,dll". */
    if (mon && !dll && strrchr(mon, ',')) {
        snprintf(monitor, sizeof monitor, "%s", mon);
        *strrchr(monitor, ',') = 0;
        dll = mon + strlen(monitor) + 1;
        mon = monitor;
    }

    load("spooler.txt", &t);
    if (!*name || find(&t, 0, "port", port) < 0 || find(&t, 0, "printer", name) >= 0 || (mon && !dll) ||
        (dll && !find_source(h, dir, dll, src))) {
        drop(&t);
        return 1;
    }
    if (dll) {
        snprintf(rel, sizeof rel, "Windows/System32/%s", dll);
        if (copyfile(src, mpath(dst, rel))) {
            drop(&t);
            return 1;
        }
        if (find(&t, 0, "monitor", mon) < 0)
            set(&t, -1, "monitor|%s|%s", mon, dll);
    }
    int d = -1;
    while ((d = find(&t, d + 1, "driver", model)) >= 0 && !(fld(t.l[d], 2, env, sizeof env) && !strcmp(env, "Windows x64")))
        ;
    if (d < 0)
        set(&t, -1, "driver|%s|Windows x64|%s", model, version ? version : "0.0.0.0");
    set(&t, -1, "printer|%s|%s|%s", name, model, port);
    return save("spooler.txt", &t) ? 1 : 0;
}

static int delete_printer(const char *name)
{
    lines t;
    char d[1024];
    load("spooler.txt", &t);
    int i = find(&t, 0, "printer", name), def = find(&t, 0, "default", NULL);
    if (i < 0) {
        drop(&t);
        return 1;
    }
    if (def >= 0 && fld(t.l[def], 1, d, sizeof d) && !strcasecmp(d, name))
        del(&t, def), i = find(&t, 0, "printer", name);
    del(&t, i);
    return save("spooler.txt", &t) ? 1 : 0;
}

int main(int argc, char **argv)
{
    const char *b = NULL, *f = NULL, *r = NULL, *m = NULL, *n = NULL;
    int op = 0;
    for (int i = 1; i < argc; i++) {
        const char *a = argv[i], *v = i + 1 < argc ? argv[i + 1] : NULL;
        if (!strcmp(a, "/if") || !strcmp(a, "/dl"))
            op = a[1];
        else if (v && (!strcmp(a, "/b") || !strcmp(a, "/f") || !strcmp(a, "/r") || !strcmp(a, "/m") || !strcmp(a, "/n"))) {
            *(a[1] == 'b' ? &b : a[1] == 'f' ? &f : a[1] == 'r' ? &r : a[1] == 'm' ? &m : &n) = v;
            i++;
        }
    }
    if (op == 'i' && b && f && r && m)
        return add_printer(b, f, r, m);
    if (op == 'd' && n)
        return delete_printer(n);
    return 1;
}
