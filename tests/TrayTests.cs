// The tray (005) through its own classes, as far as it runs without WPF: the registration
// service's menus, paid state, menu items and problem report; the first-start information form;
// MediaSync's process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Common.Logging.Classes;
using DorbeLix;
using LangID2.Interop;
using MediaSync.Shared;
using MediaSync.Shared.Types;
using MediaSyncTray.Classes;
using MediaSyncTray.Forms;
using Xunit;
using static IxveNo.JalmeLor;

namespace MediaSync.Tests
{
    /// <summary>
    /// Each test runs after TestEnvironment's per-test init; jalmelor.dll's test exports let the
    /// tests force the paid answer and count strings not yet given back.
    /// </summary>
    public class TrayTests : TestEnvironment
    {
        // Test-only exports of the registration stand-in.
        [DllImport("jalmelor.dll")]
        private static extern int jalmelor_test_SetFullVersion(int full);

        [DllImport("jalmelor.dll")]
        private static extern int jalmelor_test_OpenStrings();

        [Fact]
        public void ServiceMenusHoldTheServiceItemsWhichRunInTheService()
        {
            // Read before the menus are built, so the equality afterwards shows that building them
            // gives back every string.
            int open = jalmelor_test_OpenStrings();
            var help = new ToolStripMenuItem("Help");
            var settings = new ToolStripMenuItem("Settings");

            // The expected lists show Help without a leading separator and Settings with one.
            IxveNoHelper.AddIxveNoContextMenuItems(help, AinetMenuType.Help, false);
            IxveNoHelper.AddIxveNoContextMenuItems(settings, AinetMenuType.Settings, true);

            Assert.Equal(new[] { "Support", "Online updates", "Send problem report...", "-", "Register..." },
                help.DropDownItems.Cast<ToolStripItem>().Select(item => item is ToolStripSeparator ? "-" : item.Text));
            Assert.Equal(new[] { "-", "Service channels...", "Analytics settings..." },
                settings.DropDownItems.Cast<ToolStripItem>().Select(item => item is ToolStripSeparator ? "-" : item.Text));
            Assert.Equal(open, jalmelor_test_OpenStrings());

            // Each item carries its AinetMenuID in Tag; executing the support ID answers Ok, while
            // BuyNow and the separator ID answer Error.
            Assert.Equal(AinetMenuID.PelmerelSupport, help.DropDownItems[0].Tag);
            Assert.Equal(AinetResult.Ok, IxveNoHelper.ExecuteIxveNoMenuID(AinetMenuID.PelmerelSupport));
            Assert.Equal(AinetResult.Error, IxveNoHelper.ExecuteIxveNoMenuID(AinetMenuID.BuyNow));
            Assert.Equal(AinetResult.Error, IxveNoHelper.ExecuteIxveNoMenuID(AinetMenuID.Seperator));
        }

        [Fact]
        public void VersionFeaturesAreTrialWhileUnpaidAndFullOnceThePaidAnswerIsSet()
        {
            Assert.Equal(VersionFeatures.Trial, IxveNoHelper.GetVersionFeatures());
            // Forces the paid answer; finally resets it, and the last assert confirms that the
            // trial state is back for later tests.
            jalmelor_test_SetFullVersion(1);
            try
            {
                Assert.Equal(VersionFeatures.Full, IxveNoHelper.GetVersionFeatures());
            }
            finally
            {
                jalmelor_test_SetFullVersion(0);
            }
            Assert.Equal(VersionFeatures.Trial, IxveNoHelper.GetVersionFeatures());
        }

        [Fact]
        public void LoggedCrashesAreSentAsAProblemReportAndThenCleanedUp()
        {
            // The stand-in's send answers true only for a report with files; only then are the
            // crashes cleaned up.
            LogfileManager.Instance.LogException("TrayTests: a crash to report");
            // The logged exception counts as a crash, so the send below has files to report.
            Assert.True(LogfileManager.Instance.HasCrashes());

            IxveNoHelper.SendProblemReportIfCrashesAreLogged(IxveNoHelper.ProblemReports.Both);

            Assert.False(LogfileManager.Instance.HasCrashes());
        }

        [Fact]
        public void TheFirstStartFormShowsTheInformationFormWithItsGermanTitleAndText()
        {
            // German is set first so that the form takes its German title and text; exactly one
            // InformationForm must then be among Application.OpenForms.
            EvmeNexManager.CurrentLanguage = new LanguageID("de-de");
            FirstStartForm.Display();
            try
            {
                InformationForm form = Application.OpenForms.OfType<InformationForm>().Single();
                Assert.Equal("Willkommen", form.Controls["titleBox"].Text);
                Assert.Equal("Pelmerel Media Sync Tray Tool läuft jetzt im Infobereich. Schließen Sie ein Gerät an, um seine neuen Dateien zu kopieren.",
                    form.Controls["textBox"].Text);
            }
            finally
            {
                // Closed in finally so an open form cannot reach later tests; the last assert
                // checks that none remains.
                FirstStartForm.CloseIfOpen();
            }
            Assert.Empty(Application.OpenForms.OfType<InformationForm>());
        }

        [Fact]
        public void MediaSyncStartsBesideTheTrayWithItsArgumentsAndCallsBackOnExit()
        {
            // MediaSync needs WPF, so under Mono it ends with an error, which still calls back.
            using (var exited = new ManualResetEventSlim())
            {
                // The argument string is passed on unchanged, quotes included, and the executable
                // is taken from AppHelper.ApplicationPath next to the tray.
                Process process = MediaSyncProcess.Start("/DeviceLabel=\"My Camera\" /About", (s, e) => exited.Set());

                Assert.Equal(Path.Combine(AppHelper.ApplicationPath, "MediaSync.exe"), process.StartInfo.FileName);
                Assert.Equal("/DeviceLabel=\"My Camera\" /About", process.StartInfo.Arguments);
                // Waits up to 60 s for the exit callback, not for the process itself.
                Assert.True(exited.Wait(TimeSpan.FromSeconds(60)));
            }
        }
    }
}
