using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.PropertyGrid;
using System.ComponentModel;

namespace ValriRen.NVR
{
    public partial class WindowPropertyGrid : Window
    {
        public ApplicationConfigurationObject ApplicationSettings 
        { 
            get; 
            set; }

        public Boolean ShowSearchBox 
        { 
            get; 
            set; 
        }

        #region Custom Buttons Constructs

        public class CustomButtonClickedEventArgs : EventArgs
        {
            /// <summary>
            /// The settings object shown in the window; the callback may replace it.
            /// </summary>
            public ApplicationConfigurationObject ApplicationSettings { get; set; }

            /// <summary>
            /// Makes easier to handle more than two buttons.
            /// </summary>
            public int ButtonNumber { get; set; }

            /// <summary>
            /// Set to true by the event called back as part of a custom button click.  On return
            /// to this window, if the custom event callback has been getting the job done, it will set
            /// this value to true, thus closing the dialog.
            /// </summary>
            public bool ClosePropertyGridWindow { get; set; }

            /// <summary>
            /// Set to true by the event callback to indicate if the dialog setting are canceled.
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            /// Clear custom button clicked events typically will call a dialog to get a result.
            /// If they call WindowGeneralSettings.ApplicationSettings = x, they also want to make
            /// an assignment to this to get the dataContext to be reset.
            /// </summary>
            public bool ResetDataContext { get; set; }

            /// <summary>
            /// Once constructor.
            /// </summary>
            public CustomButtonClickedEventArgs()
            {
                ButtonNumber = 0;
                ClosePropertyGridWindow = false;
                Cancel = false;
                ResetDataContext = false;
            }
        }

        #endregion

        public event EventHandler<CustomButtonClickedEventArgs> CustomButtonClicked;

        private List<String> _advanced_displaynames = new List<string>();
        private bool _hide_advanced = true; // Always start out by hiding advanced properties

        public WindowPropertyGrid()
        {
            InitializeComponent();

            ShowSearchBox = true;

            this.Loaded += WindowPropertyGridtest_Loaded;
            this.PreviewKeyDown += WindowPropertyGridtest_PreviewKeyDown;
            this.PGControl.PreparePropertyItem += PGControl_PreparePropertyItem;
        }

        /// <summary>
        /// Each Ctrl+A flips between hiding and showing every property recorded as advanced.
        /// </summary>
        private void WindowPropertyGridtest_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Utilities.General.IsCtrlAPressed())
            {
                _hide_advanced = !_hide_advanced;

                // Mark items as visible in display.
                List<PropertyItem> items = this.PGControl.Properties.Cast<PropertyItem>().ToList<PropertyItem>();
                if (items != null)
                {
                    foreach( String display_name in _advanced_displaynames )
                    {
                        // Items are matched by display name, so two properties sharing a display
                        // name resolve to the first match.
                        int idx = items.FindIndex(x => x.DisplayName == display_name);
                        if (idx >= 0)
                        {
                            // The index comes from the copied list and is used on the grid's own
                            // collection, which relies on both being in the same order.
                            PropertyItem temp = (PropertyItem)this.PGControl.Properties[idx];
                            temp.Visibility = _hide_advanced ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each property item the grid builds, which happens only after the DataContext
        /// has been set in Loaded.
        /// </summary>
        private void PGControl_PreparePropertyItem(object sender, PropertyItemEventArgs e)
        {
            // The string to look for.
            const string advanced_key = "[advanced]";

            // Search for the advanced key
            if (!string.IsNullOrEmpty(e.PropertyItem.Description) && ( e.PropertyItem.Description.ToLower().Contains( advanced_key ) ))
            {
                // Mark this item as advanced, so if we toggle its visibility, we can restore it.
                _advanced_displaynames.Add(e.PropertyItem.DisplayName);

                // Scrub the caption
                e.PropertyItem.Description = Regex.Replace(e.PropertyItem.Description, Regex.Escape(advanced_key), string.Empty, RegexOptions.IgnoreCase);

                // Set visibility.
                e.PropertyItem.Visibility = _hide_advanced ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The hide flag must be set before the DataContext is assigned, because
        /// PreparePropertyItem reads it while the items are built.
        /// </summary>
        private void WindowPropertyGridtest_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplicationSettings must be set by the caller before the window loads; otherwise
            // this line throws.
            _hide_advanced = !ApplicationSettings.AlwaysShowAdvancedOptions;

            this.PGControl.DataContext = this.ApplicationSettings;
            PGControl.ShowSearchBox = this.ShowSearchBox;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonCustom1_Click(object sender, RoutedEventArgs e)
        {
            _DoCustomButton(1);
        }

        private void ButtonCustom2_Click(object sender, RoutedEventArgs e)
        {
            _DoCustomButton(2);
        }

        /// <summary>
        /// Without a subscriber, clicking a custom button does nothing.
        /// </summary>
        private void _DoCustomButton( int number )
        {
            // Fire custom button clicked event.
            EventHandler<CustomButtonClickedEventArgs> custom_button_clicked = CustomButtonClicked;
            if (custom_button_clicked != null)
            {
                CustomButtonClickedEventArgs args = new CustomButtonClickedEventArgs();
                args.ButtonNumber = number;
                args.ApplicationSettings = this.ApplicationSettings;

                custom_button_clicked(this, args);

                // Replacing the settings object only takes effect when the callback also sets
                // ResetDataContext and supplies a non-null object.
                if (args.ResetDataContext)
                {
                    if (args.ApplicationSettings != null)
                    {
                        this.ApplicationSettings = args.ApplicationSettings;

                        this.PGControl.DataContext = args.ApplicationSettings;
                    }
                }

                if (args.ClosePropertyGridWindow)
                {
                    // Setting DialogResult closes the modal dialog; Cancel decides whether
                    // ShowDialog reports true or false.
                    this.DialogResult = !args.Cancel;
                }
            }
        }

        /// <summary>
        /// Only numbers 1 and 2 do anything, and any other value is ignored. Buttons start
        /// collapsed and stay visible after being set.
        /// </summary>
        public void SetCustomButton(int number, string content)
        {
            if (number == 1)
            {
                this.ButtonCustom1.Content = content;
                this.ButtonCustom1.Visibility = Visibility.Visible;
            }
            if (number == 2)
            {
                this.ButtonCustom2.Content = content;
                this.ButtonCustom2.Visibility = Visibility.Visible;
            }
        }
    }
}
