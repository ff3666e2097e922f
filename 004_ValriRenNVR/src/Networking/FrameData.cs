/*
 * Carries one frame as a list of byte buffers with a packet number, width, height, a video-loss
 * flag and metadata text, plus two helpers that test for and create an empty payload.
 * SetDataToZerolength produces exactly the shape that IsDataNullorZeroLength reports as empty.
 */
using System.Collections.Generic;

namespace ValriRen.NVR.Networking
{
    /// <summary>
    /// A container for frame data, including images and metadata.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FrameData
    {
        private int _PacketID  = 0;
        /// <summary>
        /// The constructor replaces this null with an empty list, so null appears only when a
        /// caller assigns it or an instance is built without the constructor.
        /// </summary>
        private System.Collections.Generic.List<byte[]> _Data = null;
        private bool _VideoLoss = false;
        private int _Width = 0;
        private int _Height = 0;
        private string _MetaData = string.Empty;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PacketID
        {
            get
            {
                return _PacketID;
            }
            set
            {
                _PacketID = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<byte[]> Data
        {
            get
            {
                return _Data;
            }
            set
            {
                _Data = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool VideoLoss
        {
            get
            {
                return _VideoLoss;
            }
            set
            {
                _VideoLoss = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                _Width = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                _Height = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string MetaData
        {
            get
            {
                return _MetaData;
            }
            set
            {
                _MetaData = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the FrameData class.
        /// </summary>
        public FrameData()
        {
            _Data = new System.Collections.Generic.List<byte[]>();
            _VideoLoss = false;
            _MetaData = string.Empty;
        }

        /// <summary>
        /// Returns true when the list is null, holds no buffers, or its first buffer has length 0.
        /// Only the first buffer is examined, so a list holding an empty buffer followed by a
        /// 100-byte one still counts as empty. The short-circuit order keeps Data[0] from being
        /// read on a null or empty list.
        /// </summary>
        public bool IsDataNullorZeroLength()
        {
            return !(Data != null && Data.Count != 0) || Data[0].Length == 0;
        }

        /// <summary>
        /// Assigns a new list rather than clearing the old one, so any other holder of the previous
        /// list keeps its buffers.
        /// </summary>
        public void SetDataToZerolength()
        {
            Data = new List<byte[]>();
            Data.Add(new byte[0]);
        }
    }
}
