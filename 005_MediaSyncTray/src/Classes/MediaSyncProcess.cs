using System;
using System.Diagnostics;
using System.IO;
using Common.Logging.Classes;
using MediaSync.Shared;

namespace MediaSyncTray.Classes
{
  /// <summary>
  /// Starts MediaSync.exe from the tray's own folder.
  /// </summary>
  public static class MediaSyncProcess
  {
    /// <summary>
    /// MediaSync's main window title (its ProductInfo.ApplicationName), to which the tray posts.
    /// </summary>
    public const string MAIN_WINDOW_TITLE = "Pelmerel Media Sync";

    /// <summary>
    /// exitCallback runs on a thread-pool thread when the process ends.
    /// </summary>
    public static Process Start(string sArguments, EventHandler exitCallback)
    {
      log.Info("MediaSyncProcess.Start " + sArguments);

      Process process = new Process();
      process.StartInfo.FileName = Path.Combine(AppHelper.ApplicationPath, "MediaSync.exe");
      process.StartInfo.Arguments = sArguments;
      process.EnableRaisingEvents = true;
      process.Exited += exitCallback;
      process.Start();
      return process;
    }

    static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
  }
}
