using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MediaSync.PageProperties;
using MediaSync.Pages;
using MediaSync.Shared;
using MediaSync.Shared.Types;
using static MediaSync.Shared.WindowsSystemInterop;

namespace MediaSync.Classes
{
    /// <summary>
    /// The program's current state shared by its pages: the application, its window, the device,
    /// the sync in progress and the wizard shown.
    /// </summary>
    public static class MediaSyncHelper
    {
        public static App CurrentApp
        {
            get { return (App)Application.Current; }
        }

        public static MainWindow CurrentMainWindow
        {
            get { return Application.Current.MainWindow as MainWindow; }
        }

        /// <summary>
        /// Kept as AppHelper's current device, which RegistryManager.DeviceData calls without a
        /// device id use.
        /// </summary>
        public static DeviceInformation CurrentDevice
        {
            get { return AppHelper.CurrentDevice as DeviceInformation; }
            set { AppHelper.CurrentDevice = value; }
        }

        /// <summary>Progress and totals of the sync, filled by the SyncerThread and bound by the sync page.</summary>
        public static SyncPageProperties CurrentAction { get; set; }

        /// <summary>The wizard while it is the main window's page.</summary>
        public static SyncSettingsWizardPage CurrentWizard
        {
            get { return CurrentMainWindow == null ? null : CurrentMainWindow.CurrentPage as SyncSettingsWizardPage; }
        }

        /// <summary>Set to stop the running sync: the SyncerThread's listener then answers false.</summary>
        public static bool CancelSyncer { get; set; }

        public static void GoToErrorPage(string sText, int nErrorId)
        {
            GoToErrorPage(new ErrorMessage(sText, nErrorId));
        }

        public static void GoToErrorPage(ErrorMessage error)
        {
            CurrentMainWindow.goToPage(new SyncResultPage(error));
        }

        /// <summary>Asks the tray for the version features off the UI thread and calls back on it.</summary>
        public static void GetVersionFeaturesAsync(Action<VersionFeatures> callback, uint timeout)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            ThreadPool.QueueUserWorkItem(state => dispatcher.BeginInvoke(callback, AppHelper.GetVersionFeatures(timeout)));
        }

        /// <summary>
        /// Sends a WM_COPYDATA to the tray's window: the command as dwData, the text as lpData and
        /// wParam as it is (the tray reads it as the AinetMenuID).
        /// </summary>
        public static void SendCommandToTray(WM_COPYDATA_COMMAND command, string data, IntPtr wParam, uint timeout)
        {
            IntPtr hTrayWnd = MainWindow.GetTrayApplicationWindowHandle();
            if (hTrayWnd == IntPtr.Zero)
                return;

            COPYDATASTRUCT copyData = new COPYDATASTRUCT { dwData = new IntPtr((int)command), cbData = (data.Length + 1) * 2, lpData = data };
            IntPtr pCopyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
            Marshal.StructureToPtr(copyData, pCopyData, false);
            IntPtr result;
            SendMessageTimeout(hTrayWnd, Messages.WM_COPYDATA, wParam, pCopyData, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, timeout, out result);
            Marshal.DestroyStructure(pCopyData, typeof(COPYDATASTRUCT));
            Marshal.FreeHGlobal(pCopyData);
        }
    }
}
