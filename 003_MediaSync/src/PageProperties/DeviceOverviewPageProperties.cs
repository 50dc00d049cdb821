/*
 * Bindable view model for the device overview page. It holds the device's name, root URI,
 * configuration-file URI, auto-execute flag and page state, and derives the image, title,
 * headline, description, drive text and button text from them. Each setter raises change
 * notifications for its own property and for every derived property that reads it, so bindings
 * refresh. A configuration counts as known only when its file exists, and the ConfigStored state
 * takes precedence over that in all text and image choices. A language change re-raises the
 * translated text properties.
 */
using System.Windows;
using MediaSync.Classes;
using Peru;
using System.Windows.Media;
using MediaSync.Shared;
using DorbeLix.Interop;
using System;
using System.IO;
using Uri = Peru.Uri;

namespace MediaSync.PageProperties
{
    // must derrive from PropertyChangedNotifier in order to be data bindable
    public class DeviceOverviewPageProperties : PropertyChangedNotifier
    {
        /// <summary>
        /// Start is the initial state, and ConfigStored switches the texts and image to their
        /// "configured" variants. The getters have no separate branch for ConfigAborted, so it
        /// behaves like Start.
        /// </summary>
        public enum DisplayState
        {
            Start = 0,
            ConfigStored,
            ConfigAborted
        }

        private DisplayState           m_currentState;
        private string                 m_sDeviceName;            // short name, that identifies the device to the user, e.g. 'KINDLE'.
        private Uri                    m_rootUri;                // e.g. 'file:///D:/' or 'mtp://'
        private Uri                    m_configurationFileUri;   // the path, where the mediasync config file from the last sync is stored
        private bool                   m_bDoAutoExecute;         // if true, the sync is started automatically

        public DeviceOverviewPageProperties()
        {
            // The field already defaults to Start, so the setter's equality check returns early
            // and no notification is raised here.
            PageState             = DisplayState.Start;
            m_sDeviceName         = null;
            m_configurationFileUri      = null;
            m_bDoAutoExecute      = false;
        }
        
        // these properties must be used to set the data-relevant members.
        // each on calls the respective PropertyChanged event to let the elements update their bindings        
        public DisplayState PageState
        {
            get
            {
                return m_currentState;
            }
            set
            {
                if (m_currentState == value)
                {
                    return;
                }

                m_currentState = value;

                // Re-notifies each property whose getter reads PageState: the image and the three
                // texts that prefer the ConfigStored variant.
                NotifyChange("PageState");
                NotifyChange("DeviceImageSource");
                NotifyChange("PageTitle");
                NotifyChange("DescriptionHeadline");
                NotifyChange("DescriptionText");
            }
        }   
             
        public string DeviceName
        {
            get
            {
                if (m_sDeviceName != null)
                {
                    return m_sDeviceName;
                }
                return "";
            }
            set
            {
                if (m_sDeviceName == value)
                {
                    return;
                }
                m_sDeviceName = value;

                // StorageDriveText and DescriptionHeadline insert the device name, so they refresh
                // along with it.
                NotifyChange("DeviceName");
                NotifyChange("StorageDriveText");
                NotifyChange("DescriptionHeadline");
            }
        }      

        public Uri RootUri
        {
            get
            {
                return m_rootUri;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment
                // notifies, even when the same URI is set again.
                m_rootUri = value;

                NotifyChange("RootUri");
                NotifyChange("DeviceImageSource"); // changes image
                NotifyChange("StorageDriveText");
                NotifyChange("HasStorageDriveText");
            }
        }
        
        public ImageSource DeviceImageSource
        {            
            get
            {
                if (IsDesignTime == true)
                {
                    return null; // don't let any images be loaded during design time
                }

                String sImageName = "usb_128x128.png"; // default
                // ConfigStored wins over the URI, so a stored configuration shows the check image
                // even for a non-file device. Otherwise any non-file scheme shows the device
                // image, and a null URI or a file URI keeps the USB image.
                if (this.PageState == DisplayState.ConfigStored)
                {
                    sImageName = "check_done_128x128.png";
                }
                else if (m_rootUri != null && m_rootUri.Scheme != "file")
                {
                    sImageName = "device_128x128.png"; // MTP device probably, because its not a local path, but an Uri
                }                

                return ResourceLoader.GetImage(sImageName);
            }            
        }

        // get the drive letter, if this device has one as local path
        private string GetDriveLetter()
        {
            // Only file URIs can have a drive; any other scheme gives an empty string.
            if (this.RootUri == null || this.RootUri.Scheme != "file")
            {
                return "";
            }

            // Returns the whole trimmed path, not only the drive: a path such as '/D:/' trims to
            // 'D:', while '/D:/Music/' gives 'D:/Music'.
            string sPath = this.RootUri.Path.Trim('/', '\\');
            // Paths shorter than two characters, such as '/' trimmed to an empty string, give an
            // empty result.
            if (sPath == null || sPath.Length < 2)
            {
                return "";
            }
            
            return sPath;
        }

        public string StorageDriveText
        {
            get
            {
                if (this.RootUri == null)
                {                    
                    return "";
                }

                var sDriveLetter = GetDriveLetter();
                string sText = "";

                // Only a result of exactly two characters is shown as a drive; longer paths such
                // as 'D:/Music' fall back to the device-name text.
                if (sDriveLetter.Length == 2)
                {
                    sText = Lang._("MediaSync.DeviceOverviewPage.StorageDriveX", "Storage Drive (%DRIVE_LETTER%)");
                    sText = sText.Replace("%DRIVE_LETTER%", sDriveLetter);
                }
                else
                {
                    sText = Lang._("MediaSync.DeviceOverviewPage.StorageDriveName", "Device with Storage:\n%DEVICE_NAME%");                    
                    sText = sText.Replace("%DEVICE_NAME%", this.DeviceName);
                }

                return sText;
            }
        }

        public bool HasStorageDriveText
        {
            get
            {
                // Tracks only whether a root URI is set; the text itself may still contain an
                // empty device name.
                if (this.RootUri == null)
                {
                    return false;
                }

                return true;
            }
        }

        // set an Uri to an existing config as soon as we know it
        public Uri ConfigurationFileUri
        {
            get
            {
                if (m_configurationFileUri == null)
                {
                    return null;
                }
                return m_configurationFileUri;
            }
            set
            {
                // Remembers whether a Uri was set before, so the dependent properties are notified
                // whenever a config file was or now is known.
                bool bHadConfigurationFileUri = (m_configurationFileUri != null);
                m_configurationFileUri = value;

                NotifyChange("ConfigurationFileUri");

                // Notifies only when a configuration was known before or exists now. For example,
                // replacing null with the URI of a missing file raises nothing beyond
                // ConfigurationFileUri, since neither condition holds.
                if (bHadConfigurationFileUri == true || this.HasConfigurationFile == true)
                {
                    NotifyChange("HasConfigurationFile");
                    NotifyChange("PageTitle");
                    NotifyChange("DescriptionHeadline");
                    NotifyChange("DescriptionText");
                    NotifyChange("StartSyncButtonText");
                }
            }
        }

        public bool HasConfigurationFile
        {
            get
            {
                // In the designer it reports true, so the known-device texts appear without any
                // file system access.
                if (IsDesignTime == true)
                {
                    return true;
                }
                
                // The file's existence is checked on every read, so each getter that depends on it
                // queries the file system again.
                return m_configurationFileUri != null && Peru.System.FileExists(m_configurationFileUri);
            }
        }

        public string PageTitle
        {
            // no need to call the Property_Changed event here, as it is called when the language was changed
            get
            {                       
                // ConfigStored takes precedence, then a known configuration file, and otherwise
                // the new-device title is used.
                if (this.PageState == DisplayState.ConfigStored)
                {
                    return Lang._("MediaSync.DeviceOverviewPage.Title.DeviceConfigured", "Device configured");
                }
                else if (this.HasConfigurationFile == true)
                {
                    return Lang._("MediaSync.DeviceOverviewPage.Title.KnownDevice", "Known Device connected");
                }

                return Lang._("MediaSync.DeviceOverviewPage.Title.NewDevice", "New Device connected");
            }
            
            set { }
        }


        public string StartSyncButtonText
        {
            get
            {                
                // Depends only on the configuration file and not on PageState, so in the
                // ConfigStored state it still reads Configure as long as the file does not exist.
                if (this.HasConfigurationFile == true)
                {
                    return Lang._("MediaSync.DeviceOverviewPage.StartSync", "Start Sync");
                }

                return Lang._("MediaSync.DeviceOverviewPage.Configure", "Configure");
            }
        }

        public bool DoAutoExecute
        {
            get
            {
                return m_bDoAutoExecute;
            }
            set
            {
                // Equal values return early; no other property here reads this flag, so only its
                // own binding is notified.
                if (m_bDoAutoExecute == value)
                {
                    return;
                }
                this.m_bDoAutoExecute = value;
                NotifyChange("DoAutoExecute");     
            }
        }

        public string DescriptionHeadline
        {
             get
             {
                string sHead = "";

                // Same precedence as PageTitle: stored state first, then a known file, then a new
                // device.
                if (this.PageState == DisplayState.ConfigStored)
                {
                    sHead = Lang._("MediaSync.DeviceOverviewPage.DeviceConfigured.Headline", "You configured the device \"%DEVICE_NAME%\" successfully!");
                }
                else if (this.HasConfigurationFile == true)
                {
                    sHead = Lang._("MediaSync.DeviceOverviewPage.KnownDevice.Headline", "You connected the known device \"%DEVICE_NAME%\".");
                }
                else
                {
                    sHead = Lang._("MediaSync.DeviceOverviewPage.NewDevice.Headline", "You connected the new device \"%DEVICE_NAME%\".");
                }
                 // The name comes from DeviceName, so an unset name inserts an empty string
                 // between the quotes.
                 sHead = sHead.Replace("%DEVICE_NAME%", this.DeviceName);

                 return sHead;
             }
        }

        public string DescriptionText
        {
            get
            {                
                string sText = "";

                if (this.PageState == DisplayState.ConfigStored)
                {
                    sText = Lang._("MediaSync.DeviceOverviewPage.DeviceConfigured.Text", "From now on you can synchronize this device repeatedly without reconfiguration.\n\n%PROGRAMNAME% can now scan the device for new files and synchronize them on your computer.\n\nYou can now change the configuration for this device or start the synchronization immediately.");
                }
                else if (this.HasConfigurationFile == true) 
                {
                    sText = Lang._("MediaSync.DeviceOverviewPage.KnownDevice.Text", "You already stored a configuration for this device, to synchronize files.\n\n%PROGRAMNAME% can now scan the device for new files and synchronize them on your computer.\n\nYou can now change the configuration for this device or start the synchronization immediately.");
                }
                else
                {
                    sText = Lang._("MediaSync.DeviceOverviewPage.NewDevice.Text", "%PROGRAMNAME% can scan the device for new files and synchronize them on your computer.\n\nBut first we need to know, which files should be copied to which folder on your computer.\n\nOnce you stored the configuration, you can start the synchronization of the device immediately. Even if the device will be connected again later, you can synchronize it with just one click.");
                }

                // Only %PROGRAMNAME% is substituted; the translated text is otherwise used as it
                // is.
                sText = sText.Replace("%PROGRAMNAME%", ProductInfo.ApplicationName);

                return sText;
             }
        }

        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
            // Re-raises every text that goes through Lang._; the image and boolean properties do
            // not depend on the language and are left alone.
            this.NotifyChange("PageTitle");
            this.NotifyChange("StorageDriveText");            
            this.NotifyChange("DescriptionHeadline");
            this.NotifyChange("DescriptionText");
            this.NotifyChange("StartSyncButtonText");            
        }
    }
}
