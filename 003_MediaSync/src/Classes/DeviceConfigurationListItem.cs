/*
 * Wraps one DeviceInformation as a bindable list row: each setter writes through to the wrapped
 * object and raises NotifyChange for the property it changed and for each derived property that
 * reads the same data. The ignore state and the auto-executed flag are read from DeviceData once,
 * by device ID, in the constructor, and after that live only in this item's fields; no setter here
 * writes them back. Display strings are computed on every get, so the language-change override
 * re-raises them and bound views fetch the new text.
 */
using System;
using DorbeLix.Interop;
using MediaSync.Shared;
using static MediaSync.Shared.RegistryManager;

namespace MediaSync.Classes
{
    public class DeviceConfigurationListItem : PropertyChangedNotifier
    {
        #region member
        /// <summary>
        /// Never reassigned after construction; every Device* property reads or writes through this
        /// reference.
        /// </summary>
        private DeviceInformation   m_deviceInfo    = null;
        /// <summary>
        /// The constructor replaces this with DeviceData.GetState; Known is also the state
        /// DeviceIsIgnored sets when un-ignoring.
        /// </summary>
        private DeviceState         m_deviceState   = DeviceState.Known;
        private bool                m_bIsAutoExecuted = false;

        #endregion

        /// <summary>
        /// Reads deviceInfo.ID right after storing it, so a null argument throws here.
        /// </summary>
        public DeviceConfigurationListItem(DeviceInformation deviceInfo)
        {
            m_deviceInfo    = deviceInfo;
            m_deviceState   = DeviceData.GetState(deviceInfo.ID);
            m_bIsAutoExecuted = DeviceData.IsAutoExecuted(deviceInfo.ID);
        }

        /// <summary>
        /// Returns the wrapped instance itself, so changes made through it raise no NotifyChange
        /// and bound views won't see them until a setter on this item notifies.
        /// </summary>
        public DeviceInformation GetDeviceInformation()
        {
            return m_deviceInfo;               
        }
        public string DeviceId
        {
            get { return m_deviceInfo.ID; }
        }

        public string DeviceName 
        {   
            get { return m_deviceInfo.Name; }
            set
            {
                // Null is stored as an empty string, so after a set the getter never hands null to
                // a binding; the user-friendly name and serial number setters keep the same rule.
                m_deviceInfo.Name = value;
                if (m_deviceInfo.Name == null)
                    m_deviceInfo.Name = "";

                NotifyChange("DeviceName");
            }
        }

        public string DeviceUserFriendlyName
        {
            get { return m_deviceInfo.UserFriendlyName; }
            set
            {
                m_deviceInfo.UserFriendlyName = value;
                if (m_deviceInfo.UserFriendlyName == null)
                    m_deviceInfo.UserFriendlyName = "";

                NotifyChange("DeviceUserFriendlyName");
            }
        }


        public string DeviceSerialNumber
        {
            get { return m_deviceInfo.SerialNumber; }
            set
            {
                m_deviceInfo.SerialNumber = value;
                if (m_deviceInfo.SerialNumber == null)
                    m_deviceInfo.SerialNumber = "";

                NotifyChange("DeviceSerialNumber");
            }
        }

        public long DeviceLastConnectedTime
        {
            get { return m_deviceInfo.LastConnectedTime; }

            set
            {
                m_deviceInfo.LastConnectedTime = value;
                // DeviceLastConnectedString is derived from the same tick value, so it is raised
                // as well; there is no equality check, so setting an unchanged value still
                // notifies.
                NotifyChange("DeviceLastConnectedTime");
                NotifyChange("DeviceLastConnectedString");
              
              
            }
        }

        public Peru.Uri DeviceRootUri
        {
            get { return m_deviceInfo.RootUri; }
            set
            {
                m_deviceInfo.RootUri = value;
                NotifyChange("DeviceRootUri");
            }
        }


        public Peru.Uri DeviceConfigurationFileUri
        {
            get { return m_deviceInfo.ConfigFile; }
            set
            {
                // DeviceHasConfiguration and DeviceConfigurationButtonText both read ConfigFile,
                // so they are raised too; setting null switches the button text to Add
                // Configuration.
                m_deviceInfo.ConfigFile = value;
                NotifyChange("DeviceConfigurationFileUri");
                NotifyChange("DeviceHasConfiguration");
                NotifyChange("DeviceConfigurationButtonText");
            }
        
        }

        public bool DeviceHasConfiguration
        {
            get { return m_deviceInfo.ConfigFile != null; }
        }

        public DeviceState DeviceState
        {
            get { return m_deviceState; }
            set
            {
                if (m_deviceState == value)
                    return;

                // Computed before the assignment because it needs the old state: DeviceIsIgnored
                // changes only when the old or the new state is Ignored, so Known to Ignored and
                // Ignored to Known raise it, while Known to any other non-Ignored state does not.
                bool bNotifyIgnored = DeviceIsIgnored || value == DeviceState.Ignored;

                m_deviceState = value;
                NotifyChange("DeviceState");

                if (bNotifyIgnored)
                    NotifyChange("DeviceIsIgnored");
            }
        
        }

        public bool DeviceIsIgnored
        {
            get { return m_deviceState == DeviceState.Ignored; }
            set
            {
                // Setting false from Ignored always lands on Known, whatever state the device had
                // before it was ignored; setting the value it already has returns without
                // notifying.
                bool bIgnored = m_deviceState == DeviceState.Ignored;

                if (bIgnored == value)
                    return;

                if (value)
                    m_deviceState = DeviceState.Ignored;
                else
                    m_deviceState = DeviceState.Known;

                NotifyChange("DeviceIsIgnored");
                NotifyChange("DeviceState");
            }
        
        }

        public bool DeviceIsAutoExecuted
        {
            get { return m_bIsAutoExecuted; }
            set
            {
                m_bIsAutoExecuted = value;
                NotifyChange("DeviceIsAutoExecuted");
            }
        }



        public string DeviceLastConnectedString
        { 
            get 
            {
                // Negative values, such as the -1 the protected DeviceInformation constructor
                // passes to its base, show "---".
                if (m_deviceInfo.LastConnectedTime < 0)
                    return "---";

                // The value is read as DateTime ticks; a value above DateTime.MaxValue.Ticks makes
                // the constructor throw, and the catch turns that into "---". Zero formats as 1
                // January of year 1 in the current culture.
                try
                {
                    DateTime lastConnected = new DateTime(m_deviceInfo.LastConnectedTime);
                    return lastConnected.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (Exception) { }

                return "---";

            }
        }

        public string DeviceConfigurationButtonText
        {
            get
            {
                // Both labels come from Lang._ by key, which is why the language-change handler
                // re-raises this property.
                if (this.DeviceHasConfiguration)
                    return Lang._("MediaSync.EditDeviceConfigurationsPage.EditConfiguration", "Edit Configuration");

                return Lang._("MediaSync.EditDeviceConfigurationsPage.AddConfiguration", "Add Configuration");
                    
            }
        }

        public string DeleteDeviceConfigurationButtonText
        {
            get { return Lang._("MediaSync.EditDeviceConfigurationsPage.DeleteDevice", "Delete Device"); }
        }

        /// <summary>
        /// Re-raises only the three strings that depend on language or culture; the device data
        /// properties do not change with the language.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, EventArgs e)
        {
            NotifyChange("DeviceLastConnectedString");
            NotifyChange("DeviceConfigurationButtonText");
            NotifyChange("DeleteDeviceConfigurationButtonText");
        }

    }
}
