/*
 * Holds the application's identity, version and registry-path values as public static fields, with
 * an enum for the release stage.
 */
namespace MediaSyncTray
{
    public static class ProductInfo
    {
        /// <summary>
        /// Defaults to Stable; the field is not readonly, so any code can reassign it at runtime.
        /// </summary>
        public static ProductInfo.VersionStates VersionState = ProductInfo.VersionStates.Stable;
        public static string ProductNumber = "0000";
        public static string ObjectName = "MediaSyncTray";
        public static string ModuleName = "MediaSync";
        public static string VersionShort = "1.0.1";
        public static string VersionLong = "1.0.1.0";
        public static string UpdateVersionShort = "1.0.1";
        public static string DisplayVersionShort = "1.0.1";
        public static string DisplayVersionLong = "1.0.1.0";
        /// <summary>
        /// The key path below a registry root; the next field is the same path without its leading
        /// Software segment, so both must change together.
        /// </summary>
        public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Media Sync Tray Tool";
        public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Media Sync Tray Tool";
        public static string ApplicationName = "Pelmerel Media Sync Tray Tool";
        public static string ApplicationNameNoSpace = "PelmerelMediaSyncTrayTool";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2013 pelmerel Technology GmbH Co. KG";
        /// <summary>
        /// Members take default values in order, Unstable = 0 up to Stable = 6.
        /// </summary>
        public enum VersionStates
        {
            Unstable,
            Alpha,
            Beta,
            RC1,
            RC2,
            RC3,
            Stable
        }
    }
}
