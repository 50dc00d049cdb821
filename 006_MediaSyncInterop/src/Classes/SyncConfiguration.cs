using System;
using System.Runtime.InteropServices;
using Peru;

namespace MediaSync.Interop.Classes
{
	/// <summary>
	/// One destination profile of a sync configuration: the files whose name matches the regex go
	/// to the destination folder. The native object is held by BaseObject as instance.
	/// </summary>
	public class SyncDestinationConfiguration : BaseObject
	{
		/// <summary>
		/// Values must match the native profile types; they are written to the config file by
		/// name. Default ("all other files") is tried after every other profile.
		/// </summary>
		public enum ProfileType
		{
			Images = 0,
			Music = 1,
			Videos = 2,
			Documents = 3,
			Default = 4,
			MOVE_SELECTED_FILES = 5
		};

		#region Interop
		private const string DllName = "MediaSync.dll";
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_createInstance", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncDestinationConfiguration_createInstance([param: MarshalAs(UnmanagedType.LPWStr)] string sAllowedFilesRegEx, [param: MarshalAs(UnmanagedType.LPWStr)] string sDestinationFolderUri, int nType);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_getType", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncDestinationConfiguration_getType(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegEx", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegEx(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegExOptions", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegExOptions(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_getDestinationFolderUri", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncDestinationConfiguration_getDestinationFolderUri(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sRelativeFolder);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncDestinationConfiguration_isValid", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncDestinationConfiguration_isValid(IntPtr pInstance);
		#endregion

		public SyncDestinationConfiguration(IntPtr _Instance)
			: base(_Instance)
		{ }

		/// <summary>
		/// The regex is matched against file names (options: ignore case). Throws
		/// ArgumentException when the native side refuses the regex because it does not compile.
		/// </summary>
		public SyncDestinationConfiguration(string sAllowedFilesRegEx, Peru.Uri destinationFolderUri, ProfileType type)
			: base(MEDIASYNC_SyncDestinationConfiguration_createInstance(sAllowedFilesRegEx, destinationFolderUri == null ? null : destinationFolderUri.ToString(), (int)type))
		{
			if (instance == IntPtr.Zero)
				throw new ArgumentException("The regular expression does not compile: " + sAllowedFilesRegEx, "sAllowedFilesRegEx");
		}

		public ProfileType Type
		{
			get { return (ProfileType)MEDIASYNC_SyncDestinationConfiguration_getType(instance); }
		}

		public string getAllowedFilesRegEx()
		{
			return Utils.getStringFromIntPtrWString(MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegEx(instance));
		}

		/// <summary>The native regex option flags: 1 = ignore case (the default).</summary>
		public int getAllowedFilesRegExOptions()
		{
			return MEDIASYNC_SyncDestinationConfiguration_getAllowedFilesRegExOptions(instance);
		}

		/// <summary>
		/// The profile's folder, or with sRelativeFolder (plain text, '/'-separated) that
		/// sub-folder of it; a folder URI ending in '/'.
		/// </summary>
		public Peru.Uri getDestinationFolderUri(string sRelativeFolder = null)
		{
			return Utils.getUriFromIntPtr(MEDIASYNC_SyncDestinationConfiguration_getDestinationFolderUri(instance, sRelativeFolder));
		}

		/// <summary>True when the regex is non-empty and compiles and the destination is an absolute file folder URI.</summary>
		public bool isValid()
		{
			return Utils.getBoolFromIntResult(MEDIASYNC_SyncDestinationConfiguration_isValid(instance));
		}
	};

	/// <summary>
	/// A sync configuration: device name, source folder and destination profiles, loaded from and
	/// saved to a config file by the native engine.
	/// </summary>
	public class SyncConfiguration : BaseObject
	{
		#region Interop
		private const string DllName = "MediaSync.dll";
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_createInstance", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_createInstance();

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_createInstance1", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_createInstance1([param: MarshalAs(UnmanagedType.LPWStr)] string sConfigurationUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getDeviceName", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_getDeviceName(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_setDeviceName", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncConfiguration_setDeviceName(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sDeviceName);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getSourceFolderUri", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_getSourceFolderUri(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_setSourceFolderUri", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncConfiguration_setSourceFolderUri(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sSourceFolderUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getConfigurationUri", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_getConfigurationUri(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getDoCreateEmptyFolders", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncConfiguration_getDoCreateEmptyFolders(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_setDoCreateEmptyFolders", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncConfiguration_setDoCreateEmptyFolders(IntPtr pInstance, int nDoCreate);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_addSyncDestinationProfile", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncConfiguration_addSyncDestinationProfile(IntPtr pInstance, IntPtr pProfile);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getSyncDestinationProfilesCount", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncConfiguration_getSyncDestinationProfilesCount(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_getSyncDestinationProfile", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncConfiguration_getSyncDestinationProfile(IntPtr pInstance, int nIndex);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncConfiguration_save", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncConfiguration_save(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sConfigurationUri);
		#endregion

		#region Constructors
		public SyncConfiguration()
			: base(MEDIASYNC_SyncConfiguration_createInstance())
		{ }

		/// <summary>
		/// Loads the config file. A file that can't be read gives an empty configuration whose
		/// ConfigurationUri is null.
		/// </summary>
		public SyncConfiguration(Peru.Uri configFile)
			: base(MEDIASYNC_SyncConfiguration_createInstance1(configFile == null ? null : configFile.ToString()))
		{ }

		public SyncConfiguration(IntPtr _Instance)
			: base(_Instance)
		{ }
		#endregion

		public string DeviceName
		{
			get { return Utils.getStringFromIntPtrWString(MEDIASYNC_SyncConfiguration_getDeviceName(instance)); }
			set { MEDIASYNC_SyncConfiguration_setDeviceName(instance, value); }
		}

		public Peru.Uri SourceFolderUri
		{
			get { return Utils.getUriFromIntPtr(MEDIASYNC_SyncConfiguration_getSourceFolderUri(instance)); }
			set { MEDIASYNC_SyncConfiguration_setSourceFolderUri(instance, value == null ? null : value.ToString()); }
		}

		/// <summary>The file the configuration was loaded from or last saved to; null for neither.</summary>
		public Peru.Uri ConfigurationUri
		{
			get { return Utils.getUriFromIntPtr(MEDIASYNC_SyncConfiguration_getConfigurationUri(instance)); }
		}

		public bool DoCreateEmptyFolders
		{
			get { return Utils.getBoolFromIntResult(MEDIASYNC_SyncConfiguration_getDoCreateEmptyFolders(instance)); }
			set { MEDIASYNC_SyncConfiguration_setDoCreateEmptyFolders(instance, value ? 1 : 0); }
		}

		/// <summary>Appends a copy of the profile; later changes to the given object do not reach the configuration.</summary>
		public void addSyncDestinationProfile(SyncDestinationConfiguration profile)
		{
			MEDIASYNC_SyncConfiguration_addSyncDestinationProfile(instance, profile == null ? IntPtr.Zero : profile.Instance);
		}

		public int getSyncDestinationProfilesCount()
		{
			return MEDIASYNC_SyncConfiguration_getSyncDestinationProfilesCount(instance);
		}

		/// <summary>The profile at nIndex, owned by the configuration; null out of range.</summary>
		public SyncDestinationConfiguration getSyncDestinationProfile(int nIndex)
		{
			return Utils.getPeruObjectFromIntPtr<SyncDestinationConfiguration>(MEDIASYNC_SyncConfiguration_getSyncDestinationProfile(instance, nIndex));
		}

		/// <summary>Writes the config file; on success ConfigurationUri becomes configFile.</summary>
		public bool save(Peru.Uri configFile)
		{
			return configFile != null && Utils.getBoolFromIntResult(MEDIASYNC_SyncConfiguration_save(instance, configFile.ToString()));
		}
	};
}
