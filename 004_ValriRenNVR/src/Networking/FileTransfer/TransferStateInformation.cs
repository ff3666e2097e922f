/*
 * Carries the connection, the file details, an Execute flag and a buffer size for one transfer; a
 * new instance starts with Execute false and BufferSize 0.
 */
using System.Net.Sockets;

namespace ValriRen.NVR.Networking.FileTransfer
{
    public class TransferStateInformation
    {
        public ConnectionInformation Connection { get; set; }
        public FileTransferDetails FileDetail { get; set; }
        public bool Execute { get; set; }

        public int BufferSize { get; set; }

        public TransferStateInformation()
        {
            Execute = false;
            BufferSize = 0;
        }
    }
}
