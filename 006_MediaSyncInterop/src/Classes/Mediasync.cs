/*
 * Wraps the flat exports of MediaSync.dll as .NET classes: static helpers for start-up, windows,
 * crash handling and media information, plus instance wrappers whose native pointer lives in
 * BaseObject. Each instance wrapper gets its pointer from a native create call in the
 * constructor's base initializer, then passes that pointer (instance) as the first argument to
 * every later export it calls. MediaSyncer fills a list of sync operations with scan and exposes
 * it as a SyncOperationCursor. It runs the list with executeSyncOperations. The cursor sends the
 * SyncOperation members it overrides to the operation at its current position. Status values cross
 * the boundary as ints and become enums here; strings go out as UTF-16 (LPWStr) and come back as
 * pointers that Utils turns into managed values.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using Peru;

using System.Windows.Interop;
using MediaSync.Interop.Interfaces;

#pragma warning disable 109
namespace MediaSync.Interop.Classes
{
	public class MediaSyncApp
	{
		private const string DllName = "MediaSync.dll";
		/// <summary>
		/// Holds the helper made by the most recent OnWindowShown(Window) call; each such call
		/// replaces it, and the IntPtr overload leaves it unchanged.
		/// </summary>
		private static WindowInteropHelper m_ixveNoWindowInteropHelper;

		/// <summary>
		/// The int from the native start-up call is handed back unchanged by InitStartup; no
		/// meaning is given to it on this side.
		/// </summary>
		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_InitStartup", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_App_InitStartup();
		public static int InitStartup()
		{
			return MEDIASYNC_App_InitStartup();
		}

		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_ShutDown", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_App_ShutDown();
		/// <summary>
		/// The native int result is discarded, so callers get no status from shutdown.
		/// </summary>
		public static void ShutDown()
		{
			MEDIASYNC_App_ShutDown();
		}
		
		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_SetMainWindowHandle", CallingConvention = CallingConvention.StdCall)]
		protected static extern void MEDIASYNC_App_SetMainWindowHandle(IntPtr mainWindowHandle);
		/// <summary>
		/// The handle is passed through unchanged; nothing here checks for IntPtr.Zero.
		/// </summary>
		public static void SetMainWindowHandle(IntPtr windowHandle)
		{
			MEDIASYNC_App_SetMainWindowHandle(windowHandle);
		}
		
		
		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_OnWindowShown", CallingConvention = CallingConvention.StdCall)]
		protected static extern bool MEDIASYNC_App_OnWindowShown(IntPtr mainWindowHandle);

		/// <summary>
		/// EnsureHandle creates the Win32 handle if the window does not have one yet, so this
		/// overload works even before WPF has created the window's HWND.
		/// </summary>
		public static bool OnWindowShown(System.Windows.Window window)
		{
            m_ixveNoWindowInteropHelper = new WindowInteropHelper(window);
			IntPtr windowHandle = m_ixveNoWindowInteropHelper.EnsureHandle();
			return MEDIASYNC_App_OnWindowShown(windowHandle);
		}
		
		/// <summary>
		/// Overload for callers that already hold an HWND; it skips the WPF helper and does not
		/// touch the stored helper field.
		/// </summary>
		public static bool OnWindowShown(IntPtr windowHandle)
		{
			return MEDIASYNC_App_OnWindowShown(windowHandle);
		}

		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_AddProxyLogManager", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_App_AddProxyLogManager(IntPtr pLogManagerPtr);

		
		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_Init_Crashhandler", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_App_Init_Crashhandler([param: MarshalAs(UnmanagedType.LPWStr)] string sTargetCrashfilePath, [param: MarshalAs(UnmanagedType.LPWStr)] string sApplicationName, [param: MarshalAs(UnmanagedType.LPWStr)] string sApplicationVersion);


		/// <summary>
		/// The beta flag crosses as an int, not a bool, so Init_GUI converts it before the call.
		/// </summary>
		[DllImport(DllName, EntryPoint = "MEDIASYNC_App_InitGui", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_App_InitGui([param: MarshalAs(UnmanagedType.LPWStr)] string sApplicationName, [param: MarshalAs(UnmanagedType.LPWStr)] string sProductNumber, [param: MarshalAs(UnmanagedType.LPWStr)] string sUpdateVersionShort, int nIsBeta, [param: MarshalAs(UnmanagedType.LPWStr)] string sWindowsRegistryKey, [param: MarshalAs(UnmanagedType.LPWStr)] string sCurrentLanguageId);

		/// <summary>
		/// All three strings are marshaled as null-terminated UTF-16 pointers for the duration of
		/// the call.
		/// </summary>
		public static void InitCrashhandler(string sTargetCrashfilePath, string sApplicationName, string sApplicationVersion)
		{
			MEDIASYNC_App_Init_Crashhandler(sTargetCrashfilePath, sApplicationName, sApplicationVersion);
		}

		/// <summary>
		/// The pointer is forwarded as is; this wrapper neither owns nor releases what it points
		/// to.
		/// </summary>
		public static void AddProxyLogManager(IntPtr pLogManagerPtr)
		{
			MEDIASYNC_App_AddProxyLogManager(pLogManagerPtr);
		}

		public static int Init_GUI(string sApplicationName, string sProductNumber, string sUpdateVersionShort, bool bIsBeta, string sWindowsRegistryKey, string sCurrentLanguageId)
		{
			// Maps the bool to the int the export takes: true gives 1, false gives 0. The native
			// int result is returned unchanged.
			int nRet = MEDIASYNC_App_InitGui(sApplicationName, sProductNumber, sUpdateVersionShort, bIsBeta == true ? 1 : 0, sWindowsRegistryKey, sCurrentLanguageId);

			return nRet;
		}
	}

	/// <summary>
	/// Wraps one native sync operation through the pointer held by BaseObject; SyncOperationCursor
	/// overrides its virtual members.
	/// </summary>
	public class SyncOperation : BaseObject
	{
		#region Internal Interop
		/// <summary>
		/// run casts the native int straight to this enum, so a number other than 0, 1 or 2 becomes
		/// an unnamed OperationResult value rather than an exception.
		/// </summary>
		public enum OperationResult
		{
			OK = 0,
			Error = 1,
			UserAbort = 2,    
		};

		/// <summary>
		/// These numbers are what crosses the boundary in create and setAction, so renumbering a
		/// member changes what native code receives.
		/// </summary>
		public enum Actions
		{
			NoOperation = 0,
			CreateFolder = 1,
			DeleteFolder = 2,
			Copy = 3,
			Delete = 4
		};

		/// <summary>
		/// Marshaled as a stdcall function pointer; the two counters arrive as 64-bit values and
		/// the bool return goes back to native code.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		public delegate bool SyncOperationProgressCallback(Int64 position, Int64 maxBytes);
		#endregion

		#region Interop
		private const string DllName = "MediaSync.dll";
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_createInstance", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncOperation_createInstance([param: MarshalAs(UnmanagedType.LPWStr)] string sSourceUri, int iActionToPerform);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_createInstance2", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncOperation_createInstance2([param: MarshalAs(UnmanagedType.LPWStr)] string sSourceUri, [param: MarshalAs(UnmanagedType.LPWStr)] string sDestinationUri, int iActionToPerform);

		/// <summary>
		/// With the default null callback, native code receives a null function pointer.
		/// </summary>
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_run", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncOperation_run(IntPtr pInstance, SyncOperationProgressCallback callback = null);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_getSourceUri", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncOperation_getSourceUri(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_setSourceUri", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperation_setSourceUri(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sNewSourceUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_changeSourceFolder", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperation_changeSourceFolder(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sNewSourceFolderUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_getDestinationUri", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncOperation_getDestinationUri(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_setDestinationUri", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperation_setDestinationUri(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sNewDestinationUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_changeDestinationFolder", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperation_changeDestinationFolder(IntPtr pInstance, [param: MarshalAs(UnmanagedType.LPWStr)] string sNewDestinationFolderUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_getAction", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncOperation_getAction(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperation_setAction", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperation_setAction(IntPtr pInstance, int iActionToPerform);
		#endregion

		#region Constructors
		/// <summary>
		/// Wraps a pointer that already exists without calling a create export; Current and getAt
		/// use this constructor.
		/// </summary>
		public SyncOperation(IntPtr _Instance)
			: base(_Instance)
		{}

		/// <summary>
		/// The native instance is created in the base initializer, before the constructor body; the
		/// action enum is cast to its int value.
		/// </summary>
		public SyncOperation(string sSourceUri, Actions iActionToPerform)
			: base(MEDIASYNC_SyncOperation_createInstance(sSourceUri, ((int)(iActionToPerform))))
		{}

		/// <summary>
		/// The Uri is sent as its ToString text; a null Uri throws NullReferenceException before
		/// any native call.
		/// </summary>
		public SyncOperation(Peru.Uri sSourceUri, Actions iActionToPerform)
			: base(MEDIASYNC_SyncOperation_createInstance(sSourceUri.ToString(), ((int)(iActionToPerform))))
		{}

		/// <summary>
		/// Two-URI form goes to the separate createInstance2 export, which also takes the
		/// destination.
		/// </summary>
		public SyncOperation(string sSourceUri, string sDestinationUri, Actions iActionToPerform)
			: base(MEDIASYNC_SyncOperation_createInstance2(sSourceUri, sDestinationUri, ((int)(iActionToPerform))))
		{}

		public SyncOperation(Peru.Uri sSourceUri, Peru.Uri sDestinationUri, Actions iActionToPerform)
			: base(MEDIASYNC_SyncOperation_createInstance2(sSourceUri.ToString(), sDestinationUri.ToString(), ((int)(iActionToPerform))))
		{}
		#endregion

		/// <summary>
		/// Virtual so a cursor can send the call to its current operation; the delegate is passed
		/// straight through to the native run.
		/// </summary>
		public virtual OperationResult run(SyncOperationProgressCallback callback = null)
		{
			return (OperationResult)MEDIASYNC_SyncOperation_run(instance, callback);
		}

		public virtual Peru.Uri SourceUri
		{
			// The native getter returns a pointer, which Utils.getUriFromIntPtr turns into a
			// Peru.Uri; the setter sends the Uri's ToString text.
			get { IntPtr uriPtr = MEDIASYNC_SyncOperation_getSourceUri(instance); return Utils.getUriFromIntPtr(uriPtr); }
			set { MEDIASYNC_SyncOperation_setSourceUri(instance, value.ToString()); }
		}

		/// <summary>
		/// Uses its own export, separate from the SourceUri setter; both take the new location as a
		/// UTF-16 string.
		/// </summary>
		public virtual void changeSourceFolder(Peru.Uri newSourceFolderUri)
		{
			MEDIASYNC_SyncOperation_changeSourceFolder(instance, newSourceFolderUri.ToString());
		}

		public virtual Peru.Uri DestinationUri
		{
			get { IntPtr uriPtr = MEDIASYNC_SyncOperation_getDestinationUri(instance); return Utils.getUriFromIntPtr(uriPtr); }
			set { MEDIASYNC_SyncOperation_setDestinationUri(instance, value.ToString()); }
		}

		public virtual void changeDestinationFolder(Peru.Uri newDestinationFolderUri)
		{
			MEDIASYNC_SyncOperation_changeDestinationFolder(instance, newDestinationFolderUri.ToString());
		}

		public virtual Actions Action
		{
			// Enum.Parse on the decimal text equals a cast: a native 3 becomes "3" and then
			// Actions.Copy, and an undefined number parses to an unnamed value rather than
			// throwing.
			get { return (Actions)Enum.Parse(typeof(Actions), MEDIASYNC_SyncOperation_getAction(instance).ToString()); }
			set { MEDIASYNC_SyncOperation_setAction(instance, (int)value); }
		}
	};

	/// <summary>
	/// Wraps a native syncer made from a configuration URI or from an existing SyncConfiguration's
	/// native pointer.
	/// </summary>
	public class MediaSyncer : BaseObject
	{
		#region Internal Interop
		/// <summary>
		/// scan, executeSyncOperations and LastErrorId all map native ints onto these values.
		/// </summary>
		public enum ErrorId : int
		{
			None = 0,
			WrongOrInvalidConfiguration = 1,
			NoSyncScanner = 2,
			Scan_NoFileComparer = 3,
			Scan_NoFileInformationProvider = 4,
			Scan_SourceNotExists = 5,
			NoSyncOperationCursor = 6,
			FileOperationError = 7,
			UserAbort = 8,
			Unknown = 9,
			MissingVolume = 10,
			NotEnoughFreeSpace = 11,
			ERROR_MAX_ID = 12,
		};
		#endregion

		#region Interop
		private const string DllName = "MediaSync.dll";
		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_createInstance", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_Syncer_createInstance([param: MarshalAs(UnmanagedType.LPWStr)] string sConfigurationUri);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_createInstance1", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_Syncer_createInstance1(IntPtr pSyncConfiguration);

		/// <summary>
		/// The three trailing delegate parameters may each be null, which native code receives as a
		/// null function pointer.
		/// </summary>
		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_scan", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_Syncer_scan(IntPtr pInstance, bool bAbortOnError, IMediaSyncerProgressListener.SyncOperationStartedProgressCallback operationListProgressCallback = null, IMediaSyncerProgressListener.SyncOperationProgressCallback currentOperationProgressCallback = null, IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback currentOperationFinishedCallback = null);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_getSyncOperationListCursor", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_Syncer_getSyncOperationListCursor(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_executeSyncOperations", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_Syncer_executeSyncOperations(IntPtr pInstance, bool bAbortOnError, IMediaSyncerProgressListener.SyncOperationStartedProgressCallback operationListProgressCallback = null, IMediaSyncerProgressListener.SyncOperationProgressCallback currentOperationProgressCallback = null, IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback currentOperationFinishedCallback = null);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_Syncer_getLastErrorId", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_Syncer_getLastErrorId(IntPtr pInstance);
		#endregion

		#region Constructors
		/// <summary>
		/// The configuration location is sent as the Uri's ToString text; a null Uri throws before
		/// the native call.
		/// </summary>
		public MediaSyncer(Peru.Uri configurationUri)
			: base(MEDIASYNC_Syncer_createInstance(configurationUri.ToString()))
		{ }

		/// <summary>
		/// Passes the native pointer of the given configuration rather than its contents; a null
		/// configuration throws NullReferenceException.
		/// </summary>
		public MediaSyncer(SyncConfiguration configuration)
			: base(MEDIASYNC_Syncer_createInstance1(configuration.Instance))
		{ }
		#endregion

		/// <summary>
		/// Binds the three delegates to the listener's methods only when a listener is given;
		/// without one, all three go to native code as null.
		/// </summary>
		public ErrorId scan(bool bAbortOnError = true, IMediaSyncerProgressListener progressListener = null)
		{
            IMediaSyncerProgressListener.SyncOperationStartedProgressCallback startedCallback = null;
            IMediaSyncerProgressListener.SyncOperationProgressCallback progressCallback = null;
            IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback finishedCallback = null;
            if (progressListener != null)
            {
                startedCallback = new IMediaSyncerProgressListener.SyncOperationStartedProgressCallback(progressListener.onSyncOperationStarted);
                progressCallback = new IMediaSyncerProgressListener.SyncOperationProgressCallback(progressListener.onProgress);
                finishedCallback = new IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback(progressListener.onSyncOperationFinished);
            }
            // The delegates are new on each call and kept in locals while the synchronous native
            // call runs; they are cleared once it returns.
            int ret=0;
            ret = MEDIASYNC_Syncer_scan(instance, bAbortOnError, startedCallback,progressCallback,finishedCallback);
            startedCallback = null;
            progressCallback = null;
            finishedCallback = null;

            // The native code is turned into ErrorId via its decimal text, e.g. 5 becomes "5" and
            // then Scan_SourceNotExists; an out-of-table number gives an unnamed value.
            return ((ErrorId)Enum.Parse(typeof(ErrorId), ret.ToString()));
		}

		/// <summary>
		/// Each read asks native code for the cursor pointer again and wraps it through
		/// Utils.getPeruObjectFromIntPtr.
		/// </summary>
		public SyncOperationCursor SyncOperationListCursor
		{
			get { IntPtr pCursorPtr = MEDIASYNC_Syncer_getSyncOperationListCursor(instance); return Utils.getPeruObjectFromIntPtr<SyncOperationCursor>(pCursorPtr); }
		}
		
		/// <summary>
		/// Builds and clears the callbacks the same way as scan, then maps the native result onto
		/// ErrorId the same way.
		/// </summary>
		public ErrorId executeSyncOperations(bool bAbortOnError = true,IMediaSyncerProgressListener progressListener = null)
		{
            IMediaSyncerProgressListener.SyncOperationStartedProgressCallback startedCallback = null;
            IMediaSyncerProgressListener.SyncOperationProgressCallback progressCallback = null;
            IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback finishedCallback = null;
            if (progressListener != null)
            {
                startedCallback = new IMediaSyncerProgressListener.SyncOperationStartedProgressCallback(progressListener.onSyncOperationStarted);
                progressCallback = new IMediaSyncerProgressListener.SyncOperationProgressCallback(progressListener.onProgress);
                finishedCallback = new IMediaSyncerProgressListener.SyncOperationFinishedProgressCallback(progressListener.onSyncOperationFinished);
            }
            int ret=0;
            ret = MEDIASYNC_Syncer_executeSyncOperations(instance, bAbortOnError,startedCallback,progressCallback,finishedCallback);
            startedCallback = null;
            progressCallback = null;
            finishedCallback = null;

            return ((ErrorId)Enum.Parse(typeof(ErrorId), ret.ToString()));
		}

		public ErrorId LastErrorId
		{
			// Queried from native code on each read, so it reflects the syncer's state at that
			// moment.
			get { return (ErrorId)Enum.Parse(typeof(ErrorId), MEDIASYNC_Syncer_getLastErrorId(instance).ToString()); }
		}
	};


	/// <summary>
	/// Static helpers with no native instance of their own.
	/// </summary>
	public class SyncMedia
	{
		private const string DllName = "MediaSync.dll";

		#region Internal interop
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncMedia_registerOptionalSyncFileSystems", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncMedia_registerOptionalSyncFileSystems();

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncMedia_cleanupAllGlobalInstances", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncMedia_cleanupAllGlobalInstances();

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncMedia_getSerialNumber", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncMedia_getSerialNumber([param: MarshalAs(UnmanagedType.LPWStr)] string sUri, [param: MarshalAs(UnmanagedType.LPWStr)] string sAppendix);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncMedia_getLabel", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncMedia_getLabel([param: MarshalAs(UnmanagedType.LPWStr)] string sUri);
		#endregion

		/// <summary>
		/// Two Peru file systems are registered in managed code first, the imaging one only when
		/// IsAvailable reports true, and the native registration call comes last.
		/// </summary>
		public static void RegisterOptionalSyncFileSystems()
		{
			Peru.FileSystems.FileSystemWmdWin32.RegisterToFileSystemManager();

			if (Peru.FileSystems.FileSystemImagingWin32.IsAvailable())
			{
				Peru.FileSystems.FileSystemImagingWin32.RegisterToFileSystemManager(true);
			}

			MEDIASYNC_SyncMedia_registerOptionalSyncFileSystems();
		}

		/// <summary>
		/// Native global instances are cleaned up before Peru's own global instances.
		/// </summary>
		public static void CleanupAllGlobalInstances()
		{
			MEDIASYNC_SyncMedia_cleanupAllGlobalInstances();
            Peru.Utils.CleanupGlobalInstances();
		}

		/// <summary>
		/// Converts the Uri to text and uses the string overload, so both overloads reach the same
		/// export.
		/// </summary>
		public static string GetSerialNumber(Peru.Uri uri, string sAppendix)
		{
			return GetSerialNumber(uri.ToString(), sAppendix);
		}
		public static string GetSerialNumber(string sUri, string sAppendix)
		{
            // The returned pointer is read as a wide string through
            // Utils.getStringFromIntPtrWString; the appendix is passed along unchanged.
            return Utils.getStringFromIntPtrWString(MEDIASYNC_SyncMedia_getSerialNumber(sUri, sAppendix));
		}

		public static string GetLabel(Peru.Uri uri)
		{
			return GetLabel(uri.ToString());
		}
		public static string GetLabel(string sUri)
		{
            // Same conversion as GetSerialNumber, for the label export.
            return Utils.getStringFromIntPtrWString(MEDIASYNC_SyncMedia_getLabel(sUri));
		}
	}
	
    /// <summary>
    /// Derives from SyncOperation but sends the operation members it overrides to the operation at
    /// its current position.
    /// </summary>
    public class SyncOperationCursor : SyncOperation
    {
		#region Internal interop
		private const string DllName = "MediaSync.dll";
		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperationCursor_next", CallingConvention = CallingConvention.StdCall)]
		private static extern int MEDIASYNC_SyncOperationCursor_next(IntPtr pInstance);

		[DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperationCursor_rewind", CallingConvention = CallingConvention.StdCall)]
		private static extern void MEDIASYNC_SyncOperationCursor_rewind(IntPtr pInstance);

        [DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperationCursor_getCurrent", CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr MEDIASYNC_SyncOperationCursor_getCurrent(IntPtr pInstance);

        [DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperationCursor_getSize", CallingConvention = CallingConvention.StdCall)]
        private static extern int MEDIASYNC_SyncOperationCursor_getSize(IntPtr pInstance);

        [DllImport(DllName, EntryPoint = "MEDIASYNC_SyncOperationCursor_getAt", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr MEDIASYNC_SyncOperationCursor_getAt(IntPtr pInstance, int index);
		#endregion

        #region Constructors
		public SyncOperationCursor(IntPtr _Instance)
			: base(_Instance)
		{}
		#endregion

        #region Cursor implementation
        #region Methods
        /// <summary>
        /// The native int result goes through Utils.getBoolFromIntResult to become the bool
        /// returned here.
        /// </summary>
        public bool next()
		{
			return Utils.getBoolFromIntResult(MEDIASYNC_SyncOperationCursor_next(instance));
		}
		
		public void rewind()
		{
			MEDIASYNC_SyncOperationCursor_rewind(instance);
		}
        #endregion

        #region Properties
        /// <summary>
        /// A zero pointer yields null; otherwise each read wraps the pointer in a new
        /// SyncOperation, so two reads give two wrappers over the same native operation.
        /// </summary>
        public SyncOperation Current
        {
            get
            {
                IntPtr pSyncOperation = MEDIASYNC_SyncOperationCursor_getCurrent(instance);
                if (pSyncOperation == IntPtr.Zero)
                {
                    return null;
                }
                return new SyncOperation(pSyncOperation);
            }
        }
        
        /// <summary>
        /// Read from native code on every access; nothing is cached.
        /// </summary>
        public int Size
        {
            get
            {
                return MEDIASYNC_SyncOperationCursor_getSize(instance);
            }
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// The index is passed without a range check; a zero pointer from native code comes back as
        /// null, not as an exception.
        /// </summary>
        public SyncOperation getAt(int index)
        {
            IntPtr pSyncOperation = MEDIASYNC_SyncOperationCursor_getAt(instance, index);
            if (pSyncOperation == IntPtr.Zero)
            {
                return null;
            }
            return new SyncOperation(pSyncOperation);
        }
        
        /// <summary>
        /// Runs the current operation rather than the cursor itself; when Current is null this
        /// throws NullReferenceException.
        /// </summary>
        public override OperationResult run(SyncOperationProgressCallback callback = null)
        {
            return Current.run(callback);
        }

        /// <summary>
        /// Getter and setter each read Current anew, so every access makes its own native
        /// getCurrent call before acting on that operation.
        /// </summary>
        public override Peru.Uri SourceUri
        {
            get { return Current.SourceUri; }
            set { Current.SourceUri = value; }
        }

        /// <summary>
        /// Forwards to the current operation and throws NullReferenceException if there is none.
        /// </summary>
        public override void changeSourceFolder(Peru.Uri newSourceFolderUri)
        {
            Current.changeSourceFolder(newSourceFolderUri);
        }

        /// <summary>
        /// Same forwarding as SourceUri, including the NullReferenceException when there is no
        /// current operation.
        /// </summary>
        public override Peru.Uri DestinationUri
        {
            get { return Current.DestinationUri; }
            set { Current.DestinationUri = value; }
        }

        public override void changeDestinationFolder(Peru.Uri newDestinationFolderUri)
        {
            Current.changeDestinationFolder(newDestinationFolderUri);
        }

        /// <summary>
        /// Forwards to the current operation, so the result depends on where the cursor stands when
        /// it is read.
        /// </summary>
        public override Actions Action
        {
            get { return Current.Action; }
            set { Current.Action = value; }
        }
        #endregion
    };
}
