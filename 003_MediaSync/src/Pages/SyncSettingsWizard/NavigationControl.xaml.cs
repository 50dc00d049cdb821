/*
 * Drives a wizard's button bar over the shared MediaSyncHelper.CurrentWizard. Next and previous
 * clicks step the wizard only when its current page has a Next or Prev page. Finish first asks the
 * current page whether it may be left, then calls its OnLeave, then raises FinishClick. Cancel
 * does nothing itself and only raises CancelClick. The remaining properties expose the enabled
 * state and visibility of the buttons so pages can adapt the bar.
 */
using System.Windows;
using System.Windows.Controls;

using DorbeLix.Interop;
using Common.Logging.Classes;
using MediaSync.Pages.SyncSettingsWizard;
using System.Windows.Media.Animation;
 
using MediaSync.Shared;
using MediaSync.Classes;

namespace MediaSync.Pages.SyncSettingsWizard
{
    /// <summary>
    /// Interaction logic for NavigationControl.xaml
    /// </summary>
    public partial class NavigationControl : UserControl
    {
        #region "Delegates"

        public delegate void CancelClickHandler();

        /// <summary>
        /// Raised with no arguments; with no subscriber a cancel click has no effect at all.
        /// </summary>
        public event CancelClickHandler CancelClick;

        public delegate void FinishClickHandler();

        public event FinishClickHandler FinishClick;

        #endregion "Delegates"

        public NavigationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter swaps the field, so FinishButtonEnabled and FinishVisibility act on the new
        /// button afterwards.
        /// </summary>
        public Button FinishButton
        {
            get { return finish; }
            set { finish = value; }
        }

        /// <summary>
        /// Write-only, and it switches cancel and next together while leaving previous and finish
        /// as they are.
        /// </summary>
        public bool NavigationEnabled
        {
            set
            {
                cancel.IsEnabled = value;
                nextButton.IsEnabled = value;
            }
        }

        public bool FinishButtonEnabled
        {
            get { return finish.IsEnabled; }
            set { finish.IsEnabled = value; }
        }

        public bool NextButtonEnabled
        {
            get { return nextButton.IsEnabled; }
            set { nextButton.IsEnabled = value; }
        }

        public bool PreviousButtonEnabled
        {
            get { return previousButton.IsEnabled; }
            set { previousButton.IsEnabled = value; }
        }

        private void finished_Click(object sender, RoutedEventArgs e)
        {
            if (MediaSyncHelper.CurrentWizard == null)
            {
                return;
            }

            // The page can veto finishing here, which keeps OnLeave and FinishClick from running
            // on invalid input.
            if (MediaSyncHelper.CurrentWizard.CurrentPage.CanLeavePage(true) == false)
            {
                return;
            }

            // Raise on leave event for last page
            MediaSyncHelper.CurrentWizard.CurrentPage.OnLeave(true);

            // Raised after OnLeave, so subscribers see whatever the last page stored on leaving.
            if (FinishClick != null)
            {
                FinishClick();
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClick != null)
            {
                CancelClick();
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaSyncHelper.CurrentWizard == null)
            {
                return;
            }

            // A null Next leaves the click unhandled and the wizard in place; otherwise Handled
            // stops the routed event from bubbling further.
            if (MediaSyncHelper.CurrentWizard.CurrentPage.Next != null)
            {
                e.Handled = true;
                MediaSyncHelper.CurrentWizard.NextPage();
            }
        }

        private void previousButton_Click(object sender, RoutedEventArgs e)
        {
            if (MediaSyncHelper.CurrentWizard == null)
            {
                return;
            }

            // Same rule as next: a null Prev makes the click a no-op.
            if (MediaSyncHelper.CurrentWizard.CurrentPage.Prev != null)
            {
                e.Handled = true;
                MediaSyncHelper.CurrentWizard.PreviousPage();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {

        }

        public Visibility PrevVisibility
        {
            get { return previousButton.Visibility; }
            set { previousButton.Visibility = value; }
        }

        public Visibility NextVisibility
        {
            get { return this.nextButton.Visibility; }
            set { this.nextButton.Visibility = value; }
        }

        public Visibility CancelVisibility
        {
            get { return this.cancel.Visibility; }
            set { this.cancel.Visibility = value; }
        }

        public Visibility FinishVisibility
        {
            get { return this.finish.Visibility; }
            set { this.finish.Visibility = value; }
        }

        private void toggleLanguageButton_Click(object sender, RoutedEventArgs e)
        {
			AppHelper.ToggleLanguage();
        }
    }
}
