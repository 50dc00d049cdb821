// Stand-in for the logging, helper and crash-handler parts of the maker's shared library Common,
// which can't be had: the members the product calls, written from those callers. Log and crash-log
// files are real, in <local app data>/MediaSync/Logs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Common.Logging.Interfaces;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string sMessage);
    }
}

namespace Common.Logging.Classes
{
    /// <summary>
    /// One log file per program (program.log) and crash files beside it (program-*.crash): crash
    /// dumps of native libraries and logged exceptions.
    /// </summary>
    public class LogfileManager
    {
        public static readonly LogfileManager Instance = new LogfileManager();

        private readonly object m_lock = new object();
        private string m_sProgram;

        private LogfileManager()
        {
        }

        private class ClassLogger : ILog
        {
            private readonly string m_sClass;

            public ClassLogger(string sClass)
            {
                m_sClass = sClass;
            }

            public void Info(string sMessage)
            {
                Instance.Write("INFO  " + m_sClass + " - " + sMessage);
            }
        }

        /// <summary>A logger named after the class whose static field asks for it.</summary>
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1).GetMethod().DeclaringType;
            return new ClassLogger(caller == null ? "" : caller.FullName);
        }

        /// <summary>Names the log after the program's file (e.g. "MediaSyncTray.exe").</summary>
        public void Initialize(string sProgramFileName)
        {
            lock (m_lock)
            {
                m_sProgram = Path.GetFileNameWithoutExtension(sProgramFileName);
            }
            Write("INFO  log started");
        }

        private string LogFolder
        {
            get
            {
                // one folder for the product's programs, so the tray finds MediaSync's crash logs
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MediaSync", "Logs");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private string Program
        {
            get
            {
                if (m_sProgram == null)
                    m_sProgram = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                return m_sProgram;
            }
        }

        private string LogFile
        {
            get { return Path.Combine(LogFolder, Program + ".log"); }
        }

        private void Write(string sLine)
        {
            lock (m_lock)
            {
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + sLine + Environment.NewLine);
            }
        }

        public void LogException(Exception e)
        {
            LogException(e.ToString());
        }

        /// <summary>Writes the text to the log and to a crash file of its own.</summary>
        public void LogException(string sException)
        {
            Write("ERROR " + sException);
            lock (m_lock)
            {
                File.WriteAllText(Path.Combine(LogFolder, Program + "-" + DateTime.Now.Ticks + ".crash"), sException);
            }
        }

        /// <summary>The file a native library's crash handler writes its dump to.</summary>
        public string CreateCrashlogFilenameForLibrary(string sModuleName)
        {
            return Path.Combine(LogFolder, Program + "-" + sModuleName + ".crash");
        }

        private string[] CrashFiles()
        {
            return Directory.GetFiles(LogFolder, "*.crash").Where(f => new FileInfo(f).Length > 0).OrderBy(f => f).ToArray();
        }

        public bool HasCrashes()
        {
            return CrashFiles().Length > 0;
        }

        public string[] ActualLogAndAllCrashes()
        {
            return (File.Exists(LogFile) ? new[] { LogFile } : new string[0]).Concat(CrashFiles()).ToArray();
        }

        public string[] AllLogsAndAllCrashes()
        {
            return Directory.GetFiles(LogFolder, "*.log").OrderBy(f => f).Concat(CrashFiles()).ToArray();
        }

        public void CleanupLastCrashes()
        {
            foreach (string file in CrashFiles())
                File.Delete(file);
        }
    }
}

namespace Common
{
    public static class Util
    {
        /// <summary>Ends every other running instance of the given program file.</summary>
        public static void FindAndKillProcess(string sExeName)
        {
            int self = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses().Where(p => p.Id != self && Runs(p, sExeName)))
                process.Kill();
        }

        // A program runs as a process of its own name or, under Mono, as the runtime's argument.
        private static bool Runs(Process process, string sExeName)
        {
            try
            {
                string cmdline = "/proc/" + process.Id + "/cmdline";
                return string.Equals(process.ProcessName, Path.GetFileNameWithoutExtension(sExeName), StringComparison.OrdinalIgnoreCase)
                    || (process.ProcessName.StartsWith("mono") && File.ReadAllText(cmdline).Split('\0').Any(a => string.Equals(Path.GetFileName(a), sExeName, StringComparison.OrdinalIgnoreCase)));
            }
            catch (Exception)
            {
                return false; // the process ended meanwhile
            }
        }

        public static string GetFilenameFromUri(Peru.Uri uri)
        {
            return Path.GetFileName(uri.Path.TrimEnd('/'));
        }
    }

    /// <summary>
    /// Native crash handler of the maker's libraries: plain stand-in, there are no native dumps
    /// here; managed crashes are logged by LogfileManager.
    /// </summary>
    public static class CrashHandler
    {
        public static void init(string sCrashFile, string sModuleName)
        {
        }
    }
}
