// MediaSync (003) through its own classes, as far as they run without WPF: the arguments the tray
// starts it with, the wizard's settings, and the sync a SyncerThread runs on folders the test makes.
using System;
using System.IO;
using System.Threading;
using MediaSync.Classes;
using MediaSync.Interop.Classes;
using MediaSync.PageProperties;
using MediaSync.PageProperties.SyncSettingsWizard;
using Peru;
using Xunit;
using ErrorId = MediaSync.Interop.Classes.MediaSyncer.ErrorId;
using ProfileType = MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType;

namespace MediaSync.Tests
{
    public class MediaSyncTests : TestEnvironment
    {
        [Fact]
        public void ArgumentListReadsTheArgumentsTheTrayBuilds()
        {
            // The lowercase /deviceserialnumber still matches its key, so names are matched
            // regardless of case; the two arguments that are not given read as "" and false.
            var device = new ArgumentList(new[] { "/DeviceRootUri=file:///media/stick/", "/deviceserialnumber=ext4-1234", "/DeviceLabel=My Stick" });
            Assert.Equal("file:///media/stick/", device.getValue<string>(ArgumentList.ARG_DEVICE_ROOT_URI));
            Assert.Equal("ext4-1234", device.getValue<string>(ArgumentList.ARG_DEVICE_SERIAL_NUMBER));
            Assert.Equal("My Stick", device.getValue<string>(ArgumentList.ARG_DEVICE_LABEL));
            Assert.Equal("", device.getValue<string>(ArgumentList.ARG_CONFIGURATION_URI));
            Assert.False(device.getValue<bool>(ArgumentList.ARG_EDIT_CONFIGURATIONS_DIALOG));

            // Bare flags such as /EditConfigurations and /ABOUT read as true, and the percent
            // escape in the URI is returned as written, not decoded.
            var flags = new ArgumentList(new[] { "/EditConfigurations", "/ABOUT", "/ConfigurationUri=file:///home/me/a%20b.xml" });
            Assert.True(flags.getValue<bool>(ArgumentList.ARG_EDIT_CONFIGURATIONS_DIALOG));
            Assert.True(flags.getValue<bool>(ArgumentList.ARG_ABOUT));
            Assert.False(flags.getValue<bool>(ArgumentList.ARG_EDIT_LANGUAGE));
            Assert.False(flags.getValue<bool>(ArgumentList.ARG_DEBUG));
            Assert.Equal("file:///home/me/a%20b.xml", flags.getValue<string>(ArgumentList.ARG_CONFIGURATION_URI));
        }

        [Fact]
        public void WizardBuildsTheConfigurationOfTheTickedCategories()
        {
            // Music's default extensions come as one comma-separated string, split here to look
            // for mp3.
            Assert.Contains("mp3", new CategoryPageProperties(ProfileType.Music, null).AllowedFileExtensions.Split(','));

            var wizard = new SyncSettingsWizardProperties("Stick", null, "Stick");
            // CurrentConfig counts a category's configuration only while that category is ticked,
            // so the profile count goes from 1 after ticking to 0 after unticking.
            wizard.setCategoryConfiguration(ProfileType.Images, new SyncDestinationConfiguration(@".*\.(jpg)$", Pathes.NativePathToUri(NewFolder("pictures")), ProfileType.Images));
            wizard.setCategorySelected(ProfileType.Images, true);
            Assert.Equal(1, wizard.CurrentConfig.getSyncDestinationProfilesCount());
            wizard.setCategorySelected(ProfileType.Images, false);
            Assert.Equal(0, wizard.CurrentConfig.getSyncDestinationProfilesCount());

            // A page's properties that its page has dropped are collected, language switches or not.
            WeakReference dropped = null;
            // The properties are built on a thread that then ends, so no local on this thread
            // roots them; after a full collection the weak reference must be dead, and anything
            // still holding the object, such as a static event subscription, fails the assert.
            var thread = new Thread(() => dropped = new WeakReference(new SyncSettingsWizardProperties("Stick", null, "Stick")));
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(dropped.IsAlive);
        }

        /// <summary>
        /// Runs one sync of the saved configuration and blocks until OnCompleted sets the event,
        /// failing after 10000 ms instead of hanging; CurrentAction is cleared first, so the
        /// counters read afterwards come from this run only.
        /// </summary>
        private static SyncerThread RunSync(Peru.Uri config)
        {
            var done = new ManualResetEvent(false);
            var syncer = new SyncerThread { StopOnError = false };
            syncer.OnCompleted += (s, e) => done.Set();
            MediaSyncHelper.CurrentAction = null;
            syncer.RunAsync(config);
            Assert.True(done.WaitOne(10000));
            return syncer;
        }

        [Fact]
        public void SyncerThreadCopiesNewFilesCountsThemAndStopsWhenCancelled()
        {
            string source = NewFolder("stick"), target = NewFolder("pictures");
            Directory.CreateDirectory(Path.Combine(source, "DCIM"));
            File.WriteAllBytes(Path.Combine(source, "DCIM", "a.jpg"), new byte[1000]);
            // The asserts expect the lowercase pattern to match .PNG but not .txt, so two files of
            // 1000 + 24 = 1024 bytes are to be copied.
            File.WriteAllBytes(Path.Combine(source, "b.PNG"), new byte[24]);
            File.WriteAllText(Path.Combine(source, "notes.txt"), "not an image");
            var config = new SyncConfiguration { SourceFolderUri = Pathes.NativePathToUri(source) };
            config.addSyncDestinationProfile(new SyncDestinationConfiguration(@".*\.(jpg|png)$", Pathes.NativePathToUri(target), ProfileType.Images));
            Peru.Uri configUri = Pathes.NativePathToUri(Path.Combine(NewFolder("configs"), "stick.xml"));
            // The syncer is given only the URI, so the configuration must be on disk before it
            // runs.
            Assert.True(config.save(configUri));

            // With CancelSyncer set before the start, the run still completes without error but
            // copies nothing, which the missing b.PNG shows.
            MediaSyncHelper.CancelSyncer = true;
            Assert.False(RunSync(configUri).HasError);
            Assert.False(File.Exists(Path.Combine(target, "b.PNG")));

            MediaSyncHelper.CancelSyncer = false;
            Assert.False(RunSync(configUri).HasError);
            Assert.Equal(1000, new FileInfo(Path.Combine(target, "DCIM", "a.jpg")).Length);
            Assert.True(File.Exists(Path.Combine(target, "b.PNG")));
            Assert.False(File.Exists(Path.Combine(target, "notes.txt")));
            // One created folder is expected: DCIM under the target, which already exists itself.
            Assert.Equal(2, MediaSyncHelper.CurrentAction.OverallCopiedFiles);
            Assert.Equal(1024, MediaSyncHelper.CurrentAction.OverallCopiedBytes);
            Assert.Equal(1, MediaSyncHelper.CurrentAction.OverallCreatedFolders);
            Assert.Empty(MediaSyncHelper.CurrentAction.OverallSyncWarnings);

            // Deleting the source makes the third run fail while scanning, reported through
            // HasError and LastError instead of an exception.
            Directory.Delete(source, true);
            SyncerThread failed = RunSync(configUri);
            Assert.True(failed.HasError);
            Assert.Equal((int)ErrorId.Scan_SourceNotExists, failed.LastError.ErrorId);
        }
    }
}
