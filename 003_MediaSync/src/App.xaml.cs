using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MediaSync.Classes;
using MediaSync.Interop.Classes;
using MediaSync.Shared;
using static MediaSync.Shared.WindowsSystemInterop;


namespace MediaSync
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class App : Common.AshApplication
    {
        static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private bool _contentLoaded;

        public App()
        {
            this.BeforeStartup += new AshStartupEventHandler(AshApplication_BeforeStartup);
            this.AfterStartup += new AshStartupEventHandler(AshApplication_AfterStartup);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.AshApplication_DispatcherUnhandledException);
            this.DoCheckIfTrayAppIsRunning = (!System.Diagnostics.Debugger.IsAttached);
        }
        
        public bool DoCheckIfTrayAppIsRunning { get; set; }
        
        protected bool AshApplication_BeforeStartup(object sender, StartupEventArgs e)
        {
            log.Info("MediaSync - AshApplication_BeforeStartup");
            SyncMedia.RegisterOptionalSyncFileSystems();

            return true;
        }
        protected bool AshApplication_AfterStartup(object sender, StartupEventArgs e)
        {
            log.Info("MediaSync - AshApplication_AfterStartup");
            MediaSyncApp.AddProxyLogManager(Peru.LogManager.GetGlobalLogmanagerInstancePtr());
            InitCrashhandler();
            AppHelper.init(ProductInfo.WindowsRegistryKey, new ArgumentList(e.Args));
            if (AppHelper.AppArguments != null)
            {
                if (AppHelper.AppArguments.getValue<bool>(ArgumentList.ARG_DEBUG) && (!System.Diagnostics.Debugger.IsAttached))
                {
                    System.Diagnostics.Debugger.Launch();
                }
                if (AppHelper.AppArguments.getValue<bool>(ArgumentList.ARG_EDIT_LANGUAGE))
                {
                    log.Info("MediaSync - AshApplication_AfterStartup -> Edit Language");
                    LanguageDialog dialog = new LanguageDialog(ProductInfo.ObjectName, "",  ""); dialog.Title = ProductInfo.ApplicationName;
                    dialog.HandleShowModal();
                    RegistryManager.SetLanguageID();
                    
                    return false;
                }
                if (AppHelper.AppArguments.getValue<bool>(ArgumentList.ARG_ABOUT))
                {
                    log.Info("MediaSync - AshApplication_AfterStartup -> Show About");
                    bool IsPreVersion = (!(ProductInfo.VersionState == ProductInfo.VersionStates.Stable));
                    Image logo = new Image
                                 {Style = (Style) Current.Resources["MediaSync.AboutDialog.Logo"]};
                    AboutDialog dialog = new AboutDialog(IsPreVersion);
                    dialog.Title = ProductInfo.ApplicationName;
                    UserControl header = new UserControl {Template = (ControlTemplate) Current.Resources["MediaSync.AboutDialog.Header.Template"]};
                    dialog.Header = header;
                    dialog.ProductText = ProductInfo.ApplicationName + " (" + ProductInfo.VersionLong +")";
                    dialog.ProductCopyright = ProductInfo.ApplicationCopyright;  
                    dialog.ShowDialog();
                    return false;
                }
            }

            return true;
        } 

        private static void InitCrashhandler()
        {
            log.Info("MediaSync - InitCrashhandler");
            var crashlogFullpath = LogfileManager.Instance.CreateCrashlogFilenameForLibrary("mediasync.dll");
            MediaSyncApp.InitCrashhandler(crashlogFullpath, "MediaSync.dll", "");
        }

        private void AshApplication_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            if (LogfileManager.Instance != null)
            {
                if (e.Exception != null)
                {
                    LogfileManager.Instance.LogException(e.Exception);
                }
                else
                {
                    LogfileManager.Instance.LogException("unknown exception");
                }
            }
        
            log.Info("MediaSync - Send WM_MEDIASYNCTRAY_SEND_PROBLEM_REPORT");
            AppHelper.PostMessageToFirstWindow(AppHelper.TRAY_APP_HIDDEN_WINDOW_TITLE, Messages.WM_MEDIASYNCTRAY_SEND_PROBLEM_REPORT, System.IntPtr.Zero, System.IntPtr.Zero);
        }

        private void AshApplication_Exit(object sender, ExitEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            SyncMedia.CleanupAllGlobalInstances();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            this.Exit += new System.Windows.ExitEventHandler(this.AshApplication_Exit);
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Uri resourceLocater = new System.Uri("/MediaSync;component/app.xaml", System.UriKind.Relative);
            
            #line default
            #line hidden
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main() {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
