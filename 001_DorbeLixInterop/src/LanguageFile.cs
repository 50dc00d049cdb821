/*
 * Holds one native language-file handle and exposes its metadata. Each string property calls the
 * native library on every read and frees the returned buffer through Utils, except LanguageID,
 * which is read once and cached. Dispose frees the handle and zeroes it, so later calls, including
 * the one from the finalizer, do nothing. Equality and hashing look only at LanguageID, so two
 * wrappers around different handles for the same language compare equal.
 */
using LangID2.Interop;
using System;
using System.Runtime.InteropServices;

namespace DorbeLix.Interop
{
    public class LanguageFile : IDisposable
    {
        const string DllName = "dorbelix.dll";

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getLanguageID(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getAppID(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getAuthor(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getComment(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getNativeName(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern IntPtr DORBELIX_FILE_getNativeSubName(IntPtr instance);

        [DllImport(DllName, ExactSpelling = true)]
        private static extern void DORBELIX_freeEvmeNexFile(IntPtr instance);

        /// <summary>
        /// Filled on the first read of the LanguageID property; Equals and GetHashCode both go
        /// through that property.
        /// </summary>
        private LanguageID languageID;
        /// <summary>
        /// Becomes IntPtr.Zero once disposed, which is how Dispose avoids freeing the handle twice.
        /// </summary>
        private IntPtr instance = IntPtr.Zero;
               
        /// <summary>
        /// Internal, so instances are created inside this assembly, as
        /// EvmeNexManager.GetLanguageFile does, and the wrapper takes over the handle.
        /// </summary>
        internal LanguageFile(IntPtr instance)
        {
            this.instance = instance;
        }

        public LanguageID LanguageID { 
            get
            {
                if (languageID == null)
                {
                    // The native call runs only on the first read, and later reads return the
                    // cached object.
                    string id = Utils.getStringFromIntPtrWString(DORBELIX_FILE_getLanguageID(instance));
                    languageID = new LanguageID(id);
                }
                return languageID;
            }
        }

        public string AppID
        {
            get
            {
                return Utils.getStringFromIntPtrWString(DORBELIX_FILE_getAppID(instance));
            }
        }

        public string Author
        {
            get
            {
                return Utils.getStringFromIntPtrWString(DORBELIX_FILE_getAuthor(instance));
            }
        }

        public string Comment
        {
            get
            {
                return Utils.getStringFromIntPtrWString(DORBELIX_FILE_getComment(instance));
            }
        }

        public string NativeName
        {
            get
            {
                return Utils.getStringFromIntPtrWString(DORBELIX_FILE_getNativeName(instance));
            }
        }

        public string NativeSubName
        {
            get
            {
                return Utils.getStringFromIntPtrWString(DORBELIX_FILE_getNativeSubName(instance));
            }
        }
                
        ~LanguageFile()
        {
            Dispose();
        }

        public void Dispose() {
            // This guard makes repeated Dispose calls, or Dispose followed by the finalizer, free
            // the handle once.
            if (instance != IntPtr.Zero) { 
                DORBELIX_freeEvmeNexFile(instance);
                instance = IntPtr.Zero;
            }        
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(null, obj) || this.GetType() != obj.GetType())
                return false;
            
            // The type check above ensures the cast succeeds, so only the two language IDs decide
            // equality.
            return this.LanguageID.Equals(((LanguageFile)obj).LanguageID);
        }

        public override int GetHashCode()
        {
            return this.LanguageID.GetHashCode();
        }
    }
}
