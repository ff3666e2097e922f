/*
 * A WPF dialog that lists the cameras of one multi-site group and lets the user confirm adding a
 * pending site's cameras or delete listed entries. Before showing it, the caller sets
 * SelectedGroupName and, optionally, SiteName with matching CameraNumber and SnapShot arrays. On
 * Loaded, the pending cameras are listed first with their snapshots, followed by the cameras
 * MultiSiteManager reports for the group. OK saves the pending cameras through AddSite, while
 * Delete removes entries at once through RemoveSiteCamera and also drops them from CameraNumber,
 * so OK no longer adds them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ValriRen.WPF.Utilities;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Interaction logic for WindowMultiSiteMgr.xaml
    /// </summary>
    public partial class WindowMultiSiteMgr : Window
    {
        #region Member Variables

        MultiSiteManager _multisite_mgr = new MultiSiteManager();
        /// <summary>
        /// Bound to ListBoxGroups through its DataContext; Loaded fills it, and deletions remove
        /// from it so the list and the camera count stay in step.
        /// </summary>
        ObservableCollection<MultiSiteDataSource> _odata = new ObservableCollection<MultiSiteDataSource>();

        #endregion

        #region Properties

        /// <summary>
        /// Must be set before the window loads; if it is null or empty, Loaded closes the dialog
        /// with DialogResult false.
        /// </summary>
        public string SelectedGroupName
        {
            get;
            set;
        }


        public string SiteName
        {
            get;
            set;
        }

        public string[] CameraName
        {
            get;
            set;
        }

        /// <summary>
        /// Cameras of SiteName that OK will add to the group. Loaded reads SnapShot at the same
        /// index, so SnapShot needs at least as many entries.
        /// </summary>
        public int[] CameraNumber
        {
            get;
            set;
        }

        public System.Windows.Media.ImageSource[] SnapShot
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public WindowMultiSiteMgr()
        {
            InitializeComponent();
            // Empty arrays rather than null let the Length checks and the LINQ calls in Loaded and
            // Delete run when the caller sets nothing.
            CameraNumber = new int[0];
            CameraName = new string[0];
            SnapShot = new System.Windows.Media.ImageSource[0];
            this.Loaded += new RoutedEventHandler(WindowMultiSiteManager_Loaded);
        } 

        #endregion

        #region Private Methods and Event Handlers

        void WindowMultiSiteManager_Loaded(object sender, RoutedEventArgs e)
        {
            // Set Group Name
            TextBoxGroupName.Text = SelectedGroupName;

            if (string.IsNullOrEmpty(SelectedGroupName))
            {
                MessageBoxValriren.Show(this,"Error, No Multi-Site Group Specified.");
                this.DialogResult = false;
                return;
            }

            // Pending cameras are only listed here; they reach the group only when OK calls
            // AddSite.
            if (!string.IsNullOrEmpty(SiteName) && CameraNumber.Length > 0 )
            {
                Dictionary<int, string> camera_names = _multisite_mgr.GetCameraNames(SiteName);
                for (int i = 0; i < CameraNumber.Length; i++)
                {
                    MultiSiteDataSource m = new MultiSiteDataSource();
                    m.SiteName = SiteName;
                    if (camera_names.ContainsKey(CameraNumber[i]))
                    {
                        m.CameraName = camera_names[CameraNumber[i]];
                    }
                    else
                    {
                        // Used when the site has no stored name for the number; for example,
                        // camera 3 is shown as "Camera 3".
                        m.CameraName = "Camera " + CameraNumber[i].ToString();
                    }
                    m.CameraNumber = CameraNumber[i].ToString();
                    m.SnapShot = SnapShot[i];
                    _odata.Add(m);
                }
            }

        
            // Load List Of Sites and Cameras
            Dictionary<string, List<int>> sites = new Dictionary<string, List<int>>();
            // GetSites fills a map from site name to camera numbers; if it returns false, only the
            // pending cameras are shown.
            if ( _multisite_mgr.GetSites(SelectedGroupName, out sites) )
            {
                foreach (string s in sites.Keys)
                {
                    foreach (int camera in sites[s])
                    {
                        Dictionary<int, string> camera_names = _multisite_mgr.GetCameraNames(s);
                        MultiSiteDataSource m = new MultiSiteDataSource();
                        
                        if ( camera_names.ContainsKey(camera) )
                        {
                            m.CameraName = camera_names[camera];
                        }
                        else
                        {
                            m.CameraName = "Camera " + camera.ToString();
                        }

                        m.CameraNumber = camera.ToString();
                        m.SiteName = s;

                        //
                        // Make green Snap Shot
                        //
                        ValriRen.WPF.Utilities.GraphicsHelper graphics_helper = new ValriRen.WPF.Utilities.GraphicsHelper();
                        // Stored cameras come with no snapshot, so each gets a 320x240 solid
                        // DarkSeaGreen image instead.
                        m.SnapShot = graphics_helper.CreateImageSource(new Size(320, 240), Brushes.DarkSeaGreen);

                        _odata.Add(m);
                    }
                }
            }

            // Set Items Source
            this.ListBoxGroups.DataContext = _odata;
            // Set Total
            TextBoxCameraCount.Text = "Cameras : " + _odata.Count.ToString();

        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // With no pending site, OK has nothing to save and closes with DialogResult true.
            if (!string.IsNullOrEmpty(SiteName))
            {

                // ok starts false, so a non-empty SiteName with an empty CameraNumber shows the
                // error message instead of closing.
                bool ok = false;
                for (int i = 0; i < CameraNumber.Length; i++) 
                {
                    // The loop stops at the first failed AddSite. Cameras already added stay
                    // added, and the dialog remains open after the message.
                    ok = _multisite_mgr.AddSite(SelectedGroupName, SiteName, CameraNumber[i]);
                    if (!ok)
                    {
                        break;
                    }
                }

                if (ok)
                {
                    this.DialogResult = true;
                    return;
                }
                else
                {
                    MessageBoxValriren.Show(this,"There was an error saving the site information.");
                    return;
                }
            }

            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {

            // When more than one item is selected, a single confirmation covers all of them.
            if (ListBoxGroups.SelectedItems.Count > 1)
            {
                if (MessageBoxValriren.Show(
                    this,
                    "Delete " + ListBoxGroups.SelectedItems.Count.ToString() + " Selections ?",
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The selection is copied first because each deletion removes an item from
                    // _odata, which changes SelectedItems while it is being walked.
                    List<MultiSiteDataSource> selected = ListBoxGroups.SelectedItems.Cast<MultiSiteDataSource>().ToList();
                    for (int i = 0; i < selected.Count; i++)
                    {
                        _DeleteSelectedItem(selected[i]);
                    }

                    return;
                }
            }
            else if (ListBoxGroups.SelectedItem != null)
            {
                MultiSiteDataSource m = (MultiSiteDataSource)this.ListBoxGroups.SelectedItem;

                if (MessageBoxValriren.Show(
                    this,
                    "Delete : " + Environment.NewLine +
                    "Site : " + m.SiteName + Environment.NewLine +
                    "Camera Name : " + m.CameraName + Environment.NewLine +
                    "Camera # " + m.CameraNumber,
                    "Confirm",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _DeleteSelectedItem(m);
                }

            }

        }

        /// <summary>
        /// Deletes one entry from the pending set, the bound list and the stored group, then
        /// refreshes the count.
        /// </summary>
        private void _DeleteSelectedItem(MultiSiteDataSource m)
        {
            // Is this a camera of the current site ? If so, don't add it on OK
            if (m.SiteName == SiteName &&
                CameraNumber.Any(c => c.ToString() == m.CameraNumber))
            {
                // The comparison uses strings because the data source holds the number as text.
                // For example, pending [2, 5] with "5" deleted leaves [2].
                CameraNumber = CameraNumber.Where(c => c.ToString() != m.CameraNumber).ToArray();
                if (CameraNumber.Length == 0)
                {
                    // Once no pending cameras remain, clearing SiteName makes OK skip AddSite and
                    // close with true.
                    SiteName = String.Empty;
                }
            }

            // Remove from Data Set
            _odata.Remove(m);
            // This runs for pending cameras too, even though they were never added.
            // Convert.ToInt32 turns the displayed text back into the number.
            _multisite_mgr.RemoveSiteCamera(SelectedGroupName, m.SiteName, Convert.ToInt32(m.CameraNumber));

            // Set Total
            TextBoxCameraCount.Text = "Cameras : " + _odata.Count.ToString();
        }

        #endregion
    }
}
