// The sync engine (libMediaSync.so) through the product's own C# classes in 006, on folders
// each test makes under the temp folder and deletes again; one test per job of the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MediaSync.Interop.Classes;
using MediaSync.Interop.Interfaces;
using Peru;
using Xunit;
using Actions = MediaSync.Interop.Interfaces.IMediaSyncerProgressListener.Actions;
using ErrorId = MediaSync.Interop.Classes.MediaSyncer.ErrorId;
using OpAction = MediaSync.Interop.Classes.SyncOperation.Actions;
using ProfileType = MediaSync.Interop.Classes.SyncDestinationConfiguration.ProfileType;

/// <summary>
/// Drives the sync engine through its C# classes on throwaway folders. Each test writes files under
/// a fresh temp root, builds a SyncConfiguration with two destination profiles, and asserts on the
/// exact scan results, the operation list, the listener callbacks and the resulting disk state. The
/// Listener class records every callback, and its Answer field lets a test make the engine abort.
/// xUnit makes a new instance for each test, so the constructor and Dispose create and delete one
/// root per test.
/// </summary>
public class EngineTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps tests that run in parallel out of each other's folders.
    /// </summary>
    private readonly string m_root = Path.Combine(Path.GetTempPath(), "mediasync-engine-" + Guid.NewGuid().ToString("N"));

    public EngineTests() { Directory.CreateDirectory(m_root); }
    public void Dispose() { Directory.Delete(m_root, true); }

    private string P(string rel) { return Path.Combine(m_root, rel); }
    /// <summary>
    /// The trailing '/' makes the URI a folder URI even when the folder does not exist yet, because
    /// NativePathToUri only adds one for existing folders. TrimEnd avoids a doubled slash.
    /// </summary>
    private Peru.Uri Folder(string rel) { return Pathes.NativePathToUri(P(rel).TrimEnd('/') + "/"); }
    /// <summary>
    /// No trailing '/', unless the path already exists as a folder.
    /// </summary>
    private Peru.Uri FileUri(string rel) { return Pathes.NativePathToUri(P(rel)); }

    private void Write(string rel, int size)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(P(rel)));
        // Bytes follow 0,1,…,255,0,… so that comparing source and copy catches shifted or
        // truncated data.
        File.WriteAllBytes(P(rel), Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
    }

    /// <summary>Source src/, images to tgt/images/, all other files to tgt/other/.</summary>
    private SyncConfiguration MakeConfig(string source = "src", string target = "tgt")
    {
        var config = new SyncConfiguration();
        config.DeviceName = "Cam <1> & \"Co\"";
        config.SourceFolderUri = Folder(source);
        config.addSyncDestinationProfile(new SyncDestinationConfiguration(@".*\.(.*)$", Folder(target + "/other"), ProfileType.Default));
        config.addSyncDestinationProfile(new SyncDestinationConfiguration(@".*\.(jpg|png)$", Folder(target + "/images"), ProfileType.Images));
        return config;
    }

    private class Listener : IMediaSyncerProgressListener
    {
        /// <summary>
        /// Each entry holds the action, source and destination of one started operation.
        /// </summary>
        public readonly List<Tuple<Actions, string, string>> Started = new List<Tuple<Actions, string, string>>();
        public readonly List<ErrorId> Finished = new List<ErrorId>();
        public long ProgressCalls, LastPosition, LastMax;
        /// <summary>
        /// False makes every callback ask the engine to stop, and SyncerReportsErrorsAndAbort
        /// expects UserAbort from that.
        /// </summary>
        public bool Answer = true;

        public override bool onSyncOperationStarted(int nOperationIndex, int nNumOperations, Actions startedAction, string sSource, string sDestination)
        {
            Started.Add(Tuple.Create(startedAction, sSource, sDestination));
            return Answer;
        }
        public override bool onProgress(long position, long maxBytes)
        {
            ProgressCalls++; LastPosition = position; LastMax = maxBytes;
            return Answer;
        }
        public override bool onSyncOperationFinished(int nOperationIndex, int nNumOperations, ErrorId nResultId)
        {
            Finished.Add(nResultId);
            return Answer;
        }
    }

    [Fact]
    public void ConfigurationIsSavedAndLoadedBackByUri()
    {
        SyncConfiguration config = MakeConfig();
        config.DoCreateEmptyFolders = true;
        Peru.Uri file = FileUri("device.xml");
        Assert.True(config.save(file));
        Assert.Equal(file, config.ConfigurationUri);
        Assert.StartsWith("<MediaSyncer version=\"1\">", File.ReadAllText(P("device.xml")));
        // "(" is not a valid regex, so the profile constructor must throw.
        Assert.Throws<ArgumentException>(() => new SyncDestinationConfiguration("(", Folder("x"), ProfileType.Music));

        var loaded = new SyncConfiguration(file);
        Assert.Equal(file, loaded.ConfigurationUri);
        Assert.Equal("Cam <1> & \"Co\"", loaded.DeviceName);
        Assert.Equal(Folder("src"), loaded.SourceFolderUri);
        Assert.True(loaded.DoCreateEmptyFolders);
        Assert.Equal(2, loaded.getSyncDestinationProfilesCount());
        SyncDestinationConfiguration images = loaded.getSyncDestinationProfile(1);
        Assert.Equal(ProfileType.Images, images.Type);
        Assert.Equal(@".*\.(jpg|png)$", images.getAllowedFilesRegEx());
        Assert.Equal(1, images.getAllowedFilesRegExOptions());
        Assert.Equal(Folder("tgt/images"), images.getDestinationFolderUri());
        // Naming a subfolder appends it with a trailing '/'. The space appears escaped as %20 in
        // both URIs.
        Assert.Equal(Folder("tgt/images/a b"), images.getDestinationFolderUri("a b"));
        Assert.True(images.isValid());
        Assert.Equal(ProfileType.Default, loaded.getSyncDestinationProfile(0).Type);
        // An index past the last profile gives null, not an exception.
        Assert.Null(loaded.getSyncDestinationProfile(2));
    }

    [Fact]
    public void SyncerScansCopiesNewFilesAndThenFindsNothing()
    {
        // The same scenario runs once with a syncer loaded from the saved XML and once from the
        // in-memory config. Separate src/tgt folders keep the two runs apart.
        foreach (bool byUri in new[] { true, false })
        {
            string src = byUri ? "src1" : "src2", tgt = byUri ? "tgt1" : "tgt2";
            Write(src + "/a.jpg", 200000);
            Write(src + "/notes.txt", 5);
            Write(src + "/pre.jpg", 10);
            // A target file of the same size makes the engine skip pre.jpg, so it is missing from
            // the eight operations below.
            Write(tgt + "/images/pre.jpg", 10);   // same size: skipped
            Write(src + "/sub/c.PNG", 7);
            Write(src + "/sub/d.doc", 3);
            Directory.CreateDirectory(P(src + "/empty"));
            SyncConfiguration config = MakeConfig(src, tgt);
            config.DoCreateEmptyFolders = true;
            Assert.True(config.save(FileUri(src + ".xml")));
            MediaSyncer syncer = byUri ? new MediaSyncer(FileUri(src + ".xml")) : new MediaSyncer(config);

            var listener = new Listener();
            Assert.Equal(ErrorId.None, syncer.scan(true, listener));
            // Three folder scans are expected: the source folder and its two subfolders, empty and
            // sub.
            Assert.Equal("FolderScan FolderScan FolderScan", string.Join(" ", listener.Started.Select(s => s.Item1)));   // as text: xunit compares enum arrays wrongly under Mono

            SyncOperationCursor cursor = syncer.SyncOperationListCursor;
            // Eight operations in this order: a.jpg goes straight to images/, which already exists
            // because of pre.jpg, while other/ must be created before notes.txt. Then come the
            // empty folder, the sub folders under images and other, c.PNG and d.doc.
            Assert.Equal(8, cursor.Size);
            // The cursor starts before the first entry, so Current is null until next().
            Assert.Null(cursor.Current);
            var ops = new List<string>();
            while (cursor.next())
                ops.Add(cursor.Current.Action + " " + cursor.Current.DestinationUri.ToString().Substring(Folder(tgt).ToString().Length));
            Assert.Equal(new[] { "Copy images/a.jpg", "CreateFolder other/", "Copy other/notes.txt", "CreateFolder other/empty/",
                "CreateFolder images/sub/", "Copy images/sub/c.PNG", "CreateFolder other/sub/", "Copy other/sub/d.doc" }, ops);
            Assert.Null(cursor.Current);
            Assert.Equal(FileUri(src + "/notes.txt"), cursor.getAt(2).SourceUri);
            // Index 8 equals Size, so it is out of range and gives null.
            Assert.Null(cursor.getAt(8));
            // After rewind, the next call to next() lands on the first entry again, the Copy of
            // a.jpg.
            cursor.rewind();
            Assert.True(cursor.next());
            Assert.Equal(OpAction.Copy, cursor.Action);

            listener = new Listener();
            Assert.Equal(ErrorId.None, syncer.executeSyncOperations(true, listener));
            Assert.Equal(8, listener.Started.Count);
            Assert.Equal(Actions.CopyFile, listener.Started[0].Item1);
            Assert.Equal(Actions.CreateFolder, listener.Started[1].Item1);
            // More than four progress calls are expected across the eight operations.
            Assert.True(listener.ProgressCalls > 4);
            Assert.Equal(string.Join(" ", Enumerable.Repeat("None", 8)), string.Join(" ", listener.Finished));
            Assert.Equal(File.ReadAllBytes(P(src + "/a.jpg")), File.ReadAllBytes(P(tgt + "/images/a.jpg")));
            foreach (string f in new[] { "images/sub/c.PNG", "other/notes.txt", "other/sub/d.doc" })
                Assert.True(File.Exists(P(tgt + "/" + f)), f);
            Assert.True(Directory.Exists(P(tgt + "/other/empty")));
            Assert.False(File.Exists(P(tgt + "/other/a.jpg")));

            // A rescan after a full run finds no work, since every target now exists with the same
            // size.
            Assert.Equal(ErrorId.None, syncer.scan());
            Assert.Equal(0, syncer.SyncOperationListCursor.Size);
        }
    }

    [Fact]
    public void SyncerReportsErrorsAndAbort()
    {
        Assert.Equal(ErrorId.Scan_SourceNotExists, new MediaSyncer(MakeConfig("missing")).scan());

        // An empty configuration file makes both scan and execute fail with the same error.
        File.WriteAllText(P("empty.xml"), "");
        var broken = new MediaSyncer(FileUri("empty.xml"));
        Assert.Equal(ErrorId.WrongOrInvalidConfiguration, broken.scan());
        Assert.Equal(ErrorId.WrongOrInvalidConfiguration, broken.executeSyncOperations());

        Write("src/a.jpg", 10);
        Write("src/b.jpg", 10);
        // The copy of a.jpg must fail because a folder sits where the file would go.
        Directory.CreateDirectory(P("tgt/images/a.jpg"));   // a folder where the copy should go
        var syncer = new MediaSyncer(MakeConfig());
        Assert.Equal(ErrorId.UserAbort, syncer.scan(true, new Listener { Answer = false }));
        // LastErrorId keeps the result of the most recent call.
        Assert.Equal(ErrorId.UserAbort, syncer.LastErrorId);

        // A scan without a listener works again after the abort.
        Assert.Equal(ErrorId.None, syncer.scan());
        var listener = new Listener();
        // With false as the first argument, the run goes on after the failed a.jpg copy. Only two
        // operations are expected because tgt/images exists, b.jpg is still copied, and the
        // overall result is the error.
        Assert.Equal(ErrorId.FileOperationError, syncer.executeSyncOperations(false, listener));
        Assert.Equal("FileOperationError None", string.Join(" ", listener.Finished));
        Assert.True(File.Exists(P("tgt/images/b.jpg")));
        Assert.Equal(ErrorId.FileOperationError, syncer.LastErrorId);
    }

    [Fact]
    public void SyncOperationRunsOnItsOwn()
    {
        Write("a.bin", 150000);
        long position = 0, max = 0;
        var copy = new SyncOperation(FileUri("a.bin"), FileUri("b.bin"), OpAction.Copy);
        // For a single 150000-byte copy, the last callback is expected to report position and
        // maximum both at the full size.
        Assert.Equal(SyncOperation.OperationResult.OK, copy.run((p, m) => { position = p; max = m; return true; }));
        Assert.Equal(150000, position);
        Assert.Equal(150000, max);
        Assert.Equal(File.ReadAllBytes(P("a.bin")), File.ReadAllBytes(P("b.bin")));

        // run() without a callback is used for the folder and delete operations.
        Assert.Equal(SyncOperation.OperationResult.OK, new SyncOperation(Folder("new"), OpAction.CreateFolder).run());
        Assert.True(Directory.Exists(P("new")));
        Assert.Equal(SyncOperation.OperationResult.OK, new SyncOperation(Folder("new"), OpAction.DeleteFolder).run());
        Assert.False(Directory.Exists(P("new")));
        Assert.Equal(SyncOperation.OperationResult.OK, new SyncOperation(FileUri("b.bin"), OpAction.Delete).run());
        Assert.False(File.Exists(P("b.bin")));
    }

    [Fact]
    public void SyncMediaGivesStableLabelAndSerial()
    {
        Directory.CreateDirectory(P("My Stick"));
        // The label of a plain folder is its own name.
        Assert.Equal("My Stick", SyncMedia.GetLabel(Folder("My Stick")));
        string serial = SyncMedia.GetSerialNumber(Folder("My Stick"), "-7");
        // The serial must end with the given suffix and carry more than the suffix alone.
        Assert.EndsWith("-7", serial);
        Assert.True(serial.Length > 2);
        // The string overload must give the same serial as the Uri overload, and another folder a
        // different one.
        Assert.Equal(serial, SyncMedia.GetSerialNumber(Folder("My Stick").ToString(), "-7"));
        Assert.NotEqual(serial, SyncMedia.GetSerialNumber(Folder("src"), "-7"));
    }
}
