/*
 * Holds one camera's number, permission flag and display name for data binding, raising
 * PropertyChanged on each property set so a bound view can refresh.
 */
using System.ComponentModel;

namespace CysaDex
{
    public class CameraPermissionsDisplaySource : INotifyPropertyChanged
    {
        public string CameraNumber {
            get { return _CameraNumber; }
            set {
                // The setters notify even when the new value equals the old one.
                _CameraNumber = value;
                NotifyPropertyChanged("CameraNumber");
            }
        }
        private string _CameraNumber;

        public bool Permitted {
            get { return _Permitted; }
            set {
                _Permitted = value;
                NotifyPropertyChanged("Permitted");
            }
        }

        private bool _Permitted;

        public string CameraName
        {
            get { return _CameraName; }
            set
            {
                _CameraName = value;
                NotifyPropertyChanged("CameraName");
            }
        }
        private string _CameraName;

        /// <summary>
        /// The constructor writes the backing fields directly, so no change notifications fire
        /// during construction.
        /// </summary>
        public CameraPermissionsDisplaySource(int camera_number, bool permitted, string camera_name)
        {
            _CameraNumber = camera_number.ToString();
            _Permitted = permitted;
            // A null, empty or whitespace name falls back to a generated label, so camera 3
            // becomes "Camera # 3".
            _CameraName = !string.IsNullOrWhiteSpace(camera_name) ? camera_name : "Camera # " + camera_number.ToString();
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
