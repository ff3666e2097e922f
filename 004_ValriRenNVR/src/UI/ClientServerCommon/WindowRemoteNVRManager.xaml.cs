using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValriRen.WPF.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowRemoteNVRManager.xaml
    /// </summary>
    public partial class WindowRemoteNVRManager : Window
    {
        #region PROPERTIE
        /// <summary>
        /// Cameras assigments
        /// </summary>
        public List<RemoteNVRChannelAssigmentDataSource>    CameraAssigments{ set; get; }
        /// <summary>
        /// Encoder preview images
        /// </summary>
        public List<SampleImageSource> RemoteNVRSampleImages { set; get; }
        /// <summary>
        /// Encoder output resolution
        /// </summary>
        public String RemoteNVRTransmitResolution{ set; get; }
        /// <summary>
        /// RemoteNVR host IP or FQDN
        /// </summary>
        public String RemoteNVRHost{ set; get; }
        /// <summary>
        /// Shown as text only; no password is held by this dialog.
        /// </summary>
        public String RemoteNVRUser{ set; get; }
        public String RemoteNVRName { set; get; }
        #endregion
        #region FIELD
        /// <summary>
        /// Working copy shown in the list box; it holds the same items as CameraAssigments, so
        /// edits made here change the caller's objects.
        /// </summary>
        private ObservableCollection<RemoteNVRChannelAssigmentDataSource> _data = new ObservableCollection<RemoteNVRChannelAssigmentDataSource>();
        #endregion
        #region CONSTRUCTOR
        /// <summary>
        /// Constructor
        /// </summary>
        public WindowRemoteNVRManager()
        {
            InitializeComponent();
            // Setup waits for Loaded so the caller can set the public properties after
            // construction.
            this.Loaded += WindowAnalogEncoderManager_Loaded;
        }
        #endregion
        #region EVENTHANDLER
        #region SYSTEM
        /// <summary>
        /// On start up
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowAnalogEncoderManager_Loaded(object sender, RoutedEventArgs e)
        {
            //Encoder output resolution
            if (String.IsNullOrWhiteSpace(RemoteNVRTransmitResolution))
                RemoteNVRTransmitResolution="640x480";
            //Get supported resolutions
            List<String> supported_resolutions=General.GetSupportedResolutions(true);
            //Add resolutions
            foreach(String _s in supported_resolutions)
            {
                // Filled before SelectedItem is set below; selecting a string that is not in Items
                // leaves the combo with nothing selected.
                comboBoxTransmitResolution.Items.Add(_s);
            }
            //Set default to supported list
            String _default_output_res="640x480";
            // A bare number is read as a width and mapped to a supported size; anything else, such
            // as "800x600", is mapped to the closest supported size.
            int _resw=0;
            //Is a value=width
            if(int.TryParse(RemoteNVRTransmitResolution,out _resw))
            {
                //Get corresponding width=height
                _default_output_res=General.GetSupportedResolution(_resw);
            }
            //Else is width x height
            else
            {
                //Find closest match
                _default_output_res=General.GetClosestSupportedResolution(RemoteNVRTransmitResolution);
            }
            //Set to combo
            comboBoxTransmitResolution.SelectedItem=_default_output_res;
            //Create graphics helper (for creating UI elements at run-time)
            GraphicsHelper _graphics=new GraphicsHelper();
            //RemoteNVR IP address
            textBlockRemoteNVRIPAddress.Text=RemoteNVRHost;
            //RemoteNVR username
            textBlockRemoteNVRUsername.Text=RemoteNVRUser;
            //RemoteNVR name
            textBlockRemoteNVRName.Text=RemoteNVRName;
            //For each camera_assigment
            foreach(RemoteNVRChannelAssigmentDataSource _ca in CameraAssigments)
            {
                // CameraAssigments must be set before the window loads; a null list throws here.
                _data.Add(_ca);
            }
            //For each remaining camera_assigments
            for(int i=0;i<_data.Count;i++)
            {
                // Every pair of distinct channels is visited, so each channel's current camera is
                // removed from every other channel's choices and no camera can be picked twice at
                // load.
                for(int j=0;j<_data.Count;j++)
                {
                    // Items are matched by ID, so two entries with the same ID would never prune
                    // each other.
                    if(_data[i].ID!=_data[j].ID)
                    {
                        //Remove assigned camera from all combo boxes
                        _data[j].RemoveRemoteNVRCameraID(new List<int>(){_data[i].GetSelectedRemoteNVRCameraID()});
                    }
                }
            }
            //Summary list box
            listBoxChannelAssigment.DataContext=_data;
        }
        #endregion
        #region USERINTERFACE
        /// <summary>
        /// User selects an item from the combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxEncoderChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Retrive Tag data
            int _id=(int)((ComboBox)sender).Tag;
            //Referene to changed item
            RemoteNVRChannelAssigmentDataSource _changed_item=null;
            //Find data item by ID
            foreach(RemoteNVRChannelAssigmentDataSource _ca in _data)
            {
                // The combo's Tag is bound to the item's ID, which is how the changed row is
                // found.
                if(_ca.ID==_id)
                {
                    _changed_item=_ca;
                    break;
                }
            }
            // Binding is cleared while the lists change and then set again, so every row's combo
            // re-reads its trimmed list.
            if(_changed_item!=null)
            {
                //Disable binding
                listBoxChannelAssigment.DataContext=null;
                //For each combobox
                foreach(RemoteNVRChannelAssigmentDataSource _ca in _data)
                {
                    // The changed row keeps its full list; only the other rows are adjusted.
                    if(_ca.ID!=_changed_item.ID)
                    {
                        //Remove the new camera selection from the combo box
                        //Exception: is this the NO CAMERA option
                        if (_changed_item.RemoteNVRCamera.ID != _changed_item.SampleImages[0].ID)
                        {
                            // Item 0 of SampleImages is treated as the "no camera" choice; it
                            // stays in every list because any number of channels may choose it.
                            if (_ca.RemoteNVRCameras.Contains(_changed_item.RemoteNVRCamera))
                            {
                                _ca.RemoteNVRCameras.Remove(_changed_item.RemoteNVRCamera);
                            }
                        }
                        //Restore the previous selection from the remove list
                        if(_changed_item.PreviousRemoteNVRCamera!=null)
                        {
                            // The camera this row gave up is offered again to the other rows,
                            // matched by ID to avoid adding it twice.
                            if(_ca.RemoteNVRCameras.Find(ec => ec.ID==_changed_item.PreviousRemoteNVRCamera.ID)==null)
                            {
                                _ca.RemoteNVRCameras.Add(_changed_item.PreviousRemoteNVRCamera);
                            }
                        }
                    }
                }
                //Renable binding
                listBoxChannelAssigment.DataContext=_data;
            }
        }

        /// <summary>
        /// 'Accept' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            // The chosen assignments are already in the shared items and
            // RemoteNVRTransmitResolution; Cancel does not undo them.
            this.DialogResult=true;
        }
        /// <summary>
        /// 'Cancel' button pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult=false;
        }
        /// <summary>
        /// Mouse event occured on the combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Encoder output resolution is selected from combobox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxTransmitResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //If an item is selected
            if(comboBoxTransmitResolution.SelectedItem!=null)
            {
                //Convert to string
                RemoteNVRTransmitResolution=(String)comboBoxTransmitResolution.SelectedItem;
            }
        }

        #endregion
        #endregion
    }
}
