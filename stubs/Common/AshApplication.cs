// Stand-in for the application and window base classes of the maker's shared WPF library Common,
// which can't be had: the members MediaSync calls, written from those callers, in plain working
// form.
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Common
{
    /// <summary>A startup step; answering false ends the application.</summary>
    public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

    public class AshApplication : Application
    {
        public event AshStartupEventHandler BeforeStartup;
        public event AshStartupEventHandler AfterStartup;
        private bool m_bStartupRefused;

        /// <summary>
        /// BeforeStartup, the Startup event, then AfterStartup; a step that answers false shuts
        /// the application down before the StartupUri window is made.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            bool bGoOn = BeforeStartup == null || BeforeStartup(this, e);
            if (bGoOn)
            {
                base.OnStartup(e);
                bGoOn = AfterStartup == null || AfterStartup(this, e);
            }
            if (!bGoOn)
            {
                m_bStartupRefused = true;
                Shutdown();
            }
        }

        /// <summary>WPF navigates to the StartupUri after OnStartup; after a refused step it loads nothing.</summary>
        protected override void OnNavigating(NavigatingCancelEventArgs e)
        {
            if (m_bStartupRefused)
                e.Cancel = true;
            base.OnNavigating(e);
        }

        /// <summary>Runs the work queued on the dispatcher down to background priority.</summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }

    public class AshWindowBase : Window
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(AshWindowBase));

        /// <summary>The element shown above a dialog's content (where the dialog shows one).</summary>
        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public void CenterOnParent(Window parent)
        {
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public bool? ShowModal(Window owner)
        {
            Owner = owner;
            return ShowDialog();
        }
    }
}
