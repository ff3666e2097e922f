/*
 * Holds a serializable snapshot of one bookmark job's state: an identifier, a status text, an
 * integer progress value, three state flags, current and previous hash strings, and a flag for
 * exported data. Each property is a plain getter and setter over its backing field with no
 * validation. The class therefore enforces no relation among the flags, and nothing stops IsBusy
 * and IsCompleted from both being true.
 */
namespace ValriRen.NVR.Networking
{

    [System.Runtime.Serialization.DataContract]
    public class BookmarkProgress
    {
        private string _ID = string.Empty;
        private string _StatusMessage = string.Empty;
        private int _Progress = 0;
        private bool _IsScheduled = false;
        private bool _IsBusy = false;
        private bool _IsCompleted = false;
        private string _BookmarkHash = string.Empty;
        private string _PreviousBookmarkHash = string.Empty;
        private bool _ExportedDataExists = false;

        /// <summary>
        /// The constructor reassigns the values the field initializers already gave and leaves the
        /// two hash fields at their initial empty string. DataContractSerializer builds objects
        /// without running constructors or field initializers, so a deserialized instance that
        /// lacks a member holds null, false or 0 for it instead.
        /// </summary>
        public BookmarkProgress()
        {
            _ID = string.Empty;
            _StatusMessage = string.Empty;
            _Progress = 0;
            _IsScheduled = false;
            _IsBusy = false;
            _IsCompleted = false;
            _ExportedDataExists = false;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ID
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

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StatusMessage
        {
            get
            {
                return _StatusMessage;
            }
            set
            {
                _StatusMessage = value;
            }
        }

        /// <summary>
        /// Any int is accepted, including negatives or values above 100; no range is checked here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsScheduled
        {
            get
            {
                return _IsScheduled;
            }
            set
            {
                _IsScheduled = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                _IsBusy = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsCompleted
        {
            get
            {
                return _IsCompleted;
            }
            set
            {
                _IsCompleted = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BookmarkHash
        {
            get { return _BookmarkHash; }
            set { _BookmarkHash = value; }
        }

        /// <summary>
        /// Stores only what a caller assigns; setting BookmarkHash does not copy its old value
        /// here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PreviousBookmarkHash
        {
            get { return _PreviousBookmarkHash; }
            set { _PreviousBookmarkHash = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ExportedDataExists
        {
            get { return _ExportedDataExists; }
            set { _ExportedDataExists = value; }
        }
    }

}
