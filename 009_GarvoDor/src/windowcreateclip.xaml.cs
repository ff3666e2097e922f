/*
 * Dialog that sets a clip's length from a bookmark's start time and chooses fast or custom-layout
 * extraction. The caller sets Bookmark, FastClip and FilePlayer before showing it. On Start, the
 * bookmark receives an EndDate and a "fastclip" property, which the clip extraction helper reads
 * to choose its extractor.
 */
using System;
using System.Windows;
using Fc = ValriRen.NVR.VideoDatabase;
using Nsc = ValriRen.NVR.Utilities;

namespace GarvoDor
{
    public partial class WindowCreateClip : Window
    {
        public bool FilePlayer{ get; set;}
        public bool FastClip{ get; set; }
        public Fc.VideoBookmark Bookmark { get; set; }

        public WindowCreateClip()
        {
            InitializeComponent();

            // Hours run from 0 to 12, and minutes and seconds from 0 to 59.
            for (int x = 0; x < 13; ++x)
            {
                cmbHours.Items.Add(x);
            }

            for (int x = 0; x < 60; ++x)
            {
                cmbMinutes.Items.Add(x);
                cmbSeconds.Items.Add(x);
            }

            // The default duration is 0:02:00. The selected items are boxed ints that match the
            // items just added.
            cmbHours.SelectedItem = 0;
            cmbMinutes.SelectedItem = 2;
            cmbSeconds.SelectedItem = 0;

            FastClip = true;

            this.Loaded += WindowCreateClip_Loaded;
        }

        void WindowCreateClip_Loaded(object sender, RoutedEventArgs e)
        {
            // Fast mode turns off the layout button and gives the bookmark a layout with every
            // caption item hidden.
            if (FastClip)
            {
                btnImagelayout.IsEnabled = false;

                if (Bookmark != null)
                {
                    Nsc.ImageLayoutParameters ilp = new Nsc.ImageLayoutParameters();

                    ilp.ShowCameraName = false;
                    ilp.ShowCameraNumber = false;
                    ilp.ShowDateTime = false;
                    ilp.ShowNotes = false;
                    ilp.ShowSiteName = false;

                    Bookmark.SetImageLayoutParameters(ilp);
                }
            }
            else
            {
                // Non-fast mode opens with the fast box unchecked and the layout button usable.
                checkBoxFast.IsChecked = false;

                btnImagelayout.IsEnabled = true;
            }

            if (Bookmark != null)
            {
                textblockCameraName.Text = Bookmark.CameraName;
                textblockStartTime.Text = Bookmark.StartDate.ToString();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // The casts rely on the combo items being the ints added in the constructor, and on a
            // selection always existing from the defaults.
            int h = (int)cmbHours.SelectedItem;
            int m = (int)cmbMinutes.SelectedItem;
            int s = (int)cmbSeconds.SelectedItem;

            // A zero duration is rejected. For example, 0:02:00 sets EndDate to StartDate plus two
            // minutes.
            if (h > 0 || m > 0 || s > 0)
            {
                Bookmark.EndDate = Bookmark.StartDate.Add(new TimeSpan(h, m, s));
                // The checkbox state at the moment Start is pressed decides which extractor runs
                // later.
                Bookmark.Properties.Set("fastclip", checkBoxFast.IsChecked.Value);
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please select a valid duration.");
            }
        }

        private void btnImagelayout_Click(object sender, RoutedEventArgs e)
        {
            var uivideoview = new Nsc.UI.ImageLayoutConfiguration();
            uivideoview.Owner = this;
            uivideoview.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            uivideoview.Bookmark = Bookmark;
            uivideoview.ShowSaveAsDialog = false;
            uivideoview.ShowSpecialTab = false;
            uivideoview.ShowCopyToClipboard = false;
            // For a file player, the layout editor opens with caption items unchecked.
            uivideoview.StartWithCaptionItemsUnchecked = FilePlayer;

            // The chosen layout is copied back and marked custom only when the editor is
            // confirmed.
            if (uivideoview.ShowDialog().Value)
            {
                Bookmark.SetImageLayoutParameters(uivideoview.Bookmark.GetImageLayoutParameters());
                Bookmark.UseCustomImageLayout = true;
            }
        }

        private void checkBoxFast_Click(object sender, RoutedEventArgs e)
        {
            // Layout editing is offered only when fast extraction is off.
            btnImagelayout.IsEnabled = !checkBoxFast.IsChecked.Value;
        }
    }
}
