using System;
using System.Collections.Generic;
using System.Windows;

using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowSelectStream.xaml
    /// </summary>
    public partial class WindowSelectStream : Window
    {
        #region INTERNALCLASS
        /// <summary>
        /// Grid row wrapper that shows a stream's scheme and URL; throws on read if the stream or
        /// its parts are null.
        /// </summary>
        public class DisplayStream
        {
            #region PROPERTIE

            public DeviceMediaStream DeviceStream
            {
                get { return _devicestream; }
            }
            public String StreamType
            {
                get { return _devicestream.Scheme.ToString(); }
            }
            public String URL
            {
                get { return _devicestream.MediaStream.ToString(); }
            }
            #endregion
            #region FIELD
            private DeviceMediaStream _devicestream = null;
            #endregion
            #region CONSTRUCTOR
            /// <summary>
            /// Constructor
            /// </summary>
            public DisplayStream(DeviceMediaStream devicestream)
            {
                _devicestream=devicestream;
            }
            #endregion

        }
        #endregion

        #region PROPERTIE
        /// <summary>
        /// Provide interface to device discovery
        /// </summary>
        public IDiscoveryUIHelper DeviceDisoveryUIHelper { set; get; }
        /// <summary>
        /// Device to search for streams
        /// </summary>
        public CaptureDevice Device { set; get; }
        /// <summary>
        /// Discover streams
        /// </summary>
        public Boolean DoStreamDiscovery { set; get; }
        #endregion
        #region FIELD
        /// <summary>
        /// Holds the discovered streams
        /// </summary>
        private List<DisplayStream> _display_streams = new List<DisplayStream>();
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public WindowSelectStream()
        {
            InitializeComponent();
            // On by default; set false before showing to list Device's existing streams without
            // searching.
            DoStreamDiscovery=true;
            this.Loaded+=WindowSelectStream_Loaded;
        }
        #endregion
        #region EVENTHANDLER
        #region SYSTEM
        /// <summary>
        /// On start up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowSelectStream_Loaded(object sender, RoutedEventArgs e)
        {
            //Start stream discovery
            _StartDiscovery();
        }
        /// <summary>
        /// Search for streams
        /// </summary>
        private void _StartDiscovery()
        {
            // Streams are rebuilt on every call, so the grid never shows stale entries.
            CaptureDevice _selected_device=null;

            //Clear previous streams
            _display_streams.Clear();
            
            //If we need to search for streams...
            if(DoStreamDiscovery)
            {
                //Clear previous discovered streams
                Device.MediaStreams.Clear();
                //Ask device discovery to find the device streams
                _selected_device=DeviceDisoveryUIHelper.GetDeviceSteams(Device,true,this);
            }
            //...else, use the device as given
            else
            {
                // Device must be set before load; a null Device throws when searching and closes
                // with false when not.
                _selected_device=Device;
            }

            //If successful
            if(_selected_device!=null)
            {
                //Referene selected device
                Device=_selected_device;

                //Get discovered streams
                foreach(DeviceMediaStream _sms in Device.MediaStreams)
                {
                    // The grid is set to null first so re-binding the same list object refreshes
                    // the rows.
                    _display_streams.Add(new DisplayStream(_sms));
                }
                //Wipe binding
                DataGridDevices.DataContext=null;
                //Set binding
                DataGridDevices.DataContext=_display_streams;
            }
            //...else, stream discovery failed (close down)
            else
            {
                //Tell the host that we failed
                this.DialogResult=false;
            }
        }
        #endregion
        #region USERINTERFACE
        /// <summary>
        /// 'Select' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            //Is item selected
            if(DataGridDevices.SelectedItem!=null)
            {
                //Data
                DisplayStream _result=(DisplayStream)DataGridDevices.SelectedItem;
                //Update device
                Device.SelectedMediaStreamID=_result.DeviceStream.ID;
                //Tell host we are OK
                this.DialogResult=true;
            }
        }
        /// <summary>
        /// 'Cancel' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            //Tell host we cancelled
            this.DialogResult=false;
        }
        #endregion
        #endregion
    }
}
