/*
 * Holds one device's display name, its serial number (which also serves as its registry ID), its
 * root location as both a Peru URI and a path, and its last connection path and time. Both
 * constructors run Init before assigning the root. Init reads the stored path and time from
 * RegistryManager.DeviceData only when the cleaned serial number is non-empty.
 */
using System;
using Peru;
using MediaSync.Shared;
using System.Text.RegularExpressions;


namespace MediaSync.Shared
{
    public class DeviceBaseInformation
    {
        /// <summary>
        /// A lastConnectedTime of -1 or below means the stored time is read from the registry.
        /// </summary>
        public DeviceBaseInformation(string sName, string sSerialNumber, string sRootPath, long lastConnectedTime = -1)
        {
            Init(sName, sSerialNumber, lastConnectedTime);
            RootPath = sRootPath;
        }


        public DeviceBaseInformation(string sName, string sSerialNumber, Peru.Uri rootUri, long lastConnectedTime = -1)
        {
            Init(sName, sSerialNumber, lastConnectedTime);
            RootUri = rootUri;
        }


        /// <summary>
        /// Name and SerialNumber are assigned first because the lookups below use ID, which is the
        /// cleaned serial number.
        /// </summary>
        private void Init(string sName, string sSerialNumber, long lastConnectedTime)
        {
            Name = sName;
            SerialNumber = sSerialNumber;

            // fields based on serial number only
            if (SerialNumber == null || SerialNumber.Length < 1)
            {
                // An empty ID must not reach the registry calls, since DeviceData would substitute
                // the current device's ID and return that device's data.
                LastConnectionRootPath = "";
                LastConnectedTime = -1;
                return;
            }

            // last connection path
            try
            {
                LastConnectionRootPath = RegistryManager.DeviceData.GetDeviceRootPath(ID);
            }
            catch (System.Exception)
            {
                LastConnectionRootPath = "";
            }

            // last connected time
            if (lastConnectedTime > -1)
            {
                // A supplied time of 0 or more is kept without a registry read.
                LastConnectedTime = lastConnectedTime;
            }
            else
            {
                try
                {
                    // A missing stored value gives -1, and any read or parse failure also ends at
                    // -1.
                    LastConnectedTime = RegistryManager.DeviceData.GetLastConnectedLong(ID);
                }
                catch (System.Exception)
                {
                    LastConnectedTime = -1;
                }
            }
        }



        #region properties

        // m_sName
        private string m_sName = "";
        public string Name
        {
            get { return m_sName; }
            set
            {
                if (value == null)
                {
                    m_sName = "";
                    return;
                }

                m_sName = value;
            }
        }


        // m_sSerialNumber
        private string m_sSerialNumber = "";
        public string SerialNumber
        {
            get { return m_sSerialNumber; }
            set
            {
                if (value == null)
                {
                    m_sSerialNumber = "";
                    return;
                }

                // Characters outside 0x20 to 0x7F are removed, so control characters and non-ASCII
                // letters vanish; for example, "SN\t12\n" becomes "SN12".
                m_sSerialNumber = Regex.Replace(value, @"[^\x20-\x7F]", "");
            }
        }


        // m_rootUri
        private Peru.Uri m_rootUri = null;
        public Peru.Uri RootUri
        {
            get { return m_rootUri; }
            set
            {
                if (m_rootUri == value)
                    return;

                // The path is derived with scheme and fragment kept, and a null URI gives an empty
                // path. The field is written directly rather than through RootPath, so the two
                // setters do not call each other in a loop.
                m_rootUri = value;

                // convert to non URI path
                m_sRootPath = AppHelper.uriToPath(m_rootUri, false, false);
            }
        }


        // m_sRootPath
        private string m_sRootPath = "";
        public string RootPath
        {
            get { return m_sRootPath; }
            set
            {
                if (m_sRootPath == value)
                    return;

                // After null becomes empty, the path is converted without a fallback scheme. The
                // RootUri setter then writes its own conversion back, so the stored path can
                // differ from the given string. An empty path yields a null URI.
                m_sRootPath = value;

                if (m_sRootPath == null)
                    m_sRootPath = "";

                // convert to Uri
                RootUri = AppHelper.pathToUri(m_sRootPath);
            }
        }


        // m_sLastConnectionRootPath
        private string m_sLastConnectionRootPath = "";
        public string LastConnectionRootPath
        {
            get { return m_sLastConnectionRootPath; }
            set
            {
                if (m_sLastConnectionRootPath == value)
                    return;

                m_sLastConnectionRootPath = value;

                if (m_sLastConnectionRootPath == null)
                    m_sLastConnectionRootPath = "";
            }
        }


        // m_lastConnectedTime
        private long m_lastConnectedTime = -1;
        public long LastConnectedTime
        {
            get { return m_lastConnectedTime; }
            set
            {
                if (m_lastConnectedTime == value)
                    return;

                // Values below -1 are clamped to -1, which stands for an unknown time.
                m_lastConnectedTime = value;

                if (m_lastConnectedTime < -1)
                    m_lastConnectedTime = -1;
            }
        }


        /// <summary>
        /// Local ticks kept in memory only; DeviceData.UpdateBaseInformation writes them to the
        /// registry.
        /// </summary>
        public void UpdateLastConnectedTime()
        {
            m_lastConnectedTime = DateTime.Now.Ticks;
        }


        // ID - same as serial number
        public string ID
        {
            // The filtered serial number, used as the device's subkey name under Devices.
            get { return m_sSerialNumber; }
        }
        #endregion
    }
}
