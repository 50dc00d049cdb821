/*
 * Shows every device known to the registry as a sorted list and lets the user ignore, auto-run,
 * edit or delete each device's sync configuration. The constructor clears the helper's current
 * device and fills PageSettings.DeviceListItems from RegistryManager.DeviceData, ordered by
 * CompareListItem. Each row control carries its device ID in its Tag. Each click handler gets that
 * ID through GetDeviceIdFromSender, looks up the matching list item and writes the changed value
 * back to the registry. Editing hands the device to the settings wizard with a path back to this
 * page, and deleting removes the config file, the registry entry and the row, in that order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Peru;

using DorbeLix.Interop;

namespace MediaSync.Pages
{
    public partial class EditDeviceConfigurationsPage : MediaSync.Classes.WmPage
    {
        private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public EditDeviceConfigurationsPage()
        {
            // The current device is reset before anything else, so nothing from an earlier device
            // stays selected while the list is on screen.
            MediaSync.Classes.MediaSyncHelper.CurrentDevice = null;

            InitializeComponent();
            this.Title = ProductInfo.ApplicationName;

            // InitDeviceList needs the PageSettings set up by InitializeComponent, so it has to
            // run after it.
            InitDeviceList();
        }

        #region OnClick

        private void OnCloseButtonClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnCloseButtonClicked");

            Application.Current.Shutdown();
        }

        private void OnToggleLanguageClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnToggleLanguageClicked");

            MediaSync.Shared.AppHelper.ToggleLanguage();
        }

        /// <summary>
        /// Orders rows by display name plus serial number, using culture-aware string.CompareTo. An
        /// empty friendly name falls back to DeviceName, so a device named "Cam" with no friendly
        /// name and serial "01" sorts by the key "Cam01". The serial suffix keeps devices with the
        /// same name in a stable order.
        /// </summary>
        private static Int32 CompareListItem(MediaSync.Classes.DeviceConfigurationListItem a, MediaSync.Classes.DeviceConfigurationListItem b)
        {
            string nameA = a.DeviceUserFriendlyName;
            if (nameA.Length < 1)
            {
                nameA = a.DeviceName;
            }
            nameA += a.DeviceSerialNumber;

            string nameB = b.DeviceUserFriendlyName;
            if (nameB.Length < 1)
            {
                nameB = b.DeviceName;
            }
            nameB += b.DeviceSerialNumber;

            return nameA.CompareTo(nameB);
        }

        private void InitDeviceList()
        {
            log.Info("EditDeviceConfigurationsPage.InitDeviceList");

            // Each known ID is paired with its base information and config URI from the registry,
            // so the list shows only what the registry currently holds.
            List<string> ids = Shared.RegistryManager.DeviceData.GetKnownIds();
            List<MediaSync.Classes.DeviceConfigurationListItem> items = new List<MediaSync.Classes.DeviceConfigurationListItem>();
            MediaSync.Classes.DeviceInformation info;

            foreach (string id in ids)
            {
                info = new MediaSync.Classes.DeviceInformation(
                    MediaSync.Shared.RegistryManager.DeviceData.GetBaseInformation(id), MediaSync.Shared.RegistryManager.DeviceData.GetConfigUri(id)
                    );

                if (info != null)
                {
                    items.Add(new MediaSync.Classes.DeviceConfigurationListItem(info));
                }
            }

            // Sorting happens on the local list before any row reaches the bound collection, so
            // the view never shows an unsorted order.
            items.Sort(CompareListItem);


            for (int i = 0; i < items.Count; i++)
            {
                PageSettings.DeviceListItems.Add(items[i]);
            }
        }

        private void OnIsIgnoredClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnIsIgnoredClicked");

            string deviceId = GetDeviceIdFromSender(sender);
            if (deviceId == null || deviceId.Length < 1) { return; }

            // The item is looked up again by ID rather than taken from the sender. A row whose
            // item has already left the list is then logged and skipped.
            MediaSync.Classes.DeviceConfigurationListItem listItem = PageSettings.GetListItemById(deviceId);
            if (listItem == null)
            {
                log.Info("EditDeviceConfigurationsPage.OnIsIgnoredClicked -> no item");

                return;
            }

            // The item's DeviceState is saved as it stands when the handler runs, so the registry
            // follows whatever the item holds at that moment.
            MediaSync.Shared.RegistryManager.DeviceData.SetState(listItem.DeviceState, deviceId);
        }

        private void OnIsAutoExecutedClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnIsAutoExecutedClicked");

            string deviceId = GetDeviceIdFromSender(sender);
            if (deviceId == null || deviceId.Length < 1) { return; }

            MediaSync.Classes.DeviceConfigurationListItem listItem = PageSettings.GetListItemById(deviceId);
            if (listItem == null)
            {
                log.Info("EditDeviceConfigurationsPage.OnIsAutoExecutedClicked -> no item");

                return;
            }

            MediaSync.Shared.RegistryManager.DeviceData.SetAutoExecuted(listItem.DeviceIsAutoExecuted, deviceId);
        }

        private void OnEditConfigurationClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnEditConfigurationClicked");

            string deviceId = GetDeviceIdFromSender(sender);
            if (deviceId == null || deviceId.Length < 1) { return; }

            MediaSync.Classes.DeviceConfigurationListItem listItem = PageSettings.GetListItemById(deviceId);
            if (listItem == null)
            {
                log.Info("EditDeviceConfigurationsPage.OnEditConfigurationClicked -> no item");

                return;
            }

            // The wizard gets the device information rebuilt from the list item. ReturnPagePath
            // brings navigation back to this page once the wizard ends.
            MediaSync.Pages.SyncSettingsWizardPage newPage = new MediaSync.Pages.SyncSettingsWizardPage(listItem.GetDeviceInformation());
            if (newPage != null)
            {
                newPage.ReturnPagePath = "Pages/EditDeviceConfigurationsPage.xaml";
                MediaSync.Classes.MediaSyncHelper.CurrentMainWindow.goToPage(newPage);
            }
            else
            {
                log.Info("EditDeviceConfigurationsPage.OnEditConfigurationClicked -> no wizard page");
            }
        }

        private void OnDeleteConfigurationClicked(object sender, RoutedEventArgs e)
        {
            log.Info("EditDeviceConfigurationsPage.OnDeleteConfigurationClicked");

            string deviceId = GetDeviceIdFromSender(sender);
            if (deviceId == null || deviceId.Length < 1) { return; }

            MediaSync.Classes.DeviceConfigurationListItem listItem = PageSettings.GetListItemById(deviceId);
            if (listItem == null)
            {
                log.Info("EditDeviceConfigurationsPage.OnDeleteConfigurationClicked -> no item");

                return;
            }

            // Only a No answer stops the delete, and any other result goes on with it.
            MessageBoxResult consent = MessageBox.Show(Lang._("MediaSync.EditDeviceConfigurationsPage.DeleteDeviceQuestion.Text", "Do you really want to delete this device?"), Lang._("MediaSync.EditDeviceConfigurationsPage.DeleteDeviceQuestion.Title", "Do you really want to delete this device?"), MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (consent == MessageBoxResult.No)
            {
                log.Info("EditDeviceConfigurationsPage.OnDeleteConfigurationClicked -> cancel action");

                return;
            }

            log.Info("EditDeviceConfigurationsPage.OnDeleteConfigurationClicked -> do action");

            // The config file is removed only when the item has a URI. The registry entry is
            // deleted next, so the device does not come back the next time InitDeviceList runs.
            // Removing the item from the bound collection takes the row off the screen.
            if (listItem.DeviceConfigurationFileUri != null) { Peru.System.DeleteFile(listItem.DeviceConfigurationFileUri); }
            MediaSync.Shared.RegistryManager.DeviceData.Delete(deviceId);
            PageSettings.DeviceListItems.Remove(listItem);
        }

        /// <summary>
        /// Returns the device ID stored as a non-empty string in the sender's Tag, or null when the
        /// sender is missing, is not a FrameworkElement or has no usable Tag. Callers check for
        /// null or empty and do nothing in that case.
        /// </summary>
        private string GetDeviceIdFromSender(object sender)
        {
            if (sender == null)
            {
                log.Info("EditDeviceConfigurationsPage.GetListItemFromSender -> no sender");

                return null;
            }

            FrameworkElement feSender = sender as FrameworkElement;
            if (feSender == null)
            {
                log.Info("EditDeviceConfigurationsPage.GetListItemFromSender -> sender is no FrameworkElement");

                return null;
            }

            string deviceId = feSender.Tag as string;
            if (deviceId == null || deviceId.Length < 1)
            {
                log.Info("EditDeviceConfigurationsPage.GetListItemFromSender -> no deviceId");

                return null;
            }

            return deviceId;
        }

        #endregion

        //*******************************************************************************************
        // events
        //*******************************************************************************************

        private void DeviceListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lv = (ListView)sender;
            if (lv != null)
            {
                // Clearing the selection keeps rows from ever looking selected. Setting -1 raises
                // SelectionChanged again, and the -1 check ends that second call, so the handler
                // does not loop.
                if (lv.SelectedIndex != -1) { lv.SelectedIndex = -1; }
            }
        }
    }
}
