using System.Windows;
using System.Windows.Controls;

using Peru;

namespace MediaSync
{
    static public class ProductInfo
    {
        public enum VersionStates
        {
            Unstable, Alpha, Beta, RC1, RC2, RC3, Stable
        }

        /// <summary>
        /// These fields are not readonly, so any code can reassign them at run time.
        /// </summary>
        static public VersionStates VersionState = VersionStates.Stable;

        static public string ProductNumber = "0084";
        static public string ObjectName = "MediaSync";
        static public string ModuleName = "MediaSync";
        static public string VersionShort = "1.0.2";
        static public string VersionLong = "1.0.2.7 (0084)";
        static public string UpdateVersionShort = "1.0.2";
        static public string DisplayVersionShort = "1.0.2";
        static public string DisplayVersionLong = "1.0.2.7 (0084)";
        
        static public string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Media Sync";
        /// <summary>
        /// Same registry path as WindowsRegistryKey without the leading Software segment.
        /// </summary>
        static public string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Media Sync";
        static public string ApplicationName = "Pelmerel Media Sync";
        /// <summary>
        /// The application name with its spaces removed.
        /// </summary>
        static public string ApplicationNameNoSpace = "PelmerelMediaSync";

        static public string ApplicationCompany = "Pelmerel";
        static public string ApplicationCopyright = "Copyright (C) 2008-2013 pelmerel Technology GmbH Co. KG";
    }
}
