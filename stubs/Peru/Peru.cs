// Stand-in for the maker's runtime library Peru, which can't be had: only the members the product
// calls, written from those callers. Uri and path work is real (file URIs of native paths, folders
// ending in '/', %-escaping); the host's shell icons and device file systems are plain stand-ins.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using IntPtr = System.IntPtr;

namespace Peru
{
    /// <summary>Managed handle around a native object pointer; == compares by Equals.</summary>
    public class BaseObject
    {
        protected IntPtr instance;

        public BaseObject(IntPtr instance)
        {
            this.instance = instance;
        }

        public IntPtr Instance
        {
            get { return instance; }
        }

        public override bool Equals(object obj)
        {
            return obj is BaseObject other && other.instance == instance;
        }

        public override int GetHashCode()
        {
            return instance.GetHashCode();
        }

        public static bool operator ==(BaseObject a, BaseObject b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(BaseObject a, BaseObject b)
        {
            return !(a == b);
        }
    }

    /// <summary>
    /// A URI as text: scheme ":" ["//" authority] path ["?" query] ["#" fragment]. Path is the
    /// unescaped path, EscapedPath the path as written; a folder's path ends in '/'.
    /// </summary>
    public class Uri : BaseObject
    {
        private readonly string m_sUri;

        public Uri(string sUri)
            : base(IntPtr.Zero)
        {
            m_sUri = sUri ?? "";
        }

        public override string ToString()
        {
            return m_sUri;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other.m_sUri == m_sUri;
        }

        public override int GetHashCode()
        {
            return m_sUri.GetHashCode();
        }

        public string Scheme
        {
            get
            {
                int colon = m_sUri.IndexOf(':');
                // one letter before the colon is a drive letter, not a scheme
                if (colon < 2 || !char.IsLetter(m_sUri[0]) || !m_sUri.Take(colon).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.'))
                    return "";
                return m_sUri.Substring(0, colon).ToLowerInvariant();
            }
        }

        // authority and path, without scheme, query and fragment
        private string Hierarchy
        {
            get
            {
                string s = m_sUri.Substring(Scheme.Length > 0 ? Scheme.Length + 1 : 0);
                int end = s.IndexOfAny(new[] { '?', '#' });
                return end >= 0 ? s.Substring(0, end) : s;
            }
        }

        private string Authority
        {
            get
            {
                string s = Hierarchy;
                if (!s.StartsWith("//"))
                    return "";
                int slash = s.IndexOf('/', 2);
                return slash < 0 ? s : s.Substring(0, slash);
            }
        }

        public string EscapedPath
        {
            get { return Hierarchy.Substring(Authority.Length); }
        }

        public string Path
        {
            get { return Unescape(EscapedPath); }
        }

        public bool IsEmpty
        {
            get { return m_sUri.Length == 0; }
        }

        public bool IsRelative
        {
            get { return Scheme.Length == 0; }
        }

        public bool IsFolder
        {
            get { return EscapedPath.EndsWith("/"); }
        }

        public bool IsRoot
        {
            get
            {
                string path = EscapedPath.TrimEnd('/');
                // "/" or a drive root such as "/C:"
                return path.Length == 0 || (path.Length == 3 && path[0] == '/' && path[2] == ':');
            }
        }

        public bool HasParentFolder
        {
            get { return !IsEmpty && !IsRoot && EscapedPath.TrimEnd('/').LastIndexOf('/') >= 0; }
        }

        public Uri ParentFolderURI
        {
            get
            {
                if (!HasParentFolder)
                    return null;
                string path = EscapedPath.TrimEnd('/');
                path = path.Substring(0, path.LastIndexOf('/') + 1);
                string prefix = Scheme.Length > 0 ? Scheme + ":" : "";
                return new Uri(prefix + Authority + path);
            }
        }

        internal static string Unescape(string s)
        {
            if (s.IndexOf('%') < 0)
                return s;
            var bytes = new global::System.Collections.Generic.List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(global::System.Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(s[i].ToString()));
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        internal static string Escape(string s)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 0x80 && (char.IsLetterOrDigit(c) || "/-._~:@!$&'()*+,;=".IndexOf(c) >= 0))
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        private static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }
    }

    /// <summary>Conversion between native paths and file URIs.</summary>
    public static class Pathes
    {
        /// <summary>The native path of a file URI (fragment and query left out); null for other schemes.</summary>
        public static string UriToNativePath(Uri uri)
        {
            if (uri == null || uri.Scheme != "file")
                return null;
            string path = uri.Path;
            // "/C:/x" is the Windows drive path "C:/x"
            if (path.Length >= 3 && path[0] == '/' && path[2] == ':')
                path = path.Substring(1);
            return path;
        }

        /// <summary>A file URI for a native path; an existing folder's URI ends in '/'.</summary>
        public static Uri NativePathToUri(string sNativePath)
        {
            if (string.IsNullOrEmpty(sNativePath))
                return null;
            string path = sNativePath.Replace('\\', '/');
            if (!path.EndsWith("/") && Directory.Exists(sNativePath))
                path += "/";
            if (!path.StartsWith("/"))
                path = "/" + path;
            return new Uri("file://" + Uri.Escape(path));
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return uri == null ? null : uri.ParentFolderURI;
        }
    }

    /// <summary>File-system helpers of the runtime.</summary>
    public static class System
    {
        public static Uri GetMainExecutableFile()
        {
            Assembly main = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return Pathes.NativePathToUri(main.Location);
        }

        public static bool FileExists(Uri uri)
        {
            string path = Pathes.UriToNativePath(uri);
            return path != null && File.Exists(path);
        }

        public static bool FolderExists(Uri uri)
        {
            string path = Pathes.UriToNativePath(uri);
            return path != null && Directory.Exists(path);
        }

        public static bool DeleteFile(Uri uri)
        {
            if (!FileExists(uri))
                return false;
            File.Delete(Pathes.UriToNativePath(uri));
            return true;
        }

        /// <summary>
        /// Replaces the characters a Windows path can't hold with sReplacement; path separators
        /// are kept unless bIsFileName.
        /// </summary>
        public static string FixInvalidCharsInPath(string sPath, string sReplacement, bool bIsFileName)
        {
            var sb = new StringBuilder();
            foreach (char c in sPath)
            {
                bool invalid = c < 32 || "<>:\"|?*".IndexOf(c) >= 0 || (bIsFileName && (c == '/' || c == '\\'));
                if (invalid)
                    sb.Append(sReplacement);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public static class Debug
    {
        public static void OutputDebugString(string sText)
        {
            global::System.Diagnostics.Debug.Write(sText);
        }
    }

    /// <summary>A file or folder as the file systems see it.</summary>
    public class FileObject
    {
        private readonly Uri m_uri;

        public FileObject(Uri uri)
        {
            m_uri = uri;
        }

        /// <summary>The host shell's icon for the object; the stand-in gives the object itself.</summary>
        public Uri GetIconURI(bool bOpenFolderIcon)
        {
            return m_uri;
        }
    }

    public static class FileSystemManager
    {
        public static FileObject GetFileObject(Uri uri)
        {
            return new FileObject(uri);
        }

        public static bool FileExists(Uri uri)
        {
            return System.FileExists(uri);
        }

        public static bool FolderExists(Uri uri)
        {
            return System.FolderExists(uri);
        }
    }

    /// <summary>
    /// An icon image as 32-bit BGRA pixels. Plain stand-in for the host shell's icons: every
    /// existing file or folder gets the same blank 16x16 image.
    /// </summary>
    public class PeruImageObject
    {
        private const int Size = 16;
        private IntPtr m_buffer;

        public static PeruImageObject LoadIcon(Uri iconUri)
        {
            if (!System.FileExists(iconUri) && !System.FolderExists(iconUri))
                return null;
            return new PeruImageObject { m_buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(Size * Size * 4) };
        }

        ~PeruImageObject()
        {
            global::System.Runtime.InteropServices.Marshal.FreeHGlobal(m_buffer);
        }

        public int GetWidth() { return Size; }
        public int GetHeight() { return Size; }
        public int GetStride() { return Size * 4; }
        public IntPtr GetBuffer() { return m_buffer; }
    }

    public static class LogManager
    {
        /// <summary>The runtime's native log manager; the stand-in has none.</summary>
        public static IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return IntPtr.Zero;
        }
    }

    public class AllocationTracker
    {
        public static readonly AllocationTracker Instance = new AllocationTracker();

        public void Init()
        {
        }
    }

    public static class Utils
    {
        public static void CleanupGlobalInstances()
        {
        }
    }
}

namespace Peru.FileSystems
{
    /// <summary>Portable-device file system of the Windows host: plain stand-in, nothing to register.</summary>
    public static class FileSystemWmdWin32
    {
        public static void RegisterToFileSystemManager()
        {
        }
    }

    /// <summary>Imaging-device file system of the Windows host: plain stand-in, never available.</summary>
    public static class FileSystemImagingWin32
    {
        public static bool IsAvailable()
        {
            return false;
        }

        public static void RegisterToFileSystemManager(bool bPreferred)
        {
        }
    }

    /// <summary>The Windows shell's file system; the stand-in knows file URIs only.</summary>
    public class FileSystemWin32
    {
        public Peru.Uri ToFileUri(Peru.Uri uri)
        {
            return uri != null && uri.Scheme == "file" ? uri : null;
        }
    }
}
