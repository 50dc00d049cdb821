/*
 * Holds the shared library's identity, version and naming strings as public static fields that any
 * code can read without an instance; no values are computed here.
 */
namespace MediaSync.Shared
{
	public static class ProductInfo
	{
		/// <summary>
		/// Defaults to Stable, the last enum member.
		/// </summary>
		public static VersionStates VersionState = VersionStates.Stable;

		public static string ProductNumber = "0000";
		public static string ObjectName = "MediaSync.Shared";
		public static string ModuleName = "MediaSync";
		/// <summary>
		/// The short forms keep three version parts and the long forms add a fourth.
		/// </summary>
		public static string VersionShort = "1.0.1";
		public static string VersionLong = "1.0.1.0";
		public static string UpdateVersionShort = "1.0.1";
		public static string DisplayVersionShort = "1.0.1";
		public static string DisplayVersionLong = "1.0.1.0";
		public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Media Sync Shared Class Library";
		/// <summary>
		/// Same path as the key above, minus its leading Software segment.
		/// </summary>
		public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Media Sync Shared Class Library";
		public static string ApplicationName = "Pelmerel Media Sync Shared Class Library";
		public static string ApplicationNameNoSpace = "PelmerelMediaSyncSharedClassLibrary";
		public static string ApplicationCompany = "Pelmerel";
		public static string ApplicationCopyright = "Copyright (C) 2008-2013 Pelmerel Technology GmbH Co. KG";

		/// <summary>
		/// Declaration order gives Unstable the value 0 through Stable the value 6.
		/// </summary>
		public enum VersionStates { Unstable, Alpha, Beta, RC1, RC2, RC3, Stable }
	}
}
