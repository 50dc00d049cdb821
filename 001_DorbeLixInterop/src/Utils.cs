/*
 * Copies a native UTF-16 string into a managed string and then frees the native buffer, so each
 * pointer passed here must not be used afterwards.
 */
using LangID2.Interop;
using System;
using System.Runtime.InteropServices;

namespace DorbeLix.Interop
{
    internal static class Utils
    {
        const string DllName = "dorbelix.dll";

        [DllImport(DllName, ExactSpelling = true)]
        private static extern void DORBELIX_freeWideString(IntPtr pString);

        internal static string getStringFromIntPtrWString(IntPtr p)
        {
            string sResult = Marshal.PtrToStringUni(p);
            DORBELIX_freeWideString(p);
            return sResult;
        }
    }


}
