/*
 * Backs one category page of the sync settings wizard: the target folder, the allowed file
 * extensions, and whether the category's default extensions or the user's own list apply. The
 * constructor first runs init to derive defaults from the profile type and the device, then
 * overwrites them with any configuration the wizard already holds for that type. Extensions are
 * kept as a regex of the form .*\.(a|b)$, and AllowedFileExtensions converts between that and a
 * comma list. Each setter that changes an input clears the cached configuration, so CurrentConfig
 * rebuilds it lazily and getConfigErrorMsg validates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using MediaSync.Classes;
using System.Text.RegularExpressions;
using MediaSync.Interop.Classes;
using MediaSync.Interop;
using DorbeLix.Interop;
using Peru;

namespace MediaSync.PageProperties.SyncSettingsWizard
{
	public class CategoryPageProperties : PropertyChangedNotifier
	{
		/// <summary>
		/// The regex that init builds from the category's default extension list; it is used
		/// instead of m_sAllowedFilesRegEx whenever UseOwnFileExtensions is false.
		/// </summary>
		private string m_sDefaultAllowedFilesRegEx;
		private bool m_bUseOwnFileExtensions;
		private Peru.Uri m_targetUri;
		/// <summary>
		/// The user's or the loaded extension regex, for example .*\.(jpg|png)$; it is never null
		/// after init, though it may be empty for an unknown profile type.
		/// </summary>
		private string m_sAllowedFilesRegEx;
        /// <summary>
        /// Cached result of CurrentConfig; null means it must be rebuilt from the current fields on
        /// the next read.
        /// </summary>
        private SyncDestinationConfiguration m_currentConfig;

		public CategoryPageProperties(SyncDestinationConfiguration.ProfileType nType, SyncSettingsWizardProperties wizardProperties) : base()
		{
			// init must run first, because the comparison below needs m_sDefaultAllowedFilesRegEx
			// and the defaults remain in place when no stored configuration exists.
			init(nType, wizardProperties);

			if (wizardProperties != null && wizardProperties.hasCategoryConfiguration(nType))
			{
				m_currentConfig = wizardProperties.getCategoryConfiguration(nType);

				// A missing stored configuration leaves the defaults from init untouched.
				if (m_currentConfig == null) return;

				String sFileTypes = m_currentConfig.getAllowedFilesRegEx();

				// This is a string value comparison: a stored regex equal to the category default
				// keeps the default option selected, and any other regex turns on the user's own
				// list.
				if (sFileTypes != m_sDefaultAllowedFilesRegEx)
				{
					m_bUseOwnFileExtensions = true;
				}
				else
				{
					m_bUseOwnFileExtensions = false;
				}

				m_sAllowedFilesRegEx = sFileTypes;
				m_targetUri = m_currentConfig.getDestinationFolderUri();
			}
		}

		public SyncDestinationConfiguration.ProfileType CategoryType { get; set; }

		public String WizardPageTitle
		{
			// The setter discards the value, because the title is derived only from CategoryType.
			set { }
			get
			{
                if (IsDesignTime) return null;

				switch (CategoryType)
				{
					case SyncDestinationConfiguration.ProfileType.Images:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.Images.Title", "Images");

					case SyncDestinationConfiguration.ProfileType.Music:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.Music.Title", "Music");

					case SyncDestinationConfiguration.ProfileType.Videos:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.Videos.Title", "Videos");

					case SyncDestinationConfiguration.ProfileType.Documents:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.Documents.Title", "Documents");

					case SyncDestinationConfiguration.ProfileType.Default:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.AllFiles.Title", "All Files");

					default:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultTitle", "File Type Settings");
				}
			}
		}

		public ImageSource CategoryImageSource
		{
			get
			{
                if (IsDesignTime) return null;

				switch (CategoryType)
				{
					case SyncDestinationConfiguration.ProfileType.Images:
						return ResourceLoader.GetImage("photo_128x128.png");

					case SyncDestinationConfiguration.ProfileType.Music:
						return ResourceLoader.GetImage("music_128x128.png");

					case SyncDestinationConfiguration.ProfileType.Videos:
						return ResourceLoader.GetImage("video_128x128.png");

					case SyncDestinationConfiguration.ProfileType.Documents:
						return ResourceLoader.GetImage("document_128x128.png");

					case SyncDestinationConfiguration.ProfileType.Default:
                        return ResourceLoader.GetImage("settings_128x128.png");

					// Unknown types share the settings image with Default.
					default:
						return ResourceLoader.GetImage("settings_128x128.png");
				}
			}
		}

		public Peru.Uri TargetUri
		{
			get
			{
                if (IsDesignTime) return null;

				return m_targetUri;
			}
			set
			{
				// An unchanged value returns early, so the cached configuration survives and no
				// change is raised.
				if (m_targetUri == value) return;

				m_targetUri = value;

				//reset current configuration to invalidate current config
				m_currentConfig = null;

				NotifyChange("TargetUri");
			}
		}

		public String AllowedFileExtensions
		{
			get
			{
				String sTempFileExtensions = m_sAllowedFilesRegEx;

				// Turns the stored regex back into a comma list. For .*\.(jpg|png)$ the prefix and
				// suffix are removed, leaving jpg|png, which becomes jpg,png.
				if (sTempFileExtensions.StartsWith(".*\\.("))
				{
					sTempFileExtensions = sTempFileExtensions.Replace(".*\\.(", "");
				}

				if (sTempFileExtensions.EndsWith(")$"))
				{
					sTempFileExtensions = sTempFileExtensions.Replace(")$", "");
				}

				// Trimming the bars first keeps a stray separator at either end from showing up as
				// a leading or trailing comma.
				sTempFileExtensions = sTempFileExtensions.Trim(new char[] { '|' });
				sTempFileExtensions = sTempFileExtensions.Replace("|", ",").Replace(",,", ",");

				return sTempFileExtensions;
			}
			// Worked trace: " JPG, png " becomes "jpg, png", then "jpg,png", then gets the prefix
			// and suffix, and finally becomes .*\.(jpg|png)$. An empty input yields .*\.()$, which
			// is seven characters long and is rejected by CurrentConfig.
			set
			{
				//make input text all lowercase, trim it and replace each whitespace
				String sInFileExtensions = value.Trim().ToLower();
				sInFileExtensions = Regex.Replace(sInFileExtensions, @"\s", " ", RegexOptions.IgnoreCase);

				//ignore all spaces after each comma (", " => ",")
				sInFileExtensions = sInFileExtensions.Replace(", ", ",");

				//replace placeholder for ALL FILES
				sInFileExtensions = sInFileExtensions.Replace(".*", ".-ALL FILES-.");

				//remove all non-alphabethical characters
				sInFileExtensions = Regex.Replace(sInFileExtensions, @"[^a-z0-9\.\,\- ]", "", RegexOptions.IgnoreCase);

				//put ALL FILES placeholder back to original
				sInFileExtensions = sInFileExtensions.Replace(".-ALL FILES-.", ".*");

				// Leading or trailing commas are trimmed before the prefix and suffix are added, so
				// they leave no empty alternative inside the group.
				sInFileExtensions = sInFileExtensions.Trim(new char[] { ',' });
				// The prefix and suffix are added after the filter; otherwise the backslash and
				// the parentheses would be removed.
				if (!sInFileExtensions.StartsWith(".*\\.("))
				{
					sInFileExtensions = ".*\\.(" + sInFileExtensions;
				}

				if (!sInFileExtensions.EndsWith(")$"))
				{
					sInFileExtensions = sInFileExtensions + ")$";
				}

				sInFileExtensions = sInFileExtensions.Replace(",", "|").Replace("||", "|");

				// Comparing the normalized result means that entering the same list with different
				// spacing or case causes no change and does not clear the cached configuration.
				if (m_sAllowedFilesRegEx == sInFileExtensions) return;

				m_sAllowedFilesRegEx = sInFileExtensions;

				//reset current configuration to invalidate current config
				m_currentConfig = null;

				NotifyChange("AllowedFileExtensions");
			}
		}

		/// <summary>
		/// This property and UseDefaultFileExtensions are two opposite views of the same flag, so
		/// each setter raises a change for both names.
		/// </summary>
		public Boolean UseOwnFileExtensions
		{
			get
			{
                // At design time this reports true, and UseDefaultFileExtensions reports false, so
                // designers show the custom-list state.
                if (IsDesignTime) return true;

				return m_bUseOwnFileExtensions;
			}
			set
			{
				if (value == m_bUseOwnFileExtensions) return;

				m_bUseOwnFileExtensions = value;

				//reset current configuration to invalidate current config
				m_currentConfig = null;

				NotifyChange("UseOwnFileExtensions");
				NotifyChange("UseDefaultFileExtensions");
			}
		}

        public Boolean AllowUserDefinedExtensions
        {
            get
            {
                if (IsDesignTime) return true;

                //custom category is specified to sync all files which are not specified in the other file types.
                //therefore it is not possible to define a custom list of allowed file extenstions.
                if (CategoryType == SyncDestinationConfiguration.ProfileType.Default) return false;
                
                return true;
            }
        }


		public Boolean UseDefaultFileExtensions
		{
			get
			{
                if (IsDesignTime) return false;

				return !m_bUseOwnFileExtensions;
			}
			set
			{
				if (value == !m_bUseOwnFileExtensions) return;

				m_bUseOwnFileExtensions = !value;

				//reset current configuration to invalidate current config
				m_currentConfig = null;

				NotifyChange("UseDefaultFileExtensions");
				NotifyChange("UseOwnFileExtensions");
			}
		}

		public String DefaultFileExtensionsText
		{
			get
			{
                if (IsDesignTime) return null;

				switch (CategoryType)
				{
					case SyncDestinationConfiguration.ProfileType.Images:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultFileExtensionsText.Images", "Use all common image file extensions");
					case SyncDestinationConfiguration.ProfileType.Music:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultFileExtensionsText.Music", "Use all common music file extensions");
					case SyncDestinationConfiguration.ProfileType.Videos:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultFileExtensionsText.Videos", "Use all common video file extensions");
					case SyncDestinationConfiguration.ProfileType.Documents:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultFileExtensionsText.Documents", "Use all common document file extensions");
					default:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.DefaultFileExtensionsText.Common", "Use all common file extensions for this file type");
				}
			}
		}

		public String TargetPathNote
		{
			get
			{
                if (IsDesignTime) return null;

				switch (CategoryType)
				{
					case SyncDestinationConfiguration.ProfileType.Images:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.Images", "Select the folder where the image files should be stored.");
					case SyncDestinationConfiguration.ProfileType.Music:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.Music", "Select the folder where the music files should be stored.");
					case SyncDestinationConfiguration.ProfileType.Videos:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.Videos", "Select the folder where the video files should be stored.");
					case SyncDestinationConfiguration.ProfileType.Documents:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.Documents", "Select the folder where document files should be stored.");
					case SyncDestinationConfiguration.ProfileType.Default:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.AllFiles", "Select the folder where all other file types should be stored.");
					default:
						return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.TargetPathNote.Common", "Select the folder where the files should be stored.");
				}
			}
		}

		public String NotChangeableFileExtensionsNote
		{
			get
			{
                if (IsDesignTime) return null;

				if (CategoryType == SyncDestinationConfiguration.ProfileType.Default)
				{
					return Lang._("MediaSync.SyncSettingsWizard.CategoryPage.NotChangeableFileExtensionsNote.AllFiles", "This category syncs all files to the given target folder that are not covered by another activated file type.");
				}
				else
				{
					String sNote = Lang._("MediaSync.SyncSettingsWizard.CategoryPage.NotChangeableFileExtensionsNote.Common", "This file type syncs all files with the file extensions:");
					// The extensions are placed on a new line as the comma list derived from the
					// stored regex.
					sNote += "\n" + AllowedFileExtensions;
					return sNote;
				}
			}
		}


		/// <summary>
		/// Raises changes for both values so that bound views re-read fields that were set
		/// directly, as the constructor does, rather than through the setters.
		/// </summary>
		public void updateUserInterface()
		{
			NotifyChange("TargetUri");
			NotifyChange("AllowedFileExtensions");
		}

		//get current config
		public SyncDestinationConfiguration CurrentConfig
		{
			get
			{
				if (m_currentConfig == null)
				{
					// The default regex applies unless the user's own list is selected.
					String sCategoryFileTypes = m_sDefaultAllowedFilesRegEx;

					if (UseOwnFileExtensions)
					{
						sCategoryFileTypes = m_sAllowedFilesRegEx;
					}

					// Seven characters is exactly the length of the empty pattern .*\.()$, so an
					// empty list, or the empty regex from an unknown type, gives null here. This
					// null is not cached, so the next read tries again.
					if (sCategoryFileTypes.Length <= 7 || m_targetUri == null)
                    {
                        return null;
                    }

					// A configuration that fails to construct is reported as null, and
					// getConfigErrorMsg turns that into the extension error message.
					try
					{
						m_currentConfig = new SyncDestinationConfiguration(sCategoryFileTypes, m_targetUri, CategoryType);
					}
					catch (Exception)
					{
						m_currentConfig = null;
					}
				}

				return m_currentConfig;
			}
		}

		public String getConfigErrorMsg()
		{
			// The target folder is checked first, so an invalid folder is reported even when the
			// extensions are also wrong.
			if (m_targetUri == null || m_targetUri.IsEmpty || !m_targetUri.IsFolder || m_targetUri.IsRelative)
			{
				return Lang._("MediaSync.SyncSettingsWizard.Errors.InvalidTargetPath", "Please check the target folder. The currently entered folder contains invalid characters or is empty.");
			}

			// Reading CurrentConfig may build the configuration and cache it.
			SyncDestinationConfiguration config = CurrentConfig;

			if (config == null || !(config.isValid()))
			{
				return Lang._("MediaSync.SyncSettingsWizard.Errors.MissingOrInvalidAllowedFileExtenstions", "Please enter at least one file extension or a list of valid extensions.");
			}

			// Null means the page is valid; otherwise the localized message is returned.
			return null;
		}

		/// <summary>
		/// Sets the category defaults. Without wizardProperties the folder has no device part.
		/// </summary>
		private void init(SyncDestinationConfiguration.ProfileType nType, SyncSettingsWizardProperties wizardProperties)
		{
			CategoryType = nType;
			m_currentConfig = null;
			m_bUseOwnFileExtensions = false;


			// The device part prefers the user-friendly name and falls back to the device name,
			// with a "-" appended when it is not empty. For example, the name Tab and serial 123
			// give /<application name>/Tab-123/.
			String uniqueUserFolderPart = wizardProperties != null ? wizardProperties.UserFriendlyDeviceName : null;
			if ((uniqueUserFolderPart == null || uniqueUserFolderPart.Length <= 0) && wizardProperties != null)
			{
				uniqueUserFolderPart = wizardProperties.DeviceInformation.Name;
			}
			if (uniqueUserFolderPart != null && uniqueUserFolderPart.Length > 0)
			{
				uniqueUserFolderPart = uniqueUserFolderPart + "-";
			}


			String deviceRelativeDestinationPath = "/" + ProductInfo.ApplicationName + "/" + uniqueUserFolderPart + (wizardProperties != null ? wizardProperties.DeviceInformation.SerialNumber : "") + "/";
			deviceRelativeDestinationPath = Peru.System.FixInvalidCharsInPath(deviceRelativeDestinationPath, "", false);

			List<String> tempDefaultExtensions = null;
			switch (nType)
			{
				case SyncDestinationConfiguration.ProfileType.Images:
					tempDefaultExtensions = new List<String>(Constants.DefaultFileExtensions.Images);
					//using Pathes.NativePathToUri(...) instead of Pathes.PathToUri(...) to ensure path is a valid native path
					m_targetUri = Pathes.NativePathToUri(GetFolderPath(Environment.SpecialFolder.MyPictures) + deviceRelativeDestinationPath);
					break;

				case SyncDestinationConfiguration.ProfileType.Music:
					tempDefaultExtensions = new List<String>(Constants.DefaultFileExtensions.Music);
					m_targetUri = Pathes.NativePathToUri(GetFolderPath(Environment.SpecialFolder.MyMusic) + deviceRelativeDestinationPath);
					break;

				case SyncDestinationConfiguration.ProfileType.Videos:
					tempDefaultExtensions = new List<String>(Constants.DefaultFileExtensions.Videos);
					m_targetUri = Pathes.NativePathToUri(GetFolderPath(Environment.SpecialFolder.MyVideos) + deviceRelativeDestinationPath);
					break;

				case SyncDestinationConfiguration.ProfileType.Documents:
					tempDefaultExtensions = new List<String>(Constants.DefaultFileExtensions.Documents);
					m_targetUri = Pathes.NativePathToUri(GetFolderPath(Environment.SpecialFolder.Personal) + deviceRelativeDestinationPath);
					break;

				case SyncDestinationConfiguration.ProfileType.Default:
					// The "All Files" category uses a wildcard group, so the regex built below is
					// .*\.(.*)$, which also becomes its default.
					tempDefaultExtensions = new List<String>(1) { ".*" };
					m_sAllowedFilesRegEx = ".*\\.(.*)$";
					m_targetUri = Pathes.NativePathToUri(GetFolderPath(Environment.SpecialFolder.Personal) + deviceRelativeDestinationPath);
					break;

				default:
					// With no extension list, the regex becomes empty below, so CurrentConfig
					// returns null for this type.
					m_targetUri = null;
					break;
			}

			if (tempDefaultExtensions != null && tempDefaultExtensions.Count > 0)
			{
				m_sAllowedFilesRegEx = ".*\\.(" + String.Join("|", tempDefaultExtensions) + ")$";
			}
			else
			{
				m_sAllowedFilesRegEx = "";
			}
			// The default is captured only after the final regex is known, which lets the
			// constructor detect any difference between a stored list and this default.
			m_sDefaultAllowedFilesRegEx = m_sAllowedFilesRegEx;
		}

		private String GetFolderPath(Environment.SpecialFolder folderType)
		{
			// If the special folder cannot be read, the result falls through to the empty-path
			// handling below instead of raising an exception.
			String sPath = "";
			try
			{
				sPath = Environment.GetFolderPath(folderType);
			}
			catch (Exception)
			{
				sPath = "";
			}

			//under linux environment some folders like "Pictures" are not known/defined and therefore cant be used
			//if the special folder is not defined we use the root, which should always exist
			if (sPath.Length == 0)
			{
				try
				{
					sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				}
				catch (Exception)
				{
					sPath = "";
				}

				// An undefined special folder is emulated as a subfolder named after the enum
				// value under Personal. For example, MyPictures maps to "<Personal>/MyPictures" (with the system's separator).
				if (folderType != Environment.SpecialFolder.Personal) sPath = sPath + System.IO.Path.DirectorySeparatorChar + folderType.ToString();
			}

			return sPath;
		}

		/// <summary>
		/// Only the localized texts are refreshed.
		/// </summary>
		protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
		{
			// These four names are the properties whose getters fetch text through Lang._.
			NotifyChange("WizardPageTitle");
			NotifyChange("TargetPathNote");
			NotifyChange("DefaultFileExtensionsText");
			NotifyChange("NotChangeableFileExtensionsNote");
		}
	}
}
