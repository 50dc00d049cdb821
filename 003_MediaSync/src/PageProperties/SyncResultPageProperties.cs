/*
 * Backs the page shown after a sync run with bindable texts, an image and visibility values,
 * taking counts from MediaSyncHelper.CurrentAction. The constructor tallies the run's warnings
 * once into file and folder counters that stay fixed afterwards. Setting LastError switches the
 * page between the error and success layout: it raises change notifications for the dependent
 * properties and writes the outcome to the log. Each getter returns a placeholder at design time
 * and otherwise picks among error, success and warning texts. A language change re-announces only
 * the text properties.
 */
using DorbeLix.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using MediaSync.Classes;
using MediaSync.Interop.Interfaces;
using MediaSync.Shared;
using System.Windows;
using System.Windows.Media;
namespace MediaSync.PageProperties
{
    public class SyncResultPageProperties : PropertyChangedNotifier
    {
        #region Logging

        /// <summary>
        /// One logger shared by all instances; the LastError setter is its only user here.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        #endregion

        #region Ctor

        /// <summary>
        /// Sorts each warning by its action: CreateFolder and DeleteFolder count as folder errors,
        /// CopyFile and DeleteFile as file errors, and any other action is not counted. Example:
        /// warnings CopyFile, CopyFile, DeleteFolder give 2 file errors and 1 folder error. The
        /// counts are taken only here, so warnings added after construction are not shown.
        /// </summary>
        public SyncResultPageProperties()
        {
            // Since m_lastError starts as null, this assignment hits the ReferenceEquals check in
            // the setter and does nothing: no notifications and no log line.
            this.LastError = null;

            // The checks run left to right, so a missing action or a missing warnings list skips
            // counting instead of throwing.
            if ((MediaSyncHelper.CurrentAction != null) && (MediaSyncHelper.CurrentAction.OverallSyncWarnings != null) && (MediaSyncHelper.CurrentAction.OverallSyncWarnings.Count > 0))
            {
                foreach (SyncError error in MediaSyncHelper.CurrentAction.OverallSyncWarnings)
                {
                    if ((error.Action == IMediaSyncerProgressListener.Actions.CreateFolder) ||
                        (error.Action == IMediaSyncerProgressListener.Actions.DeleteFolder))
                    {
                        ++this.m_nFolderErrors;
                    }
                    else if (
                        (error.Action == IMediaSyncerProgressListener.Actions.CopyFile) ||
                        (error.Action == IMediaSyncerProgressListener.Actions.DeleteFile))
                    {
                        ++this.m_nFileErrors;
                    }
                }
            }
        }

        #endregion

        #region private member variables

        /// <summary>
        /// Null means no error; most getters below branch on it to pick between the error and
        /// success layout.
        /// </summary>
        MediaSync.Classes.ErrorMessage m_lastError;

        #endregion

        #region Counter

        /// <summary>
        /// Set only by the constructor. They mark a success as one with warnings and feed the
        /// skipped-files and skipped-folders messages.
        /// </summary>
        long m_nFileErrors = 0;
        long m_nFolderErrors = 0;

        #endregion

        #region Public accessors

        /// <summary>
        /// Display a warning if LastError is NOT NULL. Eg.
        /// 
        /// "Unfortunately an error occured."
        /// 
        /// </summary>
        public MediaSync.Classes.ErrorMessage LastError
        {
            get
            {
                return this.m_lastError;
            }
            set
            {
                // Captured before the assignment so that the null-to-error and error-to-null
                // transitions can be told apart from a swap of one error for another.
                bool oldLastErrorNotNull = (this.m_lastError != null);
                // Assigning the same instance again does nothing. A different ErrorMessage
                // instance always renotifies and logs again, even if its content is equal.
                if (!object.ReferenceEquals(this.m_lastError, value))
                {
                    this.m_lastError = value;

                    // Get an image source from the resources for "SyncOk" or "SyncNotOk"
                    if ((oldLastErrorNotNull && (value == null)) || (oldLastErrorNotNull == false && (value != null)))
                    {
                        NotifyChange("ResultImageSource");
                        NotifyChange("ResultHeadline");
                    }

                    // The message, result and skipped-item properties are renotified on every
                    // change, since their values or visibility depend on the error.
                    NotifyChange("ErrorMessage");
                    NotifyChange("ErrorMessageVisibility");

                    NotifyChange("ResultCopiedFiles");
                    NotifyChange("ResultCopiedFilesVisibility");

                    NotifyChange("ResultCreatedFolders");
                    NotifyChange("ResultCreatedFoldersVisibility");

                    NotifyChange("SkippedFiles");
                    NotifyChange("SkippedFilesVisibility");

                    NotifyChange("SkippedFolders");
                    NotifyChange("SkippedFoldersVisibility");

                    // log if error or ok
                    if (this.m_lastError == null)
                    {
                        if(MediaSyncHelper.CurrentAction!=null)
                            log.Info("SyncResult: OK (Files: " + MediaSyncHelper.CurrentAction.OverallCopiedFiles + " / " + AppHelper.GetHumanReadableFileSize(MediaSyncHelper.CurrentAction.OverallCopiedBytes, 2) + ")");
                        else
                            log.Info("SyncResult: OK");
                    }
                    else
                    {
                        // An error line carries the id and text, followed by the action's source
                        // and action text. The destination line is skipped when Destination is
                        // null.
                        log.Info("SyncResult: ERROR. Id: " + this.m_lastError.ErrorId + " (" + this.m_lastError.Text +  ")");

                        if (MediaSyncHelper.CurrentAction != null)
                        {
                            log.Info("-> Source: " + AppHelper.uriToPath(MediaSyncHelper.CurrentAction.Source, false, false));
                            log.Info("-> Action: " + MediaSyncHelper.CurrentAction.ActionAsText);
                            if (MediaSyncHelper.CurrentAction.Destination != null)
                            {
                                log.Info("-> Destination: " + AppHelper.uriToPath(MediaSyncHelper.CurrentAction.Destination, false, false));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The title of the page, since the page has no headline a title is set in the windows title infobox.
        /// </summary>
        public string PageTitle
        {
            // Always returns the translated title. The setter is empty, so assignments, including
            // those from a binding, are ignored.
            get
            {
                return Lang._("MediaSync.SyncResultPage.Title", "Synchronization completed");
            }
            set
            {
            }
        }

        /// <summary>
        /// Source for an image displayed in headline (ok or error).
        /// </summary>
        public ImageSource ResultImageSource
        {
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else
                {
                    // Picks the image file by error state alone, so a run whose warnings were
                    // counted by the constructor still shows the check image.
                    string strImageFile = "check_128x128.png";
                    if (this.m_lastError != null)
                    {
                        strImageFile = "error_128x128.png";
                    }
                    return ResourceLoader.GetImage(strImageFile);
                }
            }
        }

        public string ResultHeadline
        {
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else
                {
                    // Three outcomes: an error; success with at least one file or folder warning;
                    // success without warnings. Example: no error and m_nFileErrors of 1 selects
                    // the SuccessWithWarnings text.
                    if (this.m_lastError != null)
                    {
                        return DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Headline.Error", "Unfortunately an error has occurred.");
                    }
                    else
                    {
                        if (this.m_nFileErrors > 0 || this.m_nFolderErrors > 0)
                        {
                            return DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Headline.SuccessWithWarnings", "The sync actions has been completed successfully.");
                        }
                        else
                        {
                            return DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Headline.Success", "All sync actions has been completed successfully.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text of error message, if any.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else
                {
                    // Returns an empty string rather than null when there is no error, while
                    // design time returns null.
                    if (this.m_lastError != null)
                    {
                        return this.m_lastError.Text;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
        }

        /// <summary>
        /// Visibility of error message, if any
        /// </summary>
        public Visibility ErrorMessageVisibility
        {
            get
            {
                if (IsDesignTime)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    if (this.m_lastError != null)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Result message, if any
        /// </summary>
        public string ResultCopiedFiles
        {
            // Null on error or without a current action. The copied-files text is chosen when
            // copied files plus created folders is above zero: 0 files and 3 folders still gives
            // the copied text with a count of 0, while 0 and 0 gives the up-to-date text.
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else if (this.m_lastError != null)
                {
                    return null;
                }
                else if (MediaSyncHelper.CurrentAction == null)
                {
                    return null;
                }
                else
                {
                    if ((MediaSyncHelper.CurrentAction.OverallCopiedFiles + MediaSyncHelper.CurrentAction.OverallCreatedFolders) > 0)
                    {
                        // Some files copies
                        string strResult = DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Message.CopiedFiles", "Files copied: %FILE_COUNT% (%HUMAN_READABLE_SIZE%)");
                        // Placeholders are replaced in the translated text; a translation without
                        // a token keeps its text unchanged.
                        strResult = strResult.Replace("%FILE_COUNT%", MediaSyncHelper.CurrentAction.OverallCopiedFiles.ToString());
                        strResult = strResult.Replace("%HUMAN_READABLE_SIZE%", AppHelper.GetHumanReadableFileSize(MediaSyncHelper.CurrentAction.OverallCopiedBytes, 2));
                        return strResult;
                    }
                    else
                    {
                        // No files copied, all already up2date
                        return DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Message.FilesAlreadyUpToDate", "All files and folders were already up to date.");
                    }
                }
            }
        }

        /// <summary>
        /// Visibility of result message, if any
        /// </summary>
        public Visibility ResultCopiedFilesVisibility
        {
            // Visible whenever there is no error, including when CurrentAction is null and the
            // text is null.
            get
            {
                if (IsDesignTime)
                {
                    return Visibility.Visible;
                }
                else if (this.m_lastError != null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Result message, if any
        /// </summary>
        public string ResultCreatedFolders
        {
            // Design time, an error and a missing action all give null. Otherwise the text is
            // built even for 0 folders, and ResultCreatedFoldersVisibility decides whether it
            // shows.
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                if (this.m_lastError != null)
                {
                    return null;
                }
                else if (MediaSyncHelper.CurrentAction == null)
                {
                    return null;
                }
                else
                {
                    string strResult = DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Message.CreatedFolders", "Folders created: %COUNT%");
                    strResult = strResult.Replace("%COUNT%", MediaSyncHelper.CurrentAction.OverallCreatedFolders.ToString());
                    return strResult;
                }
            }
        }

        /// <summary>
        /// Visibility of result message, if any
        /// </summary>
        public Visibility ResultCreatedFoldersVisibility
        {
            get
            {
                if (IsDesignTime)
                {
                    return Visibility.Visible;
                }
                else if (this.m_lastError != null)
                {
                    return Visibility.Collapsed;
                }
                else if (MediaSyncHelper.CurrentAction == null)
                {
                    return Visibility.Collapsed;
                }
                else if ((MediaSyncHelper.CurrentAction.OverallCopiedFiles + MediaSyncHelper.CurrentAction.OverallCreatedFolders) <= 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }


        /// <summary>
        /// Warning message about skipped files (because of errors)
        /// </summary>
        public string SkippedFiles
        {
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else
                {
                    // The text ignores LastError; SkippedFilesVisibility hides it when an error is
                    // set.
                    if ((this.m_nFileErrors > 0))
                    {
                        // Some files skipped
                        string strResult = DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Warning.SkippedFiles", "Skipped files: %COUNT%");
                        strResult = strResult.Replace("%COUNT%", this.m_nFileErrors.ToString());
                        return strResult;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Visibility of "SKipped file" warning message 
        /// </summary>
        public Visibility SkippedFilesVisibility
        {
            get
            {
                if (IsDesignTime)
                {
                    return Visibility.Visible;
                }
                else if (this.m_lastError == null && this.m_nFileErrors > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Warning message about skipped folder (because of errors)
        /// </summary>
        public string SkippedFolders
        {
            get
            {
                if (IsDesignTime)
                {
                    return null;
                }
                else 
                {
                    // As with SkippedFiles, the text is built from the counter alone, and
                    // SkippedFoldersVisibility hides it on error.
                    if ((this.m_nFolderErrors > 0))
                    {
                        // Some folders skipped
                        string strResult = DorbeLix.Interop.Lang._("MediaSync.SyncResultPage.Warning.SkippedFolders", "Skipped folders: %COUNT%");
                        strResult = strResult.Replace("%COUNT%", this.m_nFolderErrors.ToString());
                        return strResult;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Visibility of "SKipped folder" warning message 
        /// </summary>
        public Visibility SkippedFoldersVisibility
        {
            get
            {
                if (IsDesignTime)
                {
                    return Visibility.Visible;
                }
                else if (this.m_lastError == null && this.m_nFolderErrors > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }


        #endregion

        #region Overrides

        /// <summary>
        /// Only text properties are renotified; the image and visibility values do not depend on
        /// the language.
        /// </summary>
        protected override void On_EvmeNexManager_LanguageChanged(object sender, System.EventArgs e)
        {
            NotifyChange("PageTitle");
            NotifyChange("ResultHeadline");
            NotifyChange("ErrorMessage");
            NotifyChange("ResultCopiedFiles");
            NotifyChange("ResultCreatedFolders");
            NotifyChange("SkippedFiles");
            NotifyChange("SkippedFolders");
        }

        #endregion
    }
}
