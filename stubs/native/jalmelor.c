/* libjalmelor.so: a stand-in for the maker's registration, update, analytics, problem-report
 * and web-link service library ("jalmelor.dll"), written from the C# callers
 * (002_IxveNo: JalmeLor.Interop.cs, JalmeLor.Wrapper.cs). It is plain: nothing goes on a
 * network and no file is written. The product counts as unpaid and the licence check always
 * refuses; only jalmelor_test_SetFullVersion, an export for tests alone, changes the
 * full-version answer, and jalmelor_test_OpenStrings counts strings not yet freed. Strings cross as UTF-16 (see u16.h); wide results are freed by
 * ainet_FreeWideString, the narrow link URLs by ainet_FreeString. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "u16.h"

#define AINET_FALSE 0
#define AINET_TRUE 1
#define AINET_API_VERSION 2

/* AinetResult */
enum { RES_OK = 0, RES_CLOSEAPP = 1, RES_ERROR = 3 };

/* AinetMenuID (the C# enum's numbers) and AinetMenuType */
enum {
    ID_SEPARATOR = 0, ID_SETTINGS_SERVICE_CHANNEL = 1, ID_MY_PELMEREL = 4, ID_TODAYS_OFFERS = 5,
    ID_NEWSLETTER = 6, ID_SUPPORT = 9, ID_ONLINE_UPDATES = 11, ID_REGISTER = 12,
    ID_SEND_PROBLEM_REPORT = 17, ID_SETTING_ANALYTICS = 18, ID_LAST = 22
};
enum { MENU_SETTINGS = 0, MENU_MY_PELMEREL = 1, MENU_HELP = 2, MENU_COUNT = 3 };

static const int menu_settings[] = { ID_SETTINGS_SERVICE_CHANNEL, ID_SETTING_ANALYTICS };
static const int menu_my[] = { ID_MY_PELMEREL, ID_TODAYS_OFFERS, ID_NEWSLETTER };
static const int menu_help[] = { ID_SUPPORT, ID_ONLINE_UPDATES, ID_SEND_PROBLEM_REPORT, ID_SEPARATOR, ID_REGISTER };
static const struct { const int *ids; int n; } menus[MENU_COUNT] = {
    { menu_settings, 2 }, { menu_my, 3 }, { menu_help, 5 }
};

/* Texts by AinetMenuID, 1..ID_LAST. */
static const char *const menu_texts[ID_LAST + 1] = {
    "", "Service channels...", "Buy", "Tell a friend", "My Pelmerel", "Today's offers",
    "Newsletter", "Pelmerel homepage", "Pelmerel products", "Support", "Online upgrades",
    "Online updates", "Register...", "Like on Facebook", "Share on Facebook", "Translate",
    "Buy", "Send problem report...", "Analytics settings...", "Like Pelmerel", "Buy now",
    "More downloads", "Marketplace"
};

static const struct { const char *id, *name, *desc, *hint; } channels[] = {
    { "updates", "Updates", "Tells you when an update for this product is available.",
      "Recommended: keeps the product up to date." },
    { "news", "News", "News about this product and its maker.", "At most a few messages a month." },
    { "offers", "Offers", "Special offers for related products.", "You can turn this off at any time." },
};
#define CHANNEL_COUNT ((int)(sizeof channels / sizeof channels[0]))

typedef struct { char *file, *text, *ext; } attachment;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_full;                 /* set by jalmelor_test_SetFullVersion only */
static int g_version, g_options;
static char *g_base, *g_product, *g_product_version, *g_product_name, *g_lang;
static uintptr_t g_root[4];        /* registry, user, register, system */
static char *g_key[4];
static int g_enabled[CHANNEL_COUNT] = { 1, 0, 0 };
static int g_features, g_infos;    /* analytics calls counted in memory */
static attachment *g_att;
static int g_natt;

static void set_str(char **dst, const u16char *s)
{
    char *v = u16_to_utf8(s);
    pthread_mutex_lock(&g_lock);
    free(*dst);
    *dst = v;
    pthread_mutex_unlock(&g_lock);
}

static void clear_attachments(void)
{
    int i;
    for (i = 0; i < g_natt; i++) { free(g_att[i].file); free(g_att[i].text); free(g_att[i].ext); }
    free(g_att);
    g_att = NULL;
    g_natt = 0;
}

static void add_attachment(char *file, char *text, char *ext)
{
    pthread_mutex_lock(&g_lock);
    g_att = realloc(g_att, (g_natt + 1) * sizeof *g_att);
    g_att[g_natt].file = file; g_att[g_natt].text = text; g_att[g_natt].ext = ext;
    g_natt++;
    pthread_mutex_unlock(&g_lock);
}

/* Everything back to the start, except the test-only full-version flag. */
static void reset(void)
{
    int i;
    pthread_mutex_lock(&g_lock);
    g_version = g_options = g_features = g_infos = 0;
    free(g_base); free(g_product); free(g_product_version); free(g_product_name); free(g_lang);
    g_base = g_product = g_product_version = g_product_name = g_lang = NULL;
    for (i = 0; i < 4; i++) { free(g_key[i]); g_key[i] = NULL; g_root[i] = 0; }
    for (i = 0; i < CHANNEL_COUNT; i++) g_enabled[i] = i == 0;
    clear_attachments();
    pthread_mutex_unlock(&g_lock);
}

static int is_empty(const u16char *s) { return !s || !s[0]; }

static int channel_index(const u16char *id)
{
    char *s = u16_to_utf8(id);
    int i;
    for (i = 0; i < CHANNEL_COUNT && strcmp(channels[i].id, s); i++) ;
    free(s);
    return i < CHANNEL_COUNT ? i : -1;
}

/* Appends s to the buffer at o, percent-escaping everything outside [A-Za-z0-9-._~]. */
static char *escape_to(char *o, const char *s)
{
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || strchr("-._~", c)) *o++ = (char)c;
        else o += sprintf(o, "%%%02X", c);
    }
    return o;
}

/* http://localhost/ixveno/<target>?product=..&version=..&edition=..&lang=..[&<additional>] */
static char *make_url(const char *target, const char *id, const char *ver, const char *ed, const char *lang, const char *add)
{
    size_t n = 64 + 3 * (strlen(target) + strlen(id) + strlen(ver) + strlen(ed) + strlen(lang)) + strlen(add);
    char *r = malloc(n), *o = r;
    o += sprintf(o, "http://localhost/ixveno/");
    o = escape_to(o, target);
    o += sprintf(o, "?product=");
    o = escape_to(o, id);
    o += sprintf(o, "&version=");
    o = escape_to(o, ver);
    o += sprintf(o, "&edition=");
    o = escape_to(o, ed);
    o += sprintf(o, "&lang=");
    o = escape_to(o, lang);
    if (*add) o += sprintf(o, "&%s", add);
    *o = 0;
    return r;
}

/* The link for target with the stored product values and no edition. */
static char *url_from_target(const u16char *target, const u16char *add)
{
    char *t = u16_to_utf8(target), *a = u16_to_utf8(add), *r;
    pthread_mutex_lock(&g_lock);
    r = make_url(t, g_product ? g_product : "", g_product_version ? g_product_version : "", "",
                 g_lang ? g_lang : "", a);
    pthread_mutex_unlock(&g_lock);
    free(t); free(a);
    return r;
}

/* Strings handed to the caller, with their kind, so that each is released only by its own free
 * function; jalmelor_test_OpenStrings, an export for tests alone, tells how many are still out. */
static struct handed { void *p; int wide; } *g_out;
static int g_nout, g_capout;

static void *hand_out(void *p, int wide)
{
    pthread_mutex_lock(&g_lock);
    if (g_nout == g_capout) {
        g_capout = g_capout ? g_capout * 2 : 16;
        g_out = realloc(g_out, g_capout * sizeof *g_out);
    }
    g_out[g_nout].p = p;
    g_out[g_nout++].wide = wide;
    pthread_mutex_unlock(&g_lock);
    return p;
}

static void take_back(void *p, int wide)
{
    int i;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < g_nout; i++)
        if (g_out[i].p == p && g_out[i].wide == wide) {
            g_out[i] = g_out[--g_nout];
            free(p);
            break;
        }
    pthread_mutex_unlock(&g_lock);
}

int jalmelor_test_OpenStrings(void)
{
    int n;
    pthread_mutex_lock(&g_lock);
    n = g_nout;
    pthread_mutex_unlock(&g_lock);
    return n;
}

int jalmelor_test_SetFullVersion(int full)
{
    int old;
    pthread_mutex_lock(&g_lock);
    old = g_full;
    g_full = full ? AINET_TRUE : AINET_FALSE;
    pthread_mutex_unlock(&g_lock);
    return old;
}

int ainet_Init(int version)
{
    if (version != AINET_API_VERSION) return AINET_FALSE;
    pthread_mutex_lock(&g_lock);
    g_version = version;
    pthread_mutex_unlock(&g_lock);
    return AINET_TRUE;
}

void ainet_SetOption(int option, int activate)
{
    pthread_mutex_lock(&g_lock);
    g_options = activate ? (g_options | option) : (g_options & ~option);
    pthread_mutex_unlock(&g_lock);
}

void ainet_SetBaseFolder(const u16char *s) { set_str(&g_base, s); }
void ainet_SetProductID(const u16char *s) { set_str(&g_product, s); }
void ainet_SetProductVersion(const u16char *s) { set_str(&g_product_version, s); }
void ainet_SetProductName(const u16char *s) { set_str(&g_product_name, s); }
void ainet_SetProductLang(const u16char *s) { set_str(&g_lang, s); }

static void set_key(int which, uintptr_t root, const u16char *key)
{
    set_str(&g_key[which], key);
    pthread_mutex_lock(&g_lock);
    g_root[which] = root;
    pthread_mutex_unlock(&g_lock);
}

void ainet_SetRegistryKey(uintptr_t root, const u16char *key) { set_key(0, root, key); }
void ainet_SetUserRegistryKey(uintptr_t root, const u16char *key) { set_key(1, root, key); }
void ainet_SetRegisterRegistryKey(uintptr_t root, const u16char *key) { set_key(2, root, key); }
void ainet_SetSystemRegistryKey(uintptr_t root, const u16char *key) { set_key(3, root, key); }

/* The licence check: always refuses. */
int ainet_StartAllChecks(void *parent) { (void)parent; return RES_CLOSEAPP; }

void ainet_Shutdown(void *parent) { (void)parent; reset(); }
void ainet_Destroy(void) { reset(); }

int ainet_RegistrationManagerIsFullVersion(void)
{
    int r;
    pthread_mutex_lock(&g_lock);
    r = g_full;
    pthread_mutex_unlock(&g_lock);
    return r;
}

/* Keeps none of its arguments. */
int ainet_InitRegistrationManager(const u16char *secret, const u16char *key_version, const u16char *key_id,
                                  const u16char *v1, const u16char *v2, const u16char *v3)
{
    (void)secret; (void)key_version; (void)key_id; (void)v1; (void)v2; (void)v3;
    return AINET_TRUE;
}

int ainet_GetMenuItemsCount(int menu) { return menu >= 0 && menu < MENU_COUNT ? menus[menu].n : 0; }

int ainet_GetMenuItemsID(int menu, int index)
{
    return index >= 0 && index < ainet_GetMenuItemsCount(menu) ? menus[menu].ids[index] : ID_SEPARATOR;
}

u16char *ainet_GetMenuItemsTextByMenuID(int id) { return hand_out(utf8_to_u16(id > 0 && id <= ID_LAST ? menu_texts[id] : ""), 1); }
u16char *ainet_GetMenuItemsText(int menu, int index) { return ainet_GetMenuItemsTextByMenuID(ainet_GetMenuItemsID(menu, index)); }
void *ainet_GetMenuItemsImage(int menu, int index) { (void)menu; (void)index; return NULL; }
void *ainet_GetMenuItemsImagePNG(int menu, int index) { (void)menu; (void)index; return NULL; }

int ainet_ProcessMenuItem(void *parent, int id)
{
    int m, i;
    (void)parent;
    for (m = 0; id != ID_SEPARATOR && m < MENU_COUNT; m++)
        for (i = 0; i < menus[m].n; i++)
            if (menus[m].ids[i] == id) return RES_OK;
    return RES_ERROR;
}

/* The first three dot-separated parts: "2.0.0.2" -> "2.0.0". */
u16char *ainet_GetProductDisplayVersion(const u16char *version)
{
    char *v = u16_to_utf8(version), *p = v;
    int dots = 0;
    u16char *r;
    while (*p && !(*p == '.' && ++dots == 3)) p++;
    *p = 0;
    r = utf8_to_u16(v);
    free(v);
    return hand_out(r, 1);
}

int ainet_InitAnalyticsManager(void) { return AINET_TRUE; }

static int count_feature(const u16char *id, int *counter)
{
    if (is_empty(id)) return AINET_FALSE;
    pthread_mutex_lock(&g_lock);
    (*counter)++;
    pthread_mutex_unlock(&g_lock);
    return AINET_TRUE;
}

int ainet_AnalyticsManagerStartFeature(const u16char *id) { return count_feature(id, &g_features); }
int ainet_AnalyticsManagerEndFeature(const u16char *id) { return count_feature(id, &g_features); }
int ainet_AnalyticsManagerAddFeature(const u16char *id, int seconds) { (void)seconds; return count_feature(id, &g_features); }
int ainet_AnalyticsManagerAddInfo(const u16char *id, const u16char *value) { (void)value; return count_feature(id, &g_infos); }

int ainet_ProblemReportClearFiles(void)
{
    pthread_mutex_lock(&g_lock);
    clear_attachments();
    pthread_mutex_unlock(&g_lock);
    return AINET_TRUE;
}

int ainet_ProblemReportAddFile(const u16char *path)
{
    char *p = u16_to_utf8(path);
    struct stat st;
    if (!*p || stat(p, &st) || !S_ISREG(st.st_mode) || access(p, R_OK)) { free(p); return AINET_FALSE; }
    add_attachment(p, NULL, NULL);
    return AINET_TRUE;
}

int ainet_ProblemReportAddTextInMemory(const u16char *text, const u16char *ext)
{
    add_attachment(NULL, u16_to_utf8(text), u16_to_utf8(ext));
    return AINET_TRUE;
}

/* "Sends" to nowhere: forgets the attachments. */
int ainet_ProblemReportSend(void *parent)
{
    int r;
    (void)parent;
    pthread_mutex_lock(&g_lock);
    r = g_natt ? AINET_TRUE : AINET_FALSE;
    clear_attachments();
    pthread_mutex_unlock(&g_lock);
    return r;
}

char *ainet_MakeLinkTargetURL(const u16char *target, const u16char *id, const u16char *version,
                              const u16char *edition, const u16char *lang, const u16char *add)
{
    char *s[6] = { u16_to_utf8(target), u16_to_utf8(id), u16_to_utf8(version), u16_to_utf8(edition),
                   u16_to_utf8(lang), u16_to_utf8(add) };
    char *r = make_url(s[0], s[1], s[2], s[3], s[4], s[5]);
    int i;
    for (i = 0; i < 6; i++) free(s[i]);
    return hand_out(r, 0);
}

char *ainet_MakeLinkTargetURLFromTarget(const u16char *target, const u16char *add) { return hand_out(url_from_target(target, add), 0); }

/* Builds the link and opens nothing. */
int ainet_OpenWebTargetInBrowser2(const u16char *target, const u16char *add)
{
    if (is_empty(target)) return AINET_FALSE;
    free(url_from_target(target, add));
    return AINET_TRUE;
}

int ainet_OpenWebTargetInBrowser(const u16char *target) { return ainet_OpenWebTargetInBrowser2(target, NULL); }

void ainet_FreeString(char *p) { take_back(p, 0); }
void ainet_FreeWideString(u16char *p) { take_back(p, 1); }

int ainet_ChannelsGetCount(void) { return CHANNEL_COUNT; }

u16char *ainet_ChannelsGetID(int index) { return hand_out(utf8_to_u16(index >= 0 && index < CHANNEL_COUNT ? channels[index].id : ""), 1); }

u16char *ainet_ChannelsGetName(const u16char *id)
{
    int i = channel_index(id);
    return hand_out(utf8_to_u16(i < 0 ? "" : channels[i].name), 1);
}

u16char *ainet_ChannelsGetDescription(const u16char *id)
{
    int i = channel_index(id);
    return hand_out(utf8_to_u16(i < 0 ? "" : channels[i].desc), 1);
}

u16char *ainet_ChannelsGetHint(const u16char *id)
{
    int i = channel_index(id);
    return hand_out(utf8_to_u16(i < 0 ? "" : channels[i].hint), 1);
}

void ainet_ChannelsEnable(const u16char *id, int enable)
{
    int i = channel_index(id);
    if (i < 0) return;
    pthread_mutex_lock(&g_lock);
    g_enabled[i] = enable ? AINET_TRUE : AINET_FALSE;
    pthread_mutex_unlock(&g_lock);
}

int ainet_ChannelsGetEnabled(const u16char *id)
{
    int i = channel_index(id), r;
    if (i < 0) return AINET_FALSE;
    pthread_mutex_lock(&g_lock);
    r = g_enabled[i];
    pthread_mutex_unlock(&g_lock);
    return r;
}

int ainet_ChannelsSettingsAllowed(const u16char *id) { return channel_index(id) < 0 ? AINET_FALSE : AINET_TRUE; }
