/*
 * Lets the user assign each camera to a channel of an analog encoder and edit the encoder's login.
 * The caller must set EncoderDescription, CameraAssigments, Username and Password before the
 * window loads, because the Loaded handler reads all four. The assignment objects are copied by
 * reference into _data, so channel choices made here change the caller's objects directly. Each
 * combo box change takes the newly picked channel out of every other camera's list and gives back
 * the channel that was freed. Accept copies the edited credentials back into Username and
 * Password.
 */
using static ValriRen.NVR.DeviceDiscovery.AnalogEncoder;
using ValriRen.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowAnalogEncoderManager.xaml
    /// </summary>
    public partial class WindowAnalogEncoderManager : Window
    {


        public List<ChannelAssigmentDataSource> CameraAssigments { get; set; }

        public ValriRen.NVR.DeviceDiscovery.AnalogEncoder.EncoderTemplate EncoderDescription { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Same objects as CameraAssigments, held in an observable collection that the list box
        /// binds to.
        /// </summary>
        ObservableCollection<ChannelAssigmentDataSource> _data = new ObservableCollection<ChannelAssigmentDataSource>();

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowAnalogEncoderManager()
        {
            InitializeComponent();

            this.Loaded += WindowAnalogEncoderManager_Loaded;

        }





        private void WindowAnalogEncoderManager_Loaded(object sender, RoutedEventArgs e)
        {



            textBlockEncoderIPAddress.Text = this.EncoderDescription.IPAddress;
            textBlockEncoderMACAddress.Text = this.EncoderDescription.MACAddress;
            textBlockEncoderName.Text = this.EncoderDescription.Name;

            textboxUsername.Text = this.Username;
            textboxPassword.Text = this.Password;


            // CameraAssigments must not be null here, or the foreach throws.
            foreach (ChannelAssigmentDataSource o in CameraAssigments)
            {
                _data.Add(o);
            }


            // Every pair of distinct items is visited: each item's currently selected channel is
            // removed from the choices of all other items. With cameras A on 1 and B on 2, A loses
            // 2 and B loses 1, so no two cameras start able to pick the same channel.
            for (int i = 0; i < _data.Count; i++)
            {
                for (int j = 0; j < _data.Count; j++)
                {
                    if (_data[i].ID != _data[j].ID)
                        _data[j].RemmoveEncoderChannels(new List<int>() { _data[i].GetSelectedEncoderChannel() });
                }
            }



            listBoxChannelAssigment.DataContext = _data;


        }

        private void comboBoxEncoderChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            // Each combo box carries its camera's ID in Tag; this cast throws if Tag is not a
            // boxed int.
            int id = (int)(sender as ComboBox).Tag;

            ChannelAssigmentDataSource selected = null;
            foreach (ChannelAssigmentDataSource c in _data)
            {
                if (c.ID == id)
                {
                    selected = c;
                    break;
                }
            }

            if (e.RemovedItems.Count > 0 && e.RemovedItems[0] != null)
                Debug.WriteLine("unselected " + (string)e.RemovedItems[0]);

            if (selected != null)
            {
                // The list box is unbound while the channel lists change and rebound afterwards,
                // so the combo boxes pick up the edited lists.
                listBoxChannelAssigment.DataContext = null;

                foreach (ChannelAssigmentDataSource c in _data)
                {

                    if (c.ID != selected.ID)
                    {
                        // "Not Assigned" is never removed from other cameras, so every camera can
                        // still go unassigned.
                        if (selected.EncoderChannel != "Not Assigned")
                        {
                            if (c.EncoderChannels.Contains(selected.EncoderChannel))
                            {
                                c.EncoderChannels.Remove(selected.EncoderChannel);
                            }
                        }
                        // Hands the channel held in PreviousEncodeChannel back to the others, e.g.
                        // moving camera A from "2" to "3" removes "3" from B and C and adds "2"
                        // back if it is missing.
                        if (!String.IsNullOrWhiteSpace(selected.PreviousEncodeChannel))
                        {
                            if (!c.EncoderChannels.Contains(selected.PreviousEncodeChannel))
                            {
                                c.EncoderChannels.Add(selected.PreviousEncodeChannel);
                            }
                        }
                    }


                }

                listBoxChannelAssigment.DataContext = _data;
            }
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {

            this.Username = textboxUsername.Text;
            this.Password = textboxPassword.Text;


            this.DialogResult = true;
        }

        /// <summary>
        /// Closes with false and leaves the credential properties unchanged.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------
        {
            this.DialogResult = false;
        }

    }
}
