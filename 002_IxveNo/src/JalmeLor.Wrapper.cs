/*
 * Wraps the JalmeLor native imports in static methods, so callers work with managed strings and
 * bools instead of pointers and int flags. Setup calls such as Init, the product and registry-key
 * setters and InitRegistrationManager forward their arguments unchanged. Query methods turn native
 * int results into bool by comparing them with AINET_FALSE. Every method that receives a native
 * string pointer copies the text into a managed string and then releases the buffer with the
 * matching JalmeLor free function. The class declares no fields, so any state it relies on sits
 * behind the JalmeLor calls.
 */
using System;
using System.Runtime.InteropServices;

namespace IxveNo
{
    /// <summary>
    /// Static facade over JalmeLor that converts native int flags to bool and copies and frees
    /// returned native strings.
    /// </summary>
    public class IxveNoManager
	{
		public static void Init()
		{
			// Passes the API version constant (2) so the native side receives the version this
			// wrapper was built against; the int status from ainet_Init is not returned to the
			// caller.
			IxveNo.JalmeLor.ainet_Init(IxveNo.JalmeLor.AINET_API_VERSION);
		}

		public static void Deinit()
		{
			IxveNo.JalmeLor.ainet_Destroy();
		}

		/// <summary>
		/// This and the following setters forward their argument as a UTF-16 string and keep no
		/// copy on the managed side.
		/// </summary>
		public static void SetBaseFolder(string folder)
		{
			IxveNo.JalmeLor.ainet_SetBaseFolder(folder);
		}

		public static void SetProductID(string id)
		{
			IxveNo.JalmeLor.ainet_SetProductID(id);
		}

		public static void SetProductVersion(string version)
		{
			IxveNo.JalmeLor.ainet_SetProductVersion(version);
		}

		public static void SetProductName(string name)
		{
			IxveNo.JalmeLor.ainet_SetProductName(name);
		}

		public static void SetProductLang(string iso)
		{
			IxveNo.JalmeLor.ainet_SetProductLang(iso);
		}

		/// <summary>
		/// JalmeLor exposes HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER as UIntPtr values, which
		/// matches the hBaseKey type taken by all four registry-key setters here.
		/// </summary>
		public static void SetRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			IxveNo.JalmeLor.ainet_SetRegistryKey(hBaseKey, sKey);
		}

        public static void SetUserRegistryKey(UIntPtr hBaseKey, string sKey)
        {
            IxveNo.JalmeLor.ainet_SetUserRegistryKey(hBaseKey, sKey);
        }

		public static void SetRegisterRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			IxveNo.JalmeLor.ainet_SetRegisterRegistryKey(hBaseKey, sKey);
		}

		public static void SetSystemRegistryKey(UIntPtr hBaseKey, string sKey)
		{
			IxveNo.JalmeLor.ainet_SetSystemRegistryKey(hBaseKey, sKey);
		}

		public static void InitRegistrationManager(string sSecret,
												   string sKeyVersion,
												   string sKeyID,
												   string sVal1,
												   string sVal2,
												   string sVal3)
		{
			IxveNo.JalmeLor.ainet_InitRegistrationManager(sSecret,
															 sKeyVersion,
															 sKeyID,
															 sVal1,
															 sVal2,
															 sVal3);
		}

		public static bool StartAllChecks(IntPtr hParentWnd)
		{
			// Only CloseApp and RestartApplication produce false; every other result, including
			// Error (3), Aborted (4) and NothingToDo (2), produces true, so false alone tells the
			// caller to stop.
			IxveNo.JalmeLor.AinetResult res = IxveNo.JalmeLor.ainet_StartAllChecks(hParentWnd);
			return (res != IxveNo.JalmeLor.AinetResult.CloseApp &&
					res != IxveNo.JalmeLor.AinetResult.RestartApplication);
		}

		protected static string wideStringFromIntPtr(IntPtr p)
		{
			// The copy must be taken before the free on the next line, because the managed string
			// is read from the native buffer that the free releases.
			string s = Marshal.PtrToStringUni(p);
			// Wide buffers are released with ainet_FreeWideString and ANSI buffers with
			// ainet_FreeString; pairing a buffer with the wrong free function would not match how
			// it was returned.
			IxveNo.JalmeLor.ainet_FreeWideString(p);
			return s;
		}

		 protected static string ansiStringFromIntPtr(IntPtr p)
		{
			string s = Marshal.PtrToStringAnsi(p);
			IxveNo.JalmeLor.ainet_FreeString(p);
			return s;
		}


		 #region channels

		public static int ChannelsGetCount()
		{
			return IxveNo.JalmeLor.ainet_ChannelsGetCount();
		}

		public static string ChannelsGetID(int index)
		{
			// The returned ID is decoded as UTF-16, like the hint and description strings below.
			return wideStringFromIntPtr(IxveNo.JalmeLor.ainet_ChannelsGetID(index));
		}

		public static bool ChannelsSettingsAllowed(string id)
		{
			// Any nonzero value counts as true, not just AINET_TRUE, so a native result of 8 also
			// gives true.
			return (IxveNo.JalmeLor.ainet_ChannelsSettingsAllowed(id) != IxveNo.JalmeLor.AINET_FALSE) ? true : false;
		}


		public static string ChannelsGetHint(string id)
		{
			return wideStringFromIntPtr(IxveNo.JalmeLor.ainet_ChannelsGetHint(id));
		}

		public static string ChannelsGetDescription(string id)
		{
			return wideStringFromIntPtr(IxveNo.JalmeLor.ainet_ChannelsGetDescription(id));
		}

		public static bool ChannelsGetEnabled(string id)
		{
			return (IxveNo.JalmeLor.ainet_ChannelsGetEnabled(id) != IxveNo.JalmeLor.AINET_FALSE) ? true : false;
		}

		public static void ChannelsEnable(string id, bool enabled)
		{
			// Maps the bool back to exactly 1 or 0 for the native int parameter.
			IxveNo.JalmeLor.ainet_ChannelsEnable(id, enabled ? IxveNo.JalmeLor.AINET_TRUE : IxveNo.JalmeLor.AINET_FALSE);
		}

		/// <summary>
		/// open defines target in web browser
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public static bool OpenWebTargetInBrowser(string target)
		{
			return (IxveNo.JalmeLor.ainet_OpenWebTargetInBrowser(target) != IxveNo.JalmeLor.AINET_FALSE) ? true : false;
		}

		/// <summary>
		/// Open defines target in web browser
		/// </summary>
		/// <param name="target"></param>
		/// <param name="additionalParams"></param>
		/// <returns></returns>
		public static bool OpenWebTargetInBrowser2(string target, string additionalParams)
		{
			return (IxveNo.JalmeLor.ainet_OpenWebTargetInBrowser2(target, additionalParams) != IxveNo.JalmeLor.AINET_FALSE) ? true : false;
		}

		#endregion
		

		#region analytics and problemreport

		/// <summary>
		/// Inits the analytics manager
		/// </summary>
		/// <returns></returns>
		public static int InitAnalyticsManager()
		{
			// The analytics methods return the native int unchanged, with no bool conversion, so
			// callers must interpret the value themselves.
			return IxveNo.JalmeLor.ainet_InitAnalyticsManager();
		}


		/// <summary>
		/// set the feature runtime
		/// </summary>
		/// <param name="sID"></param>
		/// <returns></returns>
		public static int AnalyticsManagerStartFeature(string sID)
		{
			return IxveNo.JalmeLor.ainet_AnalyticsManagerStartFeature(sID);
		}


		/// <summary>
		/// stop the feature runtime
		/// </summary>
		/// <param name="sID"></param>
		/// <returns></returns>
		public static int AnalyticsManagerEndFeature(string sID)
		{
			return IxveNo.JalmeLor.ainet_AnalyticsManagerEndFeature(sID);
		}


		public static int AnalyticsManagerAddFeature(string sID, int nDurationSeconds)
		{
			return IxveNo.JalmeLor.ainet_AnalyticsManagerAddFeature(sID, nDurationSeconds);
		}

		public static int AnalyticsManagerAddInfo(string sID, string sValue)
		{
			return IxveNo.JalmeLor.ainet_AnalyticsManagerAddInfo(sID, sValue);
		}

		#endregion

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
		public static string MakeLinkTargetURL(string sTarget,
											   string sProductID,
											   string sProductVersion,
											   string sProductEdition,
											   string sProductLang,
											   string sAdditionalParams)
		{
			// URL results are decoded as ANSI and freed with ainet_FreeString, unlike the channel
			// strings, which use the wide pair.
			return ansiStringFromIntPtr(IxveNo.JalmeLor.ainet_MakeLinkTargetURL(sTarget,
																				sProductID,
																				sProductVersion,
																				sProductEdition,
																				sProductLang,
																				sAdditionalParams));
		}



		public static string MakeLinkTargetURLFromTarget(string sTarget, string sAdditionalParams)
		{
			// Same copy-then-free sequence as ansiStringFromIntPtr; the copy must happen before
			// the free.
			IntPtr p = IxveNo.JalmeLor.ainet_MakeLinkTargetURLFromTarget(sTarget, sAdditionalParams);
			string s = Marshal.PtrToStringAnsi(p);
			IxveNo.JalmeLor.ainet_FreeString(p);
			return s;
		}


    }
}
