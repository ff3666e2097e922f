using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using GarleZa;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Tests.Core;
using ValriRen.Tests.WCF;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.TransferManager
{
    public class TransferManagerTests
    {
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

        [Fact]
        public void ACancelledScheduledDownloadIsNoLongerTransferringAndWritesNoFile()
        {
            int port = WCFHelperTests.FreePort();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "clip.mp4"), Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray());
            WCFServerHelper<DataRequest> server = new WCFServerHelper<DataRequest> { ServiceType = WCFServiceType.NetTcp, Port = port, ServiceName = "FRAMEGRAB" };
            Assert.True(server.Start(DataRequestTests._FileServer(new BinaryFileTransfer()), typeof(IDataRequest)), server.ErrorMessage);
            WCFClientHelper<IDataRequest> client = new WCFClientHelper<IDataRequest> { ServiceType = WCFServiceType.NetTcp, IPAddress = "127.0.0.1", Port = port, ServiceName = "FRAMEGRAB" };
            FileTransferManager manager = new FileTransferManager();
            try
            {
                Assert.True(client.Connect(), client.ErrorMessage);
                DateTime start_time = DateTime.Now.AddSeconds(2);
                FileDownload cancelled = new FileDownload();
                cancelled.Start(new FileTransferDetails { Connection = new ConnectionInformation { Client = client }, ID = "cancelled", RemoteFilename = Path.Combine(folder, "clip.mp4"), LocalFilename = Path.Combine(folder, "cancelled.mp4") }, 128000, false);
                manager.Add(cancelled, start_time);
                // Queued behind it at the same time: once this one ends, the manager has had its turn at the first.
                FileDownload kept = new FileDownload();
                ManualResetEvent kept_done = new ManualResetEvent(false);
                kept.TransferComplete += (sender, e) => kept_done.Set();
                kept.Start(new FileTransferDetails { Connection = new ConnectionInformation { Client = client }, ID = "kept", RemoteFilename = Path.Combine(folder, "clip.mp4"), LocalFilename = Path.Combine(folder, "kept.mp4") }, 128000, false);
                manager.Add(kept, start_time);
                Assert.True(manager.IsTransferring("cancelled"));

                manager.Cancel("cancelled");

                Assert.False(manager.IsTransferring("cancelled"));
                Assert.True(kept_done.WaitOne(TimeSpan.FromSeconds(60)), "the kept download did not end");
                Assert.True(File.Exists(Path.Combine(folder, "kept.mp4")));
                Assert.False(File.Exists(Path.Combine(folder, "cancelled.mp4")));
            }
            finally
            {
                manager.CancelAll();
                client.Close();
                server.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
