/*
 * Shows one VideoBookmark for confirmation, wrapping it on load in a BookmarkDisplay with every
 * adorner from the helper and binding that to the main grid. Set End Time closes with true and
 * clears CreateNewBookmark, Create New closes with true and leaves it true, and Cancel closes with
 * false. Callers therefore read both DialogResult and CreateNewBookmark. Camera and handler-type
 * changes act directly on the display object.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Bookmarks.Adorners;
using System.Globalization;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks
{
    public partial class WindowConfirmBookmark : Window
    {
        /// <summary>
        /// Set by the caller before the window loads; it is applied to the Set End Time button only
        /// when a bookmark is present.
        /// </summary>
        public bool EnableEndTimeButton { get; set; }
        public bool CreateNewBookmark { get; set; }

        public VideoBookmark Bookmark { get; set; }

        public IBookmarkUIHelper BookmarkUIHelper { get; set; }

        /// <summary>
        /// Created in the Loaded handler only when Bookmark is set; the camera and type handlers
        /// both work on it.
        /// </summary>
        private BookmarkDisplay _bdisplay = null;

        public WindowConfirmBookmark()
        {
            InitializeComponent();

            EnableEndTimeButton = false;
            CreateNewBookmark = true;

            buttonCancel.Click += new RoutedEventHandler(buttonCancel_Click);
            buttonCreateNew.Click += new RoutedEventHandler(buttonCreateNew_Click);
            buttonSetEndTime.Click += new RoutedEventHandler(buttonSetEndTime_Click);
            this.Loaded += new RoutedEventHandler(WBookmarkConfirm_Loaded);
        }

        private void WBookmarkConfirm_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a bookmark there is nothing to bind, so only Create New is disabled.
            if (Bookmark != null)
            {
                _bdisplay = new BookmarkDisplay(Bookmark);

                List<BookmarkAdorner> adorners = BookmarkUIHelper.GetAdorners();
                foreach (BookmarkAdorner item in adorners)
                {
                    _bdisplay.AddAdorner(item);
                }

                gridMain.DataContext = _bdisplay;

                buttonSetEndTime.IsEnabled = EnableEndTimeButton;
            }
            else
                buttonCreateNew.IsEnabled = false;
        }

        private void buttonSetEndTime_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before closing so the caller can tell this choice from Create New, which
            // also returns true.
            CreateNewBookmark = false;
            this.DialogResult = true;
        }

        private void buttonCreateNew_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnChangeCamera_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var window = new UI.ClientServerCommon.WindowCameraSelection();
            window.MultiSelect = true;
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.SelectedImageIDs = _bdisplay.GetMultiSelectedCameraIDList().ToList();

            //force populating the window with at least one camera
            if (window.SelectedImageIDs.Count == 0)
                window.SelectedImageIDs = new List<int>() { _bdisplay.Bookmark.CameraID };

            var devices = BookmarkUIHelper.GetDevices();

            Constants cns = new Constants();
            
            List<int> device_ids = new List<int>();
            
            foreach (var device in devices)
            {
                // Only add INSTALLED devices to the filter list
                if (device.Properties.Get<bool>(cns.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false))
                {
                    window.AddSampleImage(device.ID, BookmarkUIHelper.GetSampleImage(device.ID), device.FriendlyName);
                    device_ids.Add(device.ID);
                }
            }
            
            //Get Database Cameras (even deactivated deleted ones)
            var camera_ids = BookmarkUIHelper.GetAllCameraIDsFromDatabase();
            // Cameras known only to the database are numbered from 1 in the order they are
            // returned, skipping active IDs: database IDs 3, 5, 7 with 5 active give 3 as Database
            // Camera# 1 and 7 as Database Camera# 2.
            int ct = 1;
            foreach (var id in camera_ids)
            {
                if (!device_ids.Contains(id))
                {
                    window.AddSampleImage(id, BookmarkUIHelper.GetSampleImage(id), "Database Camera# " + ct.ToString(), false);
                    ct++;
                }
            }

            // A true result with cameras chosen updates the selection. A true result with none
            // clears it and sets the type combo to the default adorner's handler type in title
            // case, which raises comboTypes_SelectionChanged if the selection changes.
            if (window.ShowDialog().Value)
            {
                if (window.SelectedImageIDs.Count > 0)
                {
                    _bdisplay.UpdateMultiSelectedCameraIDList(window.SelectedImageIDs, devices);
                }
                else
                {
                    _bdisplay.ClearMultiSelectedCameraIDList(true);
                    comboTypes.SelectedItem = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(BookmarkUIHelper.GetDefaultAdorner().HandlerType);
                }            
            }
        }

        /// <summary>
        /// Compares the combo text with each adorner's HandlerType in lower case and applies the
        /// first match, so Motion matches motion; if nothing matches, the current handler stays.
        /// </summary>
        private void comboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string handler_type = (string)comboTypes.SelectedItem;
            if (!string.IsNullOrEmpty(handler_type))
            {
                List<BookmarkAdorner> adorners = BookmarkUIHelper.GetAdorners();
                foreach (BookmarkAdorner item in adorners)
                {
                    if (item.HandlerType.ToLower() == handler_type.ToLower())
                    {
                        _bdisplay.SetHandlerType(item);
                        break;
                    }
                }
            }
        }
    }
}
