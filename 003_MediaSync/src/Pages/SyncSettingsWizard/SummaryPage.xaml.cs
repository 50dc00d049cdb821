/*
 * Binds the wizard's last page to one SummaryPageProperties object for the page's life. The object
 * is refilled from the shared wizard properties on every entry, so choices made on earlier pages
 * show each time.
 */
using MediaSync.PageProperties;
using MediaSync.PageProperties.SyncSettingsWizard;

namespace MediaSync.Pages.SyncSettingsWizard
{
    /// <summary>The wizard's last page: the chosen categories with their folders and extensions.</summary>
    public partial class SummaryPage : SyncSettingsWizardPageBase
    {
        private readonly SummaryPageProperties m_pageProperties = new SummaryPageProperties();

        public SummaryPage(SyncSettingsWizardProperties wizardProperties)
        {
            InitializeComponent();
            WizardProperties = wizardProperties;
            DataContext = m_pageProperties;
        }

        public override void OnEntered(bool nextPage)
        {
            m_pageProperties.ReInitConfigurationData(WizardProperties);
        }

        public override string HelpTopic { get { return Constants.HelpTopic_SyncSettingsWizard_SummaryPage; } }
    }
}
