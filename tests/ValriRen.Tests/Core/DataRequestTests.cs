/*
 * Runs a real download and then an upload over a NetTcp WCF service on a free local port. The
 * service is a DataRequest whose file events are all served by one BinaryFileTransfer, and the
 * FileDownload and FileUpload clients reach it through a connected WCFClientHelper carried in
 * ConnectionInformation. _Run blocks until a transfer raises TransferComplete, so bytes are
 * compared only after each transfer reports its end. The downloaded copy is the source of the
 * upload, so both directions must reproduce the same 5000 bytes. All files live in a random temp
 * folder that is deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.Utilities;
using ValriRen.Tests.WCF;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.Core
{
    public class DataRequestTests
    {
        /// <summary>
        /// The NVR server's file events served from one BinaryFileTransfer, as the server wires them.
        /// </summary>
        private static DataRequest _FileServer(BinaryFileTransfer files)
        {
            // Every file event is handled by the same BinaryFileTransfer instance, so whatever it
            // keeps between a first call, its next chunks and the close is shared across all of
            // them.
            DataRequest service = new DataRequest();
            service.ReadFileFirstEvent += files.ReadFirst;
            service.ReadFileNextByChunkEvent += files.ReadNext;
            service.SetFileTransferBufferSizeEvent += files.SetFileTransferBufferSize;
            service.IsReadCompleteEvent += files.IsReadComplete;
            service.GetReadLengthEvent += files.GetReadLength;
            service.CloseReadEvent += files.CloseRead;
            service.WriteFileFirstEvent += files.WriteFirst;
            service.WriteFileNextEvent += files.WriteNext;
            service.IsWriteCompleteEvent += files.IsWriteComplete;
            service.GetWriteLengthEvent += files.GetWriteLength;
            service.CloseWriteEvent += files.CloseWrite;
            return service;
        }

        private static TransferCompleteEventArgs _Run(ITransfer transfer, Action start)
        {
            TransferCompleteEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // Subscribing before start() is needed; a transfer that ended before the handler was
            // attached would never signal done.
            transfer.TransferComplete += (sender, e) => { completed = e; done.Set(); };
            start();
            // After 60 seconds without TransferComplete the test fails here instead of returning a
            // null result.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "the transfer did not end");
            return completed;
        }

        [Fact]
        public void ADownloadAndAnUploadOverNetTcpGiveTheSameBytes()
        {
            int port = WCFHelperTests.FreePort();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Each byte is i * 13 cut to 8 bits, e.g. i = 20 gives 260, stored as 4; since 13 and
            // 256 share no factor, the pattern repeats every 256 bytes.
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)(i * 13)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "remote.bin"), content);
            // Server and client must agree on service type, port and the "FRAMEGRAB" service name,
            // or Connect cannot reach the endpoint.
            WCFServerHelper<DataRequest> server = new WCFServerHelper<DataRequest> { ServiceType = WCFServiceType.NetTcp, Port = port, ServiceName = "FRAMEGRAB" };
            Assert.True(server.Start(_FileServer(new BinaryFileTransfer()), typeof(IDataRequest)), server.ErrorMessage);
            WCFClientHelper<IDataRequest> client = new WCFClientHelper<IDataRequest> { ServiceType = WCFServiceType.NetTcp, IPAddress = "127.0.0.1", Port = port, ServiceName = "FRAMEGRAB" };
            ConnectionInformation connection = new ConnectionInformation { Host = "127.0.0.1", Port = port, Client = client };
            try
            {
                Assert.True(client.Connect(), client.ErrorMessage);
                FileDownload download = new FileDownload();
                FileTransferDetails down = new FileTransferDetails { Connection = connection, ID = "down1", RemoteFilename = Path.Combine(folder, "remote.bin"), LocalFilename = Path.Combine(folder, "local.bin") };
                TransferCompleteEventArgs downloaded = _Run(download, () => download.Start(down, 2000, true));
                Assert.True(downloaded.Success, downloaded.ErrorMessage);
                Assert.Equal(content, File.ReadAllBytes(down.LocalFilename));

                FileUpload upload = new FileUpload();
                // The upload's source is the file just downloaded, so a matching uploaded.bin
                // shows the bytes survived both directions.
                FileTransferDetails up = new FileTransferDetails { Connection = connection, ID = "up1", LocalFilename = down.LocalFilename, RemoteFilename = Path.Combine(folder, "uploaded.bin") };
                TransferCompleteEventArgs uploaded = _Run(upload, () => upload.Start(up, true, false));
                Assert.True(uploaded.Success, uploaded.ErrorMessage);
                Assert.Equal(content, File.ReadAllBytes(up.RemoteFilename));
            }
            finally
            {
                // The client is closed before the server is stopped, and the folder is removed
                // with its files even after a failed assertion.
                client.Close();
                server.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
