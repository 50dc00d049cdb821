/*
 * Wizard step where the user picks a source folder and at least one file category to sync. Its
 * checkboxes and folder field bind to a CategorySelectionPageProperties object built from the
 * shared wizard properties. Before the wizard moves on, CanLeavePage records an error for a
 * missing source or an empty category choice and then leaves the final decision to the base page.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Peru;

using MediaSync.Dialogs;

using DorbeLix.Interop;

namespace MediaSync.Pages.SyncSettingsWizard
{
    public partial class CategorySelectionPage : MediaSync.Pages.SyncSettingsWizardPageBase
    {
        private PageProperties.SyncSettingsWizard.CategorySelectionPageProperties m_pageProperties;

        public CategorySelectionPage(PageProperties.SyncSettingsWizardProperties wizardProperties)
        {
            InitializeComponent();

            this.WizardProperties = wizardProperties;
            init();
        }

        private void init()
        {
            m_pageProperties = new PageProperties.SyncSettingsWizard.CategorySelectionPageProperties(this.WizardProperties);
            // With the page properties as DataContext, the XAML bindings read and write SourceUri
            // and the DoSync flags on that object.
            this.DataContext = this.m_pageProperties;
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // The checks do not return early. They only set CurrentError, and when both fail the
            // category error replaces the source error.
            if (this.m_pageProperties.SourceUri == null)
            {
                CurrentError = new MediaSync.Classes.ErrorMessage(Lang._("MediaSync.SyncSettingsWizard.Errors.MissingSourceUri", "Please enter a source URI."), Lang._("MediaSync.Errors.CanNotLeavePage", "Can not leave this page"), -1);
            }

            Boolean atLeastOneSelected = (this.m_pageProperties.DoSyncImages || this.m_pageProperties.DoSyncMusic || this.m_pageProperties.DoSyncVideos || this.m_pageProperties.DoSyncDocuments || this.m_pageProperties.DoSyncDefault);
            if (!atLeastOneSelected)
            {
                CurrentError = new MediaSync.Classes.ErrorMessage(Lang._("MediaSync.SyncSettingsWizard.Errors.NoCategoriesSelected", "Please select at least one file category."), Lang._("MediaSync.Errors.CanNotLeavePage", "Can not leave this page"), -1);
            }

            // The base implementation decides with CurrentError already set by the checks above.
            return base.CanLeavePage(nextPage);
        }

        public override string HelpTopic { get { return Constants.HelpTopic_SyncSettingsWizard_CategorySelectionPage; } }

        //*******************************************************************************************
        // events
        //*******************************************************************************************

        private void SelectSourcePathButton_Click(object sender, RoutedEventArgs e)
        {
            SelectFolderDialog dlg = new SelectFolderDialog(this.m_pageProperties.SourceUri, true);
            dlg.CenterOnParent(Classes.MediaSyncHelper.CurrentMainWindow);

            // OpenModalDialog is set only while the dialog is open, so the page can tell that a
            // modal dialog is showing.
            this.OpenModalDialog = dlg;
            dlg.ShowModal(Classes.MediaSyncHelper.CurrentMainWindow);

            // The dialog's selection is copied back after ShowModal returns, whatever way the
            // dialog was closed.
            this.m_pageProperties.SourceUri = dlg.SelectedFolder;

            this.OpenModalDialog = null;
            dlg = null;
        }
    }
}
