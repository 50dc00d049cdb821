/*
 * Abstract listener that native sync code reports progress to. Each delegate and abstract method
 * pair describes one notification: the delegate gives the unmanaged stdcall signature, and the
 * method is what a subclass implements. Strings arrive as wide-character pointers marshalled to
 * managed strings, and enum arguments arrive as unsigned 32-bit values.
 */
using MediaSync.Interop.Classes;
using System.Runtime.InteropServices;

namespace MediaSync.Interop.Interfaces {
    public abstract class IMediaSyncerProgressListener {
        /// <summary>
        /// Marshalled as an unsigned 32-bit value, so member order fixes the numbers the native
        /// side sends (0..5; 1..4 are the same numbers as SyncOperation.Actions); do not reorder
        /// or insert members.
        /// </summary>
        public enum Actions
        {
            None,
            CreateFolder,
            DeleteFolder,
            CopyFile,
            DeleteFile,
            FolderScan
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool SyncOperationStartedProgressCallback(int nOperationIndex,
                                                                  int nNumOperations,
                                                                  [MarshalAs(UnmanagedType.U4)] Actions startedAction,
                                                                  [MarshalAs(UnmanagedType.LPWStr)] string sSource,
                                                                  [MarshalAs(UnmanagedType.LPWStr)] string sDestination);
        /// <summary>
        /// Receives the current step as nOperationIndex out of nNumOperations, along with the
        /// action and the source and destination paths it acts on.
        /// </summary>
        public abstract bool onSyncOperationStarted(int nOperationIndex, int nNumOperations, Actions startedAction, string sSource, string sDestination);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool SyncOperationProgressCallback(long position,
                                                           long maxBytes);
        /// <summary>
        /// Byte counts are 64-bit, so positions past 4 GB still fit.
        /// </summary>
        public abstract bool onProgress(long position, long maxBytes);

        /// <summary>
        /// The result code uses the same unsigned 32-bit marshalling as Actions, so
        /// MediaSyncer.ErrorId values must match the native numbers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool SyncOperationFinishedProgressCallback(int nOperationIndex,
                                                                   int nNumOperations,
                                                                   [MarshalAs(UnmanagedType.U4)] MediaSyncer.ErrorId nResultId);
        public abstract bool onSyncOperationFinished(int nOperationIndex, int nNumOperations, MediaSyncer.ErrorId nResultId);
    }
}
