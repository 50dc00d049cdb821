/*
 * Exposes bindable properties for the category-selection page of the sync settings wizard, passing
 * every read and write through to a SyncSettingsWizardProperties object given at construction. The
 * device name, source folder and the five category flags (images, music, videos, documents,
 * default) are stored in that object, not here. Most members guard against a null wizard object by
 * returning null or false and ignoring writes, but DeviceUserFriendlyName requires a non-null one.
 * Localized texts are rebuilt on each read and re-notified when the language changes.
 */
#region Using
using System;
using System.Windows;
using System.Windows.Controls;

using DorbeLix.Interop;

using Peru;
using MediaSync.Classes;
using MediaSync.Interop.Classes;

using Uri = Peru.Uri;
#endregion



namespace MediaSync.PageProperties.SyncSettingsWizard
{
	public class CategorySelectionPageProperties : PropertyChangedNotifier
	{
		private SyncSettingsWizardProperties m_wizardProperties = null;
		
		public CategorySelectionPageProperties(SyncSettingsWizardProperties wizardProperties)
		{
			m_wizardProperties = wizardProperties;
		}
		
		public string WizardPageTitle {
			get {				
				string title = "";
				
				// A non-empty displayed name gives e.g. "Device Phone"; otherwise a set source
				// folder means an existing device ("Edit Device"), and no wizard object or no
				// source gives "Add Device".
				if(m_wizardProperties != null && m_wizardProperties.DisplayedDeviceName.Length > 0)
				{
					title = Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.Title",
				                   "Device %DEVICE_NAME%");
					title = title.Replace("%DEVICE_NAME%", m_wizardProperties.DisplayedDeviceName);
				}
				else if(m_wizardProperties != null && this.SourceUri != null)
				{										
					title = Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.TitleEditUnknown",
				                   "Edit Device");
				}
				else
				{
					title = Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.TitleAddUnknown",
				                   "Add Device");
				}
					
				return title;
			}
			// Assigned values are discarded.
			set {  }
		}
		
		public string SourcePathNote {
			get {
				return Lang._("MediaSync.SyncSettingsWizard.SourcePath.Description",
				              "Select the folder where the files are that you want to synchronize.");
			}
		}
		
		public string DeviceUserFriendlyName {
			get {
				return m_wizardProperties.UserFriendlyDeviceName;
			}
			set {				
				// An unchanged name returns without writing or notifying.
				if(m_wizardProperties.UserFriendlyDeviceName == value)
				{
					return;
				}
				
				m_wizardProperties.UserFriendlyDeviceName = value;
				
				NotifyChange("DeviceUserFriendlyName");
			}
		}
				
		public Uri SourceUri {
			get {
				// Any exception from the read, including the one raised when the wizard object is
				// null, makes the getter return null.
				try
				{
					return m_wizardProperties.SourceFolderUri;
				}
				catch(Exception)
				{
					// design time
				}
				
				return null;
			}
			set {
				// Without a wizard object the assignment is dropped and no notification is raised.
				if(m_wizardProperties == null)
				{
					return;
				}
				
				m_wizardProperties.SourceFolderUri = value;
							
				NotifyChange("SourceUri");
			}
		}
		
		public bool DoSyncImages {
			get {
				return isCategorySelected(SyncDestinationConfiguration.ProfileType.Images);
			}
			set {
				// The notification is raised even without a wizard object, so a bound control
				// re-reads the getter and falls back to false.
				if(m_wizardProperties != null)
				{					
					m_wizardProperties.setCategorySelected(SyncDestinationConfiguration.ProfileType.Images,
				                                             value);
				}
				
				NotifyChange("DoSyncImages");
			}
		}
		
		public bool DoSyncMusic {
			get {
				return isCategorySelected(SyncDestinationConfiguration.ProfileType.Music);
			}
			set {
				if(m_wizardProperties != null)
				{					
					m_wizardProperties.setCategorySelected(SyncDestinationConfiguration.ProfileType.Music,
				                                             value);
				}
				
				NotifyChange("DoSyncMusic");
			}
		}
		
		public bool DoSyncVideos {
			get {
				return isCategorySelected(SyncDestinationConfiguration.ProfileType.Videos);
			}
			set {
				if(m_wizardProperties != null)
				{					
					m_wizardProperties.setCategorySelected(SyncDestinationConfiguration.ProfileType.Videos,
				                                             value);
				}
				
				NotifyChange("DoSyncVideos");
			}
		}
		
		public bool DoSyncDocuments {
			get {
				return isCategorySelected(SyncDestinationConfiguration.ProfileType.Documents);
			}
			set {
				if(m_wizardProperties != null)
				{					
					m_wizardProperties.setCategorySelected(SyncDestinationConfiguration.ProfileType.Documents,
				                                             value);
				}
				
				NotifyChange("DoSyncDocuments");
			}
		}
		
		public bool DoSyncDefault {
			get {
				return isCategorySelected(SyncDestinationConfiguration.ProfileType.Default);
			}
			set {
				if(m_wizardProperties != null)
				{					
					m_wizardProperties.setCategorySelected(SyncDestinationConfiguration.ProfileType.Default,
				                                             value);
				}
				
				NotifyChange("DoSyncDefault");
			}
		}
				
		public string CategoriesNote {
			get {
				return Lang._("MediaSync.SyncSettingsWizard.Categories.Description",
				              "Select the file types you want to synchronize.");
			}
		}
		
		/// <summary>
		/// Shared by the five category getters; reports false when no wizard object exists.
		/// </summary>
		protected bool isCategorySelected(SyncDestinationConfiguration.ProfileType nType)
		{
			if(m_wizardProperties == null)
			{
				return false;
			}
			
			return m_wizardProperties.isCategorySelected(nType);
		}
		
		/// <summary>
		/// Refreshes only the localized texts; the wizard-backed values do not depend on language.
		/// </summary>
		protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
		{
			NotifyChange("WizardPageTitle");
			NotifyChange("SourcePathNote");
			NotifyChange("CategoriesNote");
		}
	}
}
