/*
 * Turns pointers and integer results from the native MediaSync library into managed values.
 * Wide-string pointers are copied and then released through the library's own free export, and
 * getUriFromIntPtr builds on that string conversion.
 */
using Peru;
using System;
using System.Runtime.InteropServices;

namespace MediaSync.Interop.Classes
{
    public static class Utils
    {
        private const string DllName = "MediaSync.dll";

        [DllImport(DllName, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern void MEDIASYNC_freeWideString(IntPtr pString);

        /// <summary>
        /// Reads UTF-16 characters up to the first null, then frees the pointer. Callers must not
        /// reuse or free it afterwards.
        /// </summary>
        public static string getStringFromIntPtrWString(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;

            string s;

            // convert the IntPtr to a string
            s = Marshal.PtrToStringUni(p);

            // then dellocate the memory.
            MEDIASYNC_freeWideString(p);

            return s;
        }

        public static bool getBoolFromIntResult(int nResult)
        {
            // Only positive values count as success: 1 gives true, while 0 and -1 give false.
            if (nResult > 0)
                return true;
            else
                return false;
        }

        public static Peru.Uri getUriFromIntPtr(IntPtr pUriPtr)
        {
            if (pUriPtr == IntPtr.Zero)
                return null;

            string sUri = getStringFromIntPtrWString(pUriPtr);
            // An empty string gives null rather than a Uri. The native buffer has already been
            // freed either way.
            if (sUri == null || sUri.Length <= 0)
                return null;

            return new Peru.Uri(sUri);
        }

        public static T getPeruObjectFromIntPtr<T>(IntPtr pInstancePtr) where T : BaseObject
        {
            if (pInstancePtr == IntPtr.Zero)
                return null;

            Type genType = typeof(T);

            object[] paras = new object[1];
            paras[0] = pInstancePtr;

            // T needs a public constructor that takes one IntPtr, otherwise Activator throws.
            return (T)Activator.CreateInstance(genType, paras);
        }
    }
}
