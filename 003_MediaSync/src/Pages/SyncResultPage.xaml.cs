/*
 * Shows the outcome of a sync, either success or an error, and lets the user close the application
 * or ask the tray process to open purchase, activation, download and offer pages. The constructor
 * used decides the mode: the success one enables the marketing area, and the error one stores the
 * error in PageSettings. On load, success mode requests the version features asynchronously, and
 * the callback starts a matching storyboard through the Dispatcher. While PageSettings holds an
 * error, device-disconnect messages are consumed here instead of reaching the base page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media.Animation;


using MediaSync.Classes;
using MediaSync.PageProperties;
using MediaSync.Shared;
using MediaSync.Shared.Types;
using static MediaSync.Shared.WindowsSystemInterop;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MediaSync.Pages
{
    /// <summary>
    /// Interaction logic for SyncResultPage.xaml
    /// </summary>
    public partial class SyncResultPage : WmPage
   {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Only the success constructor sets this; the error constructor leaves it at the default
        /// false, so SyncResult_OnLoaded skips the version request and no marketing storyboard ever
        /// starts.
        /// </summary>
        bool m_bDoShowMarketingLinks;

        public SyncResultPage()
        {
            log.Info("SyncResultPage -> OK");
            InitializeComponent();
            m_bDoShowMarketingLinks = true;
            MediaSyncHelper.CurrentMainWindow.IsSyncing = false;
        }

        public SyncResultPage(ErrorMessage lastError)
        {
            log.Info("SyncResultPage -> error");
            InitializeComponent();
           
            MediaSyncHelper.CurrentMainWindow.IsSyncing = false;
            // Storing the error here is what makes OnReceiveMessage swallow the device-disconnect
            // message.
            PageSettings.LastError = lastError;
        }

        public override bool OnReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == (int)Messages.WM_MEDIASYNC_DEVICE_DISCONNECTED)
            {
                log.Info("SyncResultPage.OnReceiveMessage -> WM_MEDIASYNC_DEVICE_DISCONNECTED");

                // note: if the WM_MEDIASYNC_DEVICE_DISCONNECTED event was sent by pressing the CLOSE button
                // SyncResultPage.OnCloseButtonClicked the actions in this methods are triggered twice.
                // this causes problems (another restart of the application) so the message is ignored
                // in that case
                if (PageSettings.LastError != null)
                {
                    return true;
                }
            }
            // Every other message, and a disconnect with no stored error, goes to the base page's
            // handling.
            return base.OnReceiveMessage(msg, wParam, lParam);
        }

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.OnCloseButtonClicked");
            // Checking and then setting DidApplicationShutDown means a second click cannot call
            // Shutdown again.
            if (!DidApplicationShutDown)
            {
                DidApplicationShutDown = true;
                Application.Current.Shutdown();
            }
        }

        private void SyncResult_OnLoaded(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.SyncResult_OnLoaded");
            MainWindow mainWindow = MediaSyncHelper.CurrentMainWindow;
            // Brings the main window back into view if it was hidden or collapsed when this page
            // loaded.
            if (mainWindow.Visibility != Visibility.Visible)
            {
                mainWindow.Visibility = Visibility.Visible;
            }

            // only request VersionFeatures if this is NOT an error result page
            if (m_bDoShowMarketingLinks)
            {
                // The handler returns at once; the result arrives later through
                // OnGotVersionFeatures.
                MediaSyncHelper.GetVersionFeaturesAsync(OnGotVersionFeatures, 1000);
            }
        }

        private void OnGotVersionFeatures(VersionFeatures features)
        {
            log.Info("SyncResultPage.OnGotVersionFeatures (" + features.ToString() + ")");
            // to access UI thread, must call Dispatcher
            Dispatcher.BeginInvoke((System.Action<VersionFeatures>)((currentFeatures) =>
            {
                // Trial and Full each start their own storyboard from the page resources; any
                // other value leaves the marketing area unchanged.
                if (currentFeatures == VersionFeatures.Trial)
                {
                    // The storyboard start is queued as a further Dispatcher item rather than run
                    // inside the current one.
                    Dispatcher.BeginInvoke(new Action(() => {
                        ((System.Windows.Media.Animation.Storyboard)this.Resources["Storyboard.ShowMarketingArea.TrialVersion"]).Begin();
                    }));
                }
                else if (currentFeatures == VersionFeatures.Full)
                {
                    Dispatcher.BeginInvoke(new Action(() => {
                        ((System.Windows.Media.Animation.Storyboard)this.Resources["Storyboard.ShowMarketingArea.FullVersion"]).Begin();
                    }));
                }
            }), features);
        }

        private void OnTrialBuyButtonClicked(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.OnTrialBuyButtonClicked");

            // The suffix depends on the sender: a click from a Button gives "x-pos=button", and
            // any other sender, such as a hyperlink, gives "x-pos=link".
            var switchString = "x-pos=";
            var button = sender as Button;
            if (button != null)
            {
                switchString += "button";
            }
            else
            {
                switchString += "link";
            }

            // Sends the built string along with the buy-page message code as an open-in-browser
            // command to the tray, with 2000 as the final argument.
            MediaSyncHelper.SendCommandToTray(WM_COPYDATA_COMMAND.OpenIxveNoTargetInBrowser, switchString, (IntPtr)(int)WM_USER.MEDIASYNC_OPEN_BUY_VERSION_PAGE, 2000);
        }

        private void OnEnterActivationLinkClicked(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.OnEnterActivationLinkClicked");
            // Uses a different command type than the browser handlers, with an empty string and
            // 500 instead of 2000 as the final argument.
            MediaSyncHelper.SendCommandToTray(WM_COPYDATA_COMMAND.ExecuteIxveNoMenuItemId, "", (IntPtr)(int)WM_USER.MEDIASYNC_OPEN_ACTIVATION_ADDITIONAL_FEATURES, 500);
        }

        private void OnRecommendedDownloadsButtonClicked(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.OnRecommendedDownloadsButtonClicked");
            // Unlike the buy handler, the switch string is fixed to "x-pos=resultpage" whatever
            // the sender.
            MediaSyncHelper.SendCommandToTray(WM_COPYDATA_COMMAND.OpenIxveNoTargetInBrowser, "x-pos=resultpage", (IntPtr)(int)WM_USER.MEDIASYNC_SHOW_RECOMMENDED_DOWNLOADS_PANEL, 2000);
        }

        private void OnSpecialOffersButtonClicked(object sender, RoutedEventArgs e)
        {
            log.Info("SyncResultPage.OnSpecialOffersButtonClicked");
            // Matches the recommended-downloads call except for the special-offers panel message
            // code.
            MediaSyncHelper.SendCommandToTray(WM_COPYDATA_COMMAND.OpenIxveNoTargetInBrowser, "x-pos=resultpage", (IntPtr)(int)WM_USER.MEDIASYNC_SHOW_SPECIAL_OFFERS_PANEL, 2000);
        }
   }
}
