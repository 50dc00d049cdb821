/*
 * Extends DeviceBaseInformation with a configuration file URI and a user-friendly name looked up
 * from DeviceData by device ID. Instances are built either by copying an existing base record or,
 * through createFromAppArguments, from the program's launch arguments.
 */
using System;
using MediaSync.Shared;
using static MediaSync.Shared.RegistryManager;

namespace MediaSync.Classes
{
    public class DeviceInformation:DeviceBaseInformation
    {
        protected DeviceInformation()
            :base("","","",-1)
        {
        }

        public DeviceInformation(DeviceBaseInformation deviceInfo, Peru.Uri configFileUri)
            :base(deviceInfo.Name, deviceInfo.SerialNumber, deviceInfo.RootUri, deviceInfo.LastConnectedTime)        
        {
            ConfigFile = configFileUri;

            // In design mode the friendly name is copied from Name rather than read from
            // DeviceData.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject()))
            {
                UserFriendlyName = deviceInfo.Name;
                return;
            }

            UserFriendlyName =  DeviceData.GetUserFriendlyDeviceName(deviceInfo.ID , true);           
        }


        public Peru.Uri ConfigFile { get; set; }

        public string UserFriendlyName { get; set; }

        public static DeviceInformation createFromAppArguments()
        {
            var deviceInfo = new DeviceInformation();

            deviceInfo.UpdateLastConnectedTime();

            deviceInfo.Name         =   AppHelper.getAppArgument<string>(ArgumentList.ARG_DEVICE_LABEL);
            deviceInfo.SerialNumber =   AppHelper.getAppArgument<string>(ArgumentList.ARG_DEVICE_SERIAL_NUMBER);
            deviceInfo.RootPath     =   AppHelper.getAppArgument<string>(ArgumentList.ARG_DEVICE_ROOT_URI);

            Peru.Uri config = null;

            // A missing or malformed configuration argument leaves config null, and a URI whose
            // file does not exist is not kept either, so ConfigFile stays null and
            // DeviceHasConfiguration reports false.
            try
            {
                string sConfig = AppHelper.getAppArgument<string>(ArgumentList.ARG_CONFIGURATION_URI);
                config = new Peru.Uri(sConfig);
            }
            catch(Exception)
            {
                config = null;
            }

            if (config != null && Peru.System.FileExists(config))
            {
                deviceInfo.ConfigFile = config;
            }

            // Base information is saved only for a non-empty serial number; the friendly name is
            // looked up afterwards in either case.
            if (deviceInfo.SerialNumber.Length > 0 )
                DeviceData.UpdateBaseInformation(deviceInfo);

            deviceInfo.UserFriendlyName = DeviceData.GetUserFriendlyDeviceName(deviceInfo.ID, true);

            return deviceInfo;
        }
    }
}
