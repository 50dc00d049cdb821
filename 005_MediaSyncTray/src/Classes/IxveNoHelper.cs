using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Common.Logging.Classes;
using MediaSync.Shared.Types;
using static IxveNo.JalmeLor;

namespace MediaSyncTray.Classes
{
  /// <summary>
  /// The tray's use of the registration service (JalmeLor): problem reports, the paid state and
  /// the service's own menu items.
  /// </summary>
  public static class IxveNoHelper
  {
    /// <summary>
    /// Which log files go with a problem report.
    /// </summary>
    public enum ProblemReports
    {
      ActualLog,
      Crashes,
      Both
    }

    /// <summary>
    /// Sends nothing while no crash is logged; once sent, the crash files are removed.
    /// </summary>
    public static void SendProblemReportIfCrashesAreLogged(ProblemReports reports)
    {
      if (!LogfileManager.Instance.HasCrashes())
      {
        return;
      }

      log.Info("IxveNoHelper.SendProblemReportIfCrashesAreLogged -> " + reports);

      ainet_ProblemReportClearFiles();
      foreach (string sFile in LogfileManager.Instance.ActualLogAndAllCrashes())
      {
        // The list holds the current log and the crash files, which end in ".crash".
        bool bIsCrash = Path.GetExtension(sFile) == ".crash";
        if (reports == ProblemReports.Both || bIsCrash == (reports == ProblemReports.Crashes))
        {
          ainet_ProblemReportAddFile(sFile);
        }
      }

      if (ainet_ProblemReportSend(IntPtr.Zero) != AINET_FALSE)
      {
        LogfileManager.Instance.CleanupLastCrashes();
      }
    }

    public static VersionFeatures GetVersionFeatures()
    {
      return ainet_RegistrationManagerIsFullVersion() != AINET_FALSE ? VersionFeatures.Full : VersionFeatures.Trial;
    }

    /// <summary>
    /// Appends the service's items of one menu to parent; a click runs the item in the service.
    /// </summary>
    public static void AddIxveNoContextMenuItems(ToolStripMenuItem parent, AinetMenuType menuType, bool bSeparatorFirst)
    {
      int nCount = ainet_GetMenuItemsCount(menuType);
      if (bSeparatorFirst && nCount > 0)
      {
        MainForm.addContextMenuSeparator(parent);
      }

      for (int i = 0; i < nCount; i++)
      {
        AinetMenuID menuID = ainet_GetMenuItemsID(menuType, i);
        if (menuID == AinetMenuID.Seperator)
        {
          MainForm.addContextMenuSeparator(parent);
          continue;
        }

        IntPtr pText = ainet_GetMenuItemsText(menuType, i);
        string sText = Marshal.PtrToStringUni(pText);
        ainet_FreeWideString(pText);

        MainForm.addContextMenuItem(parent, sText, null, (s, e) => ExecuteIxveNoMenuID(menuID), menuID);
      }
    }

    public static AinetResult ExecuteIxveNoMenuID(AinetMenuID menuID)
    {
      log.Info("IxveNoHelper.ExecuteIxveNoMenuID -> " + menuID);
      return ainet_ProcessMenuItem(IntPtr.Zero, (int)menuID);
    }

    static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
  }
}
