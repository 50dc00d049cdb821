using System.Windows;
using System.Windows.Controls;
using MediaSync.Classes;
using MediaSync.PageProperties;

namespace MediaSync.Pages
{
    /// <summary>
    /// A page of the sync-settings wizard, shown by SyncSettingsWizardPage between its Prev and Next
    /// pages.
    /// </summary>
    public class SyncSettingsWizardPageBase : UserControl
    {
        public SyncSettingsWizardPageBase()
        {
            CategoryType = -1;
        }

        public SyncSettingsWizardProperties WizardProperties { get; set; }

        /// <summary>Set by CanLeavePage overrides when the page's entries don't allow leaving it.</summary>
        public ErrorMessage CurrentError { get; set; }

        /// <summary>The (int) profile type of a category page; -1 for the other pages.</summary>
        public int CategoryType { get; set; }

        /// <summary>A dialog while the page shows it.</summary>
        public Window OpenModalDialog { get; set; }

        public SyncSettingsWizardPageBase Next { get; set; }

        public SyncSettingsWizardPageBase Prev { get; set; }

        public virtual string HelpTopic { get { return ""; } }

        /// <summary>Shows and clears the CurrentError the page has set; without one the page may be left.</summary>
        public virtual bool CanLeavePage(bool nextPage)
        {
            if (CurrentError == null)
                return true;
            MessageBox.Show(CurrentError.Text, CurrentError.Caption, MessageBoxButton.OK, MessageBoxImage.Error);
            CurrentError = null;
            return false;
        }

        public virtual void OnLeave(bool nextPage)
        {
        }

        public virtual void OnEntered(bool nextPage)
        {
        }
    }
}
