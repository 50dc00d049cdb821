/*
 * Declares the window message numbers, command enums and user32 signatures that both programs use
 * to reach each other's windows. CallForAllWindows wraps EnumWindows so callers can look at window
 * titles without handling native handles.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MediaSync.Shared
{
    /// <summary>
    /// The user32 calls and window messages by which MediaSync and its tray application talk to
    /// each other's windows.
    /// </summary>
    public static class WindowsSystemInterop
    {
        public static class Messages
        {
            public const uint WM_CLOSE = 0x0010;
            public const uint WM_QUERYENDSESSION = 0x0011;
            public const uint WM_ENDSESSION = 0x0016;
            public const uint WM_COPYDATA = 0x004A;

            /// <summary>
            /// The private range starts at WM_USER (0x0400) plus 0x1000, which is 0x1400. The
            /// following messages count up from there, so GET_VERSION_FEATURES is 0x1405. Both
            /// programs must use the same numbers.
            /// </summary>
            public const uint WM_MEDIASYNC_USERDEFINED = 0x0400 + 0x1000;
            public const uint WM_MEDIASYNC_UPDATE_LANGUAGE = WM_MEDIASYNC_USERDEFINED + 1;
            public const uint WM_MEDIASYNC_DEVICE_DISCONNECTED = WM_MEDIASYNC_USERDEFINED + 2;
            public const uint WM_MEDIASYNCTRAY_ALREADY_RUNNING = WM_MEDIASYNC_USERDEFINED + 3;
            public const uint WM_MEDIASYNCTRAY_SEND_PROBLEM_REPORT = WM_MEDIASYNC_USERDEFINED + 4;
            public const uint WM_MEDIASYNCTRAY_GET_VERSION_FEATURES = WM_MEDIASYNC_USERDEFINED + 5;
        }

        /// <summary>Commands MediaSync sends to the tray in a WM_COPYDATA's dwData.</summary>
        public enum WM_COPYDATA_COMMAND
        {
            OpenIxveNoTargetInBrowser = 1,
            ExecuteIxveNoMenuItemId = 2
        }

        /// <summary>
        /// The registration-service menu ids (IxveNo.JalmeLor.AinetMenuID) MediaSync sends as the
        /// WM_COPYDATA's wParam.
        /// </summary>
        public enum WM_USER
        {
            MEDIASYNC_OPEN_ACTIVATION_ADDITIONAL_FEATURES = 12,
            MEDIASYNC_OPEN_BUY_VERSION_PAGE = 20,
            MEDIASYNC_SHOW_RECOMMENDED_DOWNLOADS_PANEL = 21,
            MEDIASYNC_SHOW_SPECIAL_OFFERS_PANEL = 22
        }

        /// <summary>
        /// Sequential Unicode layout matches the native COPYDATASTRUCT. lpData is marshalled as a
        /// pointer to a UTF-16 string, so cbData counts two bytes per character, including the
        /// terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        /// <summary>
        /// Flag values can be combined with '|'.
        /// </summary>
        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        public delegate bool DoForAllWindowsCallback(string sWindowTitle, int hwnd, int lParam);

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns zero when the call fails or times out. The receiver's answer arrives in result.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessageTimeout(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags flags, uint timeout, out IntPtr result);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        /// <summary>Calls back with each top-level window's title until the callback answers false.</summary>
        public static void CallForAllWindows(DoForAllWindowsCallback callback, int lParam)
        {
            // EnumWindows runs synchronously, so the lambda delegate only needs to live for this
            // call. The caller's lParam reaches the callback through the closure instead of the
            // native parameter.
            EnumWindows((hwnd, unused) =>
            {
                // Titles longer than 255 characters come back cut off, because the capacity
                // includes the terminator.
                StringBuilder title = new StringBuilder(256);
                GetWindowText(hwnd, title, title.Capacity);
                // Returning the callback's answer stops the enumeration when it is false.
                return callback(title.ToString(), hwnd.ToInt32(), lParam);
            }, IntPtr.Zero);
        }
    }
}
