/*
 * Starts and supervises a Windows Forms application. Run calls OnStartup, which handles an exit
 * switch, lets BeforeStartup cancel, sets up allocation tracking, logging and crash handling, and
 * then lets AfterStartup cancel. Only when startup succeeds does Run start a message loop, either
 * with no window or through the given form's Run. Exceptions caught in Run, thread exceptions from
 * Windows Forms and unhandled AppDomain exceptions are all logged through LogfileManager, and the
 * first two also show an error box. The remaining members pass calls on to LogfileManager or build
 * paths from the main executable.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Common;
using DorbeLix.Interop;
using Uri = Peru.Uri;

namespace MediaSyncTray.Classes
{
  public class AshFormApplication
  {
    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// A handler returns false to stop startup. OnStartup then calls Application.Exit and Run
    /// returns without entering a message loop.
    /// </summary>
    public delegate Boolean AshStartupEventHandler(Object sender, String[] Args);

    public event AshStartupEventHandler BeforeStartup;
    public event AshStartupEventHandler AfterStartup;
    public event EventHandler Exit;

    String[] m_arguments;

    public String[] Args
    {
      get
      {
        return m_arguments;
      }
    }

    /// <summary>
    /// The file name of this Uri names the log file. If it is null at startup or at
    /// reinitialization, it is set to the main executable and kept from then on.
    /// </summary>
    protected Uri m_logExecutable;

    public AshFormApplication(String[] Args, Uri logExecutable = null)
    {
      m_arguments = Args;
      m_logExecutable = logExecutable;
      // Registered once in the constructor, so the Exit event is forwarded whenever Windows Forms
      // raises ApplicationExit, even when startup was cancelled.
      Application.ApplicationExit += new EventHandler(this.MainApplication_OnExit);
    }

    public void Run(AshForm mainForm = null)
    {
      try
      {
        Boolean success = OnStartup(this.Args);
        if (success == false)
        {
          return;
        }

        if (mainForm == null)
        {
          // With no form, an empty ApplicationContext keeps a message loop running, without any
          // window, until Application.Exit is called.
          Application.Run(new ApplicationContext());
        }
        else
        {
          mainForm.Run(this, new EventArgs());
        }

      }
      catch (Exception e)
      {
        AshFormApplication_HandleUnexpectedError(this, e);
      }
    }

    protected Boolean OnStartup(String[] Args)
    {
      if (Args != null)
      {
        // The "/exit" or "-exit" switch kills the processes named after this executable and stops
        // startup. Contains compares each whole argument exactly, so "/EXIT" or "/exit:now" do not
        // match.
        if (Args.Contains("/exit") || Args.Contains("-exit"))
        {
          Common.Util.FindAndKillProcess(this.ExeName);
          Application.Exit();

          return false;
        }
      }

      if (BeforeStartup != null)
      {
        // The sender is passed as null. This handler runs before logging and the exception
        // handlers are set up.
        if (!BeforeStartup(null, Args))
        {
          Application.Exit();
          return false;
        }
      }

      Peru.AllocationTracker.Instance.Init();
      if (m_logExecutable == null)
      {
        m_logExecutable = Peru.System.GetMainExecutableFile();
      }

      {
        String filename = Common.Util.GetFilenameFromUri(m_logExecutable);
        LogfileManager.Instance.Initialize(filename);
      }

      // Support unhandled, exceptions from within Windows Forms
      Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(AshFormApplication_ThreadException);
      System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

      {
        String modulename = "peru.dll";
        String crashfile = LogfileManager.Instance.CreateCrashlogFilenameForLibrary(modulename);

        // The crash log file name is derived from the module name, and both are passed to
        // CrashHandler.init.
        CrashHandler.init(crashfile, modulename);
      }

      if (AfterStartup != null)
      {
        // Runs after logging and the crash handlers are installed, so its failures are covered by
        // them.
        if (!AfterStartup(null, Args))
        {
          Application.Exit();
          return false;
        }
      }

      return true;
    }

    public void ReInitializeLogfileManager()
    {
      log.Info("AshFormApplication.ReInitializeLogfileManager -> Start");

      if (m_logExecutable == null)
      {
        m_logExecutable = Peru.System.GetMainExecutableFile();
      }

      {
        String filename = Common.Util.GetFilenameFromUri(m_logExecutable);
        LogfileManager.Instance.Initialize(filename);
      }

      log.Info("AshFormApplication.ReInitializeLogfileManager -> End");
    }

    public String CreateCrashlogFilenameForLibrary(string sModuleName)
    {
      return LogfileManager.Instance.CreateCrashlogFilenameForLibrary(sModuleName);
    }

    public Boolean HasCrashLogs()
    {
      return LogfileManager.Instance.HasCrashes();
    }

    public String[] GetLogFileList_ActualLogAndAllCrashes()
    {
      return LogfileManager.Instance.ActualLogAndAllCrashes();
    }

    public String[] GetLogFileList_AllLogsAndAllCrashes()
    {
      return LogfileManager.Instance.AllLogsAndAllCrashes();
    }

    public void CleanupLastCrashes()
    {
      LogfileManager.Instance.CleanupLastCrashes();
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      if (LogfileManager.Instance != null)
      {
        // ExceptionObject need not be an Exception. In that case only a placeholder text is
        // logged.
        if (e.ExceptionObject is Exception)
        {
          LogfileManager.Instance.LogException((Exception)e.ExceptionObject);
        }
        else
        {
          LogfileManager.Instance.LogException("unknown exception");
        }
      }
    }

    private void AshFormApplication_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      AshFormApplication_HandleUnexpectedError(sender, e.Exception);
    }

    /// <summary>
    /// Logs the error and then shows a modal message box. It does not exit the application, so when
    /// reached from Run's catch, Run simply returns after the box closes.
    /// </summary>
    private void AshFormApplication_HandleUnexpectedError(object sender, Exception ex)
    {
      if (LogfileManager.Instance != null)
      {
        if (ex != null)
        {
          LogfileManager.Instance.LogException(ex);
        }
        else
        {
          LogfileManager.Instance.LogException("unknown exception");
        }
      }

      const String defaultMessage = "An unexpected error occured. Please restart the program and ask the user support for further assistance.";
      // Looked up by key, with the English text passed as the default.
      String msg = Lang._("MediaSyncTray.AshFormApplication.Error.Message", defaultMessage);
      const String defaultCaption = "Unexpected error";
      String cap = Lang._("MediaSyncTray.AshFormApplication.Error.Caption", defaultCaption);
      MessageBox.Show(msg, cap, MessageBoxButtons.OK, MessageBoxIcon.Stop);

      return;
    }

    private void MainApplication_OnExit(object sender, EventArgs e)
    {
      if (Exit != null)
      {
        Exit(sender, e);
      }
    }

    public String ExeName
    {
      get
      {
        // Recomputed on each access. This is the name that the exit switch passes to
        // FindAndKillProcess.
        return Common.Util.GetFilenameFromUri(Peru.System.GetMainExecutableFile());
      }
    }

    public String ApplicationPath
    {
      get
      {
        Uri exe = Peru.System.GetMainExecutableFile();
        Uri folder = exe.ParentFolderURI;
        return Pathes.UriToNativePath(folder);
      }
    }

    public Uri ApplicationPathUri
    {
      get
      {
        Uri exe = Peru.System.GetMainExecutableFile();
        return Pathes.GetParentFolderUri(exe);
      }
    }

    protected String LanguagePath
    {
      get
      {
        // "lang\\" is appended directly, without a separator being added.
        return this.ApplicationPath + "lang\\";
      }
    }
  }

}
