using System.Windows;
using System.Windows.Controls;
using System.IO;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.RemoteAccess;
using ValriRen.NVR.Networking.FileTransfer;

namespace WpfFrameWCFClient
{
    /// <summary>
    /// Interaction logic for WindowDownloadTester.xaml
    /// </summary>
    public partial class WindowDownloadTester : Window
    {
        /// <summary>
        /// Key and value pairs written into a bookmark's Properties to mark it as a file transfer
        /// and give its direction; only the transfer manager test reads these fields.
        /// </summary>
        private string KEY_TRANSFERTYPE = "transfer";
        private string VALUE_TRANSFERTYPE_FILE = "file"; // value used for transfertype

        private string KEY_TRANSFERDIRECTION = "transferdirection";
        private string VALUE_TRANSFERDIRECTION_UP = "upload";
        private string VALUE_TRANSFERDIRECTION_DOWN = "download";

        // Initialize Window
        public WindowDownloadTester()
        {
            InitializeComponent();
        }

        // Restart NVR Software
        private void ButtonDownload_Click(object sender, RoutedEventArgs e)
        {
            // The connection is rebuilt on every click, and the window itself is passed to the RPC
            // helper along with it.
            ConnectionInformation connection = new ConnectionInformation();
            connection.Host = "127.0.0.1";
            connection.Port = 1000;

            RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, connection);
            // The click issues a restart request over RPC; no file transfer happens in this
            // handler.
            rpc.RestartNVRSoftware();
        }

        private void file_download_TransferComplete( object state, TransferCompleteEventArgs e ) { }

        private void file_download_TransferProgress( object state, TransferProgressEventArgs e ) { }

        // Upload Test File
        private void ButtonUpload_Click(object sender, RoutedEventArgs e)
        {
            FileUpload file_upload = new FileUpload();

            FileTransferDetails details = new FileTransferDetails();
            details.Connection = new ConnectionInformation();
            details.Connection.Host = "127.0.0.1";
            details.Connection.Port = 1000;
            details.Connection.User.Username = "testuser";
            details.Connection.User.Password = "PASSWORD_PLACEHOLDER";
            details.LocalFilename = "uploadtest.mp4";
            details.RemoteFilename = "uploadtest.mp4";
            details.ID = "12345";

            // Handlers are attached before Start so that events raised once the transfer begins
            // can reach them; both handlers have empty bodies, so progress and completion show
            // nothing.
            file_upload.TransferComplete += new TransferCompletedDelegate(file_upload_TransferComplete);
            file_upload.TransferProgress += new TransferProgressDelegate(file_upload_TransferProgress);

            file_upload.Start(details, true, false);
        }

        private void file_upload_TransferProgress( object state, TransferProgressEventArgs e ) { }

        private void file_upload_TransferComplete( object state, TransferCompleteEventArgs e ) { }


        // Transfer Manager Test Files
        private void ButtonTransferMgr_Click(object sender, RoutedEventArgs e)
        {

            VideoBookmark bookmark = new VideoBookmark();
            bookmark.CameraName = "Some Long Filename.txt xxxxxxxxxxxxxxxx";
            // Tagged as an upload file transfer, with CameraName holding a file-like name rather
            // than a camera's name.
            bookmark.Properties.Set(KEY_TRANSFERTYPE, VALUE_TRANSFERTYPE_FILE);
            bookmark.Properties.Set(KEY_TRANSFERDIRECTION, VALUE_TRANSFERDIRECTION_UP);
            // One manager instance receives all three bookmarks, in the order they are built.
            BookmarkTransferManager bookmarkTransfer = new BookmarkTransferManager();
            bookmarkTransfer.SendToTransferManager(bookmark);

            bookmark = new VideoBookmark();
            bookmark.CameraName = "Some Filename.txt";
            bookmark.Properties.Set(KEY_TRANSFERTYPE, VALUE_TRANSFERTYPE_FILE);
            // Same tags as the first bookmark but with the download direction.
            bookmark.Properties.Set(KEY_TRANSFERDIRECTION, VALUE_TRANSFERDIRECTION_DOWN);
            bookmarkTransfer.SendToTransferManager(bookmark);

            // Unlike the first two, this bookmark carries no transfer type or direction, only a
            // camera number and name.
            bookmark = new VideoBookmark();
            bookmark.CameraNumber = 2;
            bookmark.CameraName = "Lobby Camera";
            bookmarkTransfer.SendToTransferManager(bookmark);
        }
    }
}
