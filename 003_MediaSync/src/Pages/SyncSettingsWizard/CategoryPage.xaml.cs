using System;
using System.Windows;
using System.Windows.Controls;

using MediaSync.Classes;
using MediaSync.Controls;
using MediaSync.Dialogs;
using MediaSync.PageProperties;
using MediaSync.PageProperties.SyncSettingsWizard;

using MediaSync.Interop.Classes;
using MediaSync.Interop;

using DorbeLix.Interop;
using System.Text.RegularExpressions;

namespace MediaSync.Pages.SyncSettingsWizard
{
    /// <summary>
    /// Interaction logic for CategoryPage.xaml
    /// </summary>
    public partial class CategoryPage : SyncSettingsWizardPageBase
    {

        private CategoryPageProperties m_pageProperties = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nType">Target directory sync type.</param>
        /// <param name="wizardProperties">Shared wizard properties</param>
        public CategoryPage(SyncDestinationConfiguration.ProfileType nType, SyncSettingsWizardProperties wizardProperties)
        {
            InitializeComponent();

            CategoryType = (int)nType;
            // WizardProperties must be assigned before init, which passes it to the page
            // properties.
            WizardProperties = wizardProperties;
            init(nType);
        }

        /// <summary>
        /// Init current page properties.
        /// </summary>
        /// <param name="nType">Categoty type.</param>
        private void init(SyncDestinationConfiguration.ProfileType nType)
        {
            m_pageProperties = new CategoryPageProperties(nType, WizardProperties);
            // The page properties become the binding source for the XAML controls.
            this.DataContext = m_pageProperties;
        }

        /// <summary>
        /// Select target path button click.
        /// </summary>
        /// <param name="sender">Depending control sender.</param>
        /// <param name="e">Routet event args.</param>
        private void SelectTargetPathButton_Click(object sender, RoutedEventArgs e)
        {
            SelectFolderDialog selectTargetFolderDialog = new SelectFolderDialog(m_pageProperties.TargetUri, true);
            selectTargetFolderDialog.CenterOnParent(MediaSyncHelper.CurrentMainWindow);

            // The dialog returns a nullable result. Only an explicit true replaces the target,
            // while cancel or close keeps the previous one.
            bool? result = selectTargetFolderDialog.ShowModal(MediaSyncHelper.CurrentMainWindow);
            if (result == true)
            {
                m_pageProperties.TargetUri = selectTargetFolderDialog.SelectedFolder;
            }
        }

        /// <summary>
        /// On check whether the current extension is a valid additional extensions to the current selected once.
        /// </summary>
        /// <param name="sender">Sender object which triggered that event.</param>
        /// <param name="e">Can add new extension event args.</param>
        /// <returns>True if the extension may be added, otherwise false.</returns>
        private bool OnCanAddNewExtensionCheck(object sender, FileExtensionEditControl.CanAddNewExtensionEventArgs e)
        {
            string sNewExtension = e.NewExtension;
            // Every category type is checked, so an extension may belong to at most one selected
            // category.
            foreach (SyncDestinationConfiguration.ProfileType eProfileType in Enum.GetValues(typeof(SyncDestinationConfiguration.ProfileType)))
            {
                // The page's own category and categories that are not selected never block an
                // extension. Only other selected categories claim theirs.
                if ((int)eProfileType != CategoryType
                    && WizardProperties.isCategorySelected(eProfileType))
                {
                    string sCurRegEx = WizardProperties.getCategoryConfiguration(eProfileType).getAllowedFilesRegEx();
                    // This strips the ".*\.(" ... ")$" wrapper so only the alternation list is
                    // left, e.g. ".*\.(jpg|png)$" becomes "jpg|png". A pattern without the wrapper
                    // is searched as it stands.
                    if (sCurRegEx.StartsWith(".*\\.("))
                    {
                        sCurRegEx = sCurRegEx.Replace(".*\\.(", "");
                    }
                    if (sCurRegEx.EndsWith(")$"))
                    {
                        sCurRegEx = sCurRegEx.Replace(")$", "");
                    }

                    // Anchoring on the start, the end or a "|" matches only whole entries, so for
                    // "jpg|jpeg|png" the extension "png" matches but "pn" or "jp" does not.
                    // Regex.Escape makes any dot or other special character in the extension
                    // literal.
                    if (Regex.IsMatch(sCurRegEx, "(^|\\|)" + Regex.Escape(sNewExtension) + "(\\||$)"))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Check whether the given data allow us to leave this wizard page or not
        /// </summary>
        /// <param name="nextPage">If true we will chnage to the next wizard page, otherwise to the previous one</param>
        /// <returns>True if we can leave the page, otherwise false</returns>
        public override bool CanLeavePage(bool nextPage)
        {
            // The null test comes first so the following property reads cannot throw. Empty,
            // non-folder and relative targets are all rejected with the same message.
            if (m_pageProperties.TargetUri == null
                || m_pageProperties.TargetUri.IsEmpty
                || !m_pageProperties.TargetUri.IsFolder
                || m_pageProperties.TargetUri.IsRelative)
            {
                CurrentError = new ErrorMessage(Lang._("MediaSync.SyncSettingsWizard.Errors.InvalidTargetPath", "Please check the target folder. The currently entered folder contains invalid characters or is empty."), 
                    Lang._("MediaSync.Errors.CanNotLeavePage", "Can not leave this page"), -1);
                // The base method decides the return value. This page only sets CurrentError
                // before asking it.
                return base.CanLeavePage(nextPage);
            }

            SyncDestinationConfiguration currentConfig = m_pageProperties.CurrentConfig;
            // The target check runs first, so only one error is reported at a time, and a bad
            // folder takes priority over bad extensions.
            if (currentConfig == null
                || !currentConfig.isValid())
            {
                CurrentError = new ErrorMessage(Lang._("MediaSync.SyncSettingsWizard.Errors.MissingOrInvalidAllowedFileExtenstions", "Please enter at least one file extension or a list of valid extensions."),
                    Lang._("MediaSync.Errors.CanNotLeavePage", "Can not leave this page"), -1);
                return base.CanLeavePage(nextPage);
            }

            return base.CanLeavePage(nextPage);
        }

        /// <summary>
        /// Will be called when the user wants to leave the current wizard page.
        /// </summary>
        /// <param name="nextPage">If true we will chnage to the next wizard page, otherwise to the previous one</param>
        public override void OnLeave(bool nextPage)
        {  
            // Call base method first
            base.OnLeave(nextPage);

            // Only forward navigation writes the configuration back. Going back leaves the stored
            // wizard configuration unchanged.
            if (nextPage)
            {
                // Store corrent category configuration in wizard properties
                WizardProperties.setCategoryConfiguration(m_pageProperties.CategoryType,
                    m_pageProperties.CurrentConfig);
            }
        }

        /// <summary>
        /// Will be called when the user enters the wizard page.
        /// </summary>
        /// <param name="nextPage">If true we will chnage to the next wizard page, otherwise to the previous one</param>
        public override void OnEntered(bool nextPage)
        {
            // Update user interface
            m_pageProperties.updateUserInterface();            
        }

        /// <summary>
        /// Help topic ID for the current page
        /// </summary>
        /// <returns>Help topic ID</returns>
        public override string HelpTopic
        {
            get
            {
                switch (m_pageProperties.CategoryType)
                {
                    case SyncDestinationConfiguration.ProfileType.Images:
                        {
                            return Constants.HelpTopic_SyncSettingsWizard_CategoryPageImages;
                        }

                    case SyncDestinationConfiguration.ProfileType.Music:
                        {
                            return Constants.HelpTopic_SyncSettingsWizard_CategoryPageMusic;
                        }    
                        
                    case SyncDestinationConfiguration.ProfileType.Videos:
                        {
                            return Constants.HelpTopic_SyncSettingsWizard_CategoryPageVideos;
                        }

                    case SyncDestinationConfiguration.ProfileType.Documents:
                        {
                            return Constants.HelpTopic_SyncSettingsWizard_CategoryPageDocuments;
                        }

                    case SyncDestinationConfiguration.ProfileType.Default:
                        {
                            return Constants.HelpTopic_SyncSettingsWizard_CategoryPageDefault;
                        }

                    // Category types without a dedicated topic get an empty help topic.
                    default:
                        {
                            return "";
                        }
                }
                
            }
        }
    }
}
