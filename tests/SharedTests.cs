/*
 * Tests the shared helpers over the tests' own registry key: AppHelper.init migrating an old
 * registry layout and its config files and applying the stored language, toggling and re-reading
 * the language, per-device data in RegistryManager, the first-start flag, path and URI conversion,
 * size formatting and argument parsing. Every test here starts after TestEnvironment's constructor
 * has already called AppHelper.init once.
 */
using System;
using System.Globalization;
using System.IO;
using DorbeLix;
using LangID2.Interop;
using MediaSync.Interop.Classes;
using MediaSync.Shared;
using Microsoft.Win32;
using Xunit;

namespace MediaSync.Tests
{
    public class SharedTests : TestEnvironment
    {
        /// <summary>
        /// Writes langID straight into the test key, bypassing RegistryManager, so the code under
        /// test has to read the value back itself.
        /// </summary>
        private static void StoreLanguage(string sLanguageID)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestRegistryKey))
                key.SetValue("langID", sLanguageID);
        }

        [Fact]
        public void InitMigratesAnOldRegistryLayoutAndAppliesTheStoredLanguage()
        {
            // The space in the file name is escaped in the URI, so migration must turn the URI
            // back into this path to rewrite the file.
            string config = Path.Combine(NewFolder("configs"), "old device.xml");
            File.WriteAllText(config, "<MediaSyncer>\n  <DeviceName>Old stick</DeviceName>\n</MediaSyncer>\n");
            string configUri = Peru.Pathes.NativePathToUri(config).ToString();
            using (RegistryKey device = Registry.CurrentUser.CreateSubKey(ProductRegistryKey + @"\old-device-1"))
                device.SetValue("Config", configUri);
            // a device whose config file was deleted since
            using (RegistryKey device = Registry.CurrentUser.CreateSubKey(ProductRegistryKey + @"\old-device-2"))
                device.SetValue("Config", Peru.Pathes.NativePathToUri(config + ".deleted").ToString());
            // RegFormat 0 marks the layout as old so that the next init migrates it; afterwards 2
            // is expected.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TestRegistryKey))
                key.SetValue("RegFormat", 0);
            StoreLanguage("de-de");

            // This second init, after the constructor's, is the one that sees the old device keys,
            // the old format and the stored de-de.
            AppHelper.init(TestRegistryKey, new AppArgumentList(new string[0]));

            // Each device key moves under Devices and keeps its Config value; the readable file
            // gains version="1" on its root element, and DeviceName still reads back.
            Assert.Null(Registry.CurrentUser.OpenSubKey(ProductRegistryKey + @"\old-device-1"));
            using (RegistryKey moved = Registry.CurrentUser.OpenSubKey(ProductRegistryKey + @"\Devices\old-device-1"))
                Assert.Equal(configUri, moved.GetValue("Config"));
            Assert.StartsWith("<MediaSyncer version=\"1\">", File.ReadAllText(config));
            Assert.Equal("Old stick", new SyncConfiguration(new Peru.Uri(configUri)).DeviceName);
            Assert.Equal("de-de", EvmeNexManager.CurrentLanguage.FullID);
            // The device whose file is missing is moved too, not dropped.
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(ProductRegistryKey + @"\Devices\old-device-2"));
            Assert.Equal(2, Registry.CurrentUser.OpenSubKey(TestRegistryKey).GetValue("RegFormat"));
            // Deleted here because Dispose removes the product key only when it did not exist
            // before the tests ran.
            Registry.CurrentUser.DeleteSubKeyTree(ProductRegistryKey + @"\Devices\old-device-1");
            Registry.CurrentUser.DeleteSubKeyTree(ProductRegistryKey + @"\Devices\old-device-2");
        }

        [Fact]
        public void ToggleLanguageSwitchesBetweenEnglishAndGermanAndStoresIt()
        {
            EvmeNexManager.CurrentLanguage = new LanguageID("en-us");
            RegistryManager.SetLanguageID();

            AppHelper.ToggleLanguage();
            Assert.Equal("de-de", EvmeNexManager.CurrentLanguage.FullID);
            Assert.Equal("de-de", RegistryManager.GetLanguageID(""));

            AppHelper.ToggleLanguage();
            Assert.Equal("en-us", RegistryManager.GetLanguageID(""));
        }

        [Fact]
        public void UpdateLanguageIfNeededAppliesALanguageStoredByAnotherProgram()
        {
            EvmeNexManager.CurrentLanguage = new LanguageID("en-us");
            StoreLanguage("de-de");

            // True because the stored de-de differs from the current en-us and gets applied; the
            // second call finds both equal and answers false.
            Assert.True(AppHelper.updateLanguageIfNeeded());
            Assert.Equal("de-de", EvmeNexManager.CurrentLanguage.FullID);
            Assert.False(AppHelper.updateLanguageIfNeeded());
        }

        [Fact]
        public void DeviceDataIsStoredReadAndDeleted()
        {
            long connected = new DateTime(2026, 12, 1, 10, 0, 0).Ticks;
            // The entry is keyed by serial number, which each following setter and getter passes.
            RegistryManager.DeviceData.UpdateBaseInformation(new DeviceBaseInformation("USB Stick", "sn-0001", "/media/stick", connected));
            RegistryManager.DeviceData.SetUserFriendlyDeviceName("Holiday stick", "sn-0001");
            RegistryManager.DeviceData.SetState(RegistryManager.DeviceState.Ignored, "sn-0001");
            RegistryManager.DeviceData.SetAutoExecuted(true, "sn-0001");
            RegistryManager.DeviceData.SetConfigUri("file:///home/user/stick.xml", "sn-0001");

            Assert.Contains("sn-0001", RegistryManager.DeviceData.GetKnownIds());
            Assert.Equal("USB Stick", RegistryManager.DeviceData.GetDeviceName("sn-0001"));
            Assert.Equal("Holiday stick", RegistryManager.DeviceData.GetUserFriendlyDeviceName("sn-0001"));
            Assert.Equal(RegistryManager.DeviceState.Ignored, RegistryManager.DeviceData.GetState("sn-0001"));
            Assert.True(RegistryManager.DeviceData.IsAutoExecuted("sn-0001"));
            Assert.Equal("file:///home/user/stick.xml", RegistryManager.DeviceData.GetConfigUri("sn-0001").ToString());
            Assert.Equal(new DateTime(connected), RegistryManager.DeviceData.GetLastConnected("sn-0001"));
            Assert.Equal("/media/stick", RegistryManager.DeviceData.GetBaseInformation("sn-0001").RootPath);

            // a new DeviceBaseInformation for the same serial picks up the stored path and time
            DeviceBaseInformation again = new DeviceBaseInformation("USB Stick", "sn-0001", "/media/other");
            // Built without a time, the new object reads the stored path and time for its serial,
            // so it reports /media/stick and not the /media/other passed in.
            Assert.Equal("/media/stick", again.LastConnectionRootPath);
            Assert.Equal(connected, again.LastConnectedTime);

            RegistryManager.DeviceData.Delete("sn-0001");
            Assert.DoesNotContain("sn-0001", RegistryManager.DeviceData.GetKnownIds());
            // After Delete, the serial reads as DeviceState.Unknown instead of failing.
            Assert.Equal(RegistryManager.DeviceState.Unknown, RegistryManager.DeviceData.GetState("sn-0001"));

            // without an ID and a current device nothing is read or stored
            AppHelper.CurrentDevice = null;
            Assert.Equal("", RegistryManager.DeviceData.GetUserFriendlyDeviceName());
            Assert.Null(RegistryManager.DeviceData.GetConfigUri());
            // The overloads without an ID fall back on AppHelper.CurrentDevice; with it null, the
            // setter stores nothing and the getters give "", null and Unknown.
            RegistryManager.DeviceData.SetState(RegistryManager.DeviceState.Ignored);
            Assert.Equal(RegistryManager.DeviceState.Unknown, RegistryManager.DeviceData.GetState());
        }

        [Fact]
        public void IsFirstStartAnswersTrueOnce()
        {
            // The first call records the start in the key, so a second call answers false.
            Assert.True(RegistryManager.IsFirstStart());
            Assert.False(RegistryManager.IsFirstStart());
        }

        [Fact]
        public void NativePathsWithSpacesAndFragmentsSurviveTheRoundTrip()
        {
            string path = Path.Combine(NewFolder("My Photos"), "beach day.jpg");
            // uriToPath with true drops the fragment, and with false it appends the fragment with
            // its space restored.
            Peru.Uri uri = AppHelper.pathToUri(path, null, "#page 2");

            Assert.StartsWith("file:///", uri.ToString());
            Assert.DoesNotContain(" ", uri.ToString());
            Assert.Equal(path, AppHelper.uriToPath(uri, true));
            Assert.Equal(path + "#page 2", AppHelper.uriToPath(uri, false));
            // With the scheme given, /media/stick/ keeps its trailing slash; an empty path gives
            // null, not a URI.
            Assert.Equal("file:///media/stick/", AppHelper.pathToUri("/media/stick/", "file").ToString());
            Assert.Null(AppHelper.pathToUri(""));
        }

        [Fact]
        public void FileSizesAreShortenedToTheLargestUnit()
        {
            // The expected 1.5 KB is built with the current culture's decimal separator, not a
            // fixed dot.
            string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            Assert.Equal("100 Bytes", AppHelper.GetHumanReadableFileSize(100));
            // 1536 / 1024 = 1.5 KB; 3 MB is exact, and for 2 GB plus one byte the second argument
            // 0 drops the tiny fraction.
            Assert.Equal("1" + sep + "5 KB", AppHelper.GetHumanReadableFileSize(1536));
            Assert.Equal("3 MB", AppHelper.GetHumanReadableFileSize(3L * 1024 * 1024));
            Assert.Equal("2 GB", AppHelper.GetHumanReadableFileSize(2L * 1024 * 1024 * 1024 + 1, 0));
            // TB is the largest unit, so 2048 TB is not turned into a larger one.
            Assert.Equal("2048 TB", AppHelper.GetHumanReadableFileSize(2048L * 1024 * 1024 * 1024 * 1024));
        }

        [Fact]
        public void ArgumentListReadsFlagsValuesAndDefaults()
        {
            AppArgumentList args = new AppArgumentList(new[] { "/Debug", "/DeviceLabel=My Stick", "/Count=3", "ignored" });

            // Lookup ignores case, a bare flag reads as true, 3 is converted to int, and a missing
            // name returns the given default.
            Assert.True(args.getValue<bool>("debug", false));
            Assert.Equal("My Stick", args.getValue<string>("DEVICELABEL", ""));
            Assert.Equal(3, args.getValue<int>("Count", 0));
            Assert.Equal("none", args.getValue<string>("DeviceRootUri", "none"));
            Assert.False(args.getValue<bool>(new AppArgument("About", "")));
            Assert.Equal("", args.getValue<string>(new AppArgument("ConfigurationUri", "")));

            // setValue changes the value after parsing, and it is seen through the same lookup.
            args.setValue("ConfigurationUri", "file:///home/user/stick.xml");
            Assert.Equal("file:///home/user/stick.xml", args.getValue<string>(new AppArgument("ConfigurationUri", "")));
        }
    }
}
