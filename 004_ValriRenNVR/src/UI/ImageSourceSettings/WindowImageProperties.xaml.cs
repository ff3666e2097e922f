/*
 * Builds one row per image option the helper reports: a name, a slider and a value label. Each
 * slider's ticks are the option's range values. Any slider move writes that option to the helper
 * at once. The sliders are kept by option name so Default can reset them, and Apply only asks the
 * helper to send what it already holds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.UI.ImageSourceSettings
{
    /// <summary>
    /// One slider per image option of the source, snapped to the values of its range; moving a
    /// slider sets the option, Apply sends the settings to the source.
    /// </summary>
    public partial class WindowImageProperties : Window
    {
        #region Properties
        public IImageSourceSettingsUIHelper ImageSourceSettingsUIHelper { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// Keyed by option name. A repeated name replaces the earlier slider here, but both rows
        /// stay on screen.
        /// </summary>
        private Dictionary<string, Slider> _sliders = new Dictionary<string, Slider>();
        #endregion

        #region Constructor
        public WindowImageProperties()
        {
            InitializeComponent();
            this.Loaded += WindowImageProperties_Loaded;
        }
        #endregion

        #region Event Handlers
        private void WindowImageProperties_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (string option in ImageSourceSettingsUIHelper.GetOptions())
            {
                List<int> range = ImageSourceSettingsUIHelper.GetRange(option);
                Slider slider = new Slider();
                // For example, a range of [0, 25, 50, 100] gives a 0 to 100 slider that snaps to
                // those four values. An empty range gives a 0 to 0 slider.
                slider.Minimum = range.Count > 0 ? range.First() : 0;
                slider.Maximum = range.Count > 0 ? range.Last() : 0;
                slider.Ticks = new DoubleCollection(range.Select(v => (double)v));
                slider.IsSnapToTickEnabled = true;
                // Set before ValueChanged is attached, so loading the current value does not write
                // it back to the helper.
                slider.Value = ImageSourceSettingsUIHelper.GetSetting(option);

                TextBlock value_text = new TextBlock { Text = slider.Value.ToString(), Width = 40, TextAlignment = TextAlignment.Right };
                slider.ValueChanged += (s, args) =>
                {
                    value_text.Text = slider.Value.ToString();
                    // The cast truncates, but snapping keeps the value on one of the range's
                    // integers.
                    ImageSourceSettingsUIHelper.SetSetting(option, (int)slider.Value);
                };

                // The slider is added last, so the DockPanel's last child fills the width left
                // between the name and the value.
                DockPanel row = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
                TextBlock name_text = new TextBlock { Text = option, Width = 120 };
                DockPanel.SetDock(name_text, Dock.Left);
                DockPanel.SetDock(value_text, Dock.Right);
                row.Children.Add(name_text);
                row.Children.Add(value_text);
                row.Children.Add(slider);
                stackPanelOptions.Children.Add(row);
                _sliders[option] = slider;
            }
        }

        private void buttonDefault_Click(object sender, RoutedEventArgs e)
        {
            // Changing a slider's Value raises ValueChanged, so each default also reaches
            // SetSetting. A slider already at its default raises nothing.
            foreach (KeyValuePair<string, Slider> option in _sliders)
                option.Value.Value = ImageSourceSettingsUIHelper.GetDefault(option.Key);
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            if (!ImageSourceSettingsUIHelper.ApplySettings())
                SelectionMenuHelper.ShowDialogOk(this, "The image settings could not be applied.");
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}
