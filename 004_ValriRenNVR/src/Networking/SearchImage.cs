/*
 * Holds one image as a serializable record: raw bytes, a timestamp, a connection number, a state
 * from ImageState, a packet number and a text form of the time. Setting Time also rewrites sTime,
 * so the two stay in step only while callers go through Time. Assigning sTime directly changes the
 * text alone.
 */
using System;

namespace ValriRen.NVR.Networking
{
    [System.Runtime.Serialization.DataContract]
    public class SearchImage
    {
        private byte[] _Data = null;
        private DateTime _Time;
        private int _ConnectionID = 0;
        private ImageState _State = ImageState.ImageData;
        /// <summary>
        /// Has no initializer and the constructor leaves it alone, so sTime is null until Time or
        /// sTime is first assigned.
        /// </summary>
        private string _sTime;
        private int _PacketID = 0;

        /// <summary>
        /// Initializes a new instance of the SearchImage class.
        /// </summary>
        public SearchImage()
        {
            _Data = new byte[0];
            _State = ImageState.ImageData;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Data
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
        public DateTime Time
        {
            get
            {
                return _Time;
            }
            set
            {
                _Time = value;
                // The pattern gives a four-digit year, then a two-digit month and day separated by
                // spaces, then 24-hour time with milliseconds; the colons follow the current
                // culture's time separator. A deserializer that sets both Time and sTime ends with
                // whichever it assigns last.
                sTime = _Time.ToString("yyyy MM dd HH:mm:ss.fff");
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ConnectionID
        {
            get
            {
                return _ConnectionID;
            }
            set
            {
                _ConnectionID = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ImageState State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string sTime
        {
            get
            {
                return _sTime;
            }
            set
            {
                _sTime = value;
            }
        }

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
    }
}
