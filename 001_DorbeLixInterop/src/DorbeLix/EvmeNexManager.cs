/*
 * Exposes the native dorbelix library as a static class with no instances. Each public member
 * forwards to one native export. String results are copied through Utils, which also frees the
 * native buffer, and are then wrapped as LanguageID, LanguageFile or Uri values. Setting
 * CurrentLanguage is the only place that raises LanguageChanged, and LanguageChangedEventManager
 * forwards that event to TranslationObject listeners so bound UI text refreshes.
 */
using LangID2.Interop;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace DorbeLix
{
    public class EvmeNexManager
    {
        /// <summary>
        /// Each import below binds by this file name and by exact export name, because
        /// ExactSpelling stops the runtime from also trying A- or W-suffixed variants.
        /// </summary>
        const string DllName = "dorbelix.dll";

        /// <summary>
        /// Strings go across as UTF-16 pointers, and the int result is a status code that Add
        /// passes through unchanged instead of throwing.
        /// </summary>
        [DllImport(DllName, ExactSpelling = true)]
        private static extern int DORBELIX_add([MarshalAs(UnmanagedType.LPWStr)] string sLangFolder, [MarshalAs(UnmanagedType.LPWStr)] string sLangFilePrefix, [MarshalAs(UnmanagedType.LPWStr)] string sAppID);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern int DORBELIX_reload();

        [DllImport(DllName, ExactSpelling = true)]
        private static extern int DORBELIX_setCurrentLanguage([MarshalAs(UnmanagedType.LPWStr)] string sLanguageID);
        
        /// <summary>
        /// Callers of this, getLanguage, findLocalizedFile and getLocalString hand the returned
        /// UTF-16 buffer straight to Utils.getStringFromIntPtrWString, which copies the buffer and
        /// then frees it.
        /// </summary>
        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_getCurrentLanguage();

        [DllImport(DllName, ExactSpelling = true)]
        private static extern int DORBELIX_getLanguageCount([MarshalAs(UnmanagedType.LPWStr)] string sAppID);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_getLanguage([MarshalAs(UnmanagedType.LPWStr)] string sAppID, Int32 index);

        /// <summary>
        /// Returns a handle to a native file object, not a string, and the LanguageFile wrapper
        /// takes it over and frees it in Dispose.
        /// </summary>
        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_getLanguageFile([MarshalAs(UnmanagedType.LPWStr)] string sAppID, Int32 index);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_findLocalizedFile([MarshalAs(UnmanagedType.LPWStr)] string sPath, [MarshalAs(UnmanagedType.LPWStr)] string sPrefix, [MarshalAs(UnmanagedType.LPWStr)] string sAppendix, [MarshalAs(UnmanagedType.LPWStr)] string sExtension);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_getLocalString([MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sDefault);

        // Private...prevents users from instantiating this class
        private EvmeNexManager() { }
        /// <summary>
        /// Raised only by the CurrentLanguage setter, after the native call succeeds, with a null
        /// sender; handlers run synchronously on the setter's thread.
        /// </summary>
        public static event EventHandler LanguageChanged;

        public static int Add(string sLangPath, string sPrefix, string sAppID)
        {
            return DORBELIX_add(sLangPath, sPrefix, sAppID);
        }

        public static int Reload()
        {
            return DORBELIX_reload();
        }

        public static LanguageID CurrentLanguage
        {
            get
            {
                string sName = Interop.Utils.getStringFromIntPtrWString(DORBELIX_getCurrentLanguage());
                // When the native side reports an empty name, en-us is returned instead of an
                // empty LanguageID.
                if (sName.Equals(""))
                {
                    return new LanguageID("en-us");
                }
                else
                {
                    return new LanguageID(sName);
                }
                
            }
            set
            {
                string sFullID = value.FullID;
                // Any status other than DORBELIX_OK, for example DORBELIX_INVALID_LANGUAGEID (20),
                // throws here, so LanguageChanged is then not raised.
                if (DORBELIX_setCurrentLanguage(sFullID) != Interop.Types.DORBELIX_OK) 
                    throw new Exception("failed call to EvmeNexManager.CurrentLanguage to language: " + sFullID);
                // The null check avoids a NullReferenceException when no handler is subscribed.
                if (LanguageChanged != null)
                    LanguageChanged(null, EventArgs.Empty);
            }
        }

        public static int GetLanguageCount(string sAppID)
        {
            return DORBELIX_getLanguageCount(sAppID);
        }

        public static LanguageID GetLanguage(string sAppID, int nIndex)
        {
            string sLangID = Interop.Utils.getStringFromIntPtrWString(DORBELIX_getLanguage(sAppID, nIndex));
            return new LanguageID(sLangID);
        }

        /// <summary>
        /// The caller owns the returned wrapper and should dispose it to free the native handle;
        /// otherwise the finalizer does so.
        /// </summary>
        public static Interop.LanguageFile GetLanguageFile(string sAppID, int nIndex)
        {
            IntPtr pResult = DORBELIX_getLanguageFile(sAppID, nIndex);
            return new Interop.LanguageFile(pResult);
        }

        /// <summary>
        /// The Uri is passed in its string form, and a null or empty native result becomes null
        /// instead of a Uri.
        /// </summary>
        public static Peru.Uri FindLocalizedFile( Peru.Uri path, string sPrefix, string sAppendix, string sExtension)
        {
            string result = Interop.Utils.getStringFromIntPtrWString(DORBELIX_findLocalizedFile(path.ToString(), sPrefix, sAppendix, sExtension));
            if (String.IsNullOrEmpty(result))
                return null;
            else
                return new Peru.Uri(result);
        } 

        /// <summary>
        /// Both the ID and the fallback text go to the native lookup, and the copied result is what
        /// Lang._ and TranslationObject show.
        /// </summary>
        public static string GetLocalString(string sID, string sDefault)
        {
            return Interop.Utils.getStringFromIntPtrWString(DORBELIX_getLocalString(sID, sDefault));
        }
    }
}
