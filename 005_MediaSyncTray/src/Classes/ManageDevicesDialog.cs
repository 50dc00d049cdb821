using System;
using Common.Logging.Classes;
using MediaSync.Shared;

namespace MediaSyncTray.Classes
{
  /// <summary>
  /// Keeps at most one management process; the field is null whenever no started process is being
  /// tracked.
  /// </summary>
  public static class ManageDevicesDialog
  {
    public static bool IsOpen
    {
      get
      {
        return m_ManageDevicesProcess != null && m_ManageDevicesProcess.HasExited == false;
      }
    }

    public static void OpenOrActivate()
    {
      // first try to restore the window from the background (minimized)
      if (m_ManageDevicesProcess != null && m_ManageDevicesProcess.HasExited == false && m_ManageDevicesProcess.MainWindowHandle != IntPtr.Zero)
      {
        log.Info("ManageDevicesDialog.OpenOrActivate -> try to activate");
        try
        {
          const short SW_RESTORE = 9; // fetch window from system try and show it to user
          WindowsSystemInterop.ShowWindow(m_ManageDevicesProcess.MainWindowHandle, SW_RESTORE);
          WindowsSystemInterop.SetForegroundWindow(m_ManageDevicesProcess.MainWindowHandle);

          Program.CurrentForm.InvokeUpdateDeviceMenuItems();
          return;
        }
        catch (Exception)
        {
          // activation failed - start a new process instead
        }
      }

      log.Info("ManageDevicesDialog.OpenOrActivate");
      // Replaces any earlier reference, including one whose activation just failed. The exit
      // callback clears the field again when the new process ends.
      m_ManageDevicesProcess = MediaSyncProcess.Start("/EditConfigurations", OnManageDevicesExited);
      Program.CurrentForm.InvokeUpdateDeviceMenuItems();
    }

    public static void CloseIfOpen()
    {
      log.Info("ManageDevicesDialog.CloseIfOpen");
      if (m_ManageDevicesProcess != null && m_ManageDevicesProcess.HasExited == false)
      {
        if (m_ManageDevicesProcess.MainWindowHandle != IntPtr.Zero)
        {
          // send WM_CLOSE to window only - otherwise the delegate OnManageDevicesExited will be called later again which will cause a deadlock
          log.Info("ManageDevicesDialog.CloseIfOpen -> send WM_CLOSE");
          WindowsSystemInterop.PostMessage(m_ManageDevicesProcess.MainWindowHandle, WindowsSystemInterop.Messages.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        else
        {
          log.Info("ManageDevicesDialog.CloseIfOpen -> close window");
          // CloseMainWindow only asks the window to close. Close then frees this Process object
          // without waiting or killing, so the process may still be running.
          m_ManageDevicesProcess.CloseMainWindow();
          m_ManageDevicesProcess.Close();
        }
      }
      // Cleared in every branch, so IsOpen reads false at once, even before the posted WM_CLOSE
      // has been handled.
      m_ManageDevicesProcess = null;
      if (Program.CurrentForm != null)
      {
        Program.CurrentForm.InvokeUpdateDeviceMenuItems();
      }
    }

    /// <summary>
    /// Runs when the process started in OpenOrActivate exits; the menu refresh goes through
    /// InvokeUpdateDeviceMenuItems.
    /// </summary>
    static void OnManageDevicesExited(object sender, EventArgs e)
    {
      log.Info("ManageDevicesDialog.OnManageDevicesExited");
      // Cleared only while it still holds the process that ended, not one started since.
      System.Threading.Interlocked.CompareExchange(ref m_ManageDevicesProcess, null, sender as System.Diagnostics.Process);
      if (Program.CurrentForm != null)
      {
        Program.CurrentForm.InvokeUpdateDeviceMenuItems();
      }
    }

    static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    static System.Diagnostics.Process m_ManageDevicesProcess = null;
  }
}
