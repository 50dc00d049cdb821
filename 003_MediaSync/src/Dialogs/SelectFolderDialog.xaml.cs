/*
 * Lets the user choose a folder either by clicking in a filesystem tree or by typing a path in an
 * edit box, and keeps the tree, the text box and the selected URI in step. The
 * m_currentUpdateSource field records which input is driving the current change. SetNewUri only
 * acts while that field is not None, and the user-event handlers drop events while it is set, so
 * updates pushed into the tree or text box do not echo back. The start URI is applied once the
 * content has rendered. The tree is always pointed at the deepest folder that actually exists on
 * disk. OK closes only when the entered path has no error, while Cancel restores the start URI.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Common.FilesystemTreeview;
using DorbeLix.Interop;
using Xceed.Wpf.Toolkit;
using Peru;
using Peru.FileSystems;


namespace MediaSync.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectFolderDialog.xaml.
    /// </summary>
    public partial class SelectFolderDialog : Common.AshWindowBase, Common.FilesystemTreeview.ITreeviewEventListener
    {
        #region UpdateSourceEnumeration
        /// <summary>
        /// Tags which input is driving a change. None means the dialog is idle and waiting for user
        /// input; any other value lets SetNewUri run and makes both user handlers ignore re-entrant
        /// events.
        /// </summary>
        private enum UpdateSource
        {
            None = 0,
            Outside = 1,
            TextBox = 2,
            TreeControl = 3,
        }
        #endregion


        #region DependencyProperties
        /// <summary>
        /// Holds a TranslationObject whose text becomes the real window Title; it binds two-way by
        /// default.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty =
          DependencyProperty.Register("WindowTitle",                    //Name of the property
                                      typeof(DorbeLix.Interop.TranslationObject),
                                      typeof(SelectFolderDialog),
                                      new FrameworkPropertyMetadata(null,
                                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                    new PropertyChangedCallback(OnWindowTitleChanged)));

        /// <summary>
        /// Bindings change the value through this callback, not the CLR setter, so Title is
        /// refreshed here too, without a local value that would replace the binding.
        /// </summary>
        public static void OnWindowTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderWindow = (SelectFolderDialog)d;
            senderWindow.UpdateRealWindowTitle((TranslationObject)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the TranslationObject if the window title.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the TranslationObject if the window title.")]
        public TranslationObject WindowTitle
        {
            get
            {
                return (TranslationObject)this.GetValue(WindowTitleProperty);
            }
            set
            {
                this.SetValue(WindowTitleProperty, value);
                this.UpdateRealWindowTitle(value);
            }
        }

        protected void UpdateRealWindowTitle(TranslationObject currentTitleObject)
        {
            // A null title leaves the previous Title in place rather than clearing it.
            if (currentTitleObject != null)
            {
                this.Title = currentTitleObject.ToString();
            }
        }


        /// <summary>
        /// Registered on this class with an object type so any content can be supplied as the
        /// header.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
          DependencyProperty.Register("Header",                         //Name of the property
                                      typeof(object),
                                      typeof(SelectFolderDialog),
                                      new FrameworkPropertyMetadata(null,
                                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                    new PropertyChangedCallback(OnHeaderChanged)));

        /// <summary>
        /// Keeps the value as a current value, like the title callback keeps its binding. This
        /// property hides the base Header through 'new'.
        /// </summary>
        public static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var senderWindow = (SelectFolderDialog)d;
            senderWindow.SetCurrentValue(HeaderProperty, e.NewValue);
        }

        /// <summary>
        /// Gets or sets the header element of the window.
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Gets or sets the header element of the window.")]
        public new object Header
        {
            get
            {
                return this.GetValue(HeaderProperty);
            }
            set
            {
                this.SetValue(HeaderProperty, value);
            }
        }
        #endregion


        #region Members
        /// <summary>
        /// Start URI given to the constructor; it is applied on first render and restored on
        /// Cancel.
        /// </summary>
        Peru.Uri                                m_initialUri;
        /// <summary>
        /// Current selection, normalized by EnsureFolderUri to end in "/", and returned by
        /// SelectedFolder.
        /// </summary>
        Peru.Uri                                m_selectedUri;
        /// <summary>
        /// Wraps the tree view and calls back into this dialog through ITreeviewEventListener.
        /// </summary>
        Common.FilesystemTreeview.IFolderTreeControl m_FolderTreeControl;
        /// <summary>
        /// Re-entrancy guard shared by every update path; each path sets it, calls SetNewUri, then
        /// resets it to None.
        /// </summary>
        UpdateSource                            m_currentUpdateSource;
        /// <summary>
        /// Used only to map "shellid" tree URIs to ordinary file URIs.
        /// </summary>
        private FileSystemWin32                 m_win32FileSystem = new FileSystemWin32();
        #endregion


        #region Constructor
        public SelectFolderDialog(Peru.Uri startUri, bool bAllowUserDefinedPaths = true)
            : base()
        {
            // InitializeComponent
            InitializeComponent();
            m_initialUri = startUri;
            // This must come after InitializeComponent because the setter reads PathTextPanel from
            // the loaded XAML.
            this.AllowUserDefinedPaths = bAllowUserDefinedPaths;
            m_currentUpdateSource = UpdateSource.None;

            // Initialize treeview
            m_FolderTreeControl = new Common.FilesystemTreeview.FolderTreeControl(this.FileSystemTreeview, this);
            
        }
        #endregion


        #region Properties
        public Peru.Uri SelectedFolder
        {
            get
            {
                return m_selectedUri;
            }
            set
            {
                // Outside makes SetNewUri run with both default updates, so the tree and the text
                // box follow the new value; the getter then returns the normalized,
                // slash-terminated form.
                m_currentUpdateSource = UpdateSource.Outside;
                SetNewUri(value);
                m_currentUpdateSource = UpdateSource.None;
            }
        }


        public bool AllowUserDefinedPaths
        {
            get
            {
                // No separate field is kept; the panel's visibility is the state, so a Hidden
                // panel also reads as false.
                return (this.PathTextPanel.Visibility == System.Windows.Visibility.Visible);
            }
            set
            {
                bool bIsCurrentlyVisible = (this.PathTextPanel.Visibility == System.Windows.Visibility.Visible);
                if (bIsCurrentlyVisible == value)
                {
                    // Nothing to do
                    return;
                }
                
                if (value)
                {
                    this.PathTextPanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // Collapsing the path panel leaves only the tree for choosing a folder.
                    this.PathTextPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        #endregion


        #region WindowEvents
        /// <summary>
        /// Both branches set a non-None source, so SetNewUri updates the tree and the text box; the
        /// source only decides how the handlers triggered meanwhile treat the change.
        /// </summary>
        void OnContentRendered(object sender, EventArgs e)
        {
            // Use tree control as data source if the folder exists, otherwise the text field
            if(Peru.System.FolderExists(m_initialUri))
            {
                m_currentUpdateSource = UpdateSource.TreeControl;
            }
            else
            {
                m_currentUpdateSource = UpdateSource.TextBox;
            }

            // update URI
            SetNewUri(m_initialUri);
            m_currentUpdateSource = UpdateSource.None;
        }


        /// <summary>
        /// Left empty: only clicks, not selection changes, change the chosen folder.
        /// </summary>
        public void onTreeViewItemSelected(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
        {
        }

        public void onTreeViewItemClicked(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
        {
            // SetNewUri calls SelectFolder on the tree, which can raise this event; returning here
            // stops that from looping back.
            if(m_currentUpdateSource != UpdateSource.None)
            {
                // Ignore event if we are not waiting for a user event
                return;
            }

            Peru.Debug.OutputDebugString("onTreeViewItemClicked -> " + treeviewItemEx.uri + "\n");

            Peru.Uri uri = treeviewItemEx.uri;

            // On Windows map Shell-ID to correct folder if necessary
            if (uri.Scheme == "shellid"  &&  (m_win32FileSystem != null))
            {
                try
                {
                    Peru.Uri fileUri = m_win32FileSystem.ToFileUri(uri);
                    if(fileUri != null)
                    {
                        uri = fileUri;
                    }
                }
                catch(Exception ex)
                {
                    Peru.Debug.OutputDebugString("Error: " + ex.Message + "\n");
                }

            }

            m_currentUpdateSource = UpdateSource.TreeControl;
            // The tree already shows the clicked item, so only the text box is updated.
            SetNewUri(uri, false);
            // Keeps keyboard focus on the tree after the text box has been written.
            this.FileSystemTreeview.Focus();
            m_currentUpdateSource = UpdateSource.None;
        }

        private void OnEditBoxUriChanged(object sender, Controls.UriEditControl.UriChangedEventArgs e)
        {
            if (m_currentUpdateSource != UpdateSource.None)
            {
                // Ignore event if we are not waiting for a user event
                return;
            }

            Peru.Debug.OutputDebugString("OnEditBoxUriChanged\n");

            m_currentUpdateSource = UpdateSource.TextBox;
            // The tree is moved to match the typed path, but the value is not written back into
            // the box it came from.
            SetNewUri(e.NewUri, true, false);
            m_currentUpdateSource = UpdateSource.None;
        }


        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // Only syntax errors reported by the edit box block closing; whether the folder exists
            // is not checked.
            if(this.PathEditBox.EnteredPathHasError)
            {
                // Some kind of error!
                System.Windows.MessageBox.Show(global::DorbeLix.Interop.Lang._("MediaSync.Dialogs.SelectFolderDialog.Error.EnteredPath.Text", "You entered an invalid path. A folder and file name can't contain any of these characters:\n: * ? \" < > |\nPlease select or enter a valid path."),
                                               global::DorbeLix.Interop.Lang._("MediaSync.Dialogs.SelectFolderDialog.Error.EnteredPath.Title", "Invalid Path"), 
                                               MessageBoxButton.OK, 
                                               MessageBoxImage.Error);
            }
            else
            {
                // Close dialog with 'OK'
                this.DialogResult = true;
                this.Close();
            }
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // Close dialog with cancel
            this.DialogResult = false;
            // After Cancel, SelectedFolder returns the start URI exactly as it was passed in,
            // without normalization.
            m_selectedUri     = m_initialUri;
            this.Close();
        }
        #endregion


        #region URI-Logic
        /// <summary>
        /// Skips the work when the URI is unchanged or no source is set. Otherwise it stores the
        /// normalized URI, points the tree at the nearest existing ancestor, and writes the
        /// un-normalized newUri into the text box.
        /// </summary>
        void SetNewUri(Peru.Uri newUri, bool bUpdateTreeControl = true, bool bUpdatePathTextBox = true)
        {
            // Do nothing if uri has not changed
            if(m_selectedUri == newUri)
            {
                return;
            }

            // Ignore call if no update source is set
            if(m_currentUpdateSource == UpdateSource.None)
            {
                return;
            }

            // Append '/' if uri is a folder
            m_selectedUri = EnsureFolderUri(newUri);
            
            if(bUpdateTreeControl && (m_FolderTreeControl != null))
            {
                // This may be null when no ancestor exists; it is passed to SelectFolder
                // unchanged.
                Peru.Uri lastExistingFolderUri = GetLastExistingFolderUri(m_selectedUri);
                m_FolderTreeControl.SelectFolder(lastExistingFolderUri);
            }

            if(bUpdatePathTextBox)
            {
                PathEditBox.Uri = newUri;
            }
        }


        /// <summary>
        /// Ensure that we have a url that represents a folder.
        /// Otherwise Path.GetFileName could assume a file name.
        /// </summary>
        /// <param name="newUri">new Uri</param>
        /// <returns>Uri that ends with /</returns>
        static Peru.Uri EnsureFolderUri(Peru.Uri newUri)
        {
            // Null, empty or already-folder URIs pass through unchanged.
            if((newUri == null) || (newUri.IsEmpty) || (newUri.IsFolder == true))
            {
                return newUri;
            }

            Peru.Uri resultUri = newUri;
            string sUriString = resultUri.ToString();
            int nOldLength = sUriString.Length;
            sUriString     = sUriString.Replace(resultUri.Path, resultUri.Path + "/");
            // An unchanged length means the unescaped path did not appear (for example, a space
            // stored as %20), so the escaped form is tried instead.
            if (nOldLength == sUriString.Length)
            {
                sUriString = sUriString.Replace(resultUri.EscapedPath, resultUri.EscapedPath + "/");
            }

            resultUri = new Peru.Uri(sUriString);
            // If the edited string does not parse to a usable URI, the input is returned as it
            // was.
            if((resultUri == null)  ||  (resultUri.IsEmpty == true))
            {
                return newUri;
            }

            return resultUri;
        }


        /// <summary>
        /// Walks up parent folders until one exists on disk. For example, with C:/Music/New/Sub/
        /// where only C:/Music exists, it checks Sub, then New, and returns C:/Music. It returns
        /// null at a root, when there is no parent, or when a parent equals its child, which ends
        /// the loop.
        /// </summary>
        static Peru.Uri GetLastExistingFolderUri(Peru.Uri fullUri)
        {
            // Start with full URI
            Peru.Uri iterUri = fullUri;
            while((iterUri != null) && !Peru.System.FolderExists(iterUri))
            {
                // Go up to parent folder
                if((iterUri.HasParentFolder == false) || (iterUri.IsRoot == true))
                {
                    // We are at root folder, now stop here
                    return null;
                }

                Peru.Uri newIterUri = iterUri.ParentFolderURI;
                if((newIterUri == null) || (newIterUri == iterUri))
                {
                    // No parent folder found
                    return null;
                }

                // Next try
                iterUri = newIterUri;
            }
            // After the loop, iterUri is either an existing folder or null, and it is null only
            // when the input was null.
            if(iterUri != null)
            {
                return iterUri;
            }
            
            return null;
        }
        #endregion
    }
}
