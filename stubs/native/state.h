/* Stand-in support for the native stand-ins (libhoststubs.so, rundll32): the simulated Windows
   machine folder ($DRIVERWIZARD_MACHINE), its spooler.txt / network.txt, files and path/UTF-16 helpers. */
#ifndef STATE_H
#define STATE_H
#include <stddef.h>
#include <stdint.h>
#include <limits.h>

typedef struct { int n; char **l; } lines;

char *mpath(char *out, const char *rel);          /* <machine>/rel into a PATH_MAX buffer */
void load(const char *rel, lines *t);              /* missing file = no lines */
int save(const char *rel, lines *t);               /* writes the lines back and frees them */
void drop(lines *t);                               /* frees them */
void set(lines *t, int i, const char *fmt, ...);   /* replaces line i, or appends one when i < 0 */
void del(lines *t, int i);
char *fld(const char *line, int k, char *out, size_t n);              /* '|' field k, or NULL */
int find(lines *t, int from, const char *kind, const char *name);     /* kind|name|..., name case-insensitive */
void unixpath(char *p);                            /* '\' -> '/' */
char *slurp(const char *path, size_t *n);          /* whole file, NUL-terminated, or NULL */
int copyfile(const char *src, const char *dst);    /* 0 on success */
int samefile(const char *a, const char *b);        /* same content */
int exists(const char *path);
void w2u(const uint16_t *w, char *out, size_t n);  /* UTF-16 -> UTF-8 */
int u2w(const char *s, uint16_t *out, int n);      /* UTF-8 -> UTF-16, returns units written */
#endif
