/*
 * Reads and writes values under HKEY_CURRENT_USER through RegKeyAddress pairs of a key path and a
 * value name. General values live in the key named by AppHelper.MainAppWindowsRegistryKey.
 * Per-device values live in its Devices subkey, where a %DEVICE_ID% placeholder is replaced on
 * each call by the given ID or the current device's ID. The static addresses copy
 * MainAppWindowsRegistryKey when the classes initialise, so that key must be set before they are
 * first used. CheckAndUpdateRegistryFormat migrates older data step by step to format 2, and a
 * missing key or value reads as the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.IO;
using MediaSync.Shared;
using Peru;


namespace MediaSync.Shared
{
    public static class RegistryManager
    {
        // registry value address object
        private class RegKeyAddress
        {
            /// <summary>
            /// Key is a subkey path below HKEY_CURRENT_USER; Value is the name of the value inside
            /// it.
            /// </summary>
            private string m_key, m_value;

            public RegKeyAddress(string key, string value)
            {
                m_key = key;
                m_value = value;
            }

            /// <summary>
            /// getRegAddress uses this copy constructor so the placeholder is replaced on a copy,
            /// and the shared static template keeps %DEVICE_ID% for the next call.
            /// </summary>
            public RegKeyAddress(RegKeyAddress valueAddress)
            {
                m_key = valueAddress.Key;
                m_value = valueAddress.Value;
            }


            /// <summary>
            /// Replaces every occurrence of the placeholder and changes this object in place.
            /// </summary>
            public void ReplaceInKey(string placeholder, string replacement)
            {
                m_key = m_key.Replace(placeholder, replacement);
            }


            // Key
            public string Key
            {
                get { return m_key; }
                set { m_key = value; }
            }


            // Value
            public string Value
            {
                get { return m_value; }
                set { m_value = value; }
            }
        }


        #region general keys and paths

        // "main.TrayAppWaitsForNewDevices"
        private static RegKeyAddress REG_KEY_TrayAppWaitsForNewDevices = new RegKeyAddress(AppHelper.MainAppWindowsRegistryKey, "TrayAppWaitsForNewDevices");

        public static bool TrayAppWaitsForNewDevices
        {
            // get "main.TrayAppWaitsForNewDevices"
            get
            {
                // A missing value reads as 1, so waiting is on by default, and any positive number
                // counts as true. The setter writes 1 or 0 back.
                Int32 value = getValue<Int32>(REG_KEY_TrayAppWaitsForNewDevices, 1);
                return (value > 0) ? true : false;
            }

            // set "main.TrayAppWaitsForNewDevices"
            set
            {
                setValue(REG_KEY_TrayAppWaitsForNewDevices, value ? 1 : 0);
            }
        }


        // "main.langID"
        private static RegKeyAddress REG_KEY_LanguageId = new RegKeyAddress(AppHelper.MainAppWindowsRegistryKey, "langID");

        public static string GetLanguageID(string alternativeLang)
        {
            // Returns alternativeLang when no langID is stored.
            return getValue<string>(REG_KEY_LanguageId, alternativeLang);
        }

        public static void SetLanguageID()
        {
            // Writes whichever language is current at call time, so the new language must be
            // applied first, as ToggleLanguage does.
            setValue(REG_KEY_LanguageId, DorbeLix.EvmeNexManager.CurrentLanguage.FullID);
        }


        private static RegKeyAddress REG_KEY_RegistryFormatVersion = new RegKeyAddress(AppHelper.MainAppWindowsRegistryKey, "RegFormat");
        private static RegKeyAddress REG_KEY_FirstStart = new RegKeyAddress(AppHelper.MainAppWindowsRegistryKey, "FirstStart");

        /// <summary>
        /// Target format; each migration step in CheckAndUpdateRegistryFormat moves the stored
        /// number one step toward it.
        /// </summary>
        private const int CURRENT_REGISTRY_FORMAT_VERSION = 2;


        // 1st start since configuration of registry format change
        // NOTE: Setting value to 0 will result in this function returning true once!
        public static bool IsFirstStart()
        {
            // A missing value counts as a first start, any non-zero value returns true and 0
            // returns false. Every call writes 0, so only the first call after the value was
            // absent or non-zero returns true.
            bool isFirst = false;

            int iFirstStart = getValue<int>(REG_KEY_FirstStart, 1);
            if (iFirstStart != 0)
                isFirst = true;

            setValue(REG_KEY_FirstStart, 0);

            return isFirst;
        }


        /// <summary>
        /// A missing RegFormat reads as 0. The steps are tested in order, and
        /// lastRegistryFormatVersion is raised after each finished step, so data at format 0 passes
        /// through both steps in one call. A stored number above 2 runs no step. Each step records
        /// its version only after its work, so a step that throws is attempted again at the next
        /// start.
        /// </summary>
        public static void CheckAndUpdateRegistryFormat()
        {
            // read last registry update version
            int lastRegistryFormatVersion = getValue<int>(REG_KEY_RegistryFormatVersion, 0);

            // up to date?
            if (lastRegistryFormatVersion == CURRENT_REGISTRY_FORMAT_VERSION)
                return;


            //
            // update registry keys and value paths
            //

            // version 0 -> 1 (device guid as key)
            if (lastRegistryFormatVersion <= 0)
            {
                // Both steps use this fixed path rather than MainAppWindowsRegistryKey. Step 1
                // moves every other subkey that sits directly under the base key into its Devices
                // subkey.
                string sMediaSyncRegPath = @"Software\Pelmerel\Pelmerel Media Sync";

                // create devices sub key if needed
                RegistryKey keyDevices = Registry.CurrentUser.CreateSubKey(sMediaSyncRegPath + @"\Devices");
                // CreateSubKey also creates the base key when it is absent. On an empty store the
                // base key then opens below, and the step records version 1 with nothing to move.
                if (keyDevices != null)
                {
                    // open base key
                    RegistryKey keyMediaSyncBase = Registry.CurrentUser.OpenSubKey(sMediaSyncRegPath, true);
                    if (keyMediaSyncBase != null)
                    {
                        // get all guids from root key
                        List<string> guidList = new List<string>(keyMediaSyncBase.GetSubKeyNames());
                        // Devices itself and ixveno are excluded, so the target is not moved into
                        // itself and that key stays where it is. Names are compared ignoring case,
                        // as registry key names are.
                        guidList.RemoveAll(sKey => String.Equals(sKey, "Devices", StringComparison.OrdinalIgnoreCase));
                        guidList.RemoveAll(sKey => String.Equals(sKey, "ixveno", StringComparison.OrdinalIgnoreCase));

                        // move each guid key
                        foreach (string deviceGuid in guidList)
                        {
                            // open device sub key
                            RegistryKey keyDeviceGuidRoot = keyMediaSyncBase.OpenSubKey(deviceGuid);

                            if (keyDeviceGuidRoot != null)
                            {
                                // create new key
                                RegistryKey keyDeviceGuid = keyDevices.CreateSubKey(deviceGuid);
                                if (keyDeviceGuid != null)
                                {
                                    // copy all keys and values
                                    RecurseCopyKey(keyDeviceGuidRoot, keyDeviceGuid);
                                    keyDeviceGuid.Close();

                                    // delete original key
                                    keyMediaSyncBase.DeleteSubKeyTree(deviceGuid);
                                }

                                keyDeviceGuidRoot.Close();
                            }
                        }

                        keyMediaSyncBase.Close();
                        // The local number is raised too, so step 2 runs in this same call.
                        setValue(REG_KEY_RegistryFormatVersion, 1);
                        lastRegistryFormatVersion = 1;
                    }

                    keyDevices.Close();
                }
            }


            // version 1 -> 2 (add version XML header to MediaSync config files)
            if (lastRegistryFormatVersion <= 1)
            {
                // Step 2 reads each device's Config URI, maps it to a native file path and adds a
                // version attribute to the XML file found there.
                string sMediaSyncRegPath = @"Software\Pelmerel\Pelmerel Media Sync";

                // open MediaSync base key
                RegistryKey keyDevices = Registry.CurrentUser.OpenSubKey(sMediaSyncRegPath + @"\Devices", false);
                if (keyDevices != null)
                {
                    // get all guids from root key
                    List<string> guidList = new List<string>(keyDevices.GetSubKeyNames());

                    foreach (string deviceGuid in guidList)
                    {
                        // open device sub key
                        RegistryKey keyDeviceGuidRoot = keyDevices.OpenSubKey(deviceGuid);
                        if (keyDeviceGuidRoot != null)
                        {
                            // A device without a Config value is skipped.
                            string sDeviceConfigUri = (string)keyDeviceGuidRoot.GetValue("Config", null);
                            keyDeviceGuidRoot.Close();

                            if (sDeviceConfigUri != null && sDeviceConfigUri.Length > 0)
                            {
                                Peru.Uri configUri = new Peru.Uri(sDeviceConfigUri);

                                if (configUri != null)
                                {
                                    string sConfURIACP = Pathes.UriToNativePath(configUri);
                                    configUri = null;

                                    if (sConfURIACP != null && sConfURIACP.Length > 0)
                                    {
                                        // read file text with ACP to find document encoding;
                                        // a config file that is gone has nothing to update
                                        string sXmlAsACP;
                                        // A missing file or folder skips that device. Other read
                                        // errors are not caught, which leaves the stored format
                                        // unchanged, so the step runs again on a later call.
                                        try
                                        {
                                            sXmlAsACP = File.ReadAllText(sConfURIACP, Encoding.Default);
                                        }
                                        catch (FileNotFoundException)
                                        {
                                            continue;
                                        }
                                        catch (DirectoryNotFoundException)
                                        {
                                            continue;
                                        }

                                        // insert version attribute into sConfigXmlACP
                                        if (sXmlAsACP != null && sXmlAsACP.Length > 0 && !sXmlAsACP.Contains(@"version=""") && !sXmlAsACP.Contains("<version>") && !sXmlAsACP.Contains("</version>"))
                                        {
                                            // The attribute is added only when the text has no
                                            // version=", <version> or </version>, so files that
                                            // already carry one are left alone and the step can be
                                            // repeated. It is inserted at character offset 12 of
                                            // the file text.
                                            sXmlAsACP = sXmlAsACP.Insert(12, @" version=""1""");

                                            // iterate to Unicode
                                            byte[] bytesInACP = Encoding.Default.GetBytes(sXmlAsACP);
                                            // The text is encoded with Encoding.Default and
                                            // decoded again through UTF-16, then saved with
                                            // Encoding.UTF8, which File.WriteAllText writes with a
                                            // byte order mark.
                                            byte[] bytesInUnicode = Encoding.Convert(Encoding.Default, Encoding.Unicode, bytesInACP);
                                            sXmlAsACP = Encoding.Unicode.GetString(bytesInUnicode);

                                            // save config
                                            File.WriteAllText(sConfURIACP, sXmlAsACP, Encoding.UTF8);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    keyDevices.Close();
                    // Recorded only when the Devices key opened; without that key the step is
                    // tried again on the next call.
                    setValue(REG_KEY_RegistryFormatVersion, 2);
                    lastRegistryFormatVersion = 2;
                }
            }
        }
        #endregion


        #region device information keys, paths and methods

        // states
        public enum DeviceState
        {
            /// <summary>
            /// Stored as an integer in the device's Status value; a missing value reads as Unknown.
            /// </summary>
            Ignored = -1,
            Unknown = 0,
            Known = 1
        }


        public static class DeviceData
        {
            // device keys
            static private string DEVICES_BASE_REGISTRY_KEY = AppHelper.MainAppWindowsRegistryKey + @"\Devices";
            /// <summary>
            /// Template path: every address built on it must go through getRegAddress before use,
            /// or it would name a literal %DEVICE_ID% key.
            /// </summary>
            static private string DEVICE_REGISTRY_KEY = DEVICES_BASE_REGISTRY_KEY + @"\%DEVICE_ID%";
            /// <summary>
            /// Value names inside each device key; for example, ...\Devices\SN12 holds Status,
            /// Config, Name and the others.
            /// </summary>
            static private RegKeyAddress REG_KEY_State = new RegKeyAddress(DEVICE_REGISTRY_KEY, "Status");
            static private RegKeyAddress REG_KEY_ConfigUri = new RegKeyAddress(DEVICE_REGISTRY_KEY, "Config");
            static private RegKeyAddress REG_KEY_AutoExecute = new RegKeyAddress(DEVICE_REGISTRY_KEY, "AutoExecute");
            static private RegKeyAddress REG_KEY_Name = new RegKeyAddress(DEVICE_REGISTRY_KEY, "Name");
            static private RegKeyAddress REG_KEY_UserFriendlyName = new RegKeyAddress(DEVICE_REGISTRY_KEY, "UserFriendlyName");
            static private RegKeyAddress REG_KEY_RootPath = new RegKeyAddress(DEVICE_REGISTRY_KEY, "RootPath");
            static private RegKeyAddress REG_KEY_LastConnected = new RegKeyAddress(DEVICE_REGISTRY_KEY, "LastConnected");


            // IDs of all known devices
            public static List<string> GetKnownIds()
            {
                // Lists every device subkey whatever its stored state. An empty list means the
                // Devices key is missing or has no subkeys.
                List<string> result = new List<string>();

                RegistryKey keyDevice = Registry.CurrentUser.OpenSubKey(DEVICES_BASE_REGISTRY_KEY);
                if (keyDevice == null)
                    return result;

                result.AddRange(keyDevice.GetSubKeyNames());
                keyDevice.Close();
                return result;
            }


            // device keys
            public static DeviceState GetState(string deviceID = null)
            {
                // With no ID and no current device the address is null and the state reads as
                // Unknown. The stored integer is cast without a range check, so a stored 5 becomes
                // an undefined DeviceState value.
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_State, deviceID);
                int storedState = getValue<int>(deviceAddress, (int)DeviceState.Unknown);
                return (DeviceState)storedState;
            }


            public static void SetState(DeviceState newState, string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_State, deviceID);
                // Does nothing when no device can be resolved.
                setValue(deviceAddress, (int)newState);
            }


            public static string GetDeviceName(string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_Name, deviceID);
                return getValue<string>(deviceAddress, "");
            }


            public static string GetUserFriendlyDeviceName(string deviceID = null, bool bFallBackToRealName = true)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_UserFriendlyName, deviceID);
                // With the fallback on, an empty friendly name is replaced by the stored Name. For
                // example, no friendly name and a Name of "Phone" returns "Phone"; if both are
                // missing the result is "".
                string sUserFriendlyName = getValue<string>(deviceAddress, "");

                if (bFallBackToRealName && (sUserFriendlyName == null || sUserFriendlyName.Length < 1))
                {
                    sUserFriendlyName = GetDeviceName(deviceID);
                }

                return sUserFriendlyName;
            }


            public static void SetUserFriendlyDeviceName(string sUserFriendlyName, string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_UserFriendlyName, deviceID);
                setValue(deviceAddress, sUserFriendlyName);
            }


            public static string GetDeviceRootPath(string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_RootPath, deviceID);
                return getValue<string>(deviceAddress, "");
            }


            public static long GetLastConnectedLong(string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_LastConnected, deviceID);
                // The time is kept as text because RegistryKey.SetValue stores a long as a string
                // value. A missing value reads as "-1" and parses to -1, while non-numeric text
                // makes Int64.Parse throw.
                return Int64.Parse(getValue<string>(deviceAddress, "-1"));
            }


            public static void SetLastConnectedLong(long lastConnectedTime, string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_LastConnected, deviceID);
                setValue(deviceAddress, lastConnectedTime);
            }


            public static System.DateTime GetLastConnected(string deviceID = null)
            {
                // A negative tick count means no time was stored and throws; otherwise the ticks
                // become a DateTime of unspecified kind.
                long tickTime = GetLastConnectedLong(deviceID);

                if (tickTime < 0)
                    throw new Exception("Value not set");

                return new System.DateTime(tickTime);
            }


            public static void UpdateBaseInformation(DeviceBaseInformation deviceInfo = null)
            {
                // Falls back to AppHelper.CurrentDevice and returns without writing when neither
                // device is set.
                if (deviceInfo == null)
                    deviceInfo = AppHelper.CurrentDevice;

                if (deviceInfo == null)
                    return;

                // An empty name or root path is not written, so earlier stored values survive, but
                // the last connected time is always written, even -1. An empty ID sends every
                // write to the current device's key, or nowhere if there is none.
                if (deviceInfo.Name.Length > 0)
                {
                    RegKeyAddress deviceAddress = getRegAddress(REG_KEY_Name, deviceInfo.ID);
                    setValue(deviceAddress, deviceInfo.Name);
                }

                if (deviceInfo.RootPath.Length > 0)
                {
                    RegKeyAddress deviceAddress = getRegAddress(REG_KEY_RootPath, deviceInfo.ID);
                    setValue(deviceAddress, deviceInfo.RootPath);
                }
                

                RegKeyAddress deviceTimeAddress = getRegAddress(REG_KEY_LastConnected, deviceInfo.ID);
                setValue(deviceTimeAddress, deviceInfo.LastConnectedTime);
            }


            public static DeviceBaseInformation GetBaseInformation(string deviceID = null)
            {
                // Only null selects the current device, which must have a non-empty ID or an
                // exception is thrown.
                if (deviceID == null)
                {
                    if (AppHelper.CurrentDevice == null || AppHelper.CurrentDevice.ID.Length < 1)
                        throw new Exception("No device ID");

                    deviceID = AppHelper.CurrentDevice.ID;
                }

                // Passing -1 makes the new object read its last connected time from the registry.
                return new DeviceBaseInformation(GetDeviceName(deviceID), deviceID, GetDeviceRootPath(deviceID), -1);
            }


            public static Peru.Uri GetConfigUri(string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_ConfigUri, deviceID);
                // A missing or empty value gives null, and so does a string that Peru.Uri rejects.
                string sConfigUri = getValue<string>(deviceAddress, "");

                // nothing? no config uri
                if (sConfigUri == null || sConfigUri.Length <= 0)
                    return null;

                Peru.Uri uri = null;
                try
                {
                    uri = new Peru.Uri(sConfigUri);
                }
                catch (System.Exception)
                {
                    uri = null;
                }
                return uri;
            }


            public static void SetConfigUri(Peru.Uri configUri, string deviceID = null)
            {
                SetConfigUri(configUri.ToString(), deviceID);
            }


            public static void SetConfigUri(string sConfigUri, string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_ConfigUri, deviceID);
                setValue(deviceAddress, sConfigUri);
            }


            public static bool IsAutoExecuted(string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_AutoExecute, deviceID);
                // A missing value reads as 0, so auto-execution is off by default.
                Int32 AutoExecute = getValue<Int32>(deviceAddress, 0);
                return (AutoExecute > 0) ? true : false;
            }


            public static void SetAutoExecuted(bool isAutoExecuted, string deviceID = null)
            {
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_AutoExecute, deviceID);
                setValue(deviceAddress, isAutoExecuted ? 1 : 0);
            }


            public static void Delete(string deviceID = null)
            {
                // Only the key part of the Status address is used: the whole device subkey is
                // removed with all its values, and false suppresses the error when it does not
                // exist.
                RegKeyAddress deviceAddress = getRegAddress(REG_KEY_State, deviceID);
                if (deviceAddress != null)
                    Registry.CurrentUser.DeleteSubKeyTree(deviceAddress.Key, false);
            }


            private static RegKeyAddress getRegAddress(RegKeyAddress address, string deviceID = null)
            {
                if (address == null)
                    return null;

                // A null or empty ID falls back to the current device. With no current device, or
                // an empty current ID, the result is null, which getValue treats as its default
                // and the two-argument setValue skips. For the template ...\Devices\%DEVICE_ID%
                // and ID SN12, the copy names ...\Devices\SN12.
                if (deviceID == null || deviceID.Length < 1)
                {
                    if (AppHelper.CurrentDevice == null || AppHelper.CurrentDevice.ID.Length < 1)
                        return null;

                    deviceID = AppHelper.CurrentDevice.ID;
                }

                RegKeyAddress deviceAddress = new RegKeyAddress(address);
                deviceAddress.ReplaceInKey("%DEVICE_ID%", deviceID);
                return deviceAddress;
            }
        }
        #endregion


        #region generic getter and setter methods

        // generic getter for registry values
        private static T getValue<T>(RegKeyAddress valueAddress, T defaultValue)
        {
            // no device address: nothing stored
            if (valueAddress == null)
                return defaultValue;

            // open reg key
            RegistryKey keyBase = Registry.CurrentUser.OpenSubKey(valueAddress.Key);

            // OpenSubKey opens read-only and gives null for a missing key. GetValue returns the
            // default for a missing value, and the cast requires the stored kind to match T, for
            // example a DWORD read as int.
            if (keyBase != null)
            {
                // The using block closes the key after the read.
                using (keyBase)
                    return (T)keyBase.GetValue(valueAddress.Value, defaultValue);
            }

            return defaultValue;
        }


        // generic setter for registry values
        private static void setValue(RegKeyAddress valueAddress, object newValue)
        {
            // no device address: nowhere to store
            if (valueAddress == null)
                return;

            // open reg key
            using (RegistryKey keyBase = Registry.CurrentUser.CreateSubKey(valueAddress.Key))
                keyBase.SetValue(valueAddress.Value, newValue);
        }


        // generic setter for registry values with explicit type
        private static void setValue(RegKeyAddress valueAddress, object newValue, RegistryValueKind valueKind = RegistryValueKind.None)
        {
            // open reg key
            using (RegistryKey keyBase = Registry.CurrentUser.CreateSubKey(valueAddress.Key))
                keyBase.SetValue(valueAddress.Value, newValue, valueKind);
        }


        /// <summary>
        /// Copies all values with their original kinds, then recurses depth-first into each subkey,
        /// creating it in the destination and closing both sides afterwards. Passing the kind keeps
        /// types such as QWORD or expandable strings that SetValue's own type inference would not
        /// reproduce.
        /// </summary>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            // copy values first
            foreach(string valueStr in sourceKey.GetValueNames())
            {
                object value = sourceKey.GetValue(valueStr);
                RegistryValueKind valueKind = sourceKey.GetValueKind(valueStr);

                destinationKey.SetValue(valueStr, value, valueKind);
            }

            // copy sub keys after values
            foreach(string keyStr in sourceKey.GetSubKeyNames())
            {
                // Source subkeys are opened read-only since they are only read; destination
                // subkeys are created or opened for writing.
                RegistryKey keySource = sourceKey.OpenSubKey(keyStr);
                RegistryKey keyDestination = destinationKey.CreateSubKey(keyStr);

                RecurseCopyKey(keySource, keyDestination);
                keySource.Close();
                keyDestination.Close();
            }
        }
        #endregion
    }
}
