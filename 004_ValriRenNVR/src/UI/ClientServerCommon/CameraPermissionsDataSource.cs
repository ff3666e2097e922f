using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Sample rows for the designer: sixteen cameras, all permitted, each with its default name.
    /// </summary>
    public class CameraPermissionsDesignTimeData : ObservableCollection<CameraPermissionsDisplaySource>
    {
        public CameraPermissionsDesignTimeData( )
        {
            // Runs for i = 1 through 16, so camera numbers start at 1, not 0.
            for( int i = 1; i < 17; i++ )
            {
                // The empty name makes each row fall back to "Camera # 1" through "Camera # 16".
                this.Add( new CameraPermissionsDisplaySource( i, true, string.Empty ) );
            }
        }
    }

    //*******************************************
    /// <summary>
    /// Class to support binding to WPF collection
    /// that displays Camera Permissions for a user
    /// Has INotifyPropertyChanged to show changes
    /// in user permissons during configuration.
    /// </summary>
    public class CameraPermissionsDisplaySource : INotifyPropertyChanged
    {
        /// <summary>
        /// Property Changed Event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private string _CameraNumber;
        /// <summary>
        /// Public property that stores the camera number.
        /// </summary>
        public string CameraNumber
        {
            get
            {
                return _CameraNumber;
            }
            set
            {
                // Raises the event on every set, even when the new value equals the old one.
                _CameraNumber = value;
                NotifyPropertyChanged( "CameraNumber" );
            }
        }
        private bool _Permitted;
        /// <summary>
        /// Public property that stores if the user is
        /// allowed to view and/or use this camera.
        /// </summary>
        public bool Permitted
        {
            get
            {
                return _Permitted;
            }
            set
            {
                _Permitted = value;
                NotifyPropertyChanged( "Permitted" );
            }
        }
        private string _CameraName;
        /// <summary>
        /// Public property that stores the name of
        /// this camera. This is for display purposes only.
        /// </summary>
        public string CameraName
        {
            get
            {
                return _CameraName;
            }
            set
            {
                _CameraName = value;
                NotifyPropertyChanged( "CameraName" );
            }
        }
        //*******************************************
        /// <summary>
        /// Constructor. Creates a new instance of this class.
        /// </summary>
        public CameraPermissionsDisplaySource( int camera_number, bool permitted, string camera_name )
        {
            // Fields are set directly, so building an item never raises PropertyChanged. The
            // number is kept as text, e.g. 7 becomes "7".
            _CameraNumber = camera_number.ToString( );
            _Permitted = permitted;
            // A null, empty or whitespace-only name falls back to the number, e.g. 3 gives "Camera
            // # 3".
            _CameraName = !string.IsNullOrWhiteSpace( camera_name ) ? camera_name : "Camera # " + camera_number.ToString( );
        }
        //*******************************************
        /// <summary>
        /// Provides notification that changes have been made to the properties.
        /// </summary>
        /// <param name="info">Name of the property that changed.</param>
        private void NotifyPropertyChanged( String info )
        {
            // The event is null while nothing is subscribed, so nothing is raised then.
            if( this.PropertyChanged != null )
            {
                this.PropertyChanged( this, new PropertyChangedEventArgs( info ) );
            }
        }
    }
}
