using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Lists cameras by sample image and name; picks one (SelectedImageID) or, with MultiSelect,
    /// several by check box (SelectedImageIDs).
    /// </summary>
    public partial class WindowCameraSelection : Window
    {
        #region Properties
        /// <summary>
        /// A click on a camera picks it and closes the window with true.
        /// </summary>
        public bool SingleClickSelection { get; set; }

        /// <summary>
        /// Shows a check box per camera; set it before adding cameras.
        /// </summary>
        public bool MultiSelect { get; set; }

        /// <summary>
        /// The picked camera after OK, -1 when none.
        /// </summary>
        public int SelectedImageID { get; set; }

        /// <summary>
        /// Set before adding cameras: those start checked. After OK: the checked cameras.
        /// </summary>
        public List<int> SelectedImageIDs { get; set; }
        #endregion

        #region Fields
        private ObservableCollection<SampleImageDisplay> _cameras = new ObservableCollection<SampleImageDisplay>();
        #endregion

        #region Constructor
        public WindowCameraSelection()
        {
            InitializeComponent();
            SelectedImageID = -1;
            SelectedImageIDs = new List<int>();
            this.Loaded += WindowCameraSelection_Loaded;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds a camera; image may be null (a camera known only to the database).
        /// </summary>
        public void AddSampleImage(int id, BitmapSource image, string name, bool selected = false)
        {
            SampleImageDisplay sid = new SampleImageDisplay();
            sid.ID = id;
            sid.SampleImage = image;
            sid.Name = name;
            sid.MultiSelect = MultiSelect;
            sid.IsSelected = selected || SelectedImageIDs.Contains(id);
            _cameras.Add(sid);
        }
        #endregion

        #region Event Handlers
        private void WindowCameraSelection_Loaded(object sender, RoutedEventArgs e)
        {
            listBoxSamples.DataContext = _cameras;
            if (!MultiSelect && !SingleClickSelection)
                listBoxSamples.SelectedItem = _cameras.FirstOrDefault(c => c.IsSelected);
        }

        private void listBoxSamples_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SingleClickSelection && !MultiSelect && listBoxSamples.SelectedItem != null)
                _Accept();
        }

        private void listBoxSamples_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!MultiSelect && listBoxSamples.SelectedItem != null)
                _Accept();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            if (MultiSelect || listBoxSamples.SelectedItem != null)
                _Accept();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #region Private Methods
        private void _Accept()
        {
            if (MultiSelect)
                SelectedImageIDs = _cameras.Where(c => c.IsSelected).Select(c => c.ID).ToList();
            else
                SelectedImageID = ((SampleImageDisplay)listBoxSamples.SelectedItem).ID;
            this.DialogResult = true;
        }
        #endregion
    }
}
