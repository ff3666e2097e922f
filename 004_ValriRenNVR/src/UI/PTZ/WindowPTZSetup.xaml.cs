/*
 * Lets the user browse, rename and delete the PTZ presets of one capture device. The caller must
 * set PTZControllerUIHelper and Device before the window loads, because every load and save goes
 * through that helper for that device. Presets is the working copy, keyed by preset number. Each
 * confirmed edit writes through the helper and then reloads from it, which rebuilds the combo box,
 * and the combo selection fills the number and name text boxes. ChangesMade records that an edit
 * was confirmed, and the window closes itself when the device has no presets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ValriRen.Utilities;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Interaction logic for WindowPTZSetup.xaml
    /// </summary>
    public partial class WindowPTZSetup : Window
    {
        /// <summary>
        /// Used without a null check in Loaded, so it has to be assigned before the window is
        /// shown.
        /// </summary>
        public IPTZControllerUIHelper PTZControllerUIHelper { get; set; } = null;
        public CaptureDevice Device { get; set; } = null;
        public Dictionary<int, string> Presets { get; set; } = null;
        /// <summary>
        /// Becomes true only after a confirmed delete or rename, and it is never reset. Exit always
        /// sets DialogResult to false, so this flag is what tells whether presets changed.
        /// </summary>
        public bool ChangesMade { get; set; } = false;

        public WindowPTZSetup()
        {
            InitializeComponent();
            ChangesMade = false;
            Presets = new Dictionary<int, string>();
            // Loading waits for Loaded so that the helper and device assigned after construction
            // are already in place.
            this.Loaded += WindowPTZSetup_Loaded;
        }//WindowPTZSetup()

        private void WindowPTZSetup_Loaded(object sender, RoutedEventArgs e)
        {
            this.Presets = PTZControllerUIHelper.LoadPresets(Device);
            if (this.Presets.Count > 0)
            {
                List<PresetsDisplay> presets = new List<PresetsDisplay>();
                // Sorting by key lists presets in ascending number order, for example keys 5, 1
                // and 3 show as 1, 3, 5.
                foreach (KeyValuePair<int, string> p in this.Presets.OrderBy(p => p.Key))
                {
                    PresetsDisplay pd = new PresetsDisplay();
                    pd.PresetNumber = p.Key;
                    pd.PresetName = p.Value;
                    presets.Add(pd);
                }

                this.comboBoxPresets.DataContext = presets;
                // Selecting index 0 raises SelectionChanged, which copies the first preset into
                // the text boxes.
                if (this.comboBoxPresets.Items.Count > 0)
                    this.comboBoxPresets.SelectedIndex = 0;
            }
            else
            {
                // With no presets there is nothing to manage, so the user is told and the window
                // closes.
                System.Windows.Forms.MessageBox.Show("No Presets Found", "Failure", System.Windows.Forms.MessageBoxButtons.OK);
                this.Close();
            }
        }//...WindowPTZSetup_Loaded(object sender, RoutedEventArgs e)

        /// <summary>
        /// Works like the Loaded handler, but first clears the text boxes and can reselect a preset
        /// by name after a rename. An empty name keeps the first preset selected.
        /// </summary>
        private void LoadPresetsIntoUI(string selected_name = "")
        {
            this.Presets = PTZControllerUIHelper.LoadPresets(Device);
            if (this.Presets.Count > 0)
            {
                this.textBoxPresetName.Text = string.Empty;
                this.textBoxPresetNumber.Text = string.Empty;
                List<PresetsDisplay> presets = new List<PresetsDisplay>();
                foreach (KeyValuePair<int, string> p in this.Presets.OrderBy(p => p.Key))
                {
                    PresetsDisplay pd = new PresetsDisplay();
                    pd.PresetNumber = p.Key;
                    pd.PresetName = p.Value;
                    presets.Add(pd);
                }

                this.comboBoxPresets.DataContext = presets;
                if (this.comboBoxPresets.Items.Count > 0)
                {
                    this.comboBoxPresets.SelectedIndex = 0;
                    if (!string.IsNullOrWhiteSpace(selected_name))
                    {
                        PresetsDisplay selected = null;
                        // The first item whose name matches exactly is chosen. If nothing matches,
                        // the selection stays at index 0.
                        foreach (PresetsDisplay pd in this.comboBoxPresets.Items)
                        {
                            if (pd.PresetName == selected_name)
                            {
                                selected = pd; break;
                            }
                        }

                        if (selected != null)
                            this.comboBoxPresets.SelectedItem = selected;
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No Presets Found", "Failure", System.Windows.Forms.MessageBoxButtons.OK);
                this.Close();
            }
        }//...LoadPresetsIntoUI()

        private void comboBoxPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, so the text boxes are left unchanged
            // then.
            if (this.comboBoxPresets.SelectedItem != null)
            {
                this.textBoxPresetNumber.Text = ((PresetsDisplay)this.comboBoxPresets.SelectedItem).PresetNumber.ToString();
                this.textBoxPresetName.Text = ((PresetsDisplay)this.comboBoxPresets.SelectedItem).PresetName.ToString();
            }
        }//...comboBoxPresets_SelectionChanged(object sender, SelectionChangedEventArgs e)

        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.comboBoxPresets.SelectedItem != null)
            {
                PresetsDisplay pd = (PresetsDisplay)this.comboBoxPresets.SelectedItem;
                if (System.Windows.Forms.MessageBox.Show("Delete Preset " + pd.PresetNumber.ToString() + " - " + pd.PresetName, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    this.ChangesMade = true;

                    // The helper is told to delete the preset, then the local dictionary drops it
                    // and the full remaining set is saved, so the stored list matches the
                    // helper's.
                    PTZControllerUIHelper.DeletePreset(Device, pd.PresetNumber);
                    this.Presets.Remove(pd.PresetNumber);
                    PTZControllerUIHelper.SavePresets(Device, this.Presets);
                    // The list is reloaded from the helper rather than from the local dictionary,
                    // and the selection returns to the first preset.
                    this.LoadPresetsIntoUI("");
                }
            }
        }//...buttonDelete_Click(object sender, RoutedEventArgs e)

        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            // A rename needs a selected preset and a name that is not blank.
            if (this.comboBoxPresets.SelectedItem != null
                &&
                !String.IsNullOrWhiteSpace(this.textBoxPresetName.Text))
            {
                PresetsDisplay pd = (PresetsDisplay)this.comboBoxPresets.SelectedItem;
                // The trimmed new name is compared, so a name that differs only by surrounding
                // spaces triggers no rename.
                if (pd.PresetName != this.textBoxPresetName.Text.Trim())
                {
                    if (System.Windows.Forms.MessageBox.Show("Rename Preset " + pd.PresetNumber.ToString() + " - " + pd.PresetName + Environment.NewLine + "To : " + this.textBoxPresetName.Text.Trim() + " ?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        this.ChangesMade = true;

                        // The indexer overwrites the name stored under the existing number. The
                        // text is stored as typed, and the same text is passed on for reselection.
                        this.Presets[pd.PresetNumber] = this.textBoxPresetName.Text;
                        PTZControllerUIHelper.SavePresets(Device, this.Presets);
                        this.LoadPresetsIntoUI(this.textBoxPresetName.Text);
                    }
                }
            }
        }//...buttonRename_Click(object sender, RoutedEventArgs e)

        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window reporting false even when changes were saved.
            this.DialogResult = false;
        }//...buttonExit_Click(object sender, RoutedEventArgs e)
    }//...public partial class WindowPTZSetup : Window
}//...namespace ValriRen.NVR.UI.PTZ
