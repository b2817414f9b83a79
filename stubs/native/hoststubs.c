/* Stand-in for the Windows DLLs the wizard calls, answered from the simulated machine (see state.c):
   winspool.drv, shell32.dll, kernel32.dll, setupapi.dll, DIFxAPI32/64.dll (driver store),
   cftnwif_ql.dll (the network printers of network.txt) and CftnwInst.dll (their port).
   Mono maps those DLL names here (DriverInstallWizard.exe.config); failures set errno, read by
   SetLastError = true callers as the Win32 error. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <errno.h>
#include <dirent.h>
#include <unistd.h>
#include <sys/stat.h>
#include "state.h"
#include "inf.h"

#define FAIL(code) do { errno = (int)(code); return 0; } while (0)
#define ERROR_LINE_NOT_FOUND 0xE0000102u
#define ERROR_NOT_IN_STORE 0xE0000302u
#define NETPORT "FenmeNo Kiaro (RENMEVAN) Network Port"
#define REPO "Windows/System32/DriverStore/FileRepository"

/* ---- winspool.drv ---- */

int SetDefaultPrinter(const char *name)
{
    lines t;
    load("spooler.txt", &t);
    if (!name || find(&t, 0, "printer", name) < 0) {
        drop(&t);
        FAIL(1801);
    }
    set(&t, find(&t, 0, "default", NULL), "default|%s", name);
    return save("spooler.txt", &t) == 0;
}

int DeletePrinterDriverEx(const char *server, const char *env, const char *name, int flags, int ver)
{
    lines t;
    char e[256], d[1024];
    int i = -1, code = 1797;
    load("spooler.txt", &t);
    while ((i = find(&t, i + 1, "driver", name)) >= 0 && !(fld(t.l[i], 2, e, sizeof e) && !strcasecmp(e, env ? env : "Windows x64")))
        ;
    for (int p = -1; i >= 0 && (p = find(&t, p + 1, "printer", NULL)) >= 0;)
        if (fld(t.l[p], 2, d, sizeof d) && !strcasecmp(d, name))
            code = 3001, i = -1;
    if (i < 0) {
        drop(&t);
        FAIL(code);
    }
    del(&t, i);
    return save("spooler.txt", &t) == 0;
}

int DeleteMonitor(const char *server, const char *env, const char *name)
{
    lines t;
    char m[1024];
    load("spooler.txt", &t);
    int i = find(&t, 0, "monitor", name), code = 3000;
    for (int p = -1; i >= 0 && (p = find(&t, p + 1, "port", NULL)) >= 0;)
        if (fld(t.l[p], 2, m, sizeof m) && !strcasecmp(m, name))
            code = 3008, i = -1;
    if (i < 0) {
        drop(&t);
        FAIL(code);
    }
    del(&t, i);
    return save("spooler.txt", &t) == 0;
}

typedef struct { char *name, *monitor, *desc; uint32_t type, reserved; } PORT_INFO_2;
typedef struct {
    uint32_t cVersion; char *s[10]; uint32_t ftDriverDate[2]; uint64_t dwlDriverVersion; char *t[4];
} DRIVER_INFO_6;
_Static_assert(sizeof(PORT_INFO_2) == 32 && sizeof(DRIVER_INFO_6) == 136, "record layout");

/* Copies s to the end of the caller's buffer area at *str, returns where it went. */
static char *put(char **str, const char *s)
{
    char *p = *str;
    strcpy(p, s);
    *str += strlen(s) + 1;
    return p;
}

int EnumPorts(const char *server, uint32_t level, unsigned char *buf, uint32_t cb, uint32_t *needed, uint32_t *returned)
{
    lines t;
    char f[3][1024];
    uint32_t n = 0, size = 0;
    *returned = 0;
    if (level != 2)
        FAIL(124);
    load("spooler.txt", &t);
    for (int i = -1; (i = find(&t, i + 1, "port", NULL)) >= 0; n++)
        size += sizeof(PORT_INFO_2) + strlen(fld(t.l[i], 1, f[0], 1024)) + 1 + 2 * (strlen(fld(t.l[i], 2, f[1], 1024)) + 1);
    *needed = size;
    if (!buf || cb < size) {
        drop(&t);
        FAIL(122);
    }
    PORT_INFO_2 *r = (PORT_INFO_2 *)buf;
    char *str = (char *)(r + n);
    for (int i = -1; (i = find(&t, i + 1, "port", NULL)) >= 0; r++) {
        fld(t.l[i], 1, f[0], 1024);
        fld(t.l[i], 2, f[1], 1024);
        r->name = put(&str, f[0]);
        r->monitor = put(&str, f[1]);
        r->desc = put(&str, f[1]);
        r->type = strcmp(f[1], "Local Port") ? 1 : 3;
        r->reserved = 0;
    }
    *returned = n;
    drop(&t);
    return 1;
}

int DeletePort(void *server, void *hwnd, const char *name)
{
    lines t;
    load("spooler.txt", &t);
    int i = find(&t, 0, "port", name);
    if (i < 0) {
        drop(&t);
        FAIL(1796);
    }
    del(&t, i);
    return save("spooler.txt", &t) == 0;
}

int EnumPrinterDrivers(const char *server, const char *env, uint32_t level, unsigned char *buf, uint32_t cb,
                       uint32_t *needed, uint32_t *returned)
{
    lines t;
    char f[3][1024];
    uint32_t n = 0, size = 0;
    *returned = 0;
    if (level != 6)
        FAIL(124);
    load("spooler.txt", &t);
    for (int i = -1; (i = find(&t, i + 1, "driver", NULL)) >= 0;)
        if (fld(t.l[i], 2, f[1], 1024) && (!env || !strcasecmp(env, f[1])))
            n++, size += sizeof(DRIVER_INFO_6) + strlen(fld(t.l[i], 1, f[0], 1024)) + strlen(f[1]) + 2;
    *needed = size;
    if (!buf || cb < size) {
        drop(&t);
        FAIL(122);
    }
    DRIVER_INFO_6 *r = (DRIVER_INFO_6 *)buf;
    char *str = (char *)(r + n);
    for (int i = -1; (i = find(&t, i + 1, "driver", NULL)) >= 0;) {
        if (!fld(t.l[i], 2, f[1], 1024) || (env && strcasecmp(env, f[1])))
            continue;
        unsigned v[4] = { 0, 0, 0, 0 };
        memset(r, 0, sizeof *r);
        r->cVersion = 3;
        r->s[0] = put(&str, fld(t.l[i], 1, f[0], 1024));
        r->s[1] = put(&str, f[1]);
        if (fld(t.l[i], 3, f[2], 1024))
            sscanf(f[2], "%u.%u.%u.%u", &v[0], &v[1], &v[2], &v[3]);
        r->dwlDriverVersion = (uint64_t)(v[0] & 0xFFFF) << 48 | (uint64_t)(v[1] & 0xFFFF) << 32 | (v[2] & 0xFFFF) << 16 | (v[3] & 0xFFFF);
        r++;
    }
    *returned = n;
    drop(&t);
    return 1;
}

/* ---- shell32.dll, kernel32.dll ---- */

int SHGetSpecialFolderPath(void *hwnd, char *buf, int csidl, int create)
{
    char p[PATH_MAX];
    if (csidl != 0x25 && csidl != 0x29)
        return 0;
    mpath(p, csidl == 0x25 ? "Windows/System32" : "Windows/SysWOW64");
    snprintf(buf, 255, "%s", p);
    return strlen(p) < 255;
}

uint32_t GetWindowsDirectory(char *buf, uint32_t size)
{
    char p[PATH_MAX];
    size_t n = strlen(mpath(p, "Windows"));
    if (n + 1 > size)
        return n + 1;
    strcpy(buf, p);
    return n;
}

/* ---- setupapi.dll ---- */

typedef struct { inf *Inf, *CurrentInf; uint32_t Section, Line; } INFCONTEXT;

void *SetupOpenInfFileW(const char *name, const char *cls, int style, uint32_t *errline)
{
    char p[PATH_MAX];
    inf *h;
    snprintf(p, sizeof p, "%s", name ? name : "");
    unixpath(p);
    if (errline)
        *errline = 0;
    if (!(h = inf_load(p))) {
        errno = 2;
        return (void *)-1;
    }
    return h;
}

int SetupFindFirstLine(inf *h, const char *section, const char *key, INFCONTEXT *c)
{
    int s = inf_sect(h, section);
    for (int l = 0; s >= 0 && l < h->s[s].n; l++)
        if (!key || (h->s[s].l[l].f[0] && !strcasecmp(h->s[s].l[l].f[0], key))) {
            *c = (INFCONTEXT){ h, h, s, l };
            return 1;
        }
    FAIL(ERROR_LINE_NOT_FOUND);
}

int SetupFindNextLine(INFCONTEXT *in, INFCONTEXT *out)
{
    if ((int)in->Line + 1 >= in->Inf->s[in->Section].n)
        FAIL(ERROR_LINE_NOT_FOUND);
    *out = *in;
    out->Line++;
    return 1;
}

int SetupGetFieldCount(INFCONTEXT *c)
{
    errno = 0;
    return c->Inf->s[c->Section].l[c->Line].nf;
}

/* The string into the caller's buffer, Win32 style: *required always, 122 when it does not fit. */
static int give(const char *s, char *buf, int size, uint32_t *required)
{
    size_t n = strlen(s) + 1;
    if (required)
        *required = n;
    if (buf && (size_t)size < n)
        FAIL(122);
    if (buf)
        memcpy(buf, s, n);
    return 1;
}

int SetupGetStringField(INFCONTEXT *c, int index, char *buf, int size, uint32_t *required)
{
    const char *s = inf_get(c->Inf, c->Section, c->Line, index);
    if (!s)
        FAIL(87);
    return give(s, buf, size, required);
}

int SetupGetLineText(INFCONTEXT *c, void *h, const char *section, const char *key, char *buf, int size, uint32_t *required)
{
    char text[8192] = "";
    infline *ln;
    if (!c)
        FAIL(87);
    ln = &c->Inf->s[c->Section].l[c->Line];
    for (int k = 1; k <= ln->nf; k++)
        snprintf(text + strlen(text), sizeof text - strlen(text), "%s%s", k > 1 ? "," : "", ln->f[k]);
    return give(text, buf, size, required);
}

/* The driver-store folder FileRepository/<inf>_<N> of oemN.inf, into dir; 0 when none. */
static int store_dir(int oem, char *dir)
{
    char repo[PATH_MAX], *u;
    struct dirent *e;
    DIR *d = opendir(mpath(repo, REPO));
    int found = 0;
    while (d && !found && (e = readdir(d)))
        if ((u = strrchr(e->d_name, '_')) && u[1] && strspn(u + 1, "0123456789") == strlen(u + 1) && atoi(u + 1) == oem)
            found = snprintf(dir, PATH_MAX, "%s/%s", repo, e->d_name) > 0;
    if (d)
        closedir(d);
    return found;
}

static void remove_dir(const char *dir)
{
    char p[PATH_MAX];
    struct dirent *e;
    DIR *d = opendir(dir);
    while (d && (e = readdir(d)))
        if (strcmp(e->d_name, ".") && strcmp(e->d_name, ".."))
            snprintf(p, sizeof p, "%s/%s", dir, e->d_name), unlink(p);
    if (d)
        closedir(d);
    rmdir(dir);
}

int SetupUninstallOEMInf(const char *name, int flags, void *reserved)
{
    char rel[PATH_MAX], p[PATH_MAX], dir[PATH_MAX];
    int n;
    snprintf(rel, sizeof rel, "Windows/inf/%s", name);
    if (strchr(name, '/') || strchr(name, '\\') || !exists(mpath(p, rel)))
        FAIL(2);
    unlink(p);
    if (sscanf(name, "oem%d.inf", &n) == 1 && store_dir(n, dir))
        remove_dir(dir);
    return 1;
}

/* ---- DIFxAPI32.dll / DIFxAPI64.dll (UTF-16 strings, Win32 codes returned) ---- */

/* The staged copy (same file name, same content) of the INF at path: its path into out, and the
   oem number; 0 when not staged. */
static int staged(const char *path, char *out, int *oem)
{
    char repo[PATH_MAX];
    const char *base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    size_t n = strlen(base);
    struct dirent *e;
    DIR *d = opendir(mpath(repo, REPO));
    int found = 0;
    while (d && !found && (e = readdir(d)))
        if (!strncmp(e->d_name, base, n) && e->d_name[n] == '_' && e->d_name[n + 1] &&
            strspn(e->d_name + n + 1, "0123456789") == strlen(e->d_name + n + 1)) {
            snprintf(out, PATH_MAX, "%s/%s/%s", repo, e->d_name, base);
            *oem = atoi(e->d_name + n + 1);
            found = samefile(out, path);
        }
    if (d)
        closedir(d);
    return found;
}

static void inf_arg(const uint16_t *w, char *p)
{
    w2u(w ? w : (const uint16_t *)u"", p, PATH_MAX);
    unixpath(p);
}

int DriverPackagePreinstall(const uint16_t *infPath, int flags)
{
    char inf[PATH_MAX], p[PATH_MAX], rel[PATH_MAX], dir[PATH_MAX];
    int n = 0;
    inf_arg(infPath, inf);
    const char *base = strrchr(inf, '/') ? strrchr(inf, '/') + 1 : inf;
    if (!exists(inf))
        return 2;
    if (staged(inf, p, &n))
        return 183;
    for (n = 0;; n++) {
        snprintf(rel, sizeof rel, "Windows/inf/oem%d.inf", n);
        if (!exists(mpath(p, rel)))
            break;
    }
    snprintf(rel, sizeof rel, REPO "/%s_%d", base, n);
    mkdir(mpath(dir, rel), 0755);
    snprintf(dir + strlen(dir), sizeof dir - strlen(dir), "/%s", base);
    if (copyfile(inf, dir) || copyfile(inf, p))
        return 5;
    return 0;
}

int DriverPackageGetPath(const uint16_t *infPath, uint16_t *dest, int *numChars)
{
    char inf[PATH_MAX], p[PATH_MAX];
    uint16_t w[PATH_MAX];
    int oem;
    inf_arg(infPath, inf);
    if (!staged(inf, p, &oem))
        return ERROR_NOT_IN_STORE;
    int n = u2w(p, w, PATH_MAX);
    if (!dest || *numChars < n + 1) {
        *numChars = n + 1;
        return 122;
    }
    memcpy(dest, w, n * 2);
    memset(dest + n, 0, (*numChars - n) * 2);
    *numChars = n + 1;
    return 0;
}

int DriverPackageUninstall(const uint16_t *infPath, int flags, void *info, int *needReboot)
{
    char inf[PATH_MAX], p[PATH_MAX], repo[PATH_MAX], rel[64];
    int oem;
    inf_arg(infPath, inf);
    if (needReboot)
        *needReboot = 0;
    mpath(repo, REPO "/");
    if (!strncmp(inf, repo, strlen(repo)) && exists(inf))
        snprintf(p, sizeof p, "%s", inf);
    else if (!staged(inf, p, &oem))
        return ERROR_NOT_IN_STORE;
    *strrchr(p, '/') = 0;
    oem = strrchr(p, '_') ? atoi(strrchr(p, '_') + 1) : -1;
    remove_dir(p);
    snprintf(rel, sizeof rel, "Windows/inf/oem%d.inf", oem);
    unlink(mpath(p, rel));
    return 0;
}

/* ---- cftnwif_ql.dll: the printers of network.txt, MAC|MODEL|FIRMWARE|SERIAL|DHCP|IP|MASK|GATEWAY ---- */

typedef struct {
    unsigned char mac[6]; char fw[16], mfg[64], mdl[64], desc[32]; int dhcp, ip, mask, gw;
} DISCOVERY_INFO;
typedef struct { DISCOVERY_INFO d; char serial[12]; } DISCOVERY_INFO_2;
typedef struct { int kind; void *buf; int size; int reserved; } DISCOVERY_INFO_EX;
typedef struct { char desc[32]; unsigned char pw[8]; int dhcp, ip, mask, gw; } LANPARAM;
_Static_assert(sizeof(DISCOVERY_INFO) == 200 && sizeof(DISCOVERY_INFO_2) == 212 &&
               sizeof(DISCOVERY_INFO_EX) == 24 && sizeof(LANPARAM) == 56, "record layout");

/* Dotted IPv4 <-> first octet in the lowest byte. */
static int ip_parse(const char *s)
{
    unsigned a = 0, b = 0, c = 0, d = 0;
    sscanf(s, "%u.%u.%u.%u", &a, &b, &c, &d);
    return (int)((a & 255) | (b & 255) << 8 | (c & 255) << 16 | (d & 255) << 24);
}

static char *ip_fmt(int ip, char *out)
{
    unsigned v = (unsigned)ip;
    sprintf(out, "%u.%u.%u.%u", v & 255, v >> 8 & 255, v >> 16 & 255, v >> 24);
    return out;
}

/* Field k of a network.txt printer line; NULL for comments and short lines. */
static char *net(const char *line, int k, char *out)
{
    return line[0] == '#' ? NULL : fld(line, k, out, 256);
}

static int same_mac(const char *line, const unsigned char *mac)
{
    char s[256];
    unsigned m[6];
    if (!net(line, 0, s) || sscanf(s, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) != 6)
        return 0;
    for (int i = 0; mac && i < 6; i++)
        if (m[i] != mac[i])
            return 0;
    return 1;
}

/* A fixed-size text field: n chars of s, NUL-padded (the record is zeroed first). */
static void text(char *dst, size_t size, const char *s, size_t n)
{
    memcpy(dst, s, n < size ? n : size);
}

int CFTDiscoveryLAN(const unsigned char *mac, const int *ipbuf, DISCOVERY_INFO_EX *ex, int exSize, int *returned)
{
    lines t;
    char f[8][256];
    int size = ex->kind == 2 ? sizeof(DISCOVERY_INFO_2) : sizeof(DISCOVERY_INFO), n = 0;
    if (ex->kind != 1 && ex->kind != 2)
        return 0;
    load("network.txt", &t);
    for (int i = 0; i < t.n; i++) {
        int k = 0;
        while (k < 8 && net(t.l[i], k, f[k]))
            k++;
        if (k < 8 || !same_mac(t.l[i], mac) || (ipbuf && ip_parse(f[5]) != ipbuf[0]))
            continue;
        if ((n + 1) * size <= ex->size) {
            DISCOVERY_INFO_2 *r = (DISCOVERY_INFO_2 *)((char *)ex->buf + n * size);
            memset(r, 0, size);
            unsigned m[6];
            sscanf(f[0], "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]);
            for (int j = 0; j < 6; j++)
                r->d.mac[j] = m[j];
            text(r->d.fw, sizeof r->d.fw, f[2], strlen(f[2]));
            text(r->d.mfg, sizeof r->d.mfg, f[1], strcspn(f[1], " "));
            text(r->d.mdl, sizeof r->d.mdl, f[1], strlen(f[1]));
            text(r->d.desc, sizeof r->d.desc, f[1], strlen(f[1]));
            r->d.dhcp = atoi(f[4]);
            r->d.ip = ip_parse(f[5]);
            r->d.mask = ip_parse(f[6]);
            r->d.gw = ip_parse(f[7]);
            if (ex->kind == 2)
                text(r->serial, sizeof r->serial, f[3], strlen(f[3]));
        }
        n++;
    }
    drop(&t);
    *returned = n;
    return 1;
}

int CFTSetParamLAN(const unsigned char *mac, int ip, const LANPARAM *lp)
{
    lines t;
    char f[4][256], a[16], b[16], c[16];
    load("network.txt", &t);
    for (int i = 0; i < t.n; i++)
        if (same_mac(t.l[i], mac) && net(t.l[i], 5, f[0]) && (!ip || ip_parse(f[0]) == ip)) {
            net(t.l[i], 0, f[0]), net(t.l[i], 1, f[1]), net(t.l[i], 2, f[2]), net(t.l[i], 3, f[3]);
            set(&t, i, "%s|%s|%s|%s|%d|%s|%s|%s", f[0], f[1], f[2], f[3], lp->dhcp,
                ip_fmt(lp->ip, a), ip_fmt(lp->mask, b), ip_fmt(lp->gw, c));
            return save("network.txt", &t) == 0;
        }
    drop(&t);
    FAIL(2);
}

/* ---- CftnwInst.dll ---- */

int AddCFTPort(const DISCOVERY_INFO *d, const char *port)
{
    lines t;
    char p[PATH_MAX], ip[16];
    if (!exists(mpath(p, "Windows/System32/cftnwmon_ql.dll")))
        return 0;
    load("spooler.txt", &t);
    if (find(&t, 0, "monitor", NETPORT) < 0)
        set(&t, -1, "monitor|" NETPORT "|cftnwmon_ql.dll");
    set(&t, find(&t, 0, "port", port), "port|%s|" NETPORT "|%s", port, ip_fmt(d->ip, ip));
    return save("spooler.txt", &t) == 0;
}
