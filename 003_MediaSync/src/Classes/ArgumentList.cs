using MediaSync.Shared;

namespace MediaSync.Classes
{
    /// <summary>
    /// MediaSync's arguments, as the tray builds them: "/Name" flags and "/Name=value" pairs (names
    /// case-insensitive). An argument not given reads as "" (false for a flag).
    /// </summary>
    public class ArgumentList : AppArgumentList
    {
        public static readonly AppArgument ARG_DEBUG = new AppArgument("Debug", "");
        public static readonly AppArgument ARG_EDIT_LANGUAGE = new AppArgument("EditLanguage", "");
        public static readonly AppArgument ARG_ABOUT = new AppArgument("About", "");
        public static readonly AppArgument ARG_EDIT_CONFIGURATIONS_DIALOG = new AppArgument("EditConfigurations", "");
        public static readonly AppArgument ARG_CONFIGURATION_URI = new AppArgument("ConfigurationUri", "");
        public static readonly AppArgument ARG_DEVICE_ROOT_URI = new AppArgument("DeviceRootUri", "");
        public static readonly AppArgument ARG_DEVICE_SERIAL_NUMBER = new AppArgument("DeviceSerialNumber", "");
        public static readonly AppArgument ARG_DEVICE_LABEL = new AppArgument("DeviceLabel", "");

        public ArgumentList(string[] args)
            : base(args)
        {
        }
    }
}
