/*
 * Describes one camera entry as a serializable record of a numeric identifier, a camera number, a
 * name, and hidden and active flags, each a plain getter and setter over its backing field.
 */
namespace ValriRen.NVR.Networking
{
    [System.Runtime.Serialization.DataContract]
    public class SearchDeviceInformation
    {
        /// <summary>
        /// ID and CameraNumber default to -1, so a value of 0 stays distinguishable from one never
        /// assigned; the constructor repeats these initial values.
        /// </summary>
        private int _ID = -1;
        private int _CameraNumber = -1;
        private string _CameraName = string.Empty;
        /// <summary>
        /// Both flags start false, so a new entry reads as neither hidden nor active until set.
        /// </summary>
        private bool _Hidden = false;
        private bool _Active = false;

        /// <summary>
        /// Initializes a new instance of the SearchDeviceInformation class.
        /// </summary>
        public SearchDeviceInformation()
        {
            _ID = -1;
            _Active = false;
            _Hidden = false;
            _CameraName = string.Empty;
            _CameraNumber = -1;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                _Active = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Hidden
        {
            get
            {
                return _Hidden;
            }
            set
            {
                _Hidden = value;
            }
        }

        /// <summary>
        /// The setter accepts null; only the initial value is the empty string.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CameraName
        {
            get
            {
                return _CameraName;
            }
            set
            {
                _CameraName = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CameraNumber
        {
            get
            {
                return _CameraNumber;
            }
            set
            {
                _CameraNumber = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }
    }
}
