/*
 * Keeps the state of a sync settings wizard: device name, source folder, configuration URI and,
 * per category, a destination configuration plus a checked flag. The constructor seeds every
 * category as unchecked and, given a URI, loads a SyncConfiguration from it and copies its name,
 * folder and profiles into those fields. CurrentConfig builds a SyncConfiguration from the checked
 * categories on first read and caches it. Each setter that changes an input nulls the cache, so
 * the next read rebuilds it and a config obtained earlier no longer reflects later changes.
 */
using System;
using System.Collections.Generic;

using Peru;
using Uri = Peru.Uri;

using MediaSync.Classes;
using MediaSync.Interop.Classes;

namespace MediaSync.PageProperties
{
    public class SyncSettingsWizardProperties : PropertyChangedNotifier
    {
        /// <summary>
        /// A key is present only after setCategoryConfiguration or after loading a saved
        /// configuration, so check hasCategoryConfiguration before getCategoryConfiguration.
        /// </summary>
        private Dictionary<SyncDestinationConfiguration.ProfileType, SyncDestinationConfiguration> m_CategoryConfigs =
            new Dictionary<SyncDestinationConfiguration.ProfileType, SyncDestinationConfiguration>();

        /// <summary>
        /// initCategoryDictionaries seeds every ProfileType with false, so lookups by any enum
        /// value succeed.
        /// </summary>
        private Dictionary<SyncDestinationConfiguration.ProfileType, bool> m_aCheckedCategories =
            new Dictionary<SyncDestinationConfiguration.ProfileType, bool>();

        private Uri m_configurationUri;
        private string m_sUserFriendlyDeviceName;
        private Uri m_sourceFolderUri;

        /// <summary>
        /// Cached result of CurrentConfig; null means it is rebuilt from the fields above on the
        /// next read.
        /// </summary>
        private SyncConfiguration m_currentConfig;

        public string DisplayedDeviceName { get; set; }
        public DeviceInformation DeviceInformation { get; set; }

        public SyncSettingsWizardProperties(string sDisplayedDeviceName, Uri configUri, string sFallbackUserFriendlyName)
        {
            if (sDisplayedDeviceName != null && sDisplayedDeviceName.Length > 0)
            {
                DisplayedDeviceName = sDisplayedDeviceName;
            }
            else
            {
                DisplayedDeviceName = "";
            }

            // Empties the name and marks all categories unchecked; it runs before loading so the
            // loaded values are not wiped afterwards.
            initCategoryDictionaries();

            if (configUri != null)
            {
                // The loaded configuration stays as the cache, so CurrentConfig returns it as
                // loaded until some setter invalidates it.
                m_currentConfig = new SyncConfiguration(configUri);

                if (m_currentConfig != null)
                {
                    analyzeAndSetCategoryDictionaries();
                }
            }

            // The fallback applies when no config was loaded, since the name was left empty, or
            // when the loaded name is empty.
            if (m_sUserFriendlyDeviceName.Length < 1)
            {
                m_sUserFriendlyDeviceName = sFallbackUserFriendlyName;
            }
        }

        public Uri ConfigurationUri
        {
            set
            {
                // Assigning the same value keeps the cached configuration.
                if (m_configurationUri == value)
                {
                    return;
                }

                m_configurationUri = value;
                // Changing the URI invalidates current config
                m_currentConfig = null;
            }

            get
            {
                return m_configurationUri;
            }
        }

        public string UserFriendlyDeviceName
        {
            set
            {
                if (m_sUserFriendlyDeviceName == value)
                {
                    return;
                }

                if (value == null)
                {
                    m_sUserFriendlyDeviceName = "";
                }
                else
                {
                    m_sUserFriendlyDeviceName = value;
                }

                // Changing the device name invalidates current config
                m_currentConfig = null;
            }

            get
            {
                return m_sUserFriendlyDeviceName;
            }
        }

        public Uri SourceFolderUri
        {
            set
            {
                if (m_sourceFolderUri == value)
                {
                    return;
                }

                m_sourceFolderUri = value;
                // Changing the source folder invalidates current config
                m_currentConfig = null;
            }

            get
            {
                return m_sourceFolderUri;
            }
        }

        public SyncDestinationConfiguration getCategoryConfiguration(SyncDestinationConfiguration.ProfileType nType)
        {
            // Throws KeyNotFoundException for a category that was never configured.
            return m_CategoryConfigs[nType];

        }

        public bool hasCategoryConfiguration(SyncDestinationConfiguration.ProfileType nType)
        {
            return (m_CategoryConfigs.ContainsKey(nType) && m_CategoryConfigs[nType] != null);
        }

        public void setCategoryConfiguration(SyncDestinationConfiguration.ProfileType nType, SyncDestinationConfiguration newConfig)
        {
            // Destructive change - make sure it is one, then overwrite
            if (newConfig.Type != nType || (isCategoryConfigurationDifferent(newConfig) == false))
            {
                // A config whose Type differs from nType, or which matches the stored one in
                // regex, regex options and destination folder, is ignored and the cache kept.
                return;
            }

            m_CategoryConfigs[nType] = newConfig;
            m_currentConfig = null;
        }

        public bool isCategorySelected(SyncDestinationConfiguration.ProfileType nType)
        {
            // Valid for every ProfileType because all are seeded in initCategoryDictionaries.
            return m_aCheckedCategories[nType];
        }

        public void setCategorySelected(SyncDestinationConfiguration.ProfileType nType, bool bSelected)
        {
            m_aCheckedCategories[nType] = bSelected;
            // The set of categories changes the configuration, so the cached one is dropped
            m_currentConfig = null;
        }

        public SyncConfiguration CurrentConfig
        {
            get
            {
                if (m_currentConfig == null)
                {
                    // Rebuilt with empty-folder creation off, plus the current device name and
                    // source folder.
                    m_currentConfig = new SyncConfiguration();
                    m_currentConfig.DoCreateEmptyFolders = false;
                    m_currentConfig.DeviceName = m_sUserFriendlyDeviceName;
                    m_currentConfig.SourceFolderUri = m_sourceFolderUri;

                    // Append active categories
                    foreach (SyncDestinationConfiguration.ProfileType nType in Enum.GetValues(typeof(SyncDestinationConfiguration.ProfileType)))
                    {
                        // Categories are visited in the enum's declared order, so profiles are
                        // appended in that order whatever order they were checked in; a checked
                        // category without a configuration adds nothing.
                        if (m_aCheckedCategories[nType] == false)
                        {
                            continue;
                        }

                        if (hasCategoryConfiguration(nType))
                        {
                            SyncDestinationConfiguration cat = m_CategoryConfigs[nType];
                            if (cat != null)
                            {
                                m_currentConfig.addSyncDestinationProfile(cat);
                            }
                        }
                    }
                }

                return m_currentConfig;
            }
        }

        /// <summary>
        /// Language changes need no handling here.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
        }

        private bool isCategoryConfigurationDifferent(SyncDestinationConfiguration newConfig)
        {
            SyncDestinationConfiguration oldConfig = null;

            // A type with no entry counts as absent, which makes any new config different.
            if (m_CategoryConfigs.ContainsKey(newConfig.Type))
            {
                oldConfig = m_CategoryConfigs[newConfig.Type];
            }

            // Only one of them has a config... yes, they are different
            if (oldConfig == null && newConfig != null ||
                oldConfig != null && newConfig == null)
            {
                return true;
            }

            // Check all config settings
            if (oldConfig.getAllowedFilesRegEx() != newConfig.getAllowedFilesRegEx() ||
                oldConfig.getAllowedFilesRegExOptions() != newConfig.getAllowedFilesRegExOptions() ||
                (BaseObject)oldConfig.getDestinationFolderUri() != (BaseObject)newConfig.getDestinationFolderUri())
            {
                // Example: same regex and options but another destination folder returns true, so
                // setCategoryConfiguration stores the new config and drops the cache.
                return true;
            }

            // All same - no difference :)
            return false;
        }

        private void initCategoryDictionaries()
        {
            m_sUserFriendlyDeviceName = "";
            m_currentConfig = null;
            m_CategoryConfigs.Clear();
            m_aCheckedCategories.Clear();

            foreach (SyncDestinationConfiguration.ProfileType nType in Enum.GetValues(typeof(SyncDestinationConfiguration.ProfileType)))
            {
                m_aCheckedCategories[nType] = false;
            }
        }

        private void analyzeAndSetCategoryDictionaries()
        {
            // Written straight to the fields, bypassing the setters, so the cache holding the
            // loaded config is not dropped.
            m_sUserFriendlyDeviceName = m_currentConfig.DeviceName;
            m_configurationUri = m_currentConfig.ConfigurationUri;
            m_sourceFolderUri = m_currentConfig.SourceFolderUri;

            int nSize = m_currentConfig.getSyncDestinationProfilesCount();
            for (int i = 0; i < nSize; i++)
            {
                SyncDestinationConfiguration profile = m_currentConfig.getSyncDestinationProfile(i);
                if (profile == null)
                {
                    continue;
                }

                // Each non-null saved profile is stored under its Type and marked checked; if two
                // profiles share a Type, the later one wins.
                m_CategoryConfigs[profile.Type] = profile;
                m_aCheckedCategories[profile.Type] = true;
            }
        }
    }
}
