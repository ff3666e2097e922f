/*
 * A WPF dialog for picking a camera stream URL from a manufacturer URL database and turning it
 * into a CaptureDevice. Loaded pulls the database from DeviceDiscoveryUIHelper and fills the
 * manufacturer list. Manufacturer changes, login changes and model text all funnel into
 * textBoxModel_TextChanged, which refilters the grid. Before filtering, _UpdateDevices pushes the
 * current IP and credentials into every device whenever they changed. Select fills in any width,
 * height or channel placeholders, checks that the result parses as a Uri, and closes with
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.DeviceDiscovery;
using static ValriRen.NVR.DeviceDiscovery.ManufacturerDeviceURLDatabase;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowManualStreamSetup.xaml
    /// </summary>
    public partial class WindowManualStreamSetup : Window
    {
        #region Public Properties

        /// <summary>
        /// Setting this before the window loads prefills the IP text box in the Loaded handler.
        /// </summary>
        public string IPAddress { get { return _ipaddress; } set { _ipaddress = value; } }
        /// <summary>
        /// Username and Password read and write the pending credentials, so preset values make
        /// Loaded tick the login check box.
        /// </summary>
        public string Username { get { return _user_new; } set { _user_new = value; } }
        public string Password { get { return _pass_new; } set { _pass_new = value; } }

        public string SelectedURL 
        {
            get;
            private set;
        }

        public CaptureDevice Device
        {
            get;
            set;
        }

        public IDiscoveryUIHelper DeviceDiscoveryUIHelper
        {
            get;
            set;
        }

        #endregion

        #region Private Members

        private ObservableCollection<string> _data = new ObservableCollection<string>();
        private ObservableCollection<ManufacturerDevice> _mandata = new ObservableCollection<ManufacturerDevice>();

        /// <summary>
        /// Stays null until Loaded runs, so DeviceDiscoveryUIHelper must be assigned before the
        /// window is shown.
        /// </summary>
        private List<ManufacturerDevice> _devices = null;

        // initial
        private string _ipaddress = string.Empty;
        /// <summary>
        /// _ipaddress, _user and _pass hold the values last pushed into the device URLs;
        /// _HasChanged compares against them.
        /// </summary>
        private string _user = string.Empty;
        private string _pass = string.Empty;

        // new
        private string _user_new = string.Empty;
        private string _pass_new = string.Empty;

        #endregion

        public WindowManualStreamSetup()
        {
            InitializeComponent();
            Loaded += WindowManualStreamSetup_Loaded;
            comboManufacturer.SelectionChanged += comboManufacturer_SelectionChanged;
        }

        /// <summary>
        /// Detects a change and also records the new values as applied, so a second call with
        /// nothing new returns false.
        /// </summary>
        private bool _HasChanged()
        {
            bool hasChanged = false;
            if (textBoxIPAddress.Text != _ipaddress ||
                _user != _user_new ||
                _pass != _pass_new)
            {
                hasChanged = true;
                _ipaddress = textBoxIPAddress.Text;
                _user = _user_new;
                _pass = _pass_new;
            }

            return hasChanged;
        }

        private void comboManufacturer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _ipaddress = string.Empty;
            textBoxModel_TextChanged(null, null);
        }

        private void WindowManualStreamSetup_Loaded(object sender, RoutedEventArgs e)
        {
            // check box if the use login is saved
            if (!string.IsNullOrWhiteSpace(_user_new) ||
                !string.IsNullOrWhiteSpace(_pass_new))
                checkBoxUseLogin.IsChecked = true;

            // fill in devices
            _devices = DeviceDiscoveryUIHelper.GetManufacturerURLDatabase();

            // fill in manufacturers
            var manufacturers = (from m in _devices
                                 select m.Manufacturer).Distinct().ToList();

            _data = new ObservableCollection<string>(manufacturers);
            comboManufacturer.DataContext = _data;

            // fill in ip address
            if (!string.IsNullOrWhiteSpace(_ipaddress))
                textBoxIPAddress.Text = _ipaddress;
        }

        /// <summary>
        /// Also called directly with null arguments to refilter. With no manufacturer and no model
        /// text, the grid is emptied. Model matching is a case-insensitive substring test on
        /// Version.
        /// </summary>
        private void textBoxModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            string selection = (string)comboManufacturer.SelectedItem;

            List<ManufacturerDevice> devices = new List<ManufacturerDevice>();

            if (string.IsNullOrWhiteSpace(selection))
            {
                // show all devices based on textboxModel
                if (!string.IsNullOrWhiteSpace(textBoxModel.Text))
                {
                    // show all devices based on text box model
                    _UpdateDevices();

                    devices = (_devices.FindAll(m => m.Version.ToLower().Contains(textBoxModel.Text.ToLower()))).ToList();
                }
            }
            else
            {
                _UpdateDevices();

                // see if there is a model number
                if (!string.IsNullOrWhiteSpace(textBoxModel.Text))
                    devices = (_devices.FindAll(m => m.Manufacturer == selection && m.Version.ToLower().Contains(textBoxModel.Text.ToLower()))).ToList();
                else
                    devices = (_devices.FindAll(m => m.Manufacturer == selection)).ToList();
            }

            _mandata = new ObservableCollection<ManufacturerDevice>(devices);
            DataGridDevices.DataContext = _mandata;
        }

        /// <summary>
        /// ToList forces the lazy Select to run, so UpdateConnectionInfo is applied to every device
        /// before the list is replaced.
        /// </summary>
        private void _UpdateDevices()
        {
            if (_HasChanged())
            {
                // get the updated url of devices
                _devices = _devices.Select(d =>
                {
                    d.UpdateConnectionInfo(_ipaddress, _user, _pass);
                    return d;
                }).ToList();

            }
        }

        private void buttonUseLogin_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is seeded with the last applied credentials rather than the pending ones.
            WindowUserPass wup = new WindowUserPass();
            wup.Title = string.IsNullOrWhiteSpace(_ipaddress) ? "Manual Setup" : _ipaddress;
            wup.User = _user; // used for original password
            wup.Pass = _pass;
            wup.PreviousUserPass = DeviceDiscoveryUIHelper.GetPreviousONVIFUserPass();
            wup.Owner = this;
            wup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (wup.ShowDialog().Value)
            {
                if (wup.IsNewUserInfo)
                {
                    // The helper's saved credential list is written back only when the dialog
                    // reports new user info.
                    DeviceDiscoveryUIHelper.SetPreviousONVIFUserPass(wup.PreviousUserPass);
                }

                _user_new = wup.User;
                _pass_new = wup.Pass;

                // Refilter so the grid's URLs pick up the new credentials.
                textBoxModel_TextChanged(null, null);
            }
        }

        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridDevices.SelectedItem != null)
            {
                ManufacturerDevice md = (ManufacturerDevice)DataGridDevices.SelectedItem;
                // Starts from the device's full URL; placeholder tags are replaced below if
                // present.
                SelectedURL = md.URLFull;

                // additional options
                bool success = true;
                if (md.ContainsAdditionalTag())
                {
                    // show dialog
                    WindowManualStreamAdditional wsa = new WindowManualStreamAdditional();
                    wsa.Owner = this;
                    // A non-empty value marks that the URL has this tag; after OK the dialog's
                    // entered values replace the tags.
                    wsa.WIDTH = md.ContainsWidthTag() ? "true" : string.Empty;
                    wsa.HEIGHT = md.ContainsHeightTag() ? "true" : string.Empty;
                    wsa.CHANNEL = md.ContainsChannelTag() ? "true" : string.Empty;
                    wsa.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if (wsa.ShowDialog().Value)
                    {
                        // update selected url
                        SelectedURL = SelectedURL
                            .Replace(md.TagWidth, wsa.WIDTH)
                            .Replace(md.TagHeight, wsa.HEIGHT)
                            .Replace(md.TagChannel, wsa.CHANNEL);
                    }
                    else
                        success = false;
                }

                if (success)
                {
                    // check uri
                    try
                    {
                        // The Uri constructor throws on a malformed or relative string, which is
                        // reported as an invalid address.
                        Uri u = new Uri(SelectedURL);
                    }
                    catch (Exception) { success = false; }

                    if (success)
                    {
                        // create the stream object
                        Device = new CaptureDevice();
                        DeviceMediaStream ds = CaptureDevice.CreateMediaStream(SelectedURL);
                        Device.MediaStreams.Add(ds);
                        Device.SelectedMediaStreamID = ds.ID;

                        DialogResult = true;
                    }
                    else
                        MessageBox.Show("Invalid IP/Host Address", "Error", MessageBoxButton.OK);
                }
            }
            else
            {
                MessageBox.Show("Please Select A URL", "Error", MessageBoxButton.OK);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void DataGridDevices_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the enclosing scroll viewer from jumping to a cell
            // when it gains focus.
            e.Handled = true;
        }

        private void checkBoxUseLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box drops any pending credentials, so the URLs are built without a
            // login until new ones are entered.
            _user_new = string.Empty;
            _pass_new = string.Empty;
        }
    }
}
