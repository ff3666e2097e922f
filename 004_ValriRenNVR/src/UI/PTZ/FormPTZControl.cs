/*
 * Turns a small tool window of picture boxes and dropdowns into a pan/tilt/zoom control panel that
 * reports every user action as a DirectionChangedEventArgs through DirectionChange. Pressing a
 * direction, zoom, focus or preset box raises an event with Enable true, and releasing it raises
 * the same direction with Enable false. SetImage is the hub: it swaps the pressed or released
 * image and maps the control's Name to a PTZDirection, so the designer names drive the behaviour.
 * Both dropdowns stay disabled until the owner calls UpdatePresets and UpdateSpeed. A shared flag
 * stops the preset dropdown from echoing a second event when a preset box changes its selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.NVR.UI.PTZ
{
    public partial class FormPTZControl : Form
    {
        /// <summary>
        /// Folder under the application startup path that holds the button images; SetImage loads
        /// them from here.
        /// </summary>
        private string FOLDER_IMAGES = "images";
        /// <summary>
        /// Raised for each press, release, preset selection and Setup click, with this form as
        /// sender.
        /// </summary>
        public event EventHandler<DirectionChangedEventArgs> DirectionChange;
        /// <summary>
        /// Set false only while pictureBox_MouseDown moves comboBox1 to the pressed preset, so
        /// comboBox1_SelectedIndexChanged does not raise a second preset event for the same press.
        /// </summary>
        private bool _trigger_selectedindex_changed = true;
        
        /// <summary>
        /// Each value must match the designer Name exactly, because SetImage switches on
        /// picture_box.Name. For example, if pictureBox_N were renamed pictureBox_Up, the name
        /// would fall to the default branch and be treated as a preset, with image "camUp.gif" and
        /// preset number -1.
        /// </summary>
        private const string DIRECTION_NW = "pictureBox_NW";
        private const string DIRECTION_N = "pictureBox_N";
        private const string DIRECTION_NE = "pictureBox_NE";
        private const string DIRECTION_W = "pictureBox_W";
        private const string DIRECTION_E = "pictureBox_E";
        private const string DIRECTION_SW = "pictureBox_SW";
        private const string DIRECTION_S = "pictureBox_S";
        private const string DIRECTION_SE = "pictureBox_SE";
        private const string DIRECTION_ZoomPlus = "pictureBox_ZoomPlus";
        private const string DIRECTION_ZoomMinus = "pictureBox_ZoomMinus";
        private const string DIRECTION_FocusPlus = "pictureBox_FocusPlus";
        private const string DIRECTION_FocusMinus = "pictureBox_FocusMinus";

        /// <summary>
        /// Set in the constructor before the SetImage calls there, which need it to find the image
        /// files.
        /// </summary>
        private string _source_path = string.Empty;
        /// <summary>
        /// Stays -1 until UpdateCameraInfo runs in the constructor, and is copied into every raised
        /// event.
        /// </summary>
        private int _camera_id = -1;

        /// <summary>
        /// Mirrors comboBox1's items so the mouse handlers can look up a preset name by number
        /// without scanning the combo.
        /// </summary>
        private Dictionary<int, string> _preset_names = new Dictionary<int, string>(); //preset number, preset name

        public FormPTZControl(int camera_id, string camera_name)
        {
            // Must run first, since every following line touches designer-created controls.
            InitializeComponent();

            UpdateCameraInfo(camera_id, camera_name); 

            _source_path = System.IO.Path.Combine(Application.StartupPath, FOLDER_IMAGES);

            // DropDownList allows only listed entries, so SelectedItem is always one of the ints
            // UpdateSpeed adds, which the (int) casts in the handlers rely on.
            comboBoxSpeed.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxSpeed.Enabled = false;
           
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Enabled = false;
            // The handler ignores changes while the combo is disabled, which is how UpdatePresets
            // refills it without raising preset events.
            comboBox1.SelectedIndexChanged += comboBox1_SelectedIndexChanged;

            // All twelve movement boxes share one handler pair, which tells them apart by the
            // sender's Name through SetImage.
            pictureBox_NW.MouseDown += pictureBox_MouseDown;
            pictureBox_N.MouseDown += pictureBox_MouseDown;
            pictureBox_NE.MouseDown += pictureBox_MouseDown;
            
            pictureBox_W.MouseDown += pictureBox_MouseDown;
            pictureBox_E.MouseDown += pictureBox_MouseDown;
            
            pictureBox_SW.MouseDown += pictureBox_MouseDown;
            pictureBox_S.MouseDown += pictureBox_MouseDown;
            pictureBox_SE.MouseDown += pictureBox_MouseDown;
            
            pictureBox_ZoomPlus.MouseDown += pictureBox_MouseDown;
            pictureBox_ZoomMinus.MouseDown += pictureBox_MouseDown;
            pictureBox_FocusPlus.MouseDown += pictureBox_MouseDown;
            pictureBox_FocusMinus.MouseDown += pictureBox_MouseDown;

            pictureBox_NW.MouseUp += pictureBox_MouseUp;
            pictureBox_N.MouseUp += pictureBox_MouseUp;
            pictureBox_NE.MouseUp += pictureBox_MouseUp;

            pictureBox_W.MouseUp += pictureBox_MouseUp;
            pictureBox_E.MouseUp += pictureBox_MouseUp;

            pictureBox_SW.MouseUp += pictureBox_MouseUp;
            pictureBox_S.MouseUp += pictureBox_MouseUp;
            pictureBox_SE.MouseUp += pictureBox_MouseUp;

            pictureBox_ZoomPlus.MouseUp += pictureBox_MouseUp;
            pictureBox_ZoomMinus.MouseUp += pictureBox_MouseUp;
            pictureBox_FocusPlus.MouseUp += pictureBox_MouseUp;
            pictureBox_FocusMinus.MouseUp += pictureBox_MouseUp;

            // Preset boxes have no name constant; SetImage's default branch recognises them by
            // splitting the name on '_'.
            pictureBox_1.MouseDown += pictureBox_MouseDown;
            pictureBox_2.MouseDown += pictureBox_MouseDown;
            pictureBox_3.MouseDown += pictureBox_MouseDown;
            pictureBox_4.MouseDown += pictureBox_MouseDown;
            pictureBox_5.MouseDown += pictureBox_MouseDown;
            pictureBox_6.MouseDown += pictureBox_MouseDown;
            pictureBox_7.MouseDown += pictureBox_MouseDown;
            pictureBox_8.MouseDown += pictureBox_MouseDown;
            pictureBox_9.MouseDown += pictureBox_MouseDown;
            pictureBox_10.MouseDown += pictureBox_MouseDown;

            pictureBox_1.MouseUp += pictureBox_MouseUp;
            pictureBox_2.MouseUp += pictureBox_MouseUp;
            pictureBox_3.MouseUp += pictureBox_MouseUp;
            pictureBox_4.MouseUp += pictureBox_MouseUp;
            pictureBox_5.MouseUp += pictureBox_MouseUp;
            pictureBox_6.MouseUp += pictureBox_MouseUp;
            pictureBox_7.MouseUp += pictureBox_MouseUp;
            pictureBox_8.MouseUp += pictureBox_MouseUp;
            pictureBox_9.MouseUp += pictureBox_MouseUp;
            pictureBox_10.MouseUp += pictureBox_MouseUp;
            
            // Draws the released image on every box; the returned direction is ignored here.
            SetImage(pictureBox_NW, true);
            SetImage(pictureBox_N, true);
            SetImage(pictureBox_NE, true);

            SetImage(pictureBox_W, true);
            SetImage(pictureBox_E, true);

            SetImage(pictureBox_SW, true);
            SetImage(pictureBox_S, true);
            SetImage(pictureBox_SE, true);

            SetImage(pictureBox_ZoomPlus, true);
            SetImage(pictureBox_ZoomMinus, true);
            SetImage(pictureBox_FocusPlus, true);
            SetImage(pictureBox_FocusMinus, true);

            SetImage(pictureBox_1, true);
            SetImage(pictureBox_2, true);
            SetImage(pictureBox_3, true);
            SetImage(pictureBox_4, true);
            SetImage(pictureBox_5, true);
            SetImage(pictureBox_6, true);
            SetImage(pictureBox_7, true);
            SetImage(pictureBox_8, true);
            SetImage(pictureBox_9, true);
            SetImage(pictureBox_10, true);
        }

        /// <summary>
        /// Can be called again on an open form to retarget it; it changes neither presets nor
        /// speed.
        /// </summary>
        public void UpdateCameraInfo(int camera_id, string camera_name)
        {
            _camera_id = camera_id;
            // A null, empty or blank name falls back to the designer's title.
            if (!string.IsNullOrWhiteSpace(camera_name))
                this.Text = camera_name;
            else
                this.Text = "PTZ Control";
        }

        /// <summary>
        /// preset_names
        /// KEY = preset key VALUE = friendly name
        /// </summary>
        /// <param name="preset_names"></param>
        public void UpdatePresets(Dictionary<int, string> preset_names)
        {
            // The combo is disabled before it is cleared, so any selection change during the
            // refill, including SelectedIndex = 0 below, is ignored by
            // comboBox1_SelectedIndexChanged.
            comboBox1.Enabled = false;
            comboBox1.Items.Clear();
            _preset_names.Clear();

            // Sorted by key, so the list is ascending by preset number. An empty dictionary leaves
            // the combo empty and disabled, and a null one throws.
            foreach (var p in preset_names.OrderBy(p => p.Key))
            {
                _preset_names[p.Key] = p.Value;
                comboBox1.Items.Add(new PresetItem(p.Key, p.Value));
            }
            // Example: {3:"Gate", 1:"Door"} gives the items "01 - Door" and "03 - Gate", with the
            // first selected and the combo enabled.
            if (comboBox1.Items.Count > 0)
            {
                comboBox1.DropDownWidth = DropDownWidth(comboBox1);
                comboBox1.SelectedIndex = 0;
                comboBox1.Enabled = true;
            }
        }

        /// <summary>
        /// Example: (1, 7, 4) fills 1 through 7 and selects 4. If maximum &lt;= minimum, the combo
        /// is only disabled: old items stay, and events leave Speed at its default of 0.
        /// </summary>
        public void UpdateSpeed(int minimum, int maximum, int default_value)
        {
            if (maximum > minimum)
            {
                comboBoxSpeed.Enabled = true;
                comboBoxSpeed.Items.Clear();
                for (int i = minimum; i <= maximum; i++)
                {
                    comboBoxSpeed.Items.Add(i);
                }
                if (default_value >= minimum && default_value <= maximum)
                {
                    // The boxed int matches the equal item added in the loop. An out-of-range
                    // default selects index 0, which holds minimum.
                    comboBoxSpeed.SelectedItem = default_value;
                }
                else
                    comboBoxSpeed.SelectedIndex = 0;
            }
            else
            {
                comboBoxSpeed.Enabled = false;
            }
        }

        /// <summary>
        /// combobox axis width
        /// </summary>
        /// <param name="myCombo"></param>
        /// <returns></returns>
        private int DropDownWidth(ComboBox myCombo)
        {
            // Returns the pixel width of the widest item text in the combo's font, or 0 for an
            // empty list; UpdatePresets calls it only when items exist.
            int maxWidth = 0;
            int temp = 0;
            foreach (var obj in myCombo.Items)
            {
                temp = TextRenderer.MeasureText(obj.ToString(), myCombo.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            return maxWidth;
        }

        /// <summary>
        /// Raises a preset event only for a selection made while the combo is enabled and the flag
        /// is set, which in practice means a user choice.
        /// </summary>
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DirectionChange != null && _trigger_selectedindex_changed)
            {
                if (comboBox1.SelectedItem != null && comboBox1.Enabled)
                {
                    var event_args = new DirectionChangedEventArgs();
                    var preset_args = (PresetItem)comboBox1.SelectedItem;

                    event_args.CameraID = _camera_id;
                    event_args.Direction = PTZDirection.Preset;
                    event_args.Enable = true;
                    event_args.Preset = preset_args.PresetNumber;
                    event_args.PresetName = preset_args.PresetName;

                    if (comboBoxSpeed.Enabled)
                    {
                        // The cast holds because UpdateSpeed adds only ints.
                        event_args.Speed = (int)comboBoxSpeed.SelectedItem;
                    }

                    DirectionChange(this, event_args);
                }
            }
        }

        /// <summary>
        /// A press switches the box to its "_d" image. For a preset box it also syncs comboBox1,
        /// then raises Enable true. Names that SetImage does not recognise (None) are ignored.
        /// </summary>
        private void pictureBox_MouseDown(object sender, MouseEventArgs e)
        {
            var picture_box = (PictureBox)sender;
            var direction = SetImage(picture_box, false);
            if (direction != PTZDirection.None)
            {
                // Example: "pictureBox_7" gives 7; non-preset directions carry -1.
                var preset = direction == PTZDirection.Preset ? GetSuffix(picture_box.Name, '_') : -1;
                //update combo box
                if (direction == PTZDirection.Preset)
                {
                    // If no listed preset has this number, the selection stays unchanged.
                    _trigger_selectedindex_changed = false;
                    foreach (PresetItem item in comboBox1.Items)
                    {
                        if (item.PresetNumber == preset)
                        {
                            comboBox1.SelectedItem = item;
                            break;
                        }
                    }
                    // Restored right after the loop, so later user selections raise events again.
                    _trigger_selectedindex_changed = true;
                }
                if (DirectionChange != null)
                {
                    var event_args = new DirectionChangedEventArgs();

                    event_args.CameraID = _camera_id;
                    event_args.Direction = direction;
                    event_args.Enable = true;
                    event_args.Preset = preset;

                    // PresetName stays null when the number is not among the presets given to
                    // UpdatePresets.
                    if (direction == PTZDirection.Preset && _preset_names.ContainsKey(preset))
                        event_args.PresetName = _preset_names[preset];

                    if (comboBoxSpeed.Enabled)
                    {
                        event_args.Speed = (int)comboBoxSpeed.SelectedItem;
                    }

                    DirectionChange(this, event_args);
                }
            }
        }

        /// <summary>
        /// Mirrors MouseDown with Enable false, presets included, so a listener can tell when a
        /// press ends. The combo is not touched here.
        /// </summary>
        private void pictureBox_MouseUp(object sender, MouseEventArgs e)
        {
            var picture_box = (PictureBox)sender;
            // Passing true restores the normal, unpressed image.
            var direction = SetImage(picture_box, true);
            if (direction != PTZDirection.None)
            {
                var event_args = new DirectionChangedEventArgs();
                event_args.CameraID = _camera_id;
                event_args.Direction = direction;
                event_args.Enable = false;
                event_args.Preset = direction == PTZDirection.Preset ? GetSuffix(picture_box.Name, '_') : -1;

                if (direction == PTZDirection.Preset && _preset_names.ContainsKey(event_args.Preset))
                    event_args.PresetName = _preset_names[event_args.Preset];

                if (comboBoxSpeed.Enabled)
                {
                    event_args.Speed = (int)comboBoxSpeed.SelectedItem;
                }

                if (DirectionChange != null)
                    DirectionChange(this, event_args);
            }
        }

        /// <summary>
        /// sets image of picture box depending on the weather or not the picture box is selected or deselected
        /// returns direction of the picture box
        /// </summary>
        /// <param name="picture_box"></param>
        /// <returns></returns>
        private PTZDirection SetImage(PictureBox picture_box, bool up)
        {
            string suffix = string.Empty;
            string extension = ".gif";
            string filename = string.Empty;
            var direction = PTZDirection.None;

            // "_d" selects the pressed image; for example, pressing N loads "nn_d.gif", and
            // releasing it loads "nn.gif".
            if (!up)
                suffix = "_d";

            switch (picture_box.Name)
            {
                case DIRECTION_NW:
                    filename = "nw"+suffix+extension;
                    direction = PTZDirection.NorthWest;
                    break;
                case DIRECTION_N:
                    filename = "nn" + suffix + extension ;
                    direction = PTZDirection.North;
                    break;
                case DIRECTION_NE:
                    filename = "ne" + suffix +extension;
                    direction = PTZDirection.NorthEast;
                    break;
                case DIRECTION_W:
                    filename = "ww" + suffix + extension;
                    direction = PTZDirection.West;
                    break;
                case DIRECTION_E:
                    filename = "ee" + suffix + extension;
                    direction = PTZDirection.East;
                    break;
                case DIRECTION_SW:
                    filename = "sw" + suffix + extension;
                    direction = PTZDirection.SouthWest;
                    break;
                case DIRECTION_S:
                    filename = "ss" + suffix + extension;
                    direction = PTZDirection.South;
                    break;
                case DIRECTION_SE:
                    filename = "se" + suffix + extension;
                    direction = PTZDirection.SouthEast;
                    break;
                // Zoom and focus share the plus/minus images and differ only in the direction
                // returned.
                case DIRECTION_ZoomPlus:
                     filename = "plus" + suffix + extension;
                     direction = PTZDirection.ZoomIn;
                    break;
                case DIRECTION_ZoomMinus:
                     filename = "minus" + suffix + extension;
                     direction = PTZDirection.ZoomOut;
                    break;
                case DIRECTION_FocusPlus:
                     filename = "plus" + suffix + extension;
                     direction = PTZDirection.FocusIn;
                    break;
                case DIRECTION_FocusMinus:
                     filename = "minus" + suffix + extension;
                     direction = PTZDirection.FocusOut;
                    break;
                // Any other name with exactly one '_' counts as a preset: "pictureBox_10" loads
                // "cam10.gif". Names without exactly one '_' leave filename empty, so the image is
                // not changed and None is returned.
                default:
                    var parts = picture_box.Name.Split('_');
                    if(parts.Length == 2)
                    {
                        filename = "cam" + parts[1] + suffix + extension;
                        direction = PTZDirection.Preset;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(filename))
            {
                // If the file is missing, the box gets a black background and keeps any image it
                // already has.
                if (System.IO.File.Exists(System.IO.Path.Combine(_source_path, filename)))
                {
                    // The old image is disposed only after the replacement is assigned.
                    // Image.FromFile keeps its file open until disposal, so each swap releases the
                    // previous one.
                    var old_image = picture_box.BackgroundImage;
                    picture_box.BackgroundImage = Image.FromFile(System.IO.Path.Combine(_source_path, filename));
                    if (old_image != null)
                        old_image.Dispose();
                    picture_box.BackgroundImageLayout = ImageLayout.Stretch;
                }
                else
                    picture_box.BackColor = System.Drawing.Color.Black;
            }

            return direction;
        }

        /// <summary>
        /// name - pictureBox_1
        /// returns 1
        /// </summary>
        /// <param name="name"></param>
        private int GetSuffix(string name, char delimiter)
        {
            // Returns -1 unless the name splits into exactly two parts and the second parses as an
            // int. For example, "pictureBox_x" gives -1.
            int result = -1;
            var parts = name.Split(delimiter);
            if (parts.Length == 2)
            {
                try
                {
                    result = Convert.ToInt32(parts[1]);
                }
                catch (Exception)
                {
                    result = -1;
                }
            }
            return result;
        }

        /// <summary>
        /// Payload of DirectionChange. Preset is -1 for non-preset actions, and Speed is 0 whenever
        /// the speed combo was disabled.
        /// </summary>
        public class DirectionChangedEventArgs : EventArgs
        {
            public int CameraID { get; set; }
            public PTZDirection Direction { get; set; }
            public bool Enable { get; set; }
            public int Preset { get; set; }
            public string PresetName { get; set; }
            public int Speed { get; set; }

            public override string ToString()
            {
                return "Camera ID:" + this.CameraID.ToString() + ", " +
                    "Direction :" + this.Direction.ToString() + ", " +
                    "Enable :" + this.Enable.ToString() + ", " +
                    "Preset :" + this.Preset.ToString() + ", " +
                    "Preser name :" + this.PresetName + ", " +
                    "Speed :" + this.Speed.ToString();
            }
        }

        /// <summary>
        /// comboBox1 item. Its ToString is the displayed text: number 5 with name "Door" shows "05
        /// - Door", and 12 shows "12 - …" with no padding.
        /// </summary>
        private class PresetItem
        {
            public int PresetNumber { get; set; }
            public string PresetName { get; set; }
            public PresetItem(int number, string name)
            {
                this.PresetNumber = number;
                this.PresetName = name;
            }

            public override string ToString()
            {
                return this.PresetNumber.ToString().PadLeft(2, '0') + " - " + this.PresetName;
            }
        }

        /// <summary>
        /// Raises a Setup action with Preset -1 and an empty name. The form opens no editor itself
        /// and leaves that to the DirectionChange listener.
        /// </summary>
        private void buttonEditPresetName_Click(object sender, EventArgs e)
        {
            var event_args = new DirectionChangedEventArgs();

            event_args.CameraID = _camera_id;
            event_args.Direction = PTZDirection.Setup;
            event_args.Enable = true;
            event_args.Preset = -1;
            event_args.PresetName = string.Empty;

            if (comboBoxSpeed.Enabled)
            {
                event_args.Speed = (int)comboBoxSpeed.SelectedItem;
            }

            if (DirectionChange != null)
                DirectionChange(this, event_args);
        }
    }
}
