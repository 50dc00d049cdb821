/*
 * Wraps one category's sync settings for display in the summary list: the category type, an
 * optional destination folder URI and the regular expression of allowed files. CategoryTitle maps
 * the category to translated text, and AllowedExtensions reduces the regular expression to a
 * readable, comma-separated list. The destination and pattern are set only by the constructors. On
 * a language change only the title is re-announced through PropertyChangedNotifier.
 */
using MediaSync.Interop.Classes;
using System;
using Peru;
namespace MediaSync.Classes
{
    /// <summary>
    /// One item of the summary pages list.
    /// </summary>
    public class ConfigurationSummaryListItem : PropertyChangedNotifier
    {
        #region Private member

        /// <summary>
        /// Null when built by the constructor without a synchronization folder; DestinationUri
        /// returns it unchanged.
        /// </summary>
        Peru.Uri m_destinationUri = null;
        /// <summary>
        /// AllowedExtensions reads this without a null check, so it must not be null; an empty
        /// string yields an empty list.
        /// </summary>
        string m_sAllowedFilesRegEx = "";

        #endregion

        #region Constructors

        /// <summary>
        /// Ctor when used with a synchronization folder.
        /// </summary>
        public ConfigurationSummaryListItem(SyncDestinationConfiguration.ProfileType nType, SyncDestinationConfiguration config)
        {
            this.CategoryType = nType;
            this.m_destinationUri = config.getDestinationFolderUri(null);
            this.m_sAllowedFilesRegEx = config.getAllowedFilesRegEx();
        }

        /// <summary>
        /// Ctor when used without a synchronization folder.
        /// </summary>
        public ConfigurationSummaryListItem(SyncDestinationConfiguration.ProfileType nType, string sAllowedFilesRegEx)
        {
            this.CategoryType = nType;
            this.m_destinationUri = null;
            this.m_sAllowedFilesRegEx = sAllowedFilesRegEx;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The category type this item belongs to.
        /// </summary>
        public SyncDestinationConfiguration.ProfileType CategoryType
        {
            get;
            set;
        }

        public string CategoryTitle
        {
            get
            {
                // At design time the enum name is shown instead of looking up translated text.
                if (IsDesignTime)
                {
                    return this.CategoryType.ToString();
                }
                else
                {
                    // Each known category looks up text by key, with the English text as the
                    // second argument. Any ProfileType value without a case here throws, so a new
                    // enum member needs its own case.
                    switch (this.CategoryType)
                    {
                        case SyncDestinationConfiguration.ProfileType.Images:
                            return DorbeLix.Interop.Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.Images", "Images");
                        case SyncDestinationConfiguration.ProfileType.Music:
                            return DorbeLix.Interop.Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.Music", "Music");
                        case SyncDestinationConfiguration.ProfileType.Videos:
                            return DorbeLix.Interop.Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.Videos", "Videos");
                        case SyncDestinationConfiguration.ProfileType.Documents:
                            return DorbeLix.Interop.Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.Documents", "Documents");
                        case SyncDestinationConfiguration.ProfileType.Default:
                            return DorbeLix.Interop.Lang._("MediaSync.SyncSettingsWizard.CategorySelectionPage.AllFiles", "All Files");
                        default:
                            throw new Exception("unknown CategoryType");
                    }
                }
            }
        }

        public Peru.Uri DestinationUri
        {
            get { return this.m_destinationUri; }
        }

        public string AllowedExtensions
        {
            get {

                // Example: ".*\.(jpg|png)$" loses its prefix and suffix to become "jpg|png", then
                // "jpg,png", and is returned as "jpg, png".
                string sRegEx = this.m_sAllowedFilesRegEx;

                if (sRegEx.StartsWith(@".*\.("))
                {
                    // remove the starting part which is just for the RegEx matching, not needed for GUI
                    sRegEx = sRegEx.Replace(@".*\.(", "");
                }

                if (sRegEx.EndsWith(")$"))
                {
                    // remove the RegEx end
                    sRegEx = sRegEx.Replace(")$", "");
                }

                // Trimming pipes first keeps an empty first or last alternative from turning into
                // a stray comma, e.g. "|jpg|png|" becomes "jpg|png".
                sRegEx = sRegEx.Trim(new char[] { '|' });

                // Collapsing doubled commas handles an empty alternative in the middle: "jpg||png"
                // becomes "jpg,,png" and then "jpg,png".
                sRegEx = sRegEx.Replace("|", ",").Replace(",,", ",");
                sRegEx = sRegEx.Trim(new char[] { ',' });
                sRegEx = sRegEx.Replace(",", ", ");
                return sRegEx;
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Only the category title is translated; the AllowedExtensions are not.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
            NotifyChange("CategoryTitle");
        }

        #endregion
    }
}
