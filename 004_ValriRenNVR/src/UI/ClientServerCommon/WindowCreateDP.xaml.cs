using System;
using System.Windows;

using ValriRen.Utilities.StringManipulation;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCreateDP.xaml
    /// </summary>
    public partial class WindowCreateDP : System.Windows.Window
    {
        /// <summary>
        /// Must be set before the window loads; default path, free space and size calculation call
        /// it without a null check.
        /// </summary>
        public IDatabaseManagementUIHelper DatabaseManagementUIHelper { get; set; }
        public string SelectedPath { get; set; }
        /// <summary>
        /// The percentage to use.
        /// </summary>
        public int SelectedPercentage { get; set; }
        /// <summary>
        /// The actual space to use based on the percentage of available space.
        /// </summary>
        public Int64 SelectedFreeSpace { get; set; }

        /// <summary>
        /// Minimum percentage to use.
        /// </summary>
        public int MinimumPercentage { get; set; }
        /// <summary>
        /// Maximum percentage to use.
        /// </summary>
        public int MaximumPercentage { get; set; }

        /// <summary>
        /// The title to display in the dialog (used to differentiate between usages e.g. "New" and "Expand" etc).
        /// </summary>
        public string DialogTitle { get; set; }

        /// <summary>
        /// If the calculated space to use is less than this then the OK button will be disabled. Default is 10MB.
        /// </summary>
        public Int64 MinimumSpaceToUse { get; set; }

        /// <summary>
        /// Should the Path selection be enabled or not (default is true).
        /// </summary>
        public bool AllowPathSelect { get; set; }

        public WindowCreateDP()
        {
            this.InitializeComponent();

            DialogTitle = "New Datapath";
            // Slider range 3 to 95, applied on Loaded, so callers must change these before
            // ShowDialog.
            MinimumPercentage = 3;
            MaximumPercentage = 95;
            // 10,000,000 bytes.
            MinimumSpaceToUse = 10 * 1000000;
            AllowPathSelect = true;

            Loaded += new RoutedEventHandler(WindowCreateDP_Loaded);
        }

        private void WindowCreateDP_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlockDialogTitle.Text = DialogTitle;
            sliderSize.Minimum = MinimumPercentage;
            sliderSize.Maximum = MaximumPercentage;

            if (System.String.IsNullOrEmpty(SelectedPath))
                SelectedPath = DatabaseManagementUIHelper.GetFirstAvailableNonOSFixedDrive();

            // Starts at 95 on every load, overriding any value the caller set.
            SelectedPercentage = 95;

            TextBlockAvailableSpace.Text = "0 bytes";
            TextBlockSpaceToUse.Text = "0 bytes";
            TextBlockSelectedPath.Text = SelectedPath;
            // Enabled only once the selected path reports free space above zero.
            sliderSize.IsEnabled = false;


            // Must be within our range for the slider.
            if (SelectedPercentage >= MinimumPercentage && SelectedPercentage <= MaximumPercentage)
                sliderSize.Value = (double)SelectedPercentage;

            DisplayAvailableSpace();
            DisplaySpaceToUse();

            buttonBrowse.IsEnabled = AllowPathSelect;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }


        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            string path = System.String.Empty;
            if (DatabaseManagementUIHelper.BrowseForPath(out path))
            {
                SelectedPath = path;
                DisplayAvailableSpace();
                DisplaySpaceToUse();
            }
        }

        private void sliderSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignores value changes before the window has loaded.
            if (this.IsLoaded)
            {
                SelectedPercentage = (int) e.NewValue;
                DisplaySpaceToUse();
            }
        }


        /// <summary>
        /// A blank path leaves the free space at its last value and the slider disabled.
        /// </summary>
        private void DisplayAvailableSpace()
        {
            if (!System.String.IsNullOrWhiteSpace(SelectedPath))
            {
                TextBlockSelectedPath.Text = SelectedPath;
                SelectedFreeSpace = DatabaseManagementUIHelper.GetFreeSpace(SelectedPath);
                TextBlockAvailableSpace.Text = SizeMeasurementToStringConversions.FileSizeToString(SelectedFreeSpace);

                if (SelectedFreeSpace > 0)
                    sliderSize.IsEnabled = true;
            }
        }

        /// <summary>
        /// SelectedFreeSpace holds the drive's free space after DisplayAvailableSpace but is
        /// replaced here by the share to use, so free space is re-read from the helper. Once the
        /// share is 0, later calls show 0 bytes until the path is read again.
        /// </summary>
        private void DisplaySpaceToUse()
        {
            if (SelectedFreeSpace > 0)
            {
                SelectedFreeSpace = DatabaseManagementUIHelper.CalculateSpaceToUse(DatabaseManagementUIHelper.GetFreeSpace(SelectedPath), SelectedPercentage);
                TextBlockSpaceToUse.Text = SizeMeasurementToStringConversions.FileSizeToString(SelectedFreeSpace) + " (" + SelectedPercentage.ToString() + "%)";
            }
            else
                TextBlockSpaceToUse.Text = "0 bytes";

            // OK stays disabled below MinimumSpaceToUse, including when no free space could be
            // read.
            if (SelectedFreeSpace < MinimumSpaceToUse)
                buttonOk.IsEnabled = false;
            else
                buttonOk.IsEnabled = true;
        }
    }
}
