/*
 * Defines two serializable result records for reading file content. FindNextInformation carries a
 * byte payload with a success flag and error text. FindFirstInformation inherits those three
 * members and adds a file size, a chunk count and a string identifier. Because the base class is
 * also a data contract, a serialized FindFirstInformation includes the base members as well as its
 * own.
 */
namespace ValriRen.NVR.Networking
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class FindFirstInformation : FindNextInformation
    {
        /// <summary>
        /// FileSize is a long, so sizes past the int range of about 2 GB fit, while Chunks stays an
        /// int.
        /// </summary>
        private long _FileSize = 0;
        private int _Chunks = 0;
        private string _FindID = string.Empty;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize
        {
            get
            {
                return _FileSize;
            }
            set
            {
                _FileSize = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Chunks
        {
            get
            {
                return _Chunks;
            }
            set
            {
                _Chunks = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FindID
        {
            get
            {
                return _FindID;
            }
            set
            {
                _FindID = value;
            }
        }
    }

    [System.Runtime.Serialization.DataContractAttribute()]
    public class FindNextInformation
    {
        /// <summary>
        /// Starts as an empty array rather than null, so FileData.Length on a new instance is 0
        /// instead of throwing, until a caller assigns null.
        /// </summary>
        private byte[] _FileData = new byte[0];
        private bool _Success = false;
        private string _ErrorMessage = string.Empty;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] FileData
        {
            get
            {
                return _FileData;
            }
            set
            {
                _FileData = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Success
        {
            get
            {
                return _Success;
            }
            set
            {
                _Success = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }
    }
}
