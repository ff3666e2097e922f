/*
 * Holds the site tallies for the summary display: counts of OK, not OK, degraded, not recording,
 * video-loss, NVR and DVR sites, each raising PropertyChanged when set. Reset zeroes all seven
 * backing fields directly, bypassing the setters and their notifications.
 */
using System.ComponentModel;

namespace SiteManager
{
    public class SitesOverview : INotifyPropertyChanged
    {
        /// <summary>
        /// Declared apart from the other backing fields, but Reset zeroes it along with them.
        /// </summary>
        private int _Ok = 0;

        public int NotOk
        {
            get
            {
                return _NotOk;
            }

            set
            {
                _NotOk = value;
                OnPropertyChanged("NotOk");
            }
        }

        public int Degraded
        {
            get
            {
                return _Degraded;
            }

            set
            {
                _Degraded = value;
                OnPropertyChanged("Degraded");
            }
        }

        public int NotRecording
        {
            get
            {
                return _NotRecording;
            }

            set
            {
                _NotRecording = value;
                OnPropertyChanged("NotRecording");
            }
        }

        public int Ok
        {
            get
            {
                return _Ok;
            }

            set
            {
                _Ok = value;
                OnPropertyChanged("Ok");
            }
        }

        public int VideoLoss
        {
            get
            {
                return _VideoLoss;
            }

            set
            {
                _VideoLoss = value;
                OnPropertyChanged("VideoLoss");
            }
        }

        public int NVRCount
        {
            get
            {
                return _NVRCount;
            }

            set
            {
                _NVRCount = value;
                OnPropertyChanged("NVRCount");
            }
        }

        public int DVRCount
        {
            get
            {
                return _DVRCount;
            }

            set
            {
                _DVRCount = value;
                OnPropertyChanged("DVRCount");
            }
        }

        private int _NotRecording = 0;
        private int _Degraded = 0;
        private int _NotOk = 0;
        private int _VideoLoss = 0;
        private int _NVRCount = 0;
        private int _DVRCount = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The event is read into a local before the null check, so a handler removed between
            // check and call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public void Reset()
        {
            _Ok = 0;
            _NotOk = 0;
            _Degraded = 0;
            _NotRecording = 0;
            _DVRCount = 0;
            _NVRCount = 0;
            _VideoLoss = 0;
        }
    }
    
}
