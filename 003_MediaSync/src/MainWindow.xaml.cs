/*
 * Main window that hosts a navigation frame and picks its first page from the command-line
 * arguments, or shows an error page when the tray application's hidden window cannot be found.
 * After the first render it hooks the native window procedure. Language-update messages are
 * handled directly, while close and device-disconnect messages are passed to the current page if
 * it derives from WmPage. On closing, the hook is removed and a running sync is stopped through
 * the current page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Common.Logging.Interfaces;
using MediaSync.Classes;
using MediaSync.Pages;
using MediaSync.Shared;
using System.Windows.Interop;
using Common.Logging.Classes;
using DorbeLix.Interop;

namespace MediaSync
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        private static ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public bool IsSyncing = false;
        private IntPtr m_WindowHandle = IntPtr.Zero;
    
        public MainWindow()
        {
            InitializeComponent();
            this.Title = ProductInfo.ApplicationName;

            // Stays true when the check is turned off, so startup then goes straight to choosing
            // the start page.
            bool bTrayAppRunning = true;
            if (MediaSyncHelper.CurrentApp.DoCheckIfTrayAppIsRunning == true)
            {
                IntPtr hTrayWnd = GetTrayApplicationWindowHandle();
                if (hTrayWnd == IntPtr.Zero)
                {
                    bTrayAppRunning = false;
                }
                else
                {
                    bTrayAppRunning = true;
                }
            }
            
            if (bTrayAppRunning == false)
            {
                log.Info("MainWindow - Display Error: No Tray App running");
                string sMessage = Lang._("MediaSync.Errors.TrayApplicationNotRunning", "You have tried to start %PROGRAMNAME% without the associated background application. Please start the '%TRAY_APPLICATION_FILENAME%' first.");
                sMessage = sMessage.Replace("%PROGRAMNAME%", ProductInfo.ApplicationName);
                sMessage = sMessage.Replace("%TRAY_APPLICATION_FILENAME%", "MediaSyncTray.exe");

                // The error page is put into the frame directly, and no start page is set in this
                // case.
                SyncResultPage page = new SyncResultPage(new ErrorMessage(sMessage, -1));
                this.PageFrame.Content = page;
            }
            else
            {
                setStartPageByGivenParams();            
            }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            log.Info("MainWindow - OnClosing");
            // The handle is non-zero only once OnContentRendered has run and added the hook, so
            // the hook is removed only if it was added.
            if (m_WindowHandle != IntPtr.Zero)
            {
                HwndSource source = HwndSource.FromHwnd(m_WindowHandle);
                source.RemoveHook(WndProc);
            }
            // check if syncing
            if (this.IsSyncing == true)
            {
                log.Info("MainWindow - OnClosing -> Stop Syncer");
                // While a sync runs, the cancel button is disabled before the syncer thread is
                // stopped, so it cannot be pressed during the stop.
                SyncPage spage = (SyncPage)MediaSyncHelper.CurrentMainWindow.CurrentPage;
                if (spage != null)
                {
                    spage.CancelButton.IsEnabled = false;
                    spage.stopSyncerThread();
                }
            }
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            log.Info("MainWindow - OnContentRendered");
            this.Topmost = false;
            // The native handle is read after rendering, when the native window exists, and the
            // message hook is attached to it.
            m_WindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            if (m_WindowHandle != IntPtr.Zero)
            {
                HwndSource source = HwndSource.FromHwnd(m_WindowHandle);
                source.AddHook(WndProc);
            }  
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)WindowsSystemInterop.Messages.WM_MEDIASYNC_UPDATE_LANGUAGE)
            {
                log.Info("MainWindow - Received WM_MEDIASYNC_UPDATE_LANGUAGE");
                AppHelper.updateLanguageIfNeeded();
                handled = true;
            }
            else if (msg == (int)WindowsSystemInterop.Messages.WM_CLOSE)
            {
                log.Info("MainWindow - Received WM_CLOSE");
                // Only pages deriving from WmPage receive the message; any other page type is just
                // logged.
                WmPage page = this.PageFrame.Content as WmPage;
                if (page != null)
                {
                    handled = page.OnReceiveMessage(msg, wParam, lParam);
                    // The page's result is discarded, so handled stays false and WPF still runs
                    // its default close handling for the window.
                    handled = false; // let the other pages handle the message
                }
                else
                {
                    log.Info("MainWindow - no page to handle the message");
                }                
            }            
            else if (msg == (int)WindowsSystemInterop.Messages.WM_MEDIASYNC_DEVICE_DISCONNECTED)
            {
                // Logs the message's offset from the user-defined base rather than its raw value.
                log.Info("MainWindow - Received WM_MEDIASYNC_ number: " + (msg - (int)WindowsSystemInterop.Messages.WM_MEDIASYNC_USERDEFINED));
                WmPage page = this.PageFrame.Content as WmPage;
                if (page != null)
                {
                    // Here the page's result decides handled; WmPage returns true for this
                    // message.
                    handled = page.OnReceiveMessage(msg, wParam, lParam);
                }
                else
                {
                    log.Info("MainWindow - no page to handle the message");
                }
            }                       
            // Always returns zero; only the handled flag tells WPF whether to stop further
            // processing.
            return IntPtr.Zero;
        }

        private System.Windows.Navigation.NavigationService NavigationService
        {
            get
            {
                // The service belongs to the page currently in the frame, so all navigation goes
                // through that page.
                return System.Windows.Navigation.NavigationService.GetNavigationService((DependencyObject)this.PageFrame.Content);
            }
        }
        public System.Windows.Controls.Page CurrentPage
        {
            get
            {
                return (Page)this.PageFrame.Content;
            }
        }

        public bool goToPage(string pageFileName)
        {
            Uri uri = null;
            try
            {
                // A malformed string makes the Uri constructor throw; this is reported as false
                // instead of propagating the exception.
                uri = new Uri(pageFileName, UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
                return false;
            }

            log.Info("MainWindow - goToPage: " + pageFileName);
            return this.NavigationService.Navigate(uri);     
        }

        public bool goToPage(Page newPage)
        {
            log.Info("MainWindow - goToPage: " + newPage.GetType().ToString());
            return this.NavigationService.Navigate(newPage);
        }

        private void setStartPageByGivenParams()
        {
            // Defaults to the configuration editor; that page is kept when there are no arguments
            // or when the edit-configurations argument is true.
            String sStartPage = "Pages/EditDeviceConfigurationsPage.xaml";

            AppArgumentList args = AppHelper.AppArguments;            
            if (args != null && args.getValue<bool>(ArgumentList.ARG_EDIT_CONFIGURATIONS_DIALOG) == false)
            {
                String sConfigFile = args.getValue<String>(ArgumentList.ARG_CONFIGURATION_URI);
                // Either a configuration URI, or both a device root URI and a serial number,
                // switch to the overview page; for example, a root URI with an empty serial and no
                // configuration keeps the editor page.
                if (sConfigFile.Length > 0)
                {
                    sStartPage = "Pages/DeviceOverviewPage.xaml";
                }
                String sRootUri = args.getValue<String>(ArgumentList.ARG_DEVICE_ROOT_URI);
                String sSerial = args.getValue<String>(ArgumentList.ARG_DEVICE_SERIAL_NUMBER);
                if (sRootUri.Length > 0 && sSerial.Length > 0)
                {
                    sStartPage = "Pages/DeviceOverviewPage.xaml";
                }
            }
            log.Info("MainWindow - StartPage: " + sStartPage);
            PageFrame.Source = new Uri(sStartPage, UriKind.RelativeOrAbsolute);
        }

        public static IntPtr GetTrayApplicationWindowHandle()
        {                        
            IntPtr hTrayWnd = IntPtr.Zero;            
            // Matches windows by title against the tray app's hidden window title; returning false
            // on the first match stops the enumeration, and the handle reaches hTrayWnd through
            // the closure.
            WindowsSystemInterop.DoForAllWindowsCallback callback = (string sWindowTitle, int hwnd, int lParam) => 
            {
                if (sWindowTitle != null && sWindowTitle == AppHelper.TRAY_APP_HIDDEN_WINDOW_TITLE)
                {
                    hTrayWnd = new IntPtr(hwnd);
                    return false;
                }
                return true;
            };
            WindowsSystemInterop.CallForAllWindows (callback, 0);
            // Stays IntPtr.Zero when no window with that title was found, which the constructor
            // treats as the tray app not running.
            return hTrayWnd;                    
        }                 
    }
}
