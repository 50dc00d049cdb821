using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using DorbeLix.Interop;
using MediaSync.Classes;
using MediaSync.Interop.Classes;
using MediaSync.PageProperties;
using MediaSync.Pages.SyncSettingsWizard;
using MediaSync.Shared;
using ProfileType = MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType;

namespace MediaSync.Pages
{
    /// <summary>
    /// The sync-settings wizard for a device: source folder and categories, one page per chosen
    /// category, a summary; Finish saves the configuration and stores it for the device.
    /// </summary>
    public partial class SyncSettingsWizardPage : WmPage
    {
        private readonly SyncSettingsWizardProperties m_wizardProperties;
        private readonly CategorySelectionPage m_selectionPage;
        private readonly SummaryPage m_summaryPage;
        private readonly Dictionary<ProfileType, CategoryPage> m_categoryPages = new Dictionary<ProfileType, CategoryPage>();

        /// <summary>For the current device, editing the given configuration (null for a new one).</summary>
        public SyncSettingsWizardPage(Peru.Uri config)
            : this(MediaSyncHelper.CurrentDevice, config)
        {
        }

        public SyncSettingsWizardPage(DeviceInformation device)
            : this(device, device.ConfigFile)
        {
        }

        private SyncSettingsWizardPage(DeviceInformation device, Peru.Uri config)
        {
            InitializeComponent();
            m_wizardProperties = new SyncSettingsWizardProperties(device.Name, config, device.UserFriendlyName);
            m_wizardProperties.DeviceInformation = device;
            m_selectionPage = new CategorySelectionPage(m_wizardProperties);
            m_summaryPage = new SummaryPage(m_wizardProperties);
            Navigation.CancelClick += () => ReturnToCaller(DeviceOverviewPageProperties.DisplayState.ConfigAborted);
            Navigation.FinishClick += OnFinish;
            LinkPages();
            ShowPage(m_selectionPage, true);
        }

        /// <summary>The page Finish and Cancel go to; without one, the device overview.</summary>
        public string ReturnPagePath { get; set; }

        public SyncSettingsWizardPageBase CurrentPage { get; private set; }

        public void NextPage()
        {
            if (!CurrentPage.CanLeavePage(true))
                return;
            CurrentPage.OnLeave(true);
            LinkPages();
            ShowPage(CurrentPage.Next, true);
        }

        public void PreviousPage()
        {
            CurrentPage.OnLeave(false);
            ShowPage(CurrentPage.Prev, false);
        }

        private void ShowPage(SyncSettingsWizardPageBase page, bool nextPage)
        {
            CurrentPage = page;
            WizardPageHost.Content = page;
            Navigation.PreviousButtonEnabled = (page.Prev != null);
            Navigation.NextVisibility = (page.Next != null) ? Visibility.Visible : Visibility.Collapsed;
            Navigation.FinishVisibility = (page.Next == null) ? Visibility.Visible : Visibility.Collapsed;
            page.OnEntered(nextPage);
        }

        /// <summary>Chains the selection page, a page per chosen category and the summary.</summary>
        private void LinkPages()
        {
            List<SyncSettingsWizardPageBase> pages = new List<SyncSettingsWizardPageBase> { m_selectionPage };
            foreach (ProfileType nType in Enum.GetValues(typeof(ProfileType)))
            {
                if (!m_wizardProperties.isCategorySelected(nType))
                    continue;
                if (!m_categoryPages.ContainsKey(nType))
                {
                    m_categoryPages[nType] = new CategoryPage(nType, m_wizardProperties);
                    // The other pages' extension checks read this category's configuration before its page is visited
                    if (!m_wizardProperties.hasCategoryConfiguration(nType))
                        m_categoryPages[nType].OnLeave(true);
                }
                pages.Add(m_categoryPages[nType]);
            }
            pages.Add(m_summaryPage);
            for (int i = 0; i < pages.Count; i++)
            {
                pages[i].Prev = (i > 0) ? pages[i - 1] : null;
                pages[i].Next = (i + 1 < pages.Count) ? pages[i + 1] : null;
            }
        }

        /// <summary>
        /// Saves the configuration (a new one as &lt;device id&gt;.xml in the user's application data)
        /// and stores its URI and the name given in the wizard for the device.
        /// </summary>
        private void OnFinish()
        {
            DeviceInformation device = m_wizardProperties.DeviceInformation;
            Peru.Uri configUri = m_wizardProperties.ConfigurationUri;
            if (configUri == null)
            {
                // getAppDataPath separates with '\'; the system's own separator works on both systems
                string sFolder = AppHelper.getAppDataPath(ProductInfo.ApplicationCompany, ProductInfo.ApplicationNameNoSpace, false).Replace('\\', Path.DirectorySeparatorChar);
                Directory.CreateDirectory(sFolder);
                configUri = Peru.Pathes.NativePathToUri(sFolder + Peru.System.FixInvalidCharsInPath(device.ID, "_", true) + ".xml");
            }
            if (!m_wizardProperties.CurrentConfig.save(configUri))
            {
                MediaSyncHelper.GoToErrorPage(Lang._("MediaSync.Errors.NoConfigurationStored", "The configuration file could not be stored. Please reconnect the Device and try again."), -1);
                return;
            }
            RegistryManager.DeviceData.SetConfigUri(configUri, device.ID);
            RegistryManager.DeviceData.SetUserFriendlyDeviceName(m_wizardProperties.UserFriendlyDeviceName, device.ID);
            RegistryManager.DeviceData.SetState(RegistryManager.DeviceState.Known, device.ID);
            ReturnToCaller(DeviceOverviewPageProperties.DisplayState.ConfigStored);
        }

        private void ReturnToCaller(DeviceOverviewPageProperties.DisplayState overviewState)
        {
            if (ReturnPagePath != null)
                MediaSyncHelper.CurrentMainWindow.goToPage(ReturnPagePath);
            else
                MediaSyncHelper.CurrentMainWindow.goToPage(new DeviceOverviewPage(overviewState));
        }
    }
}
