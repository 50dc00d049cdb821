/*
 * Keeps at most one About process, started through MediaSyncProcess with "/About". OpenOrActivate
 * restores and brings forward its window while it runs and has a window, and otherwise starts a
 * new one. The exit callback and CloseIfOpen both clear the field, so the next open starts fresh.
 */
using System;
using Common.Logging.Classes;
using MediaSync.Shared;

namespace MediaSyncTray.Classes
{
  /// <summary>
  /// MediaSync's About dialog (/About) in a process of its own; at most one at a time.
  /// </summary>
  public static class HelpAboutDialog
  {
    public static void OpenOrActivate()
    {
      if (m_AboutProcess != null && m_AboutProcess.HasExited == false && m_AboutProcess.MainWindowHandle != IntPtr.Zero)
      {
        log.Info("HelpAboutDialog.OpenOrActivate -> activate");
        // SW_RESTORE shows a minimized window again at its earlier size and position.
        const short SW_RESTORE = 9;
        WindowsSystemInterop.ShowWindow(m_AboutProcess.MainWindowHandle, SW_RESTORE);
        WindowsSystemInterop.SetForegroundWindow(m_AboutProcess.MainWindowHandle);
        return;
      }

      log.Info("HelpAboutDialog.OpenOrActivate");
      m_AboutProcess = MediaSyncProcess.Start("/About", OnAboutExited);
    }

    public static void CloseIfOpen()
    {
      log.Info("HelpAboutDialog.CloseIfOpen");
      if (m_AboutProcess != null && m_AboutProcess.HasExited == false)
      {
        // CloseMainWindow only asks the window to close and does not wait, and the field is
        // cleared either way.
        m_AboutProcess.CloseMainWindow();
      }
      m_AboutProcess = null;
    }

    static void OnAboutExited(object sender, EventArgs e)
    {
      m_AboutProcess = null;
    }

    static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    static System.Diagnostics.Process m_AboutProcess = null;
  }
}
