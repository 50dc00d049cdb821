using System;
using System.Windows;
using System.Windows.Controls;
using DorbeLix.Interop;
using MediaSync.Classes;
using MediaSync.PageProperties;
using MediaSync.Shared;

namespace MediaSync.Pages
{
	/// <summary>
	/// This is the detail view for each device. The device is identified and
	/// some basic informations are shown. as well as a prepared configuration
	/// or a sync start button. This is the default page for autorun situations
	/// </summary>
	public partial class DeviceOverviewPage : WmPage
	{
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		
		/// <summary>
		/// Initializes a new instance of the DeviceOverviewPage
		/// </summary>
		public DeviceOverviewPage()
		{
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Initializes a new instance of the DeviceOverviewPage
		/// </summary>
		/// <param name="pageState">
		/// A <see cref="DeviceOverviewPageProperties.DisplayState"/> which extends the page behavior
		/// </param>
		public DeviceOverviewPage(DeviceOverviewPageProperties.DisplayState pageState)
		{
			this.InitializeComponent();
			
			PageSettings.PageState = pageState;
		}

		/// <summary>
		/// Initializes this page
		/// </summary>
		private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// Init must run first, because the checks below read the PageSettings values it fills.
			Init();
			
			log.Info("DeviceOverviewPage - OnLoaded");
			
			// _Missing configuration ? abort
			if(PageSettings.PageState == DeviceOverviewPageProperties.DisplayState.ConfigStored && !PageSettings.HasConfigurationFile)
			{
				MediaSyncHelper.GoToErrorPage( Lang._("MediaSync.Errors.NoConfigurationStored", "The configuration file could not be stored. Please reconnect the Device and try again."), -1);
				return;
			}
			
			// _Called with config param
			if(PageSettings.DoAutoExecute && PageSettings.HasConfigurationFile)
			{
				// This branch comes before the device check because Init returns early when a
				// config argument is given, which leaves DeviceName and RootUri unset.
				log.Info("DeviceOverviewPage - OnLoad: Called with config param");

				// we just show mini sync startup window for starting sync
				// (drive letter could be changed e.g.)
				MediaSyncHelper.CurrentMainWindow.Visibility = System.Windows.Visibility.Collapsed;
				// SyncPage.OnLoaded makes the window visible again.
				this.StartSync();
				return;
			}
			
			// _Missing device information -> abort
			if(MediaSyncHelper.CurrentDevice.SerialNumber.Length <= 0 ||
				PageSettings.RootUri == null)
			{
				// An empty serial number or a missing RootUri alone is enough to abort.
				MediaSyncHelper.GoToErrorPage( Lang._("MediaSync.Errors.MissigNeededDeviceInformation", "The given device information are empty or invalid."), -1);
				return;
			}
		}
		
		/// <summary>
		/// Initialises this page with the needed page properties
		/// </summary>
		private void Init()
		{
			log.Info("DeviceOverviewPage - Init");

			//Init DeviceInformation from App Parameter
			MediaSyncHelper.CurrentDevice = DeviceInformation.createFromAppArguments();
						
			// Apply Configfile
			if(MediaSyncHelper.CurrentDevice.ConfigFile != null)
			{
				// A config file passed as an argument always means auto-execute, and the registry
				// is not read.
				PageSettings.ConfigurationFileUri = MediaSyncHelper.CurrentDevice.ConfigFile;
				PageSettings.DoAutoExecute = true;
				return;
			}
			
			// Initialze Properties
			log.Info("DeviceOverviewPage - Init -> Set Properties");
			
			PageSettings.DeviceName = MediaSyncHelper.CurrentDevice.UserFriendlyName;
			PageSettings.RootUri = MediaSyncHelper.CurrentDevice.RootUri;
			
			// The registry lookup is skipped only when both serial number and RootUri are missing.
			// OnLoaded then shows the error page.
			if(MediaSyncHelper.CurrentDevice.SerialNumber.Length <= 0 &&
			   PageSettings.RootUri == null)
			{
				return;
			}
			
			Peru.Uri configFile = RegistryManager.DeviceData.GetConfigUri();
			
			// A stored config is used only if its file still exists. Otherwise
			// ConfigurationFileUri keeps its previous value.
			if(configFile != null && Peru.System.FileExists(configFile))
			{
				PageSettings.ConfigurationFileUri = configFile;
			}
			
			if(RegistryManager.DeviceData.IsAutoExecuted())
			{
				PageSettings.DoAutoExecute = true;                
			}
		}

		/// <summary>
		/// Handles the click event of the cancel button. This will terminate
		/// the application
		/// </summary>
		private void OnCancelButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{	
			log.Info("DeviceOverviewPage - OnCancelButtonClicked");
			
			// The flag keeps Shutdown from being called twice for this page.
			if(!this.DidApplicationShutDown)
			{
				this.DidApplicationShutDown = true;
				
				System.Windows.Application.Current.Shutdown();
			}
		}
		
		/// <summary>
		/// Handles the language switch button click event. Toggles the language
		/// </summary>
        private void OnToggleLanguageClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			log.Info("DeviceOverviewPage - OnToggleLanguageClicked");
			
			AppHelper.ToggleLanguage();
		}
		
		/// <summary>
		/// Starts the syncing process
		/// </summary>
		private void StartSync()
		{
			// Checked again here because the file may be gone by now, and auto-executed starts
			// come straight from OnLoaded.
			if(!this.PageSettings.HasConfigurationFile || !Peru.System.FileExists(this.PageSettings.ConfigurationFileUri))
			{
				MediaSyncHelper.GoToErrorPage( Lang._("MediaSync.Errors.WrongOrInvalidConfiguration", "The configuration is empty or invalid."), -1);
				return;
			}

			// CurrentDevice.ConfigFile must be set before navigating, because SyncPage.OnLoaded
			// passes it to the syncer.
			log.Info("DeviceOverviewPage - StartSync -> " + this.PageSettings.ConfigurationFileUri);
			
			// Set the path of used syncer config to the syncer.
			MediaSyncHelper.CurrentDevice.ConfigFile = this.PageSettings.ConfigurationFileUri;
			
			// Update configfile for startup window
			AppHelper.setAppArgument(ArgumentList.ARG_CONFIGURATION_URI, this.PageSettings.ConfigurationFileUri.ToString());
            
			// store config file and autoexecutebit for current device in registry
			if(!string.IsNullOrEmpty(MediaSyncHelper.CurrentDevice.ID))
			{
				RegistryManager.DeviceData.SetConfigUri(this.PageSettings.ConfigurationFileUri);
				// DoAutoExecute is only ever set to true on this page, so "Sync now" never clears
				// an auto-execute flag already read from the registry.
				RegistryManager.DeviceData.SetAutoExecuted(PageSettings.DoAutoExecute);                
			}

			//Start sync.
			MediaSyncHelper.CurrentMainWindow.goToPage("Pages/SyncPage.xaml");
		}

		/// <summary>
		/// Handles the click event of the sync button (autostart execution)
		/// </summary>
		private void OnStartSyncClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			log.Info("DeviceOverviewPage - OnStartSyncClicked");
			
			// close drop down
			this.SyncSplitButton.IsOpen = false;
			
			//Check if config file exists
			if(!PageSettings.HasConfigurationFile)
			{
				// Open edit config dialog
				log.Info("DeviceOverviewPage - OnStartSyncClicked -> redirect to edit config");
				// Without a configuration, Sync opens the settings wizard instead of syncing.
				this.OnEditConfigurationClicked(sender, e);
				return;
			}
			
			// A sender that is not a Button, or whose Tag is not a string, ends in the catch and
			// leaves the flag unchanged.
			try
			{
				// setup auto start flag
				if((string)((Button)sender).Tag == "Autorun")
				{
					PageSettings.DoAutoExecute = true;	
				}
			}
			catch(Exception)
			{
				// nothing to do
			}
			
			StartSync();
		}
		
		/// <summary>
		/// Handles the the click event of the edit config button
		/// </summary>
		private void OnEditConfigurationClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			log.Info("DeviceOverviewPage - OnEditConfigurationClicked");

			// close drop down
			this.SyncSplitButton.IsOpen = false;

			Page currentPage = new SyncSettingsWizardPage(PageSettings.ConfigurationFileUri);
			
			MediaSyncHelper.CurrentMainWindow.goToPage(currentPage);
		}

		/// <summary>
		/// Handles the the click event of the ignore button
		/// </summary>
        private void OnIgnoreButtonClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			// close drop down
			this.SyncSplitButton.IsOpen = false;

			MessageBoxResult result = MessageBox.Show(Lang._("MediaSync.DeviceOverviewPage.IgnoreDeviceQuestion.Text", "An ignored device won't be synced anymore. You need to edit the device configuration to undo this.\nDo you really want to ignore this device?"), Lang._("MediaSync.DeviceOverviewPage.IgnoreDeviceQuestion.Title", "Do you really want to ignore this device?"), MessageBoxButton.YesNo, MessageBoxImage.Question);
			
			// With a Yes/No box, only Yes reaches the ignore step.
			if(result == MessageBoxResult.No)
			{
				return;
			}
			
			// Remove all settings for device
			log.Info("DeviceOverviewPage - OnIgnoreButtonClicked -> Do Ignore");
			RegistryManager.DeviceData.SetState(RegistryManager.DeviceState.Ignored);
			
			if(!this.DidApplicationShutDown)
			{
				this.DidApplicationShutDown = true;
				
				System.Windows.Application.Current.Shutdown();
			}
		}
	}
}
