/*
 * Runs a configuration's scan and then the operations it found through MediaSyncer on a
 * BackgroundWorker thread. RunAsync stores the configuration URI, clears LastError and makes sure
 * MediaSyncHelper.CurrentAction exists before starting the worker, because Run and the listener
 * write into it. The listener's callbacks copy each operation's state and byte counts into
 * CurrentAction and return false once CancelSyncer is set. A failed single operation becomes an
 * entry in OverallSyncWarnings, while a result that ends the run becomes LastError, which
 * OnCompleted handlers can read.
 */
using System.ComponentModel;
using DorbeLix.Interop;
using MediaSync.Interop.Classes;
using MediaSync.Interop.Interfaces;
using MediaSync.PageProperties;
using MediaSync.Shared;
using Actions = MediaSync.Interop.Interfaces.IMediaSyncerProgressListener.Actions;
using ErrorId = MediaSync.Interop.Classes.MediaSyncer.ErrorId;

namespace MediaSync.Classes
{
    /// <summary>
    /// Runs a configuration's sync (scan, then the operations found) in the background. Progress,
    /// totals and the failed operations go to MediaSyncHelper.CurrentAction; setting
    /// MediaSyncHelper.CancelSyncer stops the run.
    /// </summary>
    public class SyncerThread
    {
        /// <summary>
        /// DoWork runs Run on a pool thread, and RunWorkerCompleted is exposed as OnCompleted.
        /// </summary>
        private readonly BackgroundWorker m_worker = new BackgroundWorker();
        private Peru.Uri m_configUri;

        public SyncerThread()
        {
            // Passed to both scan and executeSyncOperations, and Run also uses it to decide
            // whether a FileOperationError ends the run as LastError.
            StopOnError = true;
            m_worker.DoWork += (s, e) => Run();
        }

        public bool HasError { get { return LastError != null; } }

        /// <summary>The error that ended the run; a failed single operation is only a warning, unless StopOnError.</summary>
        public SyncError LastError { get; private set; }

        public bool StopOnError { get; set; }

        /// <summary>Raised when the run has ended, on the thread that called RunAsync if it has a dispatcher.</summary>
        public event RunWorkerCompletedEventHandler OnCompleted
        {
            add { m_worker.RunWorkerCompleted += value; }
            remove { m_worker.RunWorkerCompleted -= value; }
        }

        public bool IsBusy { get { return m_worker.IsBusy; } }

        public void RunAsync(Peru.Uri configUri)
        {
            m_configUri = configUri;
            // Cleared so that the error of an earlier run on this instance is not reported for
            // this one.
            LastError = null;
            // Only created when missing, so an existing CurrentAction is reused and its totals and
            // warnings are not reset here.
            if (MediaSyncHelper.CurrentAction == null)
                MediaSyncHelper.CurrentAction = new SyncPageProperties();
            // BackgroundWorker throws InvalidOperationException if it is still busy, so callers
            // check IsBusy first.
            m_worker.RunWorkerAsync();
        }

        private void Run()
        {
            MediaSyncer syncer = new MediaSyncer(m_configUri);
            ProgressListener listener = new ProgressListener();
            // Execution follows only a clean scan, or a scan with file-operation failures while
            // StopOnError is off. For example, with StopOnError true a FileOperationError from the
            // scan skips execution and becomes LastError.
            ErrorId nResult = syncer.scan(StopOnError, listener);
            if (nResult == ErrorId.None || (nResult == ErrorId.FileOperationError && !StopOnError))
                nResult = syncer.executeSyncOperations(StopOnError, listener);

            // These outcomes end without LastError: success, a user abort, and file-operation
            // failures when not stopping on error, because those failures are already listed as
            // warnings.
            if (nResult == ErrorId.None || nResult == ErrorId.UserAbort || (nResult == ErrorId.FileOperationError && !StopOnError))
                return;
            string sText;
            switch (nResult)
            {
                case ErrorId.WrongOrInvalidConfiguration:
                    sText = Lang._("MediaSync.Errors.WrongOrInvalidConfiguration", "The configuration is empty or invalid.");
                    break;
                case ErrorId.Scan_SourceNotExists:
                    sText = Lang._("MediaSync.Errors.SourceNotExists", "The source folder could not be found. Please reconnect the device and try again.");
                    break;
                default:
                    // The enum name replaces %ERROR%, so a FileOperationError with StopOnError on
                    // reads "... failed (FileOperationError)."
                    sText = Lang._("MediaSync.Errors.SyncFailed", "The synchronization failed (%ERROR%).").Replace("%ERROR%", nResult.ToString());
                    break;
            }
            // Set on the worker thread before RunWorkerCompleted fires, so completion handlers see
            // it. The action is the last one reported by onSyncOperationStarted.
            LastError = new SyncError(sText, (int)nResult, MediaSyncHelper.CurrentAction.Action);
        }

        /// <summary>Shows each operation in CurrentAction, counts what was done and notes what failed.</summary>
        private class ProgressListener : IMediaSyncerProgressListener
        {
            /// <summary>
            /// Byte size of the current operation from the latest onProgress. It is reset at each
            /// start and added to OverallCopiedBytes when a copy finishes.
            /// </summary>
            private long m_nBytes;

            public override bool onSyncOperationStarted(int nOperationIndex, int nNumOperations, Actions startedAction, string sSource, string sDestination)
            {
                SyncPageProperties current = MediaSyncHelper.CurrentAction;
                current.Action = startedAction;
                current.Source = new Peru.Uri(sSource);
                // An empty destination becomes null, and the failure text then falls back to the
                // source path.
                current.Destination = sDestination.Length > 0 ? new Peru.Uri(sDestination) : null;
                current.IsIndeterminatedProgress = (startedAction == Actions.FolderScan);
                current.MaxListEntries = nNumOperations;
                // The entry number shown is one-based, so operation index 0 of 10 shows as entry 1
                // of 10.
                current.ListEntry = nOperationIndex + 1;
                current.CurrentProgress = 0;
                m_nBytes = 0;
                return !MediaSyncHelper.CancelSyncer;
            }

            public override bool onProgress(long position, long maxBytes)
            {
                MediaSyncHelper.CurrentAction.MaxProgress = maxBytes;
                MediaSyncHelper.CurrentAction.CurrentProgress = position;
                // Keeps the total rather than the position, so a finished copy counts its full
                // size.
                m_nBytes = maxBytes;
                return !MediaSyncHelper.CancelSyncer;
            }

            public override bool onSyncOperationFinished(int nOperationIndex, int nNumOperations, ErrorId nResultId)
            {
                SyncPageProperties current = MediaSyncHelper.CurrentAction;
                if (nResultId != ErrorId.None)
                {
                    // The message names the action and the destination path, or the source path
                    // when there is no destination.
                    string sText = Lang._("MediaSync.Errors.FileOperationFailed", "This action failed:") + "\n" + current.ActionAsText + " " + AppHelper.uriToPath(current.Destination ?? current.Source, false, false);
                    current.OverallSyncWarnings.Add(new SyncError(sText, (int)nResultId, current.Action));
                }
                else if (current.Action == Actions.CopyFile)
                {
                    current.OverallCopiedFiles++;
                    current.OverallCopiedBytes += m_nBytes;
                }
                else if (current.Action == Actions.CreateFolder)
                {
                    current.OverallCreatedFolders++;
                }
                return !MediaSyncHelper.CancelSyncer;
            }
        }
    }
}
