/* Stand-in support: the INF reader behind the setupapi.dll stand-in and rundll32 ([sections],
   key = value lines, comma-separated fields, quoted strings, ';' comments, %name% from [Strings]). */
#ifndef INF_H
#define INF_H

typedef struct { int nf; char **f; } infline;      /* f[0] the key or NULL, f[1..nf] the values */
typedef struct { char *name; int n; infline *l; } infsect;
typedef struct { int n; infsect *s; } inf;

inf *inf_load(const char *path);                    /* NULL when the file cannot be read */
int inf_sect(inf *h, const char *name);             /* section index, -1 when absent */
const char *inf_get(inf *h, int s, int l, int k);   /* field k (0 = key), NULL when absent */
const char *inf_value(inf *h, const char *sect, const char *key, int k); /* field k of the key's first line */
#endif
