using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Common.Logging.Classes;
using MediaSync.Interop.Classes;
using MediaSync.Shared;
using Peru;
using static MediaSync.Shared.RegistryManager;

namespace MediaSyncTray.Classes
{
  /// <summary>
  /// Watches the removable volumes on a thread of its own, polling the drive list. An arrived
  /// device is listed under Connected Devices and MediaSync is started for it; a removed one leaves
  /// the list and MediaSync's window is told.
  /// </summary>
  public class SyncVolumeHandler : IDisposable
  {
    const int POLL_INTERVAL_MS = 2000;

    private Thread m_watchThread = null;
    private int m_nActiveSyncers = 0;

    public SyncVolumeHandler(bool bStartNow)
    {
      if (bStartNow)
      {
        Start();
      }
    }

    /// <summary>
    /// Whether MediaSync opens for a device it does not know yet.
    /// </summary>
    public bool WaitForNewVolumes { get; set; }

    public bool IsRunning
    {
      get { return m_watchThread != null; }
    }

    /// <summary>
    /// True while a MediaSync started for a device runs.
    /// </summary>
    public bool HasActiveSyncer
    {
      get { return m_nActiveSyncers > 0; }
    }

    /// <summary>
    /// The volumes present at the start count as arrived.
    /// </summary>
    public void Start()
    {
      if (IsRunning)
      {
        return;
      }

      log.Info("SyncVolumeHandler.Start");
      m_watchThread = new Thread(watchVolumes);
      m_watchThread.IsBackground = true;
      m_watchThread.Start();
    }

    /// <summary>
    /// The watching thread ends after its current round.
    /// </summary>
    public void Stop()
    {
      log.Info("SyncVolumeHandler.Stop");
      m_watchThread = null;
    }

    public void Dispose()
    {
      Stop();
    }

    public string getUriStringFromDeviceMenuItemTag(object tag)
    {
      DeviceBaseInformation device = tag as DeviceBaseInformation;
      return device == null ? null : device.RootUri.ToString();
    }

    private void watchVolumes()
    {
      // Root path -> device, null for an ignored one; each thread keeps its own.
      Dictionary<string, DeviceBaseInformation> volumes = new Dictionary<string, DeviceBaseInformation>();

      while (m_watchThread == Thread.CurrentThread)
      {
        string[] roots = DriveInfo.GetDrives()
          .Where(drive => drive.DriveType == DriveType.Removable && drive.IsReady)
          .Select(drive => drive.RootDirectory.FullName).ToArray();

        foreach (string sRootPath in volumes.Keys.Except(roots).ToList())
        {
          DeviceBaseInformation device = volumes[sRootPath];
          volumes.Remove(sRootPath);
          if (device == null)
          {
            continue;
          }

          log.Info("SyncVolumeHandler -> removed " + sRootPath);
          Program.CurrentForm.InvokeRemoveDeviceMenuItem(device.RootUri.ToString());
          AppHelper.PostMessageToWindowWithTitle(MediaSyncProcess.MAIN_WINDOW_TITLE, WindowsSystemInterop.Messages.WM_MEDIASYNC_DEVICE_DISCONNECTED, IntPtr.Zero, IntPtr.Zero);
        }

        foreach (string sRootPath in roots.Except(volumes.Keys).ToList())
        {
          Peru.Uri rootUri = Pathes.NativePathToUri(sRootPath);
          DeviceBaseInformation device = new DeviceBaseInformation(SyncMedia.GetLabel(rootUri), SyncMedia.GetSerialNumber(rootUri, ""), rootUri);
          device.UpdateLastConnectedTime();
          DeviceData.UpdateBaseInformation(device);

          DeviceState state = DeviceData.GetState(device.ID);
          log.Info("SyncVolumeHandler -> arrived " + sRootPath + " (" + state + ")");
          if (state == DeviceState.Ignored)
          {
            volumes[sRootPath] = null;
            continue;
          }
          volumes[sRootPath] = device;

          string sCaption = DeviceData.GetUserFriendlyDeviceName(device.ID) + " (" + sRootPath + ")";
          EventHandler onClick = (s, e) => startMediaSync(deviceArguments(device));
          if (!Program.CurrentForm.InvokeAddDeviceMenuItem(sCaption, AppHelper.LoadPeruIconForFileOrFolder(rootUri), onClick, device))
          {
            // The registration check failed; the tray exits.
            return;
          }

          Peru.Uri configUri = DeviceData.GetConfigUri(device.ID);
          if (state == DeviceState.Known && DeviceData.IsAutoExecuted(device.ID) && configUri != null)
          {
            startMediaSync("/ConfigurationUri=\"" + configUri + "\" " + deviceArguments(device));
          }
          else if (state == DeviceState.Known || WaitForNewVolumes)
          {
            startMediaSync(deviceArguments(device));
          }
        }

        Thread.Sleep(POLL_INTERVAL_MS);
      }
    }

    private static string deviceArguments(DeviceBaseInformation device)
    {
      return "/DeviceRootUri=\"" + device.RootUri + "\" /DeviceSerialNumber=\"" + device.SerialNumber + "\" /DeviceLabel=\"" + device.Name + "\"";
    }

    private void startMediaSync(string sArguments)
    {
      MediaSyncProcess.Start(sArguments, (s, e) =>
      {
        Interlocked.Decrement(ref m_nActiveSyncers);
        Program.CurrentForm.InvokeUpdateDeviceMenuItems();
      });
      Interlocked.Increment(ref m_nActiveSyncers);
      Program.CurrentForm.InvokeUpdateDeviceMenuItems();
    }

    static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();
  }
}
