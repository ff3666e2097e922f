/*
 * Shows camera sample images in a list so their names can be edited, then returns the names by
 * camera ID. The caller adds cameras with AddCameraImage; the list box is bound to that collection
 * when the window loads. OK builds Names from each entry's Name at that moment, and Cancel leaves
 * Names as it was.
 */
using ValriRen.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraNames.xaml
    /// </summary>
    public partial class WindowCameraNames : Window
    {
        /// <summary>
        /// Stays unassigned until OK, so it may be null after a cancel.
        /// </summary>
        public Dictionary<int, string> Names { get; set; }

        /// <summary>
        /// Observable, so cameras added after binding still show in the list.
        /// </summary>
        ObservableCollection<SampleImageDisplay> _cameras = new ObservableCollection<SampleImageDisplay>();

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowCameraNames()
        {
            InitializeComponent();

            this.Loaded += WindowCameraSelection_Loaded;
        }

        public void AddCameraImage(int id, BitmapSource bs, string name, string description)
        {
            SampleImageDisplay sid = new SampleImageDisplay();
            sid.ID = id;
            sid.SampleImage = bs;
            sid.Name = name;
            sid.Description = description;

            _cameras.Add(sid);
        }

        private void WindowCameraSelection_Loaded(object sender, RoutedEventArgs e)
        {
            listBoxSamples.DataContext = _cameras;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // A new dictionary each time. If two entries share an ID, the later entry's name wins.
            this.Names = new Dictionary<int, string>();
            foreach (SampleImageDisplay sid in _cameras)
            {
                this.Names[sid.ID] = sid.Name;
            }

            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------
        {
            // Closes with false without building Names.
            this.DialogResult = false;
        }


        private void listBoxSamples_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
