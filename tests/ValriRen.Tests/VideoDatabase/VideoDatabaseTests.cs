/*
 * Runs the video database end to end through a shared fixture: StoredClips creates a datapath,
 * adds two 20-frame clips of camera 2 two seconds apart, and waits for the system file and for
 * both clips to appear in the catalog. The tests then look the clips up, export a bookmark as one
 * clip with and without trimming, check that a second export is turned away while one runs, and
 * back up to a database folder, both in full and cancelled part way. IClassFixture creates
 * StoredClips once for the class and hands the same instance to every test, so the tests read its
 * data and do not change what is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.Database;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using Xunit;
using DatafileInfo = ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo;

namespace ValriRen.Tests.VideoDatabase
{
    /// <summary>
    /// One video database for the class, as the recording server would hold it: a datapath and two clips of
    /// camera 2 stored in it (DayTableCache is process-wide, so every test of the database runs here).
    /// </summary>
    public class StoredClips
    {
        /// <summary>
        /// The camera that both stored clips belong to.
        /// </summary>
        public const int CAMERA = 2;
        /// <summary>
        /// The first clip starts here and the second two seconds later.
        /// </summary>
        public readonly DateTime Start = new DateTime(2021, 3, 5, 10, 0, 0);
        public readonly IORequestGroup Group;
        public readonly SynchronousDatabaseHandler Database;
        public readonly string Datapath;
        /// <summary>
        /// The results of AddToDatabase in the order the clips were added; the tests read "data_id"
        /// and "datafile" from their Properties.
        /// </summary>
        public readonly List<IOResult> Added = new List<IOResult>();

        public StoredClips()
        {
            string location = Clips.Folder("database");
            Group = new IORequestGroup("TESTDB");
            Database = new SynchronousDatabaseHandler(Group);
            // Creates a 2 GiB datapath; a failed assert here stops the fixture, and with it every
            // test of the class.
            Assert.True(Database.CreateDataPath(location, 2L * 1024 * 1024 * 1024, out Datapath).IsSuccess);
            // Polls every 100 ms for up to 60 s; on timeout it goes on without failing, and the
            // tests fail later.
            DateTime wait_until = DateTime.Now.AddSeconds(60);
            while (!File.Exists(Path.Combine(Datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME)) && DateTime.Now < wait_until)
                Thread.Sleep(100);

            VideoDatabaseHandler handler = new VideoDatabaseHandler(Group);
            string clips = Clips.Folder("recorded");
            for (int i = 0; i < 2; i++)
            {
                DateTime start = Start.AddSeconds(2 * i);
                string clip = Clips.Build(clips, CAMERA, start, 20);
                var keys = new Constants().DATABASE.VIDEO_BUFFERING;
                BasicPropertyBag properties = new BasicPropertyBag();
                properties.Set(keys.OUTPUT_FILENAME, clip);
                properties.Set(keys.STARTTIME, start);
                // 20 frames at 100 ms make the last frame 1900 ms after the start, 100 ms before
                // the next clip begins.
                properties.Set(keys.ENDTIME, start.AddMilliseconds(1900));
                properties.Set(keys.TOTAL_FRAMES, 20);
                properties.Set(keys.RESOLUTION, "160x120");
                properties.Set(keys.CAMERAID, CAMERA);
                properties.Set(keys.CODEC, "MPEG4");
                properties.Set(keys.FILESIZE, new FileInfo(clip).Length);
                Added.Add(handler.AddToDatabase(properties));
            }
            // The day tables reach the disk on DayTableCache's timer: wait until both clips are catalogued.
            Dictionary<long, CameraRecordCatalog> catalog;
            wait_until = DateTime.Now.AddSeconds(60);
            // Loops until a catalog can be built and holds both clips, or until 60 s have passed.
            while (!(new VideoCatalogBuilder("wait", Group).CreateCatalogIndex(CAMERA, Start, Start.AddSeconds(4), out catalog) && catalog.Count == 2) && DateTime.Now < wait_until)
                Thread.Sleep(100);
        }
    }

    // The video database keeps its datapaths in static caches (one database a process).
    [Collection("Shared state")]
    public class VideoDatabaseTests : IClassFixture<StoredClips>
    {
        private readonly StoredClips _db;

        public VideoDatabaseTests(StoredClips db)
        {
            _db = db;
        }

        [Fact]
        public void AStoredClipIsFoundAgain()
        {
            IOResult added = _db.Added[0];
            Assert.True(added.IsSuccess, added.Message);
            // The data id of the first clip, or 0 if the result lacks it.
            long data_id = added.Properties.Get<long>("data_id", 0);
            DatafileInfo info;
            DatafileInfo[] files;

            Assert.Contains(_db.Start.Date, _db.Database.GetDates());
            Assert.True(_db.Database.FindData(data_id, out info).IsSuccess);
            Assert.Equal(new object[] { StoredClips.CAMERA, _db.Start, 20 }, new object[] { info.CameraNumber, info.StartTime, info.TotalFrames });
            Assert.True(_db.Database.FindData(_db.Datapath, out files).IsSuccess);
            // The datapath's file list has this record, and its data file exists in the datapath.
            Assert.Contains(files, f => f.DBRecordID == info.DBRecordID && File.Exists(Path.Combine(_db.Datapath, f.Datafilename)));

            Dictionary<long, CameraRecordCatalog> catalog;
            Assert.True(new VideoCatalogBuilder("find", _db.Group).CreateCatalogIndex(StoredClips.CAMERA, _db.Start, _db.Start.AddSeconds(4), out catalog));
            // The catalog over the four seconds holds exactly the ids of both added clips.
            Assert.Equal(_db.Added.Select(a => a.Properties.Get<long>("data_id", 0)).OrderBy(i => i), catalog.Keys.OrderBy(i => i));
            Assert.Equal(_db.Start, catalog[data_id].CameraRecord.StartTime);
        }

        /// <summary>
        /// A bookmark over both stored clips (its ctor sets a WPF snapshot, which does not load under Mono).
        /// </summary>
        private VideoBookmark _Bookmark(BookmarkAdorner adorner, string output)
        {
            // GetUninitializedObject skips every constructor and field initializer, so each member
            // the export uses is set by hand below.
            VideoBookmark bookmark = (VideoBookmark)FormatterServices.GetUninitializedObject(typeof(VideoBookmark));
            bookmark.Properties = new BasicPropertyBag();
            bookmark.ImageLayoutData = new byte[0];
            bookmark.ID = Guid.NewGuid().ToString();
            bookmark.StartDate = _db.Start;
            bookmark.EndDate = _db.Start.AddSeconds(4);
            bookmark.CameraID = StoredClips.CAMERA;
            bookmark.OutputFilename = output;
            // Limits the export to camera 2.
            bookmark.Properties.Set(new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int> { StoredClips.CAMERA });
            // Ties the bookmark to the handler behind this adorner.
            bookmark.SetHandlerType(adorner);
            return bookmark;
        }

        private static void _WaitWhileBusy(BookmarkProgress progress)
        {
            // Waits at most 120 s; if the export is still busy, the assert below fails with its
            // status message.
            DateTime wait_until = DateTime.Now.AddSeconds(120);
            while (progress.IsBusy && DateTime.Now < wait_until)
                Thread.Sleep(50);
            Assert.False(progress.IsBusy, progress.StatusMessage);
        }

        [Fact]
        public void ABookmarkIsExportedAsOneClip()
        {
            FastVideoClipBookmarkHandler handler = new FastVideoClipBookmarkHandler { IOGroup = _db.Group };
            // A bare name such as "clip.mp4" is placed in this folder, as the assert on
            // OutputFilename checks.
            handler.Adorner.DefaultOutputFolder = Clips.Folder("fastclip");
            VideoBookmark bookmark = _Bookmark(handler.Adorner, "clip.mp4");
            BookmarkProgress progress = new BookmarkProgress();
            VideoFileFrameIndexTable index;

            handler.Start(bookmark, progress);
            _WaitWhileBusy(progress);

            Assert.True(progress.IsCompleted, progress.StatusMessage);
            Assert.Equal(Path.Combine(handler.Adorner.DefaultOutputFolder, "clip.mp4"), bookmark.OutputFilename);
            Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
            // Two clips of 20 frames make 40.
            Assert.Equal(40, index.TotalFrames);
            Assert.Equal(_db.Start, index.TimeIndex.First());
            // The last frame is that of the second clip: 2000 + 1900 = 3900 ms.
            Assert.Equal(_db.Start.AddMilliseconds(3900), index.TimeIndex.Last());

            // With trimming on, a range inside one recording is cut at both of its ends, and a range
            // past the recording's last frame keeps every frame up to it.
            foreach ((int end, int frames) in new[] { (1500, 11), (1950, 15) })
            {
                bookmark = _Bookmark(handler.Adorner, Path.Combine(handler.Adorner.DefaultOutputFolder, "trimmed" + end + ".mp4"));
                bookmark.StartDate = _db.Start.AddMilliseconds(500);
                bookmark.EndDate = _db.Start.AddMilliseconds(end);
                // Each trimmed export starts at 500 ms. Ending at 1500 ms gives frames 500 to
                // 1500, which is 11; ending at 1950 ms gives frames 500 to 1900, which is 15, and
                // the second clip, starting at 2000 ms, is left out. The extractor is called here
                // directly, and its index is read right after Start.
                new VideoDatabaseFastClipExtractor(bookmark.ID, _db.Group) { TrimVideo = true }.Start(bookmark);
                Assert.True(new VideoFileIndexer().ExtractIndex(bookmark.OutputFilename, out index));
                Assert.Equal(frames, index.TotalFrames);
                // The last frame lies at 500 + 100 × (frames − 1): 1500 ms for 11 frames and 1900
                // ms for 15.
                Assert.Equal(_db.Start.AddMilliseconds(500 + 100 * (frames - 1)), index.TimeIndex.Last());
            }
        }

        [Fact]
        public void ABookmarkStartedWhileAnotherIsExportedIsTurnedAway()
        {
            FastVideoClipBookmarkHandler handler = new FastVideoClipBookmarkHandler { IOGroup = _db.Group };
            handler.Adorner.DefaultOutputFolder = Clips.Folder("fastclip-busy");
            BookmarkProgress first = new BookmarkProgress();
            BookmarkProgress second = new BookmarkProgress();

            VideoBookmark first_bookmark = _Bookmark(handler.Adorner, "first.mp4");

            // Start runs the export on the calling thread: the second one comes from another thread meanwhile.
            ThreadPool.QueueUserWorkItem(state => handler.Start(first_bookmark, first));
            DateTime wait_until = DateTime.Now.AddSeconds(60);
            // Waits until the first export reports busy, so the second Start cannot come before
            // it.
            while (!first.IsBusy && DateTime.Now < wait_until)
                Thread.Sleep(1);
            // Called on the test thread; it returns once the bookmark has been turned away.
            handler.Start(_Bookmark(handler.Adorner, "second.mp4"), second);
            _WaitWhileBusy(first);

            Assert.True(first.IsCompleted, first.StatusMessage);
            Assert.False(second.IsCompleted);
            // The turned-away bookmark gets this status message, and the first export is not
            // affected.
            Assert.Equal("Another bookmark is in progress", second.StatusMessage);
        }

        [Fact]
        public void ABookmarkIsExportedAsADatabaseBackup()
        {
            VideoDatabaseBackupBookmarkExportHandler handler = new VideoDatabaseBackupBookmarkExportHandler { IOGroup = _db.Group };
            string folder = Clips.Folder("backup");
            BookmarkProgress progress = new BookmarkProgress();
            long data_id;
            string datafile;
            DatafileInfo info;
            VideoFileFrameIndexTable index;
            int position;

            // For a backup, OutputFilename is the target folder, not a file.
            handler.Start(_Bookmark(handler.Adorner, folder), progress);
            _WaitWhileBusy(progress);

            Assert.True(progress.IsCompleted, progress.StatusMessage);
            // One .data file for each of the two stored clips.
            Assert.Equal(2, Directory.GetFiles(folder, "*.data").Length);
            Assert.True(File.Exists(Path.Combine(folder, new Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX)));
            Assert.True(Directory.Exists(Path.Combine(folder, "DAYTABLES")));
            // Start + 2.5 s lies in the second clip, which starts at +2 s, so the lens returns
            // that clip at frame position 5 (500 ms at 100 ms a frame).
            Assert.True(new DatabaseFolderDatafileLens(folder).GetDatafile("backup", StoredClips.CAMERA, _db.Start.AddSeconds(2.5), out data_id, out datafile, out info, out index, out position));
            Assert.Equal(_db.Added[1].Properties.Get<long>("data_id", 0), data_id);
            // The data file path is the backup folder plus the stored file's own name.
            Assert.Equal(Path.Combine(folder, Path.GetFileName(_db.Added[1].Properties.Get<string>("datafile", string.Empty))), datafile);
            Assert.Equal(5, position);
        }

        [Fact]
        public void ABackupCancelledFromItsProgressStops()
        {
            string folder = Clips.Folder("cancelled");
            // With no subfolder the files go straight into the folder, where the handler and the
            // asserts count them.
            VideoDatabaseBackup backup = new VideoDatabaseBackup("cancel", _db.Group) { CreateSubfolder = false };
            VideoDatabaseBackup.DatabaseBackupProgressEventArgs last = null;
            ManualResetEvent done = new ManualResetEvent(false);
            backup.DatabaseBackupProgress += (s, e) =>
            {
                // Asks to cancel once the first .data file is in the folder.
                e.Cancel = Directory.GetFiles(folder, "*.data").Length > 0;
                // Keeps the last event, the one marked Completed, and ends the wait.
                if (e.Completed) { last = e; done.Set(); }
            };

            backup.Start(_Bookmark(new VideoDatabaseBackupBookmarkAdorner(), folder));

            Assert.True(done.WaitOne(60000));
            Assert.False(last.Success);
            // The cancel stops the backup after exactly one data file.
            Assert.Single(Directory.GetFiles(folder, "*.data"));
            // A cancelled backup writes no index file.
            Assert.False(File.Exists(Path.Combine(folder, new Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX)));
        }
    }
}
