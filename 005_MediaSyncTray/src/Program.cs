using System;
using System.Threading;
using MediaSync.Shared;
using MediaSyncTray.Classes;

namespace MediaSyncTray
{
    static class Program
    {
        public static MainForm CurrentForm { get; private set; }
        public static AshFormApplication CurrentApplication { get; private set; }

        // Held for the whole run: while it exists, another start is a second one.
        private static Mutex s_runningMutex;

        [STAThread]
        static void Main(string[] args)
        {
            // Device data and language are MediaSync's, so the tray reads them under its key.
            AppHelper.init(@"Software\Pelmerel\Pelmerel Media Sync", new AppArgumentList(args));

            CurrentApplication = new AshFormApplication(args);
            CurrentApplication.BeforeStartup += OnBeforeStartup;
            CurrentForm = new MainForm();
            CurrentApplication.Run(CurrentForm);
        }

        /// <summary>
        /// Runs after AshFormApplication has handled /exit. A second start tells the running tray,
        /// which shows its information form, and ends.
        /// </summary>
        private static bool OnBeforeStartup(object sender, string[] args)
        {
            bool bFirstStart;
            s_runningMutex = new Mutex(true, AppHelper.TRAY_APP_HIDDEN_WINDOW_TITLE, out bFirstStart);
            if (!bFirstStart)
            {
                AppHelper.PostMessageToFirstWindow(AppHelper.TRAY_APP_HIDDEN_WINDOW_TITLE, WindowsSystemInterop.Messages.WM_MEDIASYNCTRAY_ALREADY_RUNNING, IntPtr.Zero, IntPtr.Zero);
            }
            return bFirstStart;
        }
    }
}
