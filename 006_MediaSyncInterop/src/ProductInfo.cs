/*
 * Holds product and version metadata with placeholder defaults, plus an enum ranking release
 * maturity. The fields are writable statics, so any code can replace a default and later readers
 * see the new value.
 */
using System.Windows.Controls;
using System.Windows;
using System.Management;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Windows.Media.Animation;

namespace MediaSync.Interop
{
    public static class ProductInfo
    {
        /// <summary>
        /// Starts at the lowest state; because the enum values rise with maturity, comparisons such
        /// as &gt;= VersionStates.Beta follow release order.
        /// </summary>
        public static VersionStates VersionState = VersionStates.Unstable;
        public static string ProductNumber = "0";
        public static string ObjectName = "MediaSync.Interop";
        public static string ModuleName = "MediaSync";
        public static string VersionShort = "0.0.0";
        public static string VersionLong = "0.0.0.0 (0)";
        public static string UpdateVersionShort = "0.0.0";
        public static string DisplayVersionShort = "0.0.0";
        public static string DisplayVersionLong = "0.0.0.0 (0)";
        /// <summary>
        /// The escaped literal ends in two backslash characters, while the next field holds one.
        /// </summary>
        public static string WindowsRegistryKey = "Software\\\\";
        public static string WindowsRegistryKeyNoSoftware = "\\";
        public static string ApplicationName = "Video Dump";
        public static string ApplicationNameNoSpace = "VideoDump";
        public static string ApplicationCompany = "contact@publisher.example";
        public static string ApplicationCopyright = "(c) 2011-2018 / Sample Author / Sample Publisher";

        /// <summary>
        /// Values run from 0 to 6 in release order, with three release-candidate steps between Beta
        /// and Stable.
        /// </summary>
        public enum VersionStates
        {
            Unstable = 0,
            Alpha = 1,
            Beta = 2,
            RC1 = 3,
            RC2 = 4,
            RC3 = 5,
            Stable = 6
        };
    }
}
