/* libdorbelix.so: a stand-in for the maker's native localisation engine ("dorbelix.dll"),
 * written from the C# callers (001_DorbeLixInterop: EvmeNexManager.cs, LanguageFile.cs,
 * Utils.cs; 004_MediaSyncShared: AppHelper.cs). Strings cross as UTF-16 (see u16.h); every
 * string returned is newly allocated and freed by DORBELIX_freeWideString.
 *
 * Language files are "<prefix><language-id>.lng", plain UTF-8 text (a leading BOM is skipped):
 *   [Header]            LanguageID, AppID, Author, Comment, NativeName, NativeSubName
 *   [Strings]           Key=Text
 * Section names and header keys are case-insensitive; string keys are case-sensitive. Blank
 * lines, lines whose first non-blank character is ';', lines without '=' and lines outside
 * these two sections are ignored. A line splits at its first '=': the key is trimmed of
 * spaces and tabs, the value is everything after the '=' (line ending removed), in which
 * "\n" stands for a newline and "\\" for a backslash. A key given twice: the later one wins.
 * The language id comes from LanguageID, else from the file name; it is kept lower-case and
 * a file whose id is not well-formed is skipped. AppID defaults to the app id given to add. */
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "u16.h"

#define DORBELIX_OK 0
#define DORBELIX_FAILED (-1)
#define DORBELIX_INVALID_LANGUAGEID 20

typedef struct { char *key, *val; int line; } entry;
/* A language file's header; also what DORBELIX_getLanguageFile hands out. */
typedef struct { char *lang, *app, *author, *comment, *native_name, *native_sub; } header;
typedef struct { char *name; header h; entry *e; int n; } lfile;
typedef struct { char *folder, *prefix, *app; lfile *files; int n; } source;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static source *g_src;   /* in the order added */
static int g_nsrc;
static char *g_cur;     /* current language id, NULL when none was set */

/* Concatenates NULL-terminated arguments into a new string. */
static char *join(const char *first, ...)
{
    va_list ap;
    const char *s;
    size_t n = 0;
    char *r;
    va_start(ap, first);
    for (s = first; s; s = va_arg(ap, const char *)) n += strlen(s);
    va_end(ap);
    r = malloc(n + 1);
    r[0] = 0;
    va_start(ap, first);
    for (s = first; s; s = va_arg(ap, const char *)) strcat(r, s);
    va_end(ap);
    return r;
}

static char *lower(char *s)
{
    char *p;
    for (p = s; *p; p++) *p = (char)tolower((unsigned char)*p);
    return s;
}

/* 2-3 letters, then any number of "-" groups of 2-8 letters or digits. */
static int valid_id(const char *s)
{
    int n = 0;
    while (isalpha((unsigned char)s[n])) n++;
    if (n < 2 || n > 3) return 0;
    s += n;
    while (*s == '-') {
        for (s++, n = 0; isalnum((unsigned char)s[n]); n++) ;
        if (n < 2 || n > 8) return 0;
        s += n;
    }
    return *s == 0;
}

static u16char *u16dup(const u16char *s)
{
    size_t n = 0;
    u16char *r;
    if (s) while (s[n]) n++;
    r = malloc((n + 1) * sizeof *r);
    if (n) memcpy(r, s, n * sizeof *r);
    r[n] = 0;
    return r;
}

static char *trim(char *s)
{
    size_t n;
    while (*s == ' ' || *s == '\t') s++;
    n = strlen(s);
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t')) s[--n] = 0;
    return s;
}

/* Resolves "\n" and "\\" in place; other backslashes stay as they are. */
static char *unescape(char *s)
{
    char *i = s, *o = s;
    while (*i) {
        if (i[0] == '\\' && (i[1] == 'n' || i[1] == '\\')) { *o++ = i[1] == 'n' ? '\n' : '\\'; i += 2; }
        else *o++ = *i++;
    }
    *o = 0;
    return s;
}

static void free_header(header *h)
{
    free(h->lang); free(h->app); free(h->author); free(h->comment); free(h->native_name); free(h->native_sub);
}

static void free_files(lfile *f, int n)
{
    int i, j;
    for (i = 0; i < n; i++) {
        for (j = 0; j < f[i].n; j++) { free(f[i].e[j].key); free(f[i].e[j].val); }
        free(f[i].e); free(f[i].name); free_header(&f[i].h);
    }
}

static void free_source(source *s)
{
    free_files(s->files, s->n);
    free(s->files); free(s->folder); free(s->prefix); free(s->app);
}

static int cmp_entry(const void *a, const void *b)
{
    const entry *x = a, *y = b;
    int c = strcmp(x->key, y->key);
    return c ? c : x->line - y->line;
}

static int cmp_key(const void *a, const void *b) { return strcmp(((const entry *)a)->key, ((const entry *)b)->key); }

static int cmp_str(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static int cmp_file(const void *a, const void *b)
{
    const lfile *x = a, *y = b;
    int c = strcmp(x->h.lang, y->h.lang);
    return c ? c : strcmp(x->name, y->name);
}

static int cmp_file_ptr(const void *a, const void *b) { return cmp_file(*(lfile *const *)a, *(lfile *const *)b); }

/* Reads one language file into f; the id from the name is used when the header has none.
 * Returns 0 (and leaves f empty) when the file cannot be read or its id is not well-formed. */
static int load_file(const char *path, const char *name, const char *name_id, const char *app, lfile *f)
{
    FILE *fp = fopen(path, "rb");
    char *line = NULL, *k, *v, *eq;
    size_t cap = 0;
    ssize_t len;
    int section = 0, lineno = 0, cap_e = 0, i, j; /* section: 0 none, 1 header, 2 strings */
    memset(f, 0, sizeof *f);
    if (!fp) return 0;
    while ((len = getline(&line, &cap, fp)) >= 0) {
        k = line;
        if (lineno++ == 0 && !strncmp(k, "\xEF\xBB\xBF", 3)) k += 3;
        while (len > 0 && (line[len - 1] == '\n' || line[len - 1] == '\r')) line[--len] = 0;
        while (*k == ' ' || *k == '\t') k++;
        if (*k == 0 || *k == ';') continue;
        if (*k == '[') {
            k = trim(k);
            section = !strcasecmp(k, "[Header]") ? 1 : !strcasecmp(k, "[Strings]") ? 2 : 0;
            continue;
        }
        if (!section || !(eq = strchr(k, '='))) continue;
        *eq = 0;
        k = trim(k);
        v = unescape(eq + 1);
        if (section == 1) {
            char **dst = !strcasecmp(k, "LanguageID") ? &f->h.lang : !strcasecmp(k, "AppID") ? &f->h.app
                : !strcasecmp(k, "Author") ? &f->h.author : !strcasecmp(k, "Comment") ? &f->h.comment
                : !strcasecmp(k, "NativeName") ? &f->h.native_name : !strcasecmp(k, "NativeSubName") ? &f->h.native_sub : NULL;
            if (dst) { free(*dst); *dst = strdup(v); }
        } else if (*k) {
            if (f->n == cap_e) f->e = realloc(f->e, (cap_e = cap_e ? cap_e * 2 : 64) * sizeof *f->e);
            f->e[f->n].key = strdup(k);
            f->e[f->n].val = strdup(v);
            f->e[f->n++].line = lineno;
        }
    }
    free(line);
    fclose(fp);
    /* Sorted by key for bsearch; of equal keys only the last one read is kept. */
    qsort(f->e, f->n, sizeof *f->e, cmp_entry);
    for (i = j = 0; i < f->n; i++) {
        if (i + 1 < f->n && !strcmp(f->e[i].key, f->e[i + 1].key)) { free(f->e[i].key); free(f->e[i].val); }
        else f->e[j++] = f->e[i];
    }
    f->n = j;
    f->name = strdup(name);
    if (!f->h.lang || !f->h.lang[0]) { free(f->h.lang); f->h.lang = strdup(name_id); }
    lower(f->h.lang);
    if (!f->h.app) f->h.app = strdup(app);
    if (!f->h.author) f->h.author = strdup("");
    if (!f->h.comment) f->h.comment = strdup("");
    if (!f->h.native_name) f->h.native_name = strdup("");
    if (!f->h.native_sub) f->h.native_sub = strdup("");
    if (valid_id(f->h.lang)) return 1;
    free_files(f, 1);
    memset(f, 0, sizeof *f);
    return 0;
}

/* (Re-)reads every "<prefix>*.lng" in s->folder; -1 when the folder cannot be opened. */
static int scan(source *s)
{
    DIR *d = opendir(s->folder);
    struct dirent *de;
    char **names = NULL, *path, *id;
    int nn = 0, i;
    size_t pl = strlen(s->prefix), l;
    if (!d) return -1;
    while ((de = readdir(d))) {
        l = strlen(de->d_name);
        if (l >= pl + 4 && !strncasecmp(de->d_name, s->prefix, pl) && !strcasecmp(de->d_name + l - 4, ".lng")) {
            names = realloc(names, (nn + 1) * sizeof *names);
            names[nn++] = strdup(de->d_name);
        }
    }
    closedir(d);
    if (nn) qsort(names, nn, sizeof *names, cmp_str);
    s->files = calloc(nn + 1, sizeof *s->files);
    s->n = 0;
    for (i = 0; i < nn; i++) {
        path = join(s->folder, "/", names[i], NULL);
        id = strdup(names[i] + pl);
        id[strlen(id) - 4] = 0;
        if (load_file(path, names[i], id, s->app, &s->files[s->n])) s->n++;
        free(path); free(id); free(names[i]);
    }
    free(names);
    if (s->n) qsort(s->files, s->n, sizeof *s->files, cmp_file);
    return 0;
}

/* The files of every source with that app id, one per language, sorted by id. Caller frees. */
static lfile **app_files(const char *app, int *n)
{
    int i, j, k, total = 0;
    lfile **v;
    for (i = 0; i < g_nsrc; i++) if (!strcmp(g_src[i].app, app)) total += g_src[i].n;
    v = malloc((total + 1) * sizeof *v);
    *n = 0;
    for (i = 0; i < g_nsrc; i++) {
        if (strcmp(g_src[i].app, app)) continue;
        for (j = 0; j < g_src[i].n; j++) {
            for (k = 0; k < *n && strcmp(v[k]->h.lang, g_src[i].files[j].h.lang); k++) ;
            if (k == *n) v[(*n)++] = &g_src[i].files[j];
        }
    }
    if (*n) qsort(v, *n, sizeof *v, cmp_file_ptr);
    return v;
}

static u16char *u16_take(char *s) { u16char *r = utf8_to_u16(s); free(s); return r; }

int DORBELIX_add(const u16char *folder, const u16char *prefix, const u16char *app)
{
    source s = { u16_to_utf8(folder), u16_to_utf8(prefix), u16_to_utf8(app), NULL, 0 };
    int i, r = DORBELIX_OK;
    pthread_mutex_lock(&g_lock);
    if (scan(&s) < 0) {
        free_source(&s);
        r = DORBELIX_FAILED;
    } else {
        for (i = 0; i < g_nsrc; i++)
            if (!strcmp(g_src[i].folder, s.folder) && !strcmp(g_src[i].prefix, s.prefix) && !strcmp(g_src[i].app, s.app)) break;
        if (i < g_nsrc) free_source(&g_src[i]);
        else g_src = realloc(g_src, ++g_nsrc * sizeof *g_src);
        g_src[i] = s;
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

int DORBELIX_reload(void)
{
    lfile *old;
    int i, n;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < g_nsrc; i++) {
        old = g_src[i].files;
        n = g_src[i].n;
        if (scan(&g_src[i]) < 0) { g_src[i].files = calloc(1, sizeof *old); g_src[i].n = 0; }
        free_files(old, n);
        free(old);
    }
    pthread_mutex_unlock(&g_lock);
    return DORBELIX_OK;
}

int DORBELIX_setCurrentLanguage(const u16char *id)
{
    char *s = u16_to_utf8(id);
    if (!valid_id(s)) { free(s); return DORBELIX_INVALID_LANGUAGEID; }
    pthread_mutex_lock(&g_lock);
    free(g_cur);
    g_cur = lower(s);
    pthread_mutex_unlock(&g_lock);
    return DORBELIX_OK;
}

u16char *DORBELIX_getCurrentLanguage(void)
{
    u16char *r;
    pthread_mutex_lock(&g_lock);
    r = utf8_to_u16(g_cur ? g_cur : "");
    pthread_mutex_unlock(&g_lock);
    return r;
}

u16char *DORBELIX_getLocalString(const u16char *id, const u16char *def)
{
    entry key = { u16_to_utf8(id), NULL, 0 }, *hit = NULL;
    u16char *r = NULL;
    int i, j;
    pthread_mutex_lock(&g_lock);
    for (i = 0; g_cur && !hit && i < g_nsrc; i++)
        for (j = 0; !hit && j < g_src[i].n; j++)
            if (!strcmp(g_src[i].files[j].h.lang, g_cur) && g_src[i].files[j].n)
                hit = bsearch(&key, g_src[i].files[j].e, g_src[i].files[j].n, sizeof key, cmp_key);
    if (hit) r = utf8_to_u16(hit->val);
    pthread_mutex_unlock(&g_lock);
    free(key.key);
    return r ? r : u16dup(def);
}

int DORBELIX_getLanguageCount(const u16char *app)
{
    char *a = u16_to_utf8(app);
    int n;
    pthread_mutex_lock(&g_lock);
    free(app_files(a, &n));
    pthread_mutex_unlock(&g_lock);
    free(a);
    return n;
}

/* The header of the index-th language of app (a copy), or NULL out of range. */
static header *app_header(const u16char *app, int index)
{
    char *a = u16_to_utf8(app);
    header *h = NULL;
    lfile **v;
    int n;
    pthread_mutex_lock(&g_lock);
    v = app_files(a, &n);
    if (index >= 0 && index < n) {
        h = malloc(sizeof *h);
        h->lang = strdup(v[index]->h.lang); h->app = strdup(v[index]->h.app);
        h->author = strdup(v[index]->h.author); h->comment = strdup(v[index]->h.comment);
        h->native_name = strdup(v[index]->h.native_name); h->native_sub = strdup(v[index]->h.native_sub);
    }
    pthread_mutex_unlock(&g_lock);
    free(v);
    free(a);
    return h;
}

u16char *DORBELIX_getLanguage(const u16char *app, int index)
{
    header *h = app_header(app, index);
    u16char *r = utf8_to_u16(h ? h->lang : "");
    if (h) { free_header(h); free(h); }
    return r;
}

void *DORBELIX_getLanguageFile(const u16char *app, int index) { return app_header(app, index); }

u16char *DORBELIX_FILE_getLanguageID(const header *h) { return utf8_to_u16(h ? h->lang : ""); }
u16char *DORBELIX_FILE_getAppID(const header *h) { return utf8_to_u16(h ? h->app : ""); }
u16char *DORBELIX_FILE_getAuthor(const header *h) { return utf8_to_u16(h ? h->author : ""); }
u16char *DORBELIX_FILE_getComment(const header *h) { return utf8_to_u16(h ? h->comment : ""); }
u16char *DORBELIX_FILE_getNativeName(const header *h) { return utf8_to_u16(h ? h->native_name : ""); }
u16char *DORBELIX_FILE_getNativeSubName(const header *h) { return utf8_to_u16(h ? h->native_sub : ""); }

void DORBELIX_freeEvmeNexFile(header *h)
{
    if (h) { free_header(h); free(h); }
}

void DORBELIX_freeWideString(u16char *p) { free(p); }

/* A "file:" URI (host skipped, percent-escapes decoded, query/fragment cut) or a native path
 * -> a new absolute native path. */
static char *uri_to_path(const char *u)
{
    char *r, *o, *cwd;
    const char *p = u;
    if (!strncasecmp(u, "file:", 5)) {
        p = u + 5;
        if (p[0] == '/' && p[1] == '/') { p = strchr(p + 2, '/'); if (!p) p = "/"; }
        r = o = malloc(strlen(p) + 1);
        for (; *p && *p != '?' && *p != '#'; p++) {
            if (p[0] == '%' && isxdigit((unsigned char)p[1]) && isxdigit((unsigned char)p[2])) {
                char hex[3] = { p[1], p[2], 0 };
                *o++ = (char)strtol(hex, NULL, 16);
                p += 2;
            } else *o++ = *p;
        }
        *o = 0;
    } else r = strdup(p);
    if (r[0] != '/' && (cwd = getcwd(NULL, 0))) {
        o = join(cwd, "/", r, NULL);
        free(cwd); free(r); r = o;
    }
    return r;
}

static u16char *path_to_uri(const char *p)
{
    char *r = malloc(strlen(p) * 3 + 8), *o = r + 7;
    memcpy(r, "file://", 7);
    for (; *p; p++) {
        unsigned char c = (unsigned char)*p;
        if (c <= 0x20 || c >= 0x7F || c == '#' || c == '%' || c == '?') o += sprintf(o, "%%%02X", c);
        else *o++ = (char)c;
    }
    *o = 0;
    return u16_take(r);
}

u16char *DORBELIX_findLocalizedFile(const u16char *uri, const u16char *prefix, const u16char *appendix, const u16char *ext)
{
    char *dir, *pre = u16_to_utf8(prefix), *app = u16_to_utf8(appendix), *e = u16_to_utf8(ext), *x, *path;
    char *cur, *primary, *langs[4];
    u16char *r = NULL;
    struct stat st;
    int i, j;
    x = u16_to_utf8(uri);
    dir = uri_to_path(x);
    free(x);
    pthread_mutex_lock(&g_lock);
    cur = strdup(g_cur ? g_cur : "");
    pthread_mutex_unlock(&g_lock);
    primary = strdup(cur);
    if ((x = strchr(primary, '-'))) *x = 0;
    langs[0] = cur; langs[1] = primary; langs[2] = "en-us"; langs[3] = "";
    x = e[0] == '.' ? e + 1 : e;
    for (i = 0; !r && i < 4; i++) {
        for (j = 0; j < i && strcmp(langs[j], langs[i]); j++) ;
        if (j < i || (i < 3 && !langs[i][0])) continue; /* already tried, or no language */
        path = join(dir, dir[0] && dir[strlen(dir) - 1] == '/' ? "" : "/", pre, langs[i], app, *x ? "." : "", x, NULL);
        if (!stat(path, &st) && S_ISREG(st.st_mode)) r = path_to_uri(path);
        free(path);
    }
    free(cur); free(primary); free(dir); free(pre); free(app); free(e);
    return r ? r : utf8_to_u16("");
}
