using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using GarleZa;
using NVRServer;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Tests.NVRServer;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.TransferManager
{
    /// <summary>
    /// GarleZa's jobs beneath its window: the received bookmark, and the transfers it queues in a FileTransferManager
    /// against the NVR server stand-in.
    /// </summary>
    [Collection("Shared state")]
    public class TransferManagerTests : IClassFixture<NVRServerFixture>
    {
        private NVRServerFixture _server;

        public TransferManagerTests(NVRServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StartProcessingHandsTheReceivedBookmarkToTheWindow()
        {
            // VideoBookmark's constructor sets the WPF snapshot, which Mono cannot run.
            VideoBookmark bookmark = (VideoBookmark)FormatterServices.GetUninitializedObject(typeof(VideoBookmark));
            BookmarkTransfer transfer = new BookmarkTransfer();
            VideoBookmark received = null;
            transfer.BookmarkReceived += (sender, e) => received = e.Bookmark;

            Assert.True(transfer.StartProcessing(bookmark));
            Assert.Same(bookmark, received);
        }

        /// <summary>
        /// Transfer details as GarleZa fills them, on a NetTcp client to the stand-in, connected beforehand so that
        /// a transfer starts without delay.
        /// </summary>
        private FileTransferDetails _Details(string id, string remote, string local)
        {
            WCFClientHelper<IDataRequest> client = _server.Client();
            Assert.True(client.Connect(), client.ErrorMessage);
            return new FileTransferDetails { Connection = new ConnectionInformation { Client = client }, ID = id, RemoteFilename = remote, LocalFilename = local };
        }

        private static string _WriteFile(string folder, string name, int size)
        {
            byte[] content = new byte[size];
            new Random(size).NextBytes(content);
            File.WriteAllBytes(Path.Combine(folder, name), content);
            return Path.Combine(folder, name);
        }

        private static ManualResetEvent _Completed(ITransfer transfer, Action<TransferCompleteEventArgs> on_complete)
        {
            ManualResetEvent completed = new ManualResetEvent(false);
            transfer.TransferComplete += (sender, e) => { on_complete(e); completed.Set(); };
            return completed;
        }

        /// <summary>
        /// Three seconds ahead: a manager that ignored the time would start it at its first tick (1.5 s) and the first
        /// chunk would arrive before the time even on a slow run.
        /// </summary>
        [Fact]
        public void AScheduledDownloadStartsAtItsTimeAndLeavesTheServersFile()
        {
            string remote = _WriteFile(_server.Files, "scheduled.mp4", 300000);
            string local = Path.Combine(TestStorage.Root, "scheduled.mp4");
            FileDownload download = new FileDownload();
            DateTime? first_progress = null;
            TransferCompleteEventArgs result = null;
            download.TransferProgress += (sender, e) => first_progress = first_progress ?? DateTime.Now;
            ManualResetEvent completed = _Completed(download, e => result = e);
            download.Start(_Details("scheduled", remote, local), 128000, false);
            FileTransferManager manager = new FileTransferManager();
            DateTime start_time = DateTime.Now.AddSeconds(3);
            manager.Add(download, start_time);

            while (DateTime.Now < start_time)
            {
                Assert.False(File.Exists(local), "the download started before its time");
                Thread.Sleep(100);
            }
            Assert.True(completed.WaitOne(60000), "the download ends");
            GC.KeepAlive(manager);
            Assert.True(result.Success, result.ErrorMessage);
            Assert.True(first_progress >= start_time, "first progress at " + first_progress?.ToString("HH:mm:ss.fff") + ", due " + start_time.ToString("HH:mm:ss.fff"));
            Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(local));
        }

        [Fact]
        public void AnUploadedBinArrivesWithTheSameBytesAndIsStarted()
        {
            string local = _WriteFile(TestStorage.Root, "update.bin", 200000);
            string remote = Path.Combine(_server.Files, "update.bin");
            FileTransferManager manager = new FileTransferManager();
            FileUpload upload = new FileUpload();
            TransferCompleteEventArgs result = null;
            ManualResetEvent completed = _Completed(upload, e => result = e);
            upload.Start(_Details("update", remote, local), false, true);
            manager.Add(upload, DateTime.Now);

            Assert.True(completed.WaitOne(60000), "the upload ends");
            GC.KeepAlive(manager);
            Assert.True(result.Success, result.ErrorMessage);
            Assert.True(result.Execute);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(remote));
            Assert.True(upload.ExecuteFile(string.Empty));
        }

        [Fact]
        public void ACancelledScheduledDownloadIsNoLongerTransferringAndWritesNoFile()
        {
            string remote = _WriteFile(_server.Files, "clip.mp4", 3000);
            FileTransferManager manager = new FileTransferManager();
            DateTime start_time = DateTime.Now.AddSeconds(2);
            FileDownload cancelled = new FileDownload();
            cancelled.Start(_Details("cancelled", remote, Path.Combine(TestStorage.Root, "cancelled.mp4")), 128000, false);
            manager.Add(cancelled, start_time);
            // Queued behind it at the same time: once this one ends, the manager has had its turn at the first.
            FileDownload kept = new FileDownload();
            ManualResetEvent kept_done = _Completed(kept, e => { });
            kept.Start(_Details("kept", remote, Path.Combine(TestStorage.Root, "kept.mp4")), 128000, false);
            manager.Add(kept, start_time);
            Assert.True(manager.IsTransferring("cancelled"));

            manager.Cancel("cancelled");

            Assert.False(manager.IsTransferring("cancelled"));
            Assert.True(kept_done.WaitOne(TimeSpan.FromSeconds(60)), "the kept download did not end");
            GC.KeepAlive(manager);
            Assert.True(File.Exists(Path.Combine(TestStorage.Root, "kept.mp4")));
            Assert.False(File.Exists(Path.Combine(TestStorage.Root, "cancelled.mp4")));
        }

        /// <summary>
        /// A V2 bookmark created "later" from CysaDex's create dialog is exported on the stand-in at that time, then
        /// downloaded as GarleZa's V2 steps do once the export is neither scheduled nor busy. The host attaches the
        /// bookmark handlers where WPF exists, so the test attaches them; a VideoBookmark does not cross WCF under
        /// Mono, so it is added on the server's side and the rest goes through the client.
        /// </summary>
        [Fact]
        public void AClipCreatedLaterOnTheServerIsDownloadedOnceItsExportEnds()
        {
            new WindowsHandlers(_server.Host);
            DateTime clip_time = NVRServerFixture.CLIP_TIME.AddDays(1);
            _server.WriteClip(clip_time);
            VideoBookmark bookmark = (VideoBookmark)FormatterServices.GetUninitializedObject(typeof(VideoBookmark));
            bookmark.Properties = new BasicPropertyBag();
            bookmark.ImageLayoutData = new byte[0];
            bookmark.ID = Guid.NewGuid().ToString();
            bookmark.StartDate = clip_time;
            bookmark.EndDate = clip_time.AddSeconds(1);
            bookmark.CameraID = NVRServerFixture.CLIP_CAMERA;
            bookmark.OutputFilename = "later.mp4";
            bookmark.SetHandlerType(new FastVideoClipBookmarkHandler().Adorner);
            _server.Host.Request.AddV2Bookmark(bookmark);
            WCFClientHelper<IDataRequest> client = _server.Client();
            DateTime create_time = DateTime.Now.AddSeconds(2);
            BasicPropertyBag dialog = new BasicPropertyBag();
            dialog.Set(new Constants().BOOKMARKING.CREATE_DELAY, create_time);

            Assert.True(client.CallProcedure(s => s.UpdateV2BookmarkProperties(bookmark.ID, dialog)).IsSuccess);
            Assert.Equal(new FastVideoClipBookmarkHandler().Adorner.HandlerType, bookmark.GetHandlerType());
            Assert.True(client.CallProcedure(s => s.StartV2Bookmark(bookmark.ID)).IsSuccess);
            BookmarkProgress export = client.CallProcedure(s => s.GetV2BookmarkProgress(bookmark.ID)).ResultData;
            Assert.True(export.IsScheduled && !export.IsBusy);
            for (DateTime give_up = DateTime.Now.AddSeconds(60); (export.IsScheduled || export.IsBusy) && DateTime.Now < give_up; Thread.Sleep(100))
                export = client.CallProcedure(s => s.GetV2BookmarkProgress(bookmark.ID)).ResultData;
            Assert.True(export.IsCompleted, export.StatusMessage);

            string remote = client.CallProcedure(s => s.GetBookmarkFilenameOnDisk(bookmark.ID)).ResultData;
            Assert.True(File.GetLastWriteTime(remote) >= create_time, "the clip was written before its create time");
            string local = Path.Combine(TestStorage.Root, "later.mp4");
            FileDownload download = new FileDownload();
            TransferCompleteEventArgs result = null;
            ManualResetEvent completed = _Completed(download, e => result = e);
            download.Start(_Details(bookmark.ID, remote, local), 128000, false);
            FileTransferManager manager = new FileTransferManager();
            manager.Add(download, DateTime.Now);

            Assert.True(completed.WaitOne(60000), "the download ends");
            GC.KeepAlive(manager);
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(File.ReadAllBytes(remote), File.ReadAllBytes(local));
        }
    }
}
