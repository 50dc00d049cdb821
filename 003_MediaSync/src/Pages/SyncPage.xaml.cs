using System;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MediaSync.Shared;
using Peru;
using MediaSync.PageProperties;
using Common;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using DorbeLix.Interop;
using MediaSync.Classes;
 

namespace MediaSync.Pages
{
	/// <summary>
	/// This is the currently visible page in syncing mode. Nothing is sensitively
	/// and all necessary things are done by SyncerThread
	/// </summary>
	public partial class SyncPage : WmPage
	{
		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
		
		/// <summary>
		/// The syncer thread, which is do the complete sync
		/// </summary>
		private SyncerThread m_syncerThread = null;

		/// <summary>
		/// Initializes a new instance of the SyncPage
		/// </summary>
        public SyncPage()
		{
			this.InitializeComponent();
		}

        public override bool OnReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
			// WM_CLOSE marks the shutdown as already under way before cancelling. The cancel
			// handler then stops the syncer but does not call Application.Shutdown a second time.
			if(msg == (int) WindowsSystemInterop.Messages.WM_CLOSE)
			{
				log.Info("SyncPage.OnReceiveMessage -> WM_CLOSE");
				
				DidApplicationShutDown = true;
				
				OnCancelButtonClicked(this, new System.Windows.RoutedEventArgs());
				return true;
			}
			else if(msg == (int) WindowsSystemInterop.Messages.WM_MEDIASYNC_DEVICE_DISCONNECTED)
			{
				log.Info("SyncPage.OnReceiveMessage -> WM_MEDIASYNC_DEVICE_DISCONNECTED");

				// A disconnect leaves DidApplicationShutDown unset, so cancelling here also shuts
				// the application down.
				OnCancelButtonClicked(this, new System.Windows.RoutedEventArgs());
				return true;
			}
			
			return base.OnReceiveMessage(msg, wParam, lParam);	
		}
        
		private void OnInit(object sender, EventArgs e)
		{
			log.Info("SyncPage.OnInit");
			
			// Full screen notification is shown while syncing
			MediaSyncHelper.CurrentMainWindow.IsSyncing = true;
			
			// Clears a cancel left over from an earlier run. Otherwise OnSyncCompleted would skip
			// the redirect for this run.
			MediaSyncHelper.CancelSyncer = false;

			if(MediaSyncHelper.CurrentAction == null)
			{
				log.Info("SyncPage.OnInit -> create props");
				// Create dummy to avoid exceptions
				MediaSyncHelper.CurrentAction = new SyncPageProperties();
				MediaSyncHelper.CurrentAction.IsIndeterminatedProgress = true;
			}
			
			if( (this.DataContext == null) && (MediaSyncHelper.CurrentAction != null))
			{
				log.Info("SyncPage.OnInit -> set context");
				// Bind current action to progress bars
				this.DataContext = MediaSyncHelper.CurrentAction;
			}
		}
        
		/// <summary>
		/// the click handler for cancel button
		/// </summary>
		private void OnCancelButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			log.Info("SyncPage.OnCancelButtonClicked");
			
			// Disabled first because stopSyncerThread pumps messages while it waits, and that
			// could dispatch further clicks into this handler.
			this.CancelButton.IsEnabled = false;
			
			this.stopSyncerThread();

			// Full screen notification can be hidden
			MediaSyncHelper.CurrentMainWindow.IsSyncing = false;
			
			// This guard makes Shutdown run at most once across the close message, the disconnect
			// and the button.
			if(!this.DidApplicationShutDown)
			{
				this.DidApplicationShutDown = true;
				
				System.Windows.Application.Current.Shutdown();
			}
		}
		
		/// <summary>
		/// language switch button click handler
		/// </summary>
        private void OnToggleLanguageClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			log.Info("SyncPage.OnToggleLanguageClicked");
			
			AppHelper.ToggleLanguage();
		}
		
		/// <summary>
		/// Handles the click event of the toggle details button
		/// </summary>
		/// <param name="sender">
		/// A <see cref="System.Object"/> that initiated the event
		/// </param>
		/// <param name="e">
		/// A <see cref="System.EventArgs"/> containing the parameters of the event
		/// </param>
		private void OnToggleDetailsClicked(object sender, RoutedEventArgs e)
		{
			log.Info("SyncPage.OnToggleDetailsClicked");
						
			// Each storyboard sets DetailsGrid.Visibility at time zero: HideDetailsGrid to
			// Collapsed, ShowDetailsGrid to Visible. The flag passed to setToggleDetailsText
			// matches the state after the toggle.
			if(this.DetailsGrid.IsVisible == true)
			{
				MediaSyncHelper.CurrentAction.setToggleDetailsText(false);
				
				System.Windows.Media.Animation.Storyboard hideDetailsSB 
					= (System.Windows.Media.Animation.Storyboard)
							FindResource("HideDetailsGrid");
				
				base.BeginStoryboard(hideDetailsSB);
			}
			else
			{
				MediaSyncHelper.CurrentAction.setToggleDetailsText(true);
				
				System.Windows.Media.Animation.Storyboard showDetailsSB 
					= (System.Windows.Media.Animation.Storyboard)
							FindResource("ShowDetailsGrid");
				
				base.BeginStoryboard(showDetailsSB);
			}
		}
		
		/// <summary>
		/// handler for unload event of this page.
		/// </summary>
		private void OnUnloaded(object sender, System.EventArgs e)
		{
			log.Info("SyncPage.OnUnloaded");
			
			// make sure that our sync thread is stopped afterwards
			this.stopSyncerThread();
		}
		
		/// <summary>
		/// Handler for loaded event of this page, to initialize the Syncerobject and thread
		/// </summary>
		private void OnLoaded(object sender, System.EventArgs e)
		{
			log.Info("SyncPage.OnLoaded");
			
			// create the sync thread
			if(this.m_syncerThread == null)
			{
				log.Info("SyncPage.OnLoaded -> create syncer thread");
				this.m_syncerThread = new SyncerThread();
			}		
				
			// kill on missing syncet thread
			if(this.m_syncerThread == null)
			{
				MediaSyncHelper.GoToErrorPage( Lang._("MediaSync.Errors.NoSyncer.Text", "Could not create the Syncer component."), -1 );
				return;
			}
			
			// A thread can be started, but have no real job (e.g. missing or corrupt config file)
			if( this.m_syncerThread.HasError == true)
			{
				// A syncer that reports an error is never started. Its LastError goes to the error
				// page instead.
				MediaSyncHelper.GoToErrorPage( this.m_syncerThread.LastError );
				return;
			}
			else
			{
                // A failure during the run does not stop it. The outcome is judged in
                // OnSyncCompleted.
                this.m_syncerThread.StopOnError = false;
			}
			
			// Hook sync complete routine, once however often the page is loaded
            this.m_syncerThread.OnCompleted -= new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnSyncCompleted);
            this.m_syncerThread.OnCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnSyncCompleted);
			
			// Make sync visible if it isn't
			log.Info("SyncPage.OnLoaded -> mainwindow visible");
			MainWindow mainWindow = MediaSyncHelper.CurrentMainWindow;
			// DeviceOverviewPage collapses the main window before an auto-executed sync, so it is
			// shown again here to make progress visible.
			if(mainWindow.Visibility != System.Windows.Visibility.Visible)
			{
				mainWindow.Visibility = System.Windows.Visibility.Visible;
			}
			
			// Finally start sync
			if(!this.m_syncerThread.IsBusy)
			{
				// No second run starts while one is busy, so reloading the page does not restart
				// the sync.
				log.Info("SyncPage.OnLoaded -> start syncer (" + MediaSyncHelper.CurrentDevice.ConfigFile + ")");
				this.m_syncerThread.RunAsync(MediaSyncHelper.CurrentDevice.ConfigFile);
			}
		}
		
		/// <summary>
		/// calback handler for complete event of synchro thread. Redirects user to error or ok page
		/// </summary>
		private void OnSyncCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			log.Info("SyncPage.OnSyncCompleted");
			
			// if sync was cancelled, dont redirect
			if(MediaSyncHelper.CancelSyncer == true)
			{
				// A set cancel flag means the stop came from stopSyncerThread, so no result or
				// error page is shown.
				return;
			}
			
			// Full screen notification can be hidden
			if(MediaSyncHelper.CurrentMainWindow != null)
			{
				MediaSyncHelper.CurrentMainWindow.IsSyncing = false;
			}
			
			// Redirect user to result pages
			if(this.m_syncerThread != null)
			{
				// check for thread errors
				if(this.m_syncerThread.HasError)
				{
					MediaSyncHelper.GoToErrorPage( this.m_syncerThread.LastError );
					return;
				}

				// check for sync errors or warnings
				if( MediaSyncHelper.CurrentAction != null &&
					MediaSyncHelper.CurrentAction.OverallCopiedFiles <= 0 &&
					MediaSyncHelper.CurrentAction.OverallCreatedFolders <= 0 &&
					MediaSyncHelper.CurrentAction.OverallSyncWarnings.Count > 0
					)
				{
					// A run counts as failed only when it copied no file, created no folder and
					// left warnings; the last warning is shown. E.g. 0 files, 0 folders and 3
					// warnings shows the third warning, while 1 file with 3 warnings goes to the
					// result page.
					var lastError = MediaSyncHelper.CurrentAction.OverallSyncWarnings.Last();
					
					if(lastError != null)
					{
						MediaSyncHelper.GoToErrorPage( lastError );
						return;
					}
				}
			}
			
			// redirect to sync success page
			MediaSyncHelper.CurrentMainWindow.goToPage("Pages/SyncResultPage.xaml");
		}
	
		/// <summary>
		/// Stops the syncer thread and waits until is finished
		/// </summary>
		public void stopSyncerThread()
		{
			log.Info("SyncPage.stopSyncerThread");
			
			// only stop it, when it is busy
			if(this.m_syncerThread != null && this.m_syncerThread.IsBusy)
			{
				// notify syncer to cancel
				MediaSyncHelper.CancelSyncer = true;
				
				// wait exit
				log.Info("SyncPage.stopSyncerThread -> wait for thread exit");
				
				// Polls every 100 ms. DoEvents keeps dispatching work queued to the UI thread
				// while this loop waits.
				while(this.m_syncerThread.IsBusy)
				{
					// enable deep cancel
					AshApplication app = (AshApplication) Application.Current;
					app.DoEvents();
					
					// reduce processor load
					System.Threading.Thread.Sleep(100);
				}
				
				log.Info("SyncPage.stopSyncerThread -> GC");

	            // Forces a collection and waits for finalizers, so objects dropped by the finished
	            // sync are finalized before this method returns.
	            GC.Collect();
	            GC.WaitForPendingFinalizers();
			}
			else
			{
				log.Info("SyncPage.stopSyncerThread -> already stopped");
			}
		}
	}
}
