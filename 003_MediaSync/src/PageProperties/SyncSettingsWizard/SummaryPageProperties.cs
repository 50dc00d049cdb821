/*
 * Backs the wizard's summary page with the device name and a list of the categories that will be
 * synced. ReInitConfigurationData rebuilds both from the wizard's properties. The name comes from
 * the user's name, or the displayed name if that is empty. The list gets one item per selected and
 * configured category in enum order, with the move-selected-files item last. At design time the
 * constructor adds an image and a music sample item, and DeviceFriendlyName reads as null.
 */
using System;
using System.Collections.ObjectModel;
using MediaSync.Classes;

namespace MediaSync.PageProperties.SyncSettingsWizard
{
    public class SummaryPageProperties : PropertyChangedNotifier
    {
        #region Private variables

        /// <summary>
        /// Starts as an empty string, and the setter keeps it non-null.
        /// </summary>
        private string m_sDeviceFriendlyName = "";
        private ObservableCollection<ConfigurationSummaryListItem> m_configListItems = new ObservableCollection<ConfigurationSummaryListItem>();

        #endregion

        #region Constructors & initialisation

        public SummaryPageProperties()
        {
            init(null);
        }

        public SummaryPageProperties(string sDeviceFriendlyName)
        {
            init(sDeviceFriendlyName);
        }

        /// <summary>
        /// Shared by both constructors; a null name leaves the field at its empty default.
        /// </summary>
        private void init(string sDeviceFriendlyName)
        {
            if (sDeviceFriendlyName != null)
            {
                this.m_sDeviceFriendlyName = sDeviceFriendlyName;
            }

            // Each sample item pairs a profile type with a file-name pattern for extensions of
            // that kind, for the designer preview only.
            if (IsDesignTime)
            {
                this.m_configListItems.Add(new ConfigurationSummaryListItem(
                    MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType.Images,
                    ".*\\.(ai|ami|ani|apx|blend|bmp|bpx|brk|bw|cal|cals|cbr|cbz|cdr|cgm|cmx|cpt|dds|des|design|dgn|dng|dvg|dwf|dwg|dxf|dxf|emf|exif|exr|fh1|fh10|fh11|fh2|fh3|fh4|fh5|fh6|fh7|fh8|fh9|fpx|fxo|fxs|gbr|gbr|ger|gif|giff|gpl|hdp|icb|ico|iff|ilbm|j2c|j2k|jfif|jp2|jpc|jpe|jpeg|jpg|jpx|jxr|kdc|koa|lbm|mac|miff|msk|odg|pam|pat|pcd|pct|pcx|pdb|pdd|pdn|pfm|pgm|pic|pix|pld|png|pnm|ppm|psb|psd|psp|pspimage|qti|qtif|raw|rgb|rgba|rgbe|sgi|skp|stp|svg|sxd|tga|thm|tif|tiff|wdp|webp|wmf|xar|xcf|yuv)$"));

                this.m_configListItems.Add(new ConfigurationSummaryListItem(
                    MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType.Music,
                    ".*\\.(aif|aiff|aifc|ief|snd|wav|opus|asx|mid|midi|rmi|m4a|aac|flac|fla|ggf|ogg|ape|ra|ram|mka|wma|wpl|ac3|mp1|mp2|mpa|mp3|m3u|amr|pcm|au|pac|ofr|osq|tta|wv|wvc|mod|mpc|mp+|mpp|shn|vqf)$"));
            }
        }

        #endregion

        #region Public properties

        public string DeviceFriendlyName
        {
            get
            {
                // At design time this returns null even when a name was passed to the constructor.
                if (IsDesignTime)
                    return null;

                return m_sDeviceFriendlyName;
            }
            set
            {
                String newValue = value;
                // Null is stored as "", so setting null while the name is already "" raises no
                // notification.
                if (newValue == null)
                {
                    newValue = "";
                }
                // Equal values return early, so NotifyChange fires only on a real change.
                if (m_sDeviceFriendlyName == newValue)
                {
                    return;
                }

                m_sDeviceFriendlyName = newValue;
                NotifyChange("DeviceFriendlyName");
                return;
            }
        }

        public ObservableCollection<ConfigurationSummaryListItem> ConfigurationListItems
        {
            get
            {
                return m_configListItems;
            }
        }

        #endregion

        #region Public methods

        public void ReInitConfigurationData(SyncSettingsWizardProperties wizardProperties)
        {
            // Does nothing at design time or for a null wizard, leaving the current name and list
            // unchanged.
            if (this.IsDesignTime || wizardProperties == null)
            {
                return;
            }

            {
                String newValue = wizardProperties.UserFriendlyDeviceName;
                // Only an empty name falls back: "" is replaced by DisplayedDeviceName, while null
                // is passed on and the setter turns it into "".
                if (newValue != null && newValue.Length <= 0)
                {
                    newValue = wizardProperties.DisplayedDeviceName;
                }
                this.DeviceFriendlyName = newValue;
            }

            // Cleared before refilling, so categories deselected since the last call disappear
            // from the list.
            m_configListItems.Clear();

            ConfigurationSummaryListItem itemMoveFiles = null;
            // Enum.GetValues returns the values sorted by numeric value, which fixes the order of
            // the items in the list.
            foreach(MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType cfgType in Enum.GetValues(typeof(MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType)))
            {
                // As in CurrentConfig, a selected category without a configuration is skipped.
                if (wizardProperties.isCategorySelected(cfgType) && wizardProperties.hasCategoryConfiguration(cfgType))
                {
                    if (cfgType == MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType.MOVE_SELECTED_FILES)
                    {
                        // Held back rather than added, so this item lands after all others
                        // whatever its place in the enum.
                        itemMoveFiles = new ConfigurationSummaryListItem(cfgType, wizardProperties.getCategoryConfiguration(cfgType));
                        continue;
                    }
                    m_configListItems.Add(new ConfigurationSummaryListItem(cfgType, wizardProperties.getCategoryConfiguration(cfgType)));
                }
            }

            // NOTE: put the "move selected files" to the end of the list
            if (itemMoveFiles != null)
            {
                m_configListItems.Add(itemMoveFiles);
            }
        }

        /// <summary>
        /// Empties the list without touching the device name.
        /// </summary>
        public void ClearConfigurationList()
        {
            m_configListItems.Clear();
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Overrides the base hook with no action, so a language change leaves the name and list
        /// unchanged.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
