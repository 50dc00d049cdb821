using MediaSync.Interop.Interfaces;

namespace MediaSync.Classes
{
    /// <summary>An error of the sync, with the action it happened in.</summary>
    public class SyncError : ErrorMessage
    {
        public SyncError(string sText, int nErrorId, IMediaSyncerProgressListener.Actions action)
            : base(sText, nErrorId)
        {
            Action = action;
        }

        public IMediaSyncerProgressListener.Actions Action { get; set; }
    }
}
