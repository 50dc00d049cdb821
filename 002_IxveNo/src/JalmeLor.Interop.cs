using System;
using System.Runtime.InteropServices;

namespace IxveNo
{
	public static class JalmeLor
	{
	    /// <summary>
	    /// Name of the PelmerelInet2 main DLL
	    /// </summary>
	    public const string DllName = "jalmelor.dll";

	    #region [API Constants & Structures]

	    /////////////////////////////////////////////////////////////////////////////
	    // JalmeLor static library: constants and structures
	    //
	    // API version
	    public const int AINET_API_VERSION = 2;


	    /// <summary>
	    /// Integer flags used in place of bool by every native call that takes or returns a yes/no
	    /// value; any non-zero return is read as true by the wrapper.
	    /// </summary>
	    public const int AINET_FALSE = 0;
	    public const int AINET_TRUE = 1;
	    //
	    // Service results
	    public enum AinetResult
	    {
	        /// <summary>
	        /// Numeric values must match the native library exactly, since the enum is returned
	        /// directly from native calls; do not reorder or renumber members.
	        /// </summary>
	        Ok = 0,
	        /// <summary>
	        /// CloseApp and RestartApplication are the two results that StartAllChecks reports as a
	        /// signal to stop running the application.
	        /// </summary>
	        CloseApp = 1,
	        NothingToDo = 2,
	        Error = 3,
	        Aborted = 4,
	        InvalidConfiguration = 5,
	        NoLangPack = 6,
	        RestartApplication = 7,
	        True = 8,
	        False = 9,
	    };

	    // Internet serivce mini register key
	    public static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);
	    /// <summary>
	    /// Predefined root key handles as sign-extended pointer values; UIntPtr keeps them unsigned
	    /// so the high bit is not misread on 32-bit processes.
	    /// </summary>
	    public static UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001);

	    // Internet options
	    public const int AINET_OP_USE_SETTINGS_DIALOG = (1 << 0);

	    // IDs for menu items
	    public enum AinetMenuID
	    {
	        /// <summary>
	        /// Values are passed to and returned from the native menu calls as plain integers, so
	        /// each number must stay as the native library defines it.
	        /// </summary>
	        Seperator = 0,
	        SettingsServiceChannel = 1,
	        InetBuy = 2,
	        InetTellAFriend = 3,
	        InetMyPelmerel = 4,
	        TodaysOffers = 5,
	        Newsletter = 6,
	        PelmerelHomepage = 7,
	        PelmerelProducts = 8,
	        PelmerelSupport = 9,
	        PelmerelOnlineUpgrades = 10,
	        PelmerelOnlineUpdates = 11,
	        InetRegister = 12,
	        FacebookLike = 13,
	        FacebookShare = 14,
	        Translate = 15,
	        InetBuyStage = 16,

	        /// <summary>
	        /// A blank line separates the two groups, but the numbering continues without a gap
	        /// from InetBuyStage.
	        /// </summary>
	        SendProblemreport = 17,
	        SettingAnalytics = 18,
	        LikePelmerel = 19,
	        BuyNow = 20,
	        MoreDownloads = 21,
	        Marketplace = 22,
	    };

	    /// <summary>
	    /// Selects which native menu the menu item calls enumerate; the index range for each menu
	    /// comes from ainet_GetMenuItemsCount for the same menu type.
	    /// </summary>
	    public enum AinetMenuType
	    {
	        Settings = 0,
	        MyPelmerel = 1,
	        Help = 2
	    };

	    #endregion

	    #region [API Methods]

	    /////////////////////////////////////////////////////////////////////////////
	    //  JalmeLor static library: interface methods

	    /// <summary>
	    /// Init Pelmerel_Inet
	    /// </summary>
	    /// <param name="nVersion">AINET_API_VERSION</param>
	    /// <returns>AINET_TRUE = success, AINET_FALSE = error</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_Init(int nVersion);

	    /// <summary>
	    /// Programm options
	    /// </summary>
	    /// <param name="nOption">Option constant</param>
	    /// <param name="bActivate">AINET_TRUE / AINET_FALSE</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetOption(int nOption, int bActivate);

	    /// <summary>
	    /// Folder where inet2 language and image files are located 
	    /// </summary>
	    /// <param name="sBaseFolder">Base folder</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetBaseFolder([MarshalAs(UnmanagedType.LPWStr)] string sBaseFolder);

	    /// <summary>
	    /// Defines the update product ID
	    /// </summary>
	    /// <param name="sProduct">product name</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetProductID([MarshalAs(UnmanagedType.LPWStr)] string sProduct);

	    /// <summary>
	    /// Set the product version for the update process (must be in format x.x.x.x i.e. 1.0.0.0). 
	    /// </summary>
	    /// <param name="sVersion">product version</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetProductVersion([MarshalAs(UnmanagedType.LPWStr)] string sVersion);

	    /// <summary>
	    /// Set the friendly product string for the update process.
	    /// </summary>
	    /// <param name="sName">product name</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetProductName([MarshalAs(UnmanagedType.LPWStr)] string sName);

	    /// <summary>
	    /// Set the language ISO for the product.
	    /// </summary>
	    /// <param name="sLang">ISO language string</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetProductLang([MarshalAs(UnmanagedType.LPWStr)] string sLang);

	    /// <summary>
	    /// Run all update and register checks
	    /// </summary>
	    /// <param name="hParentWnd">Handle of parent main window</param>
	    /// <returns>AInetResult enumeration</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern AinetResult ainet_StartAllChecks(IntPtr hParentWnd);

	    /// <summary>
	    /// Set the registry key where to store inet2 registry values.
	    /// </summary>
	    /// <param name="hBaseKey"></param>
	    /// <param name="sKey"></param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

	    /// <summary>
	    /// Set the registry key from which to retrieve inet2 current-user registry values.
	    /// </summary>
	    /// <param name="hBaseKey"></param>
	    /// <param name="sKey"></param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetUserRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

	    /// <summary>
	    /// Destroy Pelmerel_Inet
	    /// </summary>
	    /// <param name="hParentWnd">Handle of parent main window</param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_Shutdown(IntPtr hParentWnd);

	    /// <summary>
	    /// Called by IxveNoManager.Deinit; ainet_Shutdown, which takes the parent window, is not
	    /// called by the wrapper.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
        public static extern void ainet_Destroy();

	    /// <summary>
	    /// Register manager is full version
	    /// </summary>
	    /// <returns>AINET_TRUE / AINET_FALSE</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_RegistrationManagerIsFullVersion();


	    /// <summary>
	    /// Returns the number of elements in the internet menu
	    /// </summary>
	    /// <returns>number of menu items</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_GetMenuItemsCount(AinetMenuType menu);

	    /// <summary>
	    /// Returns a certain ID for a certain menu item
	    /// </summary>
	    /// <param name="nIndex">0 to (ainet_GetMenuItemsCount()-1)</param>
	    /// <returns>AinetMenuID </returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern AinetMenuID ainet_GetMenuItemsID(AinetMenuType menu, int nIndex);


	    /// <summary>
	    /// Returns the menu item text
	    /// </summary>
	    /// <param name="nIndex">0 to (ainet_GetMenuItemsCount()-1)</param>
	    /// <returns>menu item text</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_GetMenuItemsText(AinetMenuType menu, int nIndex);

	    /// <summary>
	    /// Returns the menu item text
	    /// </summary>
	    /// <param name="nID">one of the AinetMenuID enumerations</param>
	    /// <returns>menu item text</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_GetMenuItemsTextByMenuID(int nID);


	    /// <summary>
	    /// Returns a menu item image
	    /// </summary>
	    /// <param name="nIndex">0 to (ainet_GetMenuItemsCount()-1)</param>
	    /// <returns>handle to the menu item image</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_GetMenuItemsImage(AinetMenuType menu,int nIndex);

	    /// <summary>
	    /// Returns a menu item PNG image
	    /// </summary>
	    /// <param name="nIndex">0 to (ainet_GetMenuItemsCount()-1)</param>
	    /// <returns>pointer to the menu item PNG image</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType menu, int nIndex);

	    /// <summary>
	    /// Start the menu item action for the selected menu item.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern AinetResult ainet_ProcessMenuItem(IntPtr hParentWnd, int nID);


	    /// <summary>
	    /// Convert version numbers to readable strings.
	    /// </summary>
	    /// <param name="sVersion">version string like 2.0.0.2</param>
	    /// <returns>version string like 2.0.0.i</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_GetProductDisplayVersion([MarshalAs(UnmanagedType.LPWStr)] string sVersion);
	    #endregion

	    /// <summary>
	    /// Set the registry key where to store registration stuff.
	    /// </summary>
	    /// <param name="hBaseKey"></param>
	    /// <param name="sKey"></param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetRegisterRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

	    /// <summary>
	    /// Set the registry key where to store system related stuff.
	    /// </summary>
	    /// <param name="hBaseKey"></param>
	    /// <param name="sKey"></param>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_SetSystemRegistryKey(UIntPtr hBaseKey, [MarshalAs(UnmanagedType.LPWStr)] string sKey);

	    /// <summary>
	    /// Inits the registration manager
	    /// </summary>
	    /// <param name="sSecret">secret key</param>
	    /// <param name="sKeyVersion">version</param>
	    /// <param name="sKeyID">ID number</param> 
	    /// <param name="sVal1">Value 1</param>
	    /// <param name="sVal2">Value 2</param> 
	    /// <param name="sVal3">Value 3</param> 
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_InitRegistrationManager(  [MarshalAs(UnmanagedType.LPWStr)] string sSecret,
	                                                             [MarshalAs(UnmanagedType.LPWStr)] string sKeyVersion,
	                                                             [MarshalAs(UnmanagedType.LPWStr)] string sKeyID,
	                                                             [MarshalAs(UnmanagedType.LPWStr)] string sVal1,
	                                                             [MarshalAs(UnmanagedType.LPWStr)] string sVal2,
	                                                             [MarshalAs(UnmanagedType.LPWStr)] string sVal3);

	    /// <summary>
	    /// Inits the analytics manager
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_InitAnalyticsManager();

	    /// <summary>
	    /// set the feature runtime
	    /// </summary>
	    /// <param name="sID"></param>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_AnalyticsManagerStartFeature([MarshalAs(UnmanagedType.LPWStr)] string sID);


	    /// <summary>
	    /// stop the feature runtime
	    /// </summary>
	    /// <param name="sID"></param>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_AnalyticsManagerEndFeature([MarshalAs(UnmanagedType.LPWStr)] string sID);


	    /// <summary>
	    /// add a feature runtime
	    /// </summary>
	    /// <param name="sID"></param>
	    /// <param name="nDurationSeconds"></param>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_AnalyticsManagerAddFeature([MarshalAs(UnmanagedType.LPWStr)] string sID, int nDurationSeconds);


	    /// <summary>
	    /// Records a named text value for analytics; both strings are passed as UTF-16 pointers
	    /// valid only for the duration of the call.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_AnalyticsManagerAddInfo([MarshalAs(UnmanagedType.LPWStr)] string sID, [MarshalAs(UnmanagedType.LPWStr)] string sValue);



	    /// <summary>
	    /// Problem report calls return an int status from the native side; the wrapper does not
	    /// expose them.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int	   ainet_ProblemReportClearFiles();

	    /// <summary>
	    /// Adds text held in memory as an attachment; sExtension names the file type it is saved
	    /// under.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int	   ainet_ProblemReportAddTextInMemory([MarshalAs(UnmanagedType.LPWStr)] string sAttachment, [MarshalAs(UnmanagedType.LPWStr)] string sExtension);

	    /// <summary>
	    /// sFilename is a path to an existing file that the native side attaches to the report.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int	   ainet_ProblemReportAddFile([MarshalAs(UnmanagedType.LPWStr)] string sFilename);
	    
	    /// <summary>
	    /// Sends the collected attachments; the parent window handle is for any dialog the native
	    /// side shows.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int	   ainet_ProblemReportSend(IntPtr hParentWnd);

	    /// <summary>
	    /// make pelmerel link target url
	    /// </summary>
	    /// <param name="sTarget"></param>
	    /// <param name="sProductID"></param>
	    /// <param name="sProductVersion"></param>
	    /// <param name="sProductEdition"></param>
	    /// <param name="sProductLang"></param>
	    /// <param name="sAdditionalParams"></param>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_MakeLinkTargetURL([MarshalAs(UnmanagedType.LPWStr)] string sTarget,
	                                                        [MarshalAs(UnmanagedType.LPWStr)] string sProductID,
	                                                        [MarshalAs(UnmanagedType.LPWStr)] string sProductVersion,
	                                                        [MarshalAs(UnmanagedType.LPWStr)] string sProductEdition,
	                                                        [MarshalAs(UnmanagedType.LPWStr)] string sProductLang,
	                                                        [MarshalAs(UnmanagedType.LPWStr)] string sAdditionalParams);


	    /// <summary>
	    /// The returned pointer is owned by the native library and must be released with
	    /// ainet_FreeString, as the wrapper does after copying it.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_MakeLinkTargetURLFromTarget([MarshalAs(UnmanagedType.LPWStr)] string sTarget,
	                                                                  [MarshalAs(UnmanagedType.LPWStr)] string sAdditionalParams);


	    /// <summary>
	    /// Releases narrow (ANSI) strings returned by the native library; never pass a pointer
	    /// obtained from a wide-string call.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_FreeString(IntPtr sBuffer);

	    /// <summary>
	    /// Releases wide (UTF-16) strings returned by the native library; pairing it with the wrong
	    /// free function corrupts the native heap.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_FreeWideString(IntPtr sBuffer);

	    /// <summary>
	    /// channels apis
	    /// </summary>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_ChannelsGetCount();


	    /// <summary>
	    /// Index runs from 0 to ainet_ChannelsGetCount() - 1; the returned wide string must be
	    /// freed with ainet_FreeWideString.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_ChannelsGetID(int nIndex);

	    /// <summary>
	    /// Returns a native wide string that the caller must free with ainet_FreeWideString.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_ChannelsGetDescription([MarshalAs(UnmanagedType.LPWStr)] string sID);

	    /// <summary>
	    /// Returns a native wide string that the caller must free with ainet_FreeWideString.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_ChannelsGetHint([MarshalAs(UnmanagedType.LPWStr)] string sID);

	    /// <summary>
	    /// Returns a native wide string that the caller must free with ainet_FreeWideString.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern IntPtr ainet_ChannelsGetName([MarshalAs(UnmanagedType.LPWStr)] string sID);

	    /// <summary>
	    /// bEnable is AINET_TRUE or AINET_FALSE.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern void ainet_ChannelsEnable([MarshalAs(UnmanagedType.LPWStr)] string sID, int bEnable);

	    /// <summary>
	    /// Returns non-zero when the channel is enabled.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_ChannelsGetEnabled([MarshalAs(UnmanagedType.LPWStr)] string sID);

	    /// <summary>
	    /// Returns non-zero when the user may change this channel's settings.
	    /// </summary>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_ChannelsSettingsAllowed([MarshalAs(UnmanagedType.LPWStr)] string sID);

	    /// <summary>
	    /// open defines target in web browser
	    /// </summary>
	    /// <param name="sTarget"></param>
	    /// <returns></returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_OpenWebTargetInBrowser([MarshalAs(UnmanagedType.LPWStr)] string sTarget);


	    /// <summary>
	    /// Open defines target in web browser
	    /// </summary>
	    /// <param name="sTarget"></param>
	    /// <param name="sAdditionalParams"></param>
	    /// <returns>TRUE or FALSE</returns>
	    [DllImport(DllName, ExactSpelling = true)]
	    public static extern int ainet_OpenWebTargetInBrowser2([MarshalAs(UnmanagedType.LPWStr)] string sTarget, [MarshalAs(UnmanagedType.LPWStr)]  string sAdditionalParams);

	}
}
