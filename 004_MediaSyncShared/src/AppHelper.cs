/*
 * Static helpers used across the app, and init must run first. It stores the main registry key,
 * lets RegistryManager migrate stored data, loads the language files, applies the saved or system
 * language and keeps the argument list. Paths and Peru URIs are converted in both directions, file
 * sizes are formatted, and Peru icons become frozen WPF bitmaps. Messages go to windows whose
 * titles match exactly, found through the window walk in WindowsSystemInterop; that is how the
 * tray app is asked for its version features. The argument accessors all forward to the list held
 * in AppArguments.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorbeLix;
using LangID2.Interop;
using Microsoft.Win32;
using Peru;
using MediaSync.Shared;
using MediaSync.Shared.Types;


namespace MediaSync.Shared
{
    public static class AppHelper
    {
        // window for tray app
        public const string TRAY_APP_HIDDEN_WINDOW_TITLE = "MediaSyncTrayMain";

        /// <summary>
        /// Divisor for each unit step in GetHumanReadableFileSize, so a kilobyte here is 1024
        /// bytes.
        /// </summary>
        private const int BYTES_IN_KBYTE = 1024;


        #region public interface and properties

        /// <summary>
        /// The key is stored before RegistryManager is called because its addresses are built from
        /// MainAppWindowsRegistryKey. The format migration runs before the language setup, which
        /// reads langID from the registry. The argument list is stored last and may be null; in
        /// that case every getAppArgument and setAppArgument call fails on the null list.
        /// </summary>
        public static void init(string sMainAppWindowsRegistryKey, AppArgumentList argumentListInstance = null)
        {
            MainAppWindowsRegistryKey = sMainAppWindowsRegistryKey;
            RegistryManager.CheckAndUpdateRegistryFormat();
            initMediaSyncLanguage();

            AppArguments = argumentListInstance;
        }

        /// <summary>
        /// Subkey path below HKEY_CURRENT_USER; RegistryManager reads it when it builds its value
        /// addresses.
        /// </summary>
        public static string MainAppWindowsRegistryKey { get; set; }



        // The application path
        static private string m_sApplicationPath;
        static public string ApplicationPath
        {
            get
            {
                // Computed on first use from the folder that holds the executing assembly, then
                // cached; a null or empty cache triggers the lookup again.
                if (m_sApplicationPath == null || m_sApplicationPath.Length <= 0)
                {
                    // set local app path here
                    m_sApplicationPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
                }
                return m_sApplicationPath;
            }
        }


        /// <summary>
        /// Fallback device for RegistryManager.DeviceData calls made without a device ID. If this
        /// is null or has an empty ID, those calls get no address: reads return their defaults and
        /// writes are skipped.
        /// </summary>
        public static DeviceBaseInformation CurrentDevice { get; set; }


        /// <summary>
        /// Builds LocalApplicationData\company\product\ with a trailing backslash, so callers can
        /// append file names directly. By default the folder is created when missing; passing false
        /// returns the path without touching the disk.
        /// </summary>
        static public string getAppDataPath(string sCompanyName, string sProductName, bool ensureFolderExists = true)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" +
                sCompanyName + "\\" + sProductName + "\\";

            if (ensureFolderExists && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }


        // uri to path (removes fragments if bRemoveFragment is true-
        static public string uriToPath(Peru.Uri uri, bool bRemoveFragment, bool bRemoveScheme = true)
        {
            // A null URI gives an empty string. Otherwise the result starts as the URI text and is
            // replaced by Peru's native path when that conversion gives a non-empty value. It then
            // optionally loses its scheme and fragment, and finally the escaped path is swapped
            // for the unescaped one.
            if (uri == null)
                return "";

            string result = uri.ToString();

            // try to get it from Peru
            string sNativePath;
            // Conversion errors are swallowed, so the URI text stays as the fallback.
            try
            {
                sNativePath = Peru.Pathes.UriToNativePath(uri);
                if (sNativePath != null && sNativePath.Length > 0)
                {
                    result = sNativePath;
                }
            }
            catch (System.Exception)
            {
            }

            // simply remove scheme
            if (bRemoveScheme)
            {
                result = Regex.Replace(result, @"^[a-z][a-z0-9+\-\.]+:", "", RegexOptions.IgnoreCase);

                if (result.StartsWith("///"))
                {
                    result = result.Substring(2);
                }
            }

            // Only the last # counts as the start of the fragment, so an earlier # stays in the
            // path; for example, /a#b#c becomes /a#b.
            int indexOfFragment = result.LastIndexOf("#");
            if (bRemoveFragment && indexOfFragment >= 0)
            {
                result = result.Remove(indexOfFragment);
            }

            // unescape path
            result = result.Replace(uri.EscapedPath, uri.Path);

            return result;
        }


        // path to Uri
        static public Peru.Uri pathToUri(string sUriPath, string sFallbackScheme = null, string sAdditionalFragment = null)
        {
            // Null or empty input yields null rather than a URI.
            if (sUriPath == null || sUriPath.Length < 1)
                return null;

            // clean fragment
            if (sAdditionalFragment != null)
            {
                // Leading # and spaces are dropped before a single # is added, so a fragment of "#
                // 3" on /a gives /a#3. An empty remainder adds nothing.
                sAdditionalFragment = sAdditionalFragment.TrimStart('#', ' ');
                if (sAdditionalFragment.Length > 0)
                {
                    sUriPath = sUriPath + "#" + sAdditionalFragment;
                }
            }

            // if it already is an URI, simply return it
            if (Regex.IsMatch(sUriPath, @"^[a-z][a-z0-9+\-\.]+:/", RegexOptions.IgnoreCase))
                return new Peru.Uri(sUriPath);

            // build a file uri if fallback scheme was supplied
            if (sFallbackScheme != null && sFallbackScheme.Length > 0)
            {
                try
                {
                    // build URI path
                    if (!sFallbackScheme.EndsWith(":"))
                        sFallbackScheme += ":";
                    sUriPath = sFallbackScheme + "/" + sUriPath;

                    // remove any excess slashes
                    sUriPath = Regex.Replace(sUriPath, sFallbackScheme + @"/+", sFallbackScheme + "///");

                    // construct uri
                    return new Peru.Uri(sUriPath);
                }
                catch (System.Exception)
                {
                    // fall through
                }
            }

            // Reached when no fallback scheme was given or the fallback URI failed; Peru then
            // converts the plain path itself.
            return Pathes.NativePathToUri(sUriPath);
        }


        // switch language GER <--> ENG
        public static void ToggleLanguage()
        {
            // Switch language back and forth between German or English.
            
            if (RegistryManager.GetLanguageID("en-us").ToLower() == "en-us")
            {
                // Switch to German.
                EvmeNexManager.CurrentLanguage = new LanguageID("de-de");
            }
            else
            {
                // Switch to English.
                EvmeNexManager.CurrentLanguage = new LanguageID("en-us");
            }

            // Store the new language setting in the registry.
            RegistryManager.SetLanguageID();
        }


        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the TB step is reached, formats it with
        /// the requested decimals and trims trailing zeros. For example, 1536 bytes at precision 2
        /// gives 1.5, formatted as 1.50, returned as "1.5 KB"; 2048 gives "2 KB". Negative sizes
        /// never enter the loop and stay in Bytes.
        /// </summary>
        static public string GetHumanReadableFileSize(long nFileSizeInBytes, int nPrecision = 2)
        {
            double dfFileSizeConverted = nFileSizeInBytes;
            int nScale = 0;
            string[] sEndings = { "Bytes", "KB", "MB", "GB", "TB" };

            while (nScale < sEndings.Length - 1 && dfFileSizeConverted >= BYTES_IN_KBYTE)
            {
                dfFileSizeConverted /= BYTES_IN_KBYTE;
                nScale++;
            }

            // A negative precision is clamped so the format string stays F0 or higher.
            if (nPrecision < 0)
                nPrecision = 0;

            string sFileSizeConverted = dfFileSizeConverted.ToString("F" + nPrecision);
            // The separator comes from the current culture because ToString above formats with it
            // too, so the trim also works where the separator is a comma.
            string sDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Zeros are trimmed only when a separator is present; otherwise a whole number such as
            // 500 at precision 0 would lose digits and become 5.
            if (sFileSizeConverted.Contains(sDecimalSeparator))
            {
                while (sFileSizeConverted.EndsWith("0"))
                {
                    sFileSizeConverted = sFileSizeConverted.Substring(0, sFileSizeConverted.Length - 1);
                }

                if (sFileSizeConverted.EndsWith(sDecimalSeparator))
                    sFileSizeConverted = sFileSizeConverted.Substring(0, sFileSizeConverted.Length - sDecimalSeparator.Length);
            }

            return sFileSizeConverted + " " + sEndings[nScale];
        }


        // load icon for file or folder based on file type or app binary registration
        // NOTE: Registration based icons are only supported on Windows at the moment
        static public BitmapSource LoadPeruIconForFileOrFolder(Peru.Uri uri, bool bReturnTransparentIconOnError = true, bool bGetOpenFolderIcon = false)
        {
            // Stays null when the file lookup or the icon load throws, or when the icon cannot be
            // converted.
            BitmapSource frozenIcon = null;

            try
            {
                FileObject fileObject = FileSystemManager.GetFileObject(uri);
                frozenIcon = LoadFileObjectIcon(fileObject.GetIconURI(bGetOpenFolderIcon), true);
            }
            catch (System.Exception)
            {
                // ignore exception
            }

            // The fallback is a 2x2 one-bit indexed bitmap whose palette holds only Transparent.
            // The zeroed bytes select palette entry 0, so every pixel is transparent, and a stride
            // of 1 byte covers the two one-bit pixels in each row. Freezing makes the bitmap
            // read-only and usable from other threads.
            if (frozenIcon == null && bReturnTransparentIconOnError)
            {
                const int nWidth = 2, nHeight = 2, nByteCount = nWidth * nHeight;
                const double dfDpiX = 96d, dfDpiY = 96d;
                PixelFormat pixelFormat = System.Windows.Media.PixelFormats.Indexed1;

                List<System.Windows.Media.Color> colors = new List<System.Windows.Media.Color> { System.Windows.Media.Colors.Transparent };
                BitmapPalette myPalette = new System.Windows.Media.Imaging.BitmapPalette(colors);

                // This creates the empty bitmap
                Byte[] bytes = new Byte[nByteCount];
                frozenIcon = System.Windows.Media.Imaging.BitmapSource.Create(nWidth, nHeight, dfDpiX, dfDpiY, pixelFormat, myPalette, bytes, 1);
                if (frozenIcon != null && frozenIcon.CanFreeze)
                    frozenIcon.Freeze();
            }

            return frozenIcon;
        }


        /// <summary>
        /// Returns null when Peru loads no icon, when width or height is 0, or when the stride is
        /// below 1. Otherwise stride times height bytes of the Peru buffer are copied into a new 96
        /// DPI Bgra32 bitmap, which is frozen unless the caller asks otherwise.
        /// </summary>
        static public BitmapSource LoadFileObjectIcon(Peru.Uri iconUri, bool bFrozen = true)
        {
            Peru.PeruImageObject iconImage = Peru.PeruImageObject.LoadIcon(iconUri);

            if (iconImage == null)
                return null;

            Int32 w = iconImage.GetWidth();
            Int32 h = iconImage.GetHeight();
            if (w == 0 || h == 0)
                return null;

            Int32 stride = iconImage.GetStride();
            if (stride < 1)
                return null;

            WriteableBitmap wb = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgra32, null);
            wb.Lock();
            IntPtr pixelBuffer = iconImage.GetBuffer();
            wb.WritePixels(new Int32Rect(0, 0, w, h), pixelBuffer, stride * h, stride);
            wb.Unlock();
            if (bFrozen && wb.CanFreeze)
                wb.Freeze();

            return wb;
        }


        // init language 
        public static void initMediaSyncLanguage()
        {
            // Each call registers the lang folder with one file prefix and one name, once for each
            // of the three string sets.
            EvmeNexManager.Add(LanguagePath, "peru-", "peru");
            EvmeNexManager.Add(LanguagePath, "CommonCS-", "CommonCS");
            EvmeNexManager.Add(LanguagePath, "MediaSync-", "MediaSync");

            //
            // apply languageID from registry or from windows when this is the first start
            //
            {
                try
                {
                    // The system language is only the default passed to the registry lookup, so a
                    // stored langID wins; an empty system ID falls back to en-us. Any exception
                    // leaves the current language as it was.
                    string sLanguageID = LanguageID.SystemLanguageID.FullID;
                    if(sLanguageID.Length == 0)
                        sLanguageID = "en-us";

                    sLanguageID = RegistryManager.GetLanguageID(sLanguageID);

                    LanguageID lid = new LanguageID(sLanguageID);
                    EvmeNexManager.CurrentLanguage = lid;
                }
                catch
                {
                }
            }
        }

        static private string m_sLanguagePath;
        /// <summary>
        /// The lang folder under ApplicationPath, computed once and cached like ApplicationPath
        /// itself.
        /// </summary>
        public static string LanguagePath
        {
            get
            {
                if (m_sLanguagePath == null || m_sLanguagePath.Length <= 0)
                {
                    m_sLanguagePath = Path.Combine(ApplicationPath, "lang");
                }
                return m_sLanguagePath;
            }
        }


        // register for language changed message
        public static void registerForLanguageChanged(EventHandler languageChangedHandler)
        {
            // The handler is held by a static event, so it stays referenced until it is removed
            // through unregisterForLanguageChanged.
            EvmeNexManager.LanguageChanged += languageChangedHandler;
        }


        // unregister for language changed message
        public static void unregisterForLanguageChanged(EventHandler languageChangedHandler)
        {
            EvmeNexManager.LanguageChanged -= languageChangedHandler;
        }


        // Read the current language from the registry. If it differs from the one currently loaded, apply the new one.
        public static bool updateLanguageIfNeeded()
        {
            // Passing the current ID as the default makes a missing registry value look like no
            // change. The comparison is exact and case-sensitive, and true is returned only when a
            // different ID was applied.
            string sLanguageID = RegistryManager.GetLanguageID(EvmeNexManager.CurrentLanguage.FullID);
            if (sLanguageID == EvmeNexManager.CurrentLanguage.FullID)
                return false;
            
            EvmeNexManager.CurrentLanguage = new LanguageID(sLanguageID);
            return true;
        }

        #endregion


        #region Windows system interop

        // post message to window with specified title
        public static void PostMessageToFirstWindow(string sSearchedWindowTitle, uint msg, IntPtr msgWParam, IntPtr msgLParam)
        {
            // Stops after the first window whose title matches exactly; PostMessage does not wait
            // for that window to handle the message.
            PostMessageToWindowWithTitle(sSearchedWindowTitle, msg, msgWParam, msgLParam, false);
        }

        public static void PostMessageToWindowWithTitle(string sSearchedWindowTitle, uint msg, IntPtr msgWParam, IntPtr msgLParam, bool bSendToAllInstances = true)
        {
            // A null or empty title posts nothing.
            if (sSearchedWindowTitle == null || sSearchedWindowTitle.Length <= 0)
                return;

            // post message to all instances -> not only first!
            WindowsSystemInterop.DoForAllWindowsCallback callback = (sWindowTitle, hwnd, lParam) =>
            {
                // Windows with a zero handle are skipped. Returning false after a match ends the
                // walk when only one window should receive the message; returning true keeps it
                // going.
                if (hwnd != 0)
                {
                    if (sWindowTitle != null && sWindowTitle == sSearchedWindowTitle)
                    {
                        WindowsSystemInterop.PostMessage(new IntPtr(hwnd), msg, msgWParam, msgLParam);

                        if (!bSendToAllInstances)
                            return false;
                    }
                }

                return true;
            };

            WindowsSystemInterop.CallForAllWindows(callback, 0);
        }


        // send message to window with specified title
        public static Int32 SendMessageToFirstWindow(string sSearchedWindowTitle, uint msg, Int32 msgWParam, Int32 msgLParam, uint timeoutMs = 1000,
            WindowsSystemInterop.SendMessageTimeoutFlags sendFlags = WindowsSystemInterop.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG)
        {
            return SendMessageToWindowWithTitle(sSearchedWindowTitle, msg, msgWParam, msgLParam, timeoutMs, sendFlags, false);
        }

        /// <summary>
        /// Each matching window gets SendMessageTimeout, which waits up to timeoutMs; with the
        /// default flag it returns early for a hung window. nRes is overwritten by every send, so
        /// the returned value is the reply of the last window reached. With no match or an empty
        /// title the result is 0.
        /// </summary>
        public static Int32 SendMessageToWindowWithTitle(string sSearchedWindowTitle, uint msg, Int32 msgWParam, Int32 msgLParam, uint timeoutMs = 1000,
            WindowsSystemInterop.SendMessageTimeoutFlags sendFlags = WindowsSystemInterop.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, bool bSendToAllInstances = true)
        {
            if (sSearchedWindowTitle == null || sSearchedWindowTitle.Length <= 0)
                return IntPtr.Zero.ToInt32();

            // post message to all instances -> not only first!
            IntPtr result = IntPtr.Zero; 
            IntPtr nRes = IntPtr.Zero;
            WindowsSystemInterop.DoForAllWindowsCallback callback = (sWindowTitle, hwnd, lParam) =>
            {
                if (hwnd != 0)
                {
                    if (sWindowTitle != null && sWindowTitle == sSearchedWindowTitle)
                    {
                        result = WindowsSystemInterop.SendMessageTimeout(new IntPtr(hwnd), msg, new IntPtr(msgWParam), new IntPtr(msgLParam), sendFlags, timeoutMs, out nRes);

                        if (!bSendToAllInstances)
                            return false;
                    }
                }

                return true;
            };

            WindowsSystemInterop.CallForAllWindows(callback, 0);

            return nRes.ToInt32();
        }


        /// <summary>
        /// The tray app's hidden window is asked once, and no window or a timeout leaves the reply
        /// at 0. Enum.Parse accepts the decimal string and returns that numeric value even when no
        /// single member matches, so combined bits survive.
        /// </summary>
        public static VersionFeatures GetVersionFeatures(uint timeout = 1000)
        {
            // try to get features from tray app
            Int32 iFeatures = AppHelper.SendMessageToFirstWindow(TRAY_APP_HIDDEN_WINDOW_TITLE, WindowsSystemInterop.Messages.WM_MEDIASYNCTRAY_GET_VERSION_FEATURES, 0, 0, timeout, WindowsSystemInterop.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG);

            // cast and replace
            VersionFeatures features = (VersionFeatures)Enum.Parse(typeof(VersionFeatures), iFeatures.ToString());
            return features;
        }

        #endregion


        #region app arguments management

        // app argument buffer
        private static AppArgumentList m_aArgumentList = null;

        /// <summary>
        /// Shared by all callers and set by init or directly. The accessors below dereference it
        /// without a check, so it must hold a list before they run.
        /// </summary>
        public static AppArgumentList AppArguments
        {
            get { return m_aArgumentList; }
            set { m_aArgumentList = value; }
        }

        public static T getAppArgument<T>(string keyName, T defaultValue)
        {
            return AppArguments.getValue<T>(keyName, defaultValue);
        }

        /// <summary>
        /// Without a given default, the type's default is used, for example 0 for int or null for
        /// string.
        /// </summary>
        public static T getAppArgument<T>(string keyName)
        {
            return AppArguments.getValue<T>(keyName, default(T));
        }

        public static T getAppArgument<T>(AppArgument appArgument)
        {
            return AppArguments.getValue<T>(appArgument);
        }

        public static void setAppArgument<T>(string keyName, T newValue)
        {
            AppArguments.setValue<T>(keyName, newValue);
        }

        /// <summary>
        /// Only the argument's Name is used; its DefaultValue plays no part when writing.
        /// </summary>
        public static void setAppArgument<T>(AppArgument appArgument, T newValue)
        {
            AppArguments.setValue<T>(appArgument.Name, newValue);
        }

        #endregion
    }
}
