/*
 * Drives IxveNoManager's channel, link and licence calls against jalmelor.dll, reading that
 * library's count of open strings before and after to see that the calls give back every string
 * they receive.
 */
using System.Runtime.InteropServices;
using IxveNo;
using Xunit;

namespace MediaSync.Tests
{
    public class RegistrationServiceTests
    {
        // Test-only export of the registration stand-in: strings handed out and not yet freed by
        // their own free function.
        [DllImport("jalmelor.dll")]
        private static extern int jalmelor_test_OpenStrings();

        [Fact]
        public void ChannelAndLinkCallsAnswerAndFreeEveryString()
        {
            // Read before any call, so the final equality holds however many strings earlier tests
            // left open.
            int open = jalmelor_test_OpenStrings();

            Assert.Equal(3, IxveNoManager.ChannelsGetCount());
            string id = IxveNoManager.ChannelsGetID(0);
            Assert.NotEmpty(IxveNoManager.ChannelsGetDescription(id));
            Assert.NotEmpty(IxveNoManager.ChannelsGetHint(id));
            Assert.True(IxveNoManager.ChannelsSettingsAllowed(id));
            IxveNoManager.ChannelsEnable(id, false);
            Assert.False(IxveNoManager.ChannelsGetEnabled(id));
            IxveNoManager.ChannelsEnable(id, true);
            Assert.True(IxveNoManager.ChannelsGetEnabled(id));

            // The expected URL is based on localhost, contains the target name, and ends with the
            // extra parameters appended after an ampersand.
            string url = IxveNoManager.MakeLinkTargetURL("buynow", "0084", "1.0.2", "", "de-de", "x-pos=resultpage");
            Assert.StartsWith("http://localhost/", url);
            Assert.Contains("buynow", url);
            Assert.EndsWith("&x-pos=resultpage", url);
            IxveNoManager.SetProductID("0084");
            Assert.Contains("0084", IxveNoManager.MakeLinkTargetURLFromTarget("moredownloads", ""));
            Assert.True(IxveNoManager.OpenWebTargetInBrowser2("marketplace", "x-pos=resultpage"));

            Assert.Equal(open, jalmelor_test_OpenStrings());
        }

        [Fact]
        public void TheLicenceCheckRefuses()
        {
            // Init runs before the checks, which are given a zero window handle and must answer
            // false.
            IxveNoManager.Init();
            Assert.False(IxveNoManager.StartAllChecks(System.IntPtr.Zero));
        }
    }
}
