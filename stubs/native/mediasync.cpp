/* libMediaSync.so: a small working replacement for the maker's sync engine ("MediaSync.dll"),
 * written from the C# callers (006_MediaSyncInterop: Mediasync.cs, Utils.cs,
 * SyncConfiguration.cs). It configures, scans and runs a sync for real on local folders.
 * Strings cross as UTF-16 (see u16.h); every string returned is newly allocated and freed by
 * MEDIASYNC_freeWideString. Objects are new'd and handed out as pointers; the C# side never
 * frees them. Only the MEDIASYNC_* entry points are exported.
 *
 * URIs: "file://" URIs (an authority such as "localhost" is skipped, %-escapes decoded) or plain
 * paths; URIs handed out are "file://" + the %-escaped path, a folder's ending in '/'.
 *
 * Config file (UTF-8, a leading BOM is skipped), the root element first and no XML declaration,
 * so that character 12 is right after the root's name, where the product's registry migration
 * inserts ` version="1"` into files that lack it (a missing version is read as 1):
 *   <MediaSyncer version="1">
 *     <DeviceName>My Camera</DeviceName>
 *     <SourceFolderUri>file:///media/cam/</SourceFolderUri>
 *     <CreateEmptyFolders>false</CreateEmptyFolders>
 *     <Profile type="Images" options="1">
 *       <AllowedFilesRegEx>.*\.(jpg|png)$</AllowedFilesRegEx>
 *       <DestinationFolderUri>file:///home/me/Pictures/cam/</DestinationFolderUri>
 *     </Profile>
 *   </MediaSyncer>
 * type is a ProfileType name (Images, Music, Videos, Documents, Default, MOVE_SELECTED_FILES);
 * options are regex flags (1 = ignore case). Unknown elements are ignored.
 *
 * Sync: each file of the source folder (walked recursively, names sorted; symlinked folders
 * and profile folders inside the source are not entered) goes to the first profile, in the
 * config's order with Default ones last, whose regex matches its file name (std::regex search);
 * its destination is the profile folder + the file's folder relative to the source + its name.
 * A destination file of the same size is skipped. Every missing destination folder becomes one
 * CreateFolder operation (parents first), every file to copy a Copy operation. With
 * CreateEmptyFolders, an empty source folder is created in the Default profile (else the
 * first). Operation and callback indexes are 0-based.
 *
 * SyncOperation: CreateFolder, DeleteFolder and Delete act on the destination when one is set,
 * else on the source. CreateFolder makes one folder (the parent must exist; an existing folder
 * is fine); DeleteFolder removes an empty folder only; Delete removes a file, never a folder;
 * Copy copies one regular file in 64 KiB chunks into an existing folder (the file's mtime is
 * kept; a failed or aborted copy leaves no partial file). */
#include <cerrno>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <dirent.h>
#include <fcntl.h>
#include <sys/stat.h>
#include <unistd.h>
#include <algorithm>
#include <fstream>
#include <map>
#include <memory>
#include <regex>
#include <set>
#include <sstream>
#include <string>
#include <vector>
#include "u16.h"

#define API extern "C" __attribute__((visibility("default")))

namespace {

enum ErrorId { E_None = 0, E_WrongOrInvalidConfiguration = 1, E_SourceNotExists = 5, E_FileOperationError = 7, E_UserAbort = 8 };
enum Action { A_None = 0, A_CreateFolder = 1, A_DeleteFolder = 2, A_Copy = 3, A_Delete = 4, A_FolderScan = 5 };
enum OpResult { OP_OK = 0, OP_ERROR = 1, OP_USERABORT = 2 };
const int TYPE_DEFAULT = 4;
const char *const TYPE_NAMES[] = { "Images", "Music", "Videos", "Documents", "Default", "MOVE_SELECTED_FILES" };

typedef int (*StartedCb)(int, int, uint32_t, const u16char *, const u16char *);
typedef int (*ProgressCb)(int64_t, int64_t);
typedef int (*FinishedCb)(int, int, uint32_t);

std::string s8(const u16char *s) { char *c = u16_to_utf8(s); std::string r(c); free(c); return r; }
u16char *w(const std::string &s) { return utf8_to_u16(s.c_str()); }

/* ---- URIs and paths ---- */
int hexval(char c) { return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1; }

std::string unescape(const std::string &s)
{
    std::string r;
    for (size_t i = 0; i < s.size(); i++) {
        if (s[i] == '%' && i + 2 < s.size() && hexval(s[i + 1]) >= 0 && hexval(s[i + 2]) >= 0) {
            r += (char)(hexval(s[i + 1]) * 16 + hexval(s[i + 2]));
            i += 2;
        } else r += s[i];
    }
    return r;
}

std::string escape(const std::string &s)
{
    static const char *keep = "/-._~:@!$&'()*+,;=";
    std::string r;
    char buf[4];
    for (unsigned char c : s) {
        if (c < 0x80 && (isalnum(c) || strchr(keep, c))) r += (char)c;
        else { snprintf(buf, sizeof buf, "%%%02X", c); r += buf; }
    }
    return r;
}

/* The native path of a file URI or a plain path; "" for other schemes. */
std::string uri_to_path(const std::string &uri)
{
    size_t colon = uri.find("://");
    if (colon == std::string::npos) return uri;
    std::string scheme = uri.substr(0, colon);
    for (auto &c : scheme) c = (char)tolower((unsigned char)c);
    if (scheme != "file") return "";
    std::string rest = uri.substr(colon + 3);
    size_t slash = rest.find('/');
    rest = slash == std::string::npos ? "/" : rest.substr(slash);   /* skip an authority */
    size_t end = rest.find_first_of("?#");
    if (end != std::string::npos) rest.resize(end);
    return unescape(rest);
}

std::string path_to_uri(std::string path, bool folder)
{
    if (path.empty() || path[0] != '/') path = "/" + path;
    if (folder && path.back() != '/') path += '/';
    return "file://" + escape(path);
}

std::string with_slash(std::string p) { if (!p.empty() && p.back() != '/') p += '/'; return p; }

bool is_dir(const std::string &p) { struct stat st; return stat(p.c_str(), &st) == 0 && S_ISDIR(st.st_mode); }

/* The parent folder ("/a/b/" of "/a/b/c" or "/a/b/c/"); "" for the root. */
std::string parent_of(std::string p)
{
    while (p.size() > 1 && p.back() == '/') p.pop_back();
    size_t s = p.rfind('/');
    return s == std::string::npos || p == "/" ? "" : p.substr(0, s + 1);
}

/* A URI split into folder part and name (a folder's name keeps its '/'). */
std::string name_of(const std::string &uri)
{
    size_t e = uri.size();
    if (e && uri[e - 1] == '/') e--;
    size_t s = uri.rfind('/', e ? e - 1 : 0);
    return s == std::string::npos ? uri : uri.substr(s + 1);
}

/* ---- configuration ---- */
struct Profile {
    int type = TYPE_DEFAULT;
    std::string regex;
    int options = 1;
    std::string folder;   /* URI */
};

struct Config {
    std::string device, source, configUri;
    bool createEmpty = false;
    std::vector<std::unique_ptr<Profile>> profiles;   /* owned; pointers handed out stay valid */
    void copyFrom(const Config &o)
    {
        device = o.device, source = o.source, configUri = o.configUri, createEmpty = o.createEmpty;
        profiles.clear();
        for (auto &p : o.profiles) profiles.emplace_back(new Profile(*p));
    }
};

bool compile(const Profile &p, std::regex &re)
{
    if (p.regex.empty()) return false;
    try {
        re = std::regex(p.regex, (p.options & 1) ? std::regex::ECMAScript | std::regex::icase : std::regex::ECMAScript);
        return true;
    } catch (const std::regex_error &) {
        return false;
    }
}

bool profile_valid(const Profile &p)
{
    std::regex re;
    std::string path = uri_to_path(p.folder);
    return compile(p, re) && p.folder.compare(0, 7, "file://") == 0 && !path.empty() && path[0] == '/' && p.folder.back() == '/';
}

std::string xml_escape(const std::string &s)
{
    std::string r;
    for (char c : s) {
        switch (c) {
        case '&': r += "&amp;"; break;
        case '<': r += "&lt;"; break;
        case '>': r += "&gt;"; break;
        case '"': r += "&quot;"; break;
        default: r += c;
        }
    }
    return r;
}

struct Node {
    std::string name, text;
    std::map<std::string, std::string> attrs;
    std::vector<Node> kids;
    const Node *kid(const char *n) const { for (auto &k : kids) if (k.name == n) return &k; return nullptr; }
    std::string kidText(const char *n) const { const Node *k = kid(n); return k ? k->text : ""; }
};

/* The plainest XML reader: elements, attributes, text, entities, comments, CDATA. */
struct XmlReader {
    const std::string &s;
    size_t p = 0;
    explicit XmlReader(const std::string &src) : s(src) {}
    bool at(const char *t) const { return s.compare(p, strlen(t), t) == 0; }
    void ws() { while (p < s.size() && isspace((unsigned char)s[p])) p++; }
    bool skipTo(const char *t) { size_t e = s.find(t, p); if (e == std::string::npos) return false; p = e + strlen(t); return true; }
    bool misc() /* whitespace, comments, processing instructions, DOCTYPE */
    {
        for (;;) {
            ws();
            if (at("<!--")) { if (!skipTo("-->")) return false; }
            else if (at("<?")) { if (!skipTo("?>")) return false; }
            else if (at("<!")) { if (!skipTo(">")) return false; }
            else return true;
        }
    }
    std::string name()
    {
        size_t b = p;
        while (p < s.size() && (isalnum((unsigned char)s[p]) || strchr("_-.:", s[p]) || (unsigned char)s[p] >= 0x80)) p++;
        return s.substr(b, p - b);
    }
    bool decode(const std::string &in, std::string &out)
    {
        for (size_t i = 0; i < in.size(); i++) {
            if (in[i] != '&') { out += in[i]; continue; }
            size_t e = in.find(';', i);
            if (e == std::string::npos) return false;
            std::string ent = in.substr(i + 1, e - i - 1);
            i = e;
            if (ent == "lt") out += '<';
            else if (ent == "gt") out += '>';
            else if (ent == "amp") out += '&';
            else if (ent == "quot") out += '"';
            else if (ent == "apos") out += '\'';
            else if (ent.size() > 1 && ent[0] == '#') {
                unsigned long c = ent[1] == 'x' ? strtoul(ent.c_str() + 2, nullptr, 16) : strtoul(ent.c_str() + 1, nullptr, 10);
                u16char u[3] = { 0, 0, 0 };
                if (c >= 0x10000) { u[0] = (u16char)(0xD800 + ((c - 0x10000) >> 10)); u[1] = (u16char)(0xDC00 + (c & 0x3FF)); }
                else u[0] = (u16char)c;
                if (!c) return false;
                out += s8(u);
            } else return false;
        }
        return true;
    }
    bool element(Node &n)
    {
        if (!at("<")) return false;
        p++;
        n.name = name();
        if (n.name.empty()) return false;
        for (;;) {
            ws();
            if (at("/>")) { p += 2; return true; }
            if (at(">")) { p++; break; }
            std::string a = name();
            ws();
            if (a.empty() || !at("=")) return false;
            p++;
            ws();
            if (p >= s.size() || (s[p] != '"' && s[p] != '\'')) return false;
            size_t e = s.find(s[p], p + 1);
            if (e == std::string::npos || !decode(s.substr(p + 1, e - p - 1), n.attrs[a])) return false;
            p = e + 1;
        }
        for (;;) {
            if (p >= s.size()) return false;
            if (at("</")) {
                p += 2;
                if (name() != n.name) return false;
                ws();
                if (!at(">")) return false;
                p++;
                return true;
            }
            if (at("<!--")) { if (!skipTo("-->")) return false; }
            else if (at("<![CDATA[")) { size_t b = p + 9; if (!skipTo("]]>")) return false; n.text += s.substr(b, p - 3 - b); }
            else if (at("<?")) { if (!skipTo("?>")) return false; }
            else if (at("<")) { n.kids.emplace_back(); if (!element(n.kids.back())) return false; }
            else { size_t e = s.find('<', p); if (e == std::string::npos) return false; if (!decode(s.substr(p, e - p), n.text)) return false; p = e; }
        }
    }
};

std::string trim(const std::string &t)
{
    size_t b = t.find_first_not_of(" \t\r\n"), e = t.find_last_not_of(" \t\r\n");
    return b == std::string::npos ? "" : t.substr(b, e - b + 1);
}

bool load_config(const std::string &uri, Config &c)
{
    std::string path = uri_to_path(uri);
    if (path.empty()) return false;
    std::ifstream f(path, std::ios::binary);
    if (!f) return false;
    std::stringstream ss;
    ss << f.rdbuf();
    std::string xml = ss.str();
    if (xml.compare(0, 3, "\xEF\xBB\xBF") == 0) xml.erase(0, 3);
    XmlReader r(xml);
    Node root;
    if (!r.misc() || !r.element(root) || !r.misc() || r.p != xml.size()) return false;
    if (root.name != "MediaSyncer") return false;
    auto v = root.attrs.find("version");
    if (v != root.attrs.end() && trim(v->second) != "1") return false;
    Config n;
    n.device = root.kidText("DeviceName");
    n.source = trim(root.kidText("SourceFolderUri"));
    std::string ce = trim(root.kidText("CreateEmptyFolders"));
    n.createEmpty = ce == "true" || ce == "1";
    for (auto &k : root.kids) {
        if (k.name != "Profile") continue;
        std::unique_ptr<Profile> pr(new Profile);
        std::string t = trim(k.attrs["type"]);
        pr->type = -1;
        for (int i = 0; i < 6; i++) if (t == TYPE_NAMES[i]) pr->type = i;
        if (pr->type < 0) return false;
        if (k.attrs.count("options")) pr->options = atoi(k.attrs["options"].c_str());
        pr->regex = k.kidText("AllowedFilesRegEx");
        pr->folder = trim(k.kidText("DestinationFolderUri"));
        n.profiles.push_back(std::move(pr));
    }
    n.configUri = uri.compare(0, 5, "file:") == 0 ? uri : path_to_uri(path, false);
    c = std::move(n);
    return true;
}

bool save_config(Config &c, const std::string &uri)
{
    std::string path = uri_to_path(uri);
    if (path.empty()) return false;
    std::string x = "<MediaSyncer version=\"1\">\n";
    x += "  <DeviceName>" + xml_escape(c.device) + "</DeviceName>\n";
    x += "  <SourceFolderUri>" + xml_escape(c.source) + "</SourceFolderUri>\n";
    x += std::string("  <CreateEmptyFolders>") + (c.createEmpty ? "true" : "false") + "</CreateEmptyFolders>\n";
    for (auto &p : c.profiles) {
        x += std::string("  <Profile type=\"") + (p->type >= 0 && p->type < 6 ? TYPE_NAMES[p->type] : "Default") + "\" options=\"" + std::to_string(p->options) + "\">\n";
        x += "    <AllowedFilesRegEx>" + xml_escape(p->regex) + "</AllowedFilesRegEx>\n";
        x += "    <DestinationFolderUri>" + xml_escape(p->folder) + "</DestinationFolderUri>\n";
        x += "  </Profile>\n";
    }
    x += "</MediaSyncer>\n";
    std::ofstream f(path, std::ios::binary | std::ios::trunc);
    if (!f || !(f << x) || !(f.flush())) return false;
    c.configUri = uri.compare(0, 5, "file:") == 0 ? uri : path_to_uri(path, false);
    return true;
}

/* ---- operations ---- */
struct Op {
    std::string src, dst;   /* URIs */
    int action = A_None;
};
typedef std::vector<std::unique_ptr<Op>> OpList;

struct Progress {
    ProgressCb cb;
    bool operator()(int64_t done, int64_t total) const { return !cb || cb(done, total) != 0; }
};

int copy_file(const std::string &from, const std::string &to, const Progress &progress)
{
    int in = open(from.c_str(), O_RDONLY);
    if (in < 0) return OP_ERROR;
    struct stat st;
    if (fstat(in, &st) != 0 || !S_ISREG(st.st_mode)) { close(in); return OP_ERROR; }
    int out = open(to.c_str(), O_WRONLY | O_CREAT | O_TRUNC, 0666);
    if (out < 0) { close(in); return OP_ERROR; }
    std::vector<char> buf(64 * 1024);
    int64_t done = 0, total = st.st_size;
    int res = progress(0, total) ? OP_OK : OP_USERABORT;
    while (res == OP_OK) {
        ssize_t n = read(in, buf.data(), buf.size());
        if (n < 0 && errno == EINTR) continue;
        if (n < 0) { res = OP_ERROR; break; }
        if (n == 0) break;
        for (ssize_t o = 0; o < n;) {
            ssize_t k = write(out, buf.data() + o, n - o);
            if (k < 0 && errno == EINTR) continue;
            if (k < 0) { res = OP_ERROR; break; }
            o += k;
        }
        if (res != OP_OK) break;
        done += n;
        if (!progress(done, total)) res = OP_USERABORT;
    }
    if (res == OP_OK) {
        struct timespec times[2] = { st.st_atim, st.st_mtim };
        futimens(out, times);
    }
    close(in);
    if (close(out) != 0 && res == OP_OK) res = OP_ERROR;
    if (res != OP_OK) unlink(to.c_str());
    return res;
}

int run_op(const Op &op, const Progress &progress)
{
    std::string target = uri_to_path(op.dst.empty() ? op.src : op.dst);
    switch (op.action) {
    case A_None:
        return OP_OK;
    case A_CreateFolder:
        if (target.empty()) return OP_ERROR;
        return mkdir(target.c_str(), 0777) == 0 || (errno == EEXIST && is_dir(target)) ? OP_OK : OP_ERROR;
    case A_DeleteFolder:
        return !target.empty() && rmdir(target.c_str()) == 0 ? OP_OK : OP_ERROR;
    case A_Delete:
        return !target.empty() && unlink(target.c_str()) == 0 ? OP_OK : OP_ERROR;
    case A_Copy: {
        std::string from = uri_to_path(op.src), to = uri_to_path(op.dst);
        if (from.empty() || to.empty()) return OP_ERROR;
        return copy_file(from, to, progress);
    }
    }
    return OP_ERROR;
}

struct Cursor {
    std::shared_ptr<OpList> ops;   /* keeps the list of the scan it was made for alive */
    long pos = -1;
};

/* ---- syncer ---- */
struct Syncer {
    Config cfg;
    bool loaded = false;
    std::shared_ptr<OpList> ops = std::make_shared<OpList>();
    int lastError = E_None;

    int fail(int e) { lastError = e; return e; }
    bool configValid() const
    {
        if (!loaded || cfg.profiles.empty() || cfg.source.empty()) return false;
        for (auto &p : cfg.profiles) if (!profile_valid(*p)) return false;
        return true;
    }
};

/* Sorted regular files (also through symlinks) with sizes, and real sub-folders (symlinked
 * folders are not entered); entries counts everything in the folder. */
bool list_dir(const std::string &dir, std::vector<std::string> &files, std::vector<std::string> &dirs, std::vector<int64_t> *sizes, size_t *entries = nullptr)
{
    DIR *d = opendir(dir.c_str());
    if (!d) return false;
    std::vector<std::pair<std::string, int64_t>> fl;
    while (struct dirent *e = readdir(d)) {
        std::string n = e->d_name;
        if (n == "." || n == "..") continue;
        if (entries) ++*entries;
        struct stat st;
        if (lstat((dir + n).c_str(), &st) != 0) continue;
        if (S_ISDIR(st.st_mode)) dirs.push_back(n);
        else if (S_ISREG(st.st_mode) || (S_ISLNK(st.st_mode) && stat((dir + n).c_str(), &st) == 0 && S_ISREG(st.st_mode)))
            fl.emplace_back(n, (int64_t)st.st_size);
    }
    closedir(d);
    std::sort(dirs.begin(), dirs.end());
    std::sort(fl.begin(), fl.end());
    for (auto &f : fl) { files.push_back(f.first); if (sizes) sizes->push_back(f.second); }
    return true;
}

void collect_folders(const std::string &root, const std::string &rel, const std::set<std::string> &skip, std::vector<std::string> &out)
{
    out.push_back(rel);
    std::vector<std::string> files, dirs;
    list_dir(root + rel, files, dirs, nullptr);
    for (auto &d : dirs)
        if (!skip.count(root + rel + d + "/")) collect_folders(root, rel + d + "/", skip, out);
}

int scan(Syncer &s, bool abortOnError, StartedCb started, FinishedCb finished)
{
    s.ops = std::make_shared<OpList>();
    if (!s.configValid()) return s.fail(E_WrongOrInvalidConfiguration);
    std::string root = with_slash(uri_to_path(s.cfg.source));
    if (root.empty() || !is_dir(root)) return s.fail(E_SourceNotExists);

    struct P { std::regex re; std::string folder; bool isDefault; };
    std::vector<P> profs;
    for (int pass = 0; pass < 2; pass++)   /* Default profiles last */
        for (auto &p : s.cfg.profiles)
            if ((p->type == TYPE_DEFAULT) == (pass == 1)) { profs.push_back(P{ std::regex(), with_slash(uri_to_path(p->folder)), pass == 1 }); compile(*p, profs.back().re); }
    std::set<std::string> skip;
    for (auto &p : profs) skip.insert(p.folder);

    std::vector<std::string> folders;
    collect_folders(root, "", skip, folders);
    auto list = std::make_shared<OpList>();
    std::set<std::string> planned;
    auto plan_folder = [&](const std::string &dest, const std::string &srcUri) {
        std::vector<std::string> chain;
        for (std::string cur = dest; !cur.empty() && !planned.count(cur) && !is_dir(cur); cur = parent_of(cur)) chain.push_back(cur);
        for (auto it = chain.rbegin(); it != chain.rend(); ++it) {
            planned.insert(*it);
            list->emplace_back(new Op{ srcUri, path_to_uri(*it, true), A_CreateFolder });
        }
    };

    int n = (int)folders.size();
    bool anyError = false;
    for (int i = 0; i < n; i++) {
        const std::string &rel = folders[i];
        std::string folderUri = path_to_uri(root + rel, true);
        if (started) {
            u16char *a = w(folderUri), *b = w("");
            int go = started(i, n, A_FolderScan, a, b);
            free(a), free(b);
            if (!go) return s.fail(E_UserAbort);
        }
        std::vector<std::string> files, dirs;
        std::vector<int64_t> sizes;
        size_t entries = 0;
        bool ok = list_dir(root + rel, files, dirs, &sizes, &entries);
        for (size_t f = 0; ok && f < files.size(); f++) {
            for (auto &p : profs) {
                if (!std::regex_search(files[f], p.re)) continue;
                std::string destFolder = p.folder + rel, dest = destFolder + files[f];
                struct stat st;
                if (stat(dest.c_str(), &st) == 0 && S_ISREG(st.st_mode) && (int64_t)st.st_size == sizes[f]) break;
                plan_folder(destFolder, folderUri);
                list->emplace_back(new Op{ path_to_uri(root + rel + files[f], false), path_to_uri(dest, false), A_Copy });
                break;
            }
        }
        if (ok && s.cfg.createEmpty && entries == 0 && !rel.empty())
            plan_folder((profs.back().isDefault ? profs.back() : profs.front()).folder + rel, folderUri);
        if (!ok) anyError = true;
        if (finished && !finished(i, n, ok ? E_None : E_FileOperationError)) return s.fail(E_UserAbort);
        if (!ok && abortOnError) return s.fail(E_FileOperationError);
    }
    s.ops = list;
    return s.fail(anyError ? E_FileOperationError : E_None);
}

int execute(Syncer &s, bool abortOnError, StartedCb started, ProgressCb progress, FinishedCb finished)
{
    if (!s.configValid()) return s.fail(E_WrongOrInvalidConfiguration);
    std::shared_ptr<OpList> list = s.ops;
    int n = (int)list->size();
    bool anyError = false;
    for (int i = 0; i < n; i++) {
        const Op &op = *(*list)[i];
        if (started) {
            u16char *a = w(op.src), *b = w(op.dst);
            int go = started(i, n, (uint32_t)op.action, a, b);
            free(a), free(b);
            if (!go) return s.fail(E_UserAbort);
        }
        int r = run_op(op, Progress{ progress });
        if (r == OP_USERABORT) return s.fail(E_UserAbort);
        int err = r == OP_OK ? E_None : E_FileOperationError;
        if (finished && !finished(i, n, err)) return s.fail(E_UserAbort);
        if (err != E_None) {
            anyError = true;
            if (abortOnError) return s.fail(E_FileOperationError);
        }
    }
    return s.fail(anyError ? E_FileOperationError : E_None);
}

uint32_t fnv1a(const std::string &s)
{
    uint32_t h = 2166136261u;
    for (unsigned char c : s) h = (h ^ c) * 16777619u;
    return h;
}

std::string strip_slash(std::string p) { while (p.size() > 1 && p.back() == '/') p.pop_back(); return p; }

} // namespace

/* ---- App ---- */
API int MEDIASYNC_App_InitStartup() { return 0; }
API int MEDIASYNC_App_ShutDown() { return 0; }
API void MEDIASYNC_App_SetMainWindowHandle(void *) {}
/* The product's trial check: it stays in force and refuses, always. */
API int MEDIASYNC_App_OnWindowShown(void *) { return 0; }
API void MEDIASYNC_App_AddProxyLogManager(void *) {}
API void MEDIASYNC_App_Init_Crashhandler(const u16char *, const u16char *, const u16char *) {}
API int MEDIASYNC_App_InitGui(const u16char *, const u16char *, const u16char *, int, const u16char *, const u16char *) { return 0; }

API void MEDIASYNC_freeWideString(u16char *s) { free(s); }

/* ---- SyncDestinationConfiguration ---- */
API void *MEDIASYNC_SyncDestinationConfiguration_createInstance(const u16char *regex, const u16char *folderUri, int type)
{
    std::unique_ptr<Profile> p(new Profile);
    p->regex = s8(regex);
    p->folder = s8(folderUri);
    p->type = type;
    std::regex re;
    if (!p->regex.empty() && !compile(*p, re)) return nullptr;   /* refused: does not compile */
    return p.release();
}
API int MEDIASYNC_SyncDestinationConfiguration_getType(void *p) { return p ? ((Profile *)p)->type : -1; }
API u16char *MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegEx(void *p) { return p ? w(((Profile *)p)->regex) : nullptr; }
API int MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegExOptions(void *p) { return p ? ((Profile *)p)->options : 0; }
API u16char *MEDIASYNC_SyncDestinationConfiguration_getDestinationFolderUri(void *p, const u16char *relative)
{
    if (!p) return nullptr;
    std::string uri = ((Profile *)p)->folder, rel = s8(relative);
    while (!rel.empty() && rel[0] == '/') rel.erase(0, 1);
    if (!rel.empty()) uri = with_slash(with_slash(uri) + escape(rel));
    return w(uri);
}
API int MEDIASYNC_SyncDestinationConfiguration_isValid(void *p) { return p && profile_valid(*(Profile *)p); }

/* ---- SyncConfiguration ---- */
API void *MEDIASYNC_SyncConfiguration_createInstance() { return new Config; }
API void *MEDIASYNC_SyncConfiguration_createInstance1(const u16char *uri)
{
    Config *c = new Config;
    load_config(s8(uri), *c);   /* unreadable: stays empty, without ConfigurationUri */
    return c;
}
API u16char *MEDIASYNC_SyncConfiguration_getDeviceName(void *c) { return c ? w(((Config *)c)->device) : nullptr; }
API void MEDIASYNC_SyncConfiguration_setDeviceName(void *c, const u16char *s) { if (c) ((Config *)c)->device = s8(s); }
API u16char *MEDIASYNC_SyncConfiguration_getSourceFolderUri(void *c) { return c ? w(((Config *)c)->source) : nullptr; }
API void MEDIASYNC_SyncConfiguration_setSourceFolderUri(void *c, const u16char *s) { if (c) ((Config *)c)->source = s8(s); }
API u16char *MEDIASYNC_SyncConfiguration_getConfigurationUri(void *c) { return c ? w(((Config *)c)->configUri) : nullptr; }
API int MEDIASYNC_SyncConfiguration_getDoCreateEmptyFolders(void *c) { return c && ((Config *)c)->createEmpty; }
API void MEDIASYNC_SyncConfiguration_setDoCreateEmptyFolders(void *c, int b) { if (c) ((Config *)c)->createEmpty = b != 0; }
API void MEDIASYNC_SyncConfiguration_addSyncDestinationProfile(void *c, void *p)
{
    if (c && p) ((Config *)c)->profiles.emplace_back(new Profile(*(Profile *)p));
}
API int MEDIASYNC_SyncConfiguration_getSyncDestinationProfilesCount(void *c) { return c ? (int)((Config *)c)->profiles.size() : 0; }
API void *MEDIASYNC_SyncConfiguration_getSyncDestinationProfile(void *c, int i)
{
    if (!c || i < 0 || i >= (int)((Config *)c)->profiles.size()) return nullptr;
    return ((Config *)c)->profiles[i].get();
}
API int MEDIASYNC_SyncConfiguration_save(void *c, const u16char *uri) { return c && save_config(*(Config *)c, s8(uri)); }

/* ---- SyncOperation ---- */
API void *MEDIASYNC_SyncOperation_createInstance(const u16char *src, int action) { return new Op{ s8(src), "", action }; }
API void *MEDIASYNC_SyncOperation_createInstance2(const u16char *src, const u16char *dst, int action) { return new Op{ s8(src), s8(dst), action }; }
API int MEDIASYNC_SyncOperation_run(void *op, ProgressCb cb) { return op ? run_op(*(Op *)op, Progress{ cb }) : OP_ERROR; }
API u16char *MEDIASYNC_SyncOperation_getSourceUri(void *op) { return op ? w(((Op *)op)->src) : nullptr; }
API void MEDIASYNC_SyncOperation_setSourceUri(void *op, const u16char *s) { if (op) ((Op *)op)->src = s8(s); }
API void MEDIASYNC_SyncOperation_changeSourceFolder(void *op, const u16char *f) { if (op) ((Op *)op)->src = with_slash(s8(f)) + name_of(((Op *)op)->src); }
API u16char *MEDIASYNC_SyncOperation_getDestinationUri(void *op) { return op ? w(((Op *)op)->dst) : nullptr; }
API void MEDIASYNC_SyncOperation_setDestinationUri(void *op, const u16char *s) { if (op) ((Op *)op)->dst = s8(s); }
API void MEDIASYNC_SyncOperation_changeDestinationFolder(void *op, const u16char *f) { if (op) ((Op *)op)->dst = with_slash(s8(f)) + name_of(((Op *)op)->dst); }
API int MEDIASYNC_SyncOperation_getAction(void *op) { return op ? ((Op *)op)->action : A_None; }
API void MEDIASYNC_SyncOperation_setAction(void *op, int a) { if (op) ((Op *)op)->action = a; }

/* ---- Syncer ---- */
API void *MEDIASYNC_Syncer_createInstance(const u16char *configUri)
{
    Syncer *s = new Syncer;
    s->loaded = load_config(s8(configUri), s->cfg);
    return s;
}
API void *MEDIASYNC_Syncer_createInstance1(void *config)
{
    Syncer *s = new Syncer;
    if (config) { s->cfg.copyFrom(*(Config *)config); s->loaded = true; }
    return s;
}
API int MEDIASYNC_Syncer_scan(void *s, int abortOnError, StartedCb started, ProgressCb, FinishedCb finished)
{
    return s ? scan(*(Syncer *)s, abortOnError != 0, started, finished) : E_WrongOrInvalidConfiguration;
}
API int MEDIASYNC_Syncer_executeSyncOperations(void *s, int abortOnError, StartedCb started, ProgressCb progress, FinishedCb finished)
{
    return s ? execute(*(Syncer *)s, abortOnError != 0, started, progress, finished) : E_WrongOrInvalidConfiguration;
}
API void *MEDIASYNC_Syncer_getSyncOperationListCursor(void *s) { return s ? new Cursor{ ((Syncer *)s)->ops, -1 } : nullptr; }
API int MEDIASYNC_Syncer_getLastErrorId(void *s) { return s ? ((Syncer *)s)->lastError : E_WrongOrInvalidConfiguration; }

/* ---- SyncOperationCursor ---- */
API int MEDIASYNC_SyncOperationCursor_next(void *c)
{
    if (!c) return 0;
    Cursor &k = *(Cursor *)c;
    if (k.pos < (long)k.ops->size()) k.pos++;
    return k.pos < (long)k.ops->size();
}
API void MEDIASYNC_SyncOperationCursor_rewind(void *c) { if (c) ((Cursor *)c)->pos = -1; }
API void *MEDIASYNC_SyncOperationCursor_getCurrent(void *c)
{
    if (!c) return nullptr;
    Cursor &k = *(Cursor *)c;
    return k.pos >= 0 && k.pos < (long)k.ops->size() ? (*k.ops)[k.pos].get() : nullptr;
}
API int MEDIASYNC_SyncOperationCursor_getSize(void *c) { return c ? (int)((Cursor *)c)->ops->size() : 0; }
API void *MEDIASYNC_SyncOperationCursor_getAt(void *c, int i)
{
    if (!c || i < 0 || i >= (int)((Cursor *)c)->ops->size()) return nullptr;
    return (*((Cursor *)c)->ops)[i].get();
}

/* ---- SyncMedia: the device is a plain stand-in, described by the folder it is given ---- */
API void MEDIASYNC_SyncMedia_registerOptionalSyncFileSystems() {}
API void MEDIASYNC_SyncMedia_cleanupAllGlobalInstances() {}
/* The folder's name (its last path segment); "" for the root. */
API u16char *MEDIASYNC_SyncMedia_getLabel(const u16char *uri)
{
    std::string p = strip_slash(uri_to_path(s8(uri)));
    size_t s = p.rfind('/');
    return w(s == std::string::npos ? p : p.substr(s + 1));
}
/* Hex of the file system's device id and of a hash of the folder's path, then the appendix. */
API u16char *MEDIASYNC_SyncMedia_getSerialNumber(const u16char *uri, const u16char *appendix)
{
    std::string p = strip_slash(uri_to_path(s8(uri)));
    struct stat st;
    uint64_t dev = stat(p.empty() ? "/" : p.c_str(), &st) == 0 ? (uint64_t)st.st_dev : 0;
    char buf[32];
    snprintf(buf, sizeof buf, "%08X%08X", (unsigned)(dev ^ (dev >> 32)), fnv1a(p));
    return w(buf + s8(appendix));
}
