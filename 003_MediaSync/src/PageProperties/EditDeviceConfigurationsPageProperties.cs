/*
 * Holds the device configuration items shown on the device-configuration page and lets callers
 * find one by device id. At design time the constructor fills the list with two sample devices,
 * one auto-executed and one ignored, for the preview. At run time the list starts empty and is
 * filled by callers through DeviceListItems.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using MediaSync.Classes;
using MediaSync.Interop;

namespace MediaSync.PageProperties
{
    public class EditDeviceConfigurationsPageProperties : PropertyChangedNotifier
    {
        #region Private variables

        /// <summary>
        /// Created once and never replaced, so bindings to DeviceListItems stay valid as items are
        /// added or removed.
        /// </summary>
        private ObservableCollection<DeviceConfigurationListItem> m_deviceListItems = new ObservableCollection<DeviceConfigurationListItem>();

        #endregion

        #region Constructors & initialisation

        public EditDeviceConfigurationsPageProperties()
        {
            if (IsDesignTime)
            {
                this.m_deviceListItems.Add(new DeviceConfigurationListItem(new Classes.DeviceInformation(
                    new Shared.DeviceBaseInformation("Test-Entry 1", "0815-4711ABC-DEFghiJKLmnoPQRstuVWXyz", (Peru.Uri)null, DateTime.Now.Ticks), (Peru.Uri)null))
                {
                    DeviceIsAutoExecuted = true
                });

                this.m_deviceListItems.Add(new DeviceConfigurationListItem(new Classes.DeviceInformation(
                    new Shared.DeviceBaseInformation("Test-WMD-Entry 2", "wmd-09876564321.abcdefghijklmNOPQRSTUVWXYZ", (Peru.Uri)null, -1), (Peru.Uri)null))
                {
                    DeviceIsIgnored = true
                });
            }
        }

        #endregion

        #region Public properties

        public ObservableCollection<DeviceConfigurationListItem> DeviceListItems
        {
            get
            {
                return m_deviceListItems;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Compares ids with ==, which is ordinal and case-sensitive. A null or empty id returns
        /// null without scanning.
        /// </summary>
        public DeviceConfigurationListItem GetListItemById(String deviceId)
        {
            if (deviceId == null || deviceId.Length < 1)
            {
                return null;
            }

            // Scanning from the end means that when two items share an id, the one added later is
            // returned.
            for (Int32 nIndex = m_deviceListItems.Count - 1; nIndex >= 0; nIndex--)
            {
                DeviceConfigurationListItem item = m_deviceListItems[nIndex];
                if (item.DeviceId == deviceId)
                    return item;
            }

            return null;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Overrides the base hook with no action, so a language change does not touch this list.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
