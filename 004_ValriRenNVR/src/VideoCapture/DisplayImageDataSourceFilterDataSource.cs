/*
 * Holds the latest ImageData and raises PropertyChanged named "ImageData" on every assignment, so
 * bindings to that property refresh.
 */
using System.ComponentModel;

namespace ValriRen.NVR.VideoCapture
{    
    public class DisplayImageDataSourceFilterDataSource : INotifyPropertyChanged
    {
        private ImageData _image_data = null;        
        public ImageData ImageData
        {
            get
            {
                return _image_data;
            }
            set
            {
                _image_data = value;
                NotifyPropertyChanged("ImageData");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event field is null, so the notification is skipped rather
            // than throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
