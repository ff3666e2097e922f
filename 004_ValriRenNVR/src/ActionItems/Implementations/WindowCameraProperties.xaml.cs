/*
 * Dialog that picks one camera, one property name and one value of that property, all loaded from
 * CameraPropertyLookup. The caller sets that accessor and any initial selection before showing the
 * window. On Loaded, the camera and property-name lists are filled, then the initial values are
 * selected. Choosing a property name refills the value list. Save copies the three selections back
 * and closes with true; Cancel closes with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValriRen.NVR.ActionItems.Implementations
{
    /// <summary>
    /// Interaction logic for WindowCameraProperties.xaml
    /// </summary>
    public partial class WindowCameraProperties : Window
    {
        public int SelectedCameraID { get; set; }
        public string SelectedPropertyName { get; set; }
        public string SelectedPropertyValue { get; set; }
        /// <summary>
        /// Must be set before the window loads, since the Loaded handler calls it straight away.
        /// </summary>
        public IActionItemServerSettingsAccessor CameraPropertyLookup { get; set; }

        public WindowCameraProperties()
        {
            InitializeComponent();
            // -1 matches no camera unless one has that ID, so without a caller-set ID the first
            // camera is chosen.
            SelectedCameraID = -1;           
            this.Loaded += new RoutedEventHandler(WindowCameraProperties_Loaded);
            ComboBoxPropertyName.SelectionChanged += new SelectionChangedEventHandler(ComboBoxPropertyName_SelectionChanged);         
        }

        private void ComboBoxPropertyName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxPropertyName.SelectedItem != null)
            {
                _PopulatePropertyValues((string)ComboBoxPropertyName.SelectedItem);
                // Selects the first value each time the property changes; the initial selection
                // can then replace it.
                ComboBoxPropertyValues.SelectedIndex = 0;
            }
        }

        private void WindowCameraProperties_Loaded(object sender, RoutedEventArgs e)
        {
            _PopupateCameras();
            _PopulatePropertyNames();
            _SelectInitialValues();
        }

        /// <summary>
        /// Order matters: selecting a property name fires SelectionChanged, which fills the value
        /// list. The value block below finds items only because it runs after the name block.
        /// </summary>
        private void _SelectInitialValues()
        {
            if (ComboBoxCamera.Items.Count > 0)
            {
                foreach (CameraData c in ComboBoxCamera.Items)
                {
                    // Checks every camera, so if several shared the ID the last match would stay
                    // selected.
                    if(c.ID == this.SelectedCameraID) 
                        ComboBoxCamera.SelectedItem = c;                   
                }
                if(ComboBoxCamera.SelectedItem == null)
                    ComboBoxCamera.SelectedIndex = 0;
                        
            }

            if (ComboBoxPropertyName.Items.Count > 0)
            {
                // A name not in the list leaves the selection null, which falls back to the first
                // entry.
                ComboBoxPropertyName.SelectedItem = this.SelectedPropertyName;
                if (ComboBoxPropertyName.SelectedItem == null)
                    ComboBoxPropertyName.SelectedIndex = 0;
            }

            if (ComboBoxPropertyValues.Items.Count > 0)
            {
                ComboBoxPropertyValues.SelectedItem = this.SelectedPropertyValue;
                if (ComboBoxPropertyValues.SelectedItem == null)
                    ComboBoxPropertyValues.SelectedIndex = 0;
            }
        }

        private void _PopupateCameras()
        {
            Dictionary<int, string> name_lookup = this.CameraPropertyLookup.GetDeviceInfo(true);
            // Cleared before filling, so loading twice does not duplicate cameras.
            ComboBoxCamera.Items.Clear();
            foreach (KeyValuePair<int, string> item in name_lookup)
            {
                CameraData cd = new CameraData(item.Key, item.Value);
                ComboBoxCamera.Items.Add(cd);
            }                  
        }

        private void _PopulatePropertyNames()
        {
            List<string> name_lookup = this.CameraPropertyLookup.GetDeviceProperties();
            ComboBoxPropertyName.Items.Clear();
            foreach (string item in name_lookup)
            {
                ComboBoxPropertyName.Items.Add(item);           
            }
        } 

        private void _PopulatePropertyValues(string property_name)
        {
            List<string> name_lookup = this.CameraPropertyLookup.GetDevicePropertyValues(property_name);
            ComboBoxPropertyValues.Items.Clear();
            foreach (string item in name_lookup)
            {
                ComboBoxPropertyValues.Items.Add(item);
            }
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // All three selections are needed; otherwise the dialog stays open and a message asks
            // for a choice.
            if (ComboBoxCamera.SelectedItem != null && ComboBoxPropertyName.SelectedItem != null && ComboBoxPropertyValues.SelectedItem != null)
            {
                this.SelectedCameraID = ((CameraData)ComboBoxCamera.SelectedItem).ID;
                this.SelectedPropertyName = (string)ComboBoxPropertyName.SelectedItem;
                this.SelectedPropertyValue = (string)ComboBoxPropertyValues.SelectedItem;
                this.DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please Make A Selection", "Error", MessageBoxButton.OK);      
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Wraps an ID and a name: the combo shows the name through ToString, while Save reads the
        /// ID.
        /// </summary>
        private class CameraData
        {
            public int ID { get; set; }
            public string Name { get; set; }

            public CameraData(int id, string name)
            {
                this.ID = id;
                this.Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
