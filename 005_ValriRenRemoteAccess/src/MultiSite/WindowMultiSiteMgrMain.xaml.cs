/*
 * Shows the cameras of one multi-site group and, on OK, saves a passed-in site's cameras into that
 * group. On load it builds one MultiSiteDataSource per camera and binds the collection to the list
 * box, together with a camera count. Cameras come first from SiteName with the parallel CameraID
 * and SnapShot arrays, then from the sites that GetSites returns for the group. OK calls AddSite
 * once per camera ID. When WindowMultiSiteMgrGrps opened this window, it adopts the dialog result.
 */
using System;
using System.Collections.Generic;

using ValriRen.RemoteAccess.MultiSite;

namespace ValriRen.RemoteAccess.MultiSite
{
    /// <summary>
    /// WindowMultiSiteMgr
    /// </summary>
    public partial class WindowMultiSiteMgr
    {
        /// <summary>
        /// Selected group name, if set will switch to main manager
        /// </summary>
        public string SelectedGroupName { get; set; }

        /// <summary>
        /// Site Name
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// CameraName
        /// </summary>
        public string[] CameraName { get; set; }

        /// <summary>
        /// CameraID
        /// </summary>
        public int[] CameraID { get; set; }

        /// <summary>
        /// Snap shots
        /// </summary>
        public System.Windows.Media.ImageSource[] SnapShot { get; set; }

        /// <summary>
        /// MultiSite manager
        /// </summary>
        MultiSiteManager _multisite_mgr = new MultiSiteManager();

        /// <summary>
        /// MultiSite data source
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<MultiSiteDataSource> _odata = new System.Collections.ObjectModel.ObservableCollection<MultiSiteDataSource>();

        /// <summary>
        /// New
        /// </summary>
        public WindowMultiSiteMgr()
        {
            InitializeComponent();

            // Empty arrays keep the Length checks and loops below working when the caller sets
            // nothing.
            CameraID = new int[] {};
            CameraName = new string[] {};
            SnapShot = new System.Windows.Media.ImageSource[] { };

            // Loading waits for Loaded so the property values set by the caller are in place.
            this.Loaded += new System.Windows.RoutedEventHandler(WindowMultiSiteManager_Loaded);
        }

        /// <summary>
        /// WindowMultiSiteManager_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WindowMultiSiteManager_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set name
            TextBoxGroupName.Text = this.SelectedGroupName;

            // Check for no group specified
            if (String.IsNullOrEmpty(this.SelectedGroupName))
            {
                System.Windows.MessageBox.Show("Error, No Multi-Site Group Specified.", "Error", System.Windows.MessageBoxButton.OK);
                // Without a group there is nothing to show or save, so the dialog closes with
                // false right away.
                DialogResult = false;
                return;
            }

            // Add initial items
            if (!String.IsNullOrEmpty(this.SiteName) && CameraID.Length > 0)
            {
                // Names are looked up once for the passed site.
                Dictionary<int, string> names = this._multisite_mgr.GetCameraNames(this.SiteName);

                for (int i = 0; i < CameraID.Length; i++)
                {
                    MultiSiteDataSource m = new MultiSiteDataSource();
                    m.SiteName = SiteName;

                    if (names.ContainsKey(CameraID[i]))
                    {
                        m.CameraName = names[CameraID[i]];
                    }
                    else
                    {
                        // An ID with no recorded name gets a label built from its number; for
                        // example, ID 3 becomes "Camera 3".
                        m.CameraName = "Camera " + CameraID[i].ToString();
                    }

                    m.CameraNumber = CameraID[i].ToString();
                    // SnapShot is indexed in step with CameraID. It must have at least as many
                    // entries, or this throws IndexOutOfRangeException.
                    m.SnapShot = SnapShot[i];

                    _odata.Add(m);
                }
            }

            Dictionary<string, List<int>> sites = new Dictionary<string,List<int>>();
            // The out parameter replaces the dictionary created above, and entries are added only
            // when GetSites returns true.
            if (this._multisite_mgr.GetSites(this.SelectedGroupName, out sites))
            {
                foreach (string site in sites.Keys)
                {
                    foreach (int id in sites[site])
                    {
                        Dictionary<int, string> names = this._multisite_mgr.GetCameraNames(site);

                        MultiSiteDataSource m = new MultiSiteDataSource();

                        if (names.ContainsKey(id))
                        {
                            m.CameraName = names[id];
                        }
                        else
                        {
                            m.CameraName = "Camera " + id.ToString();
                        }

                        m.CameraNumber = id.ToString();
                        m.SiteName = site;

                        ValriRen.WPF.Utilities.GraphicsHelper gh = new WPF.Utilities.GraphicsHelper();
                        // Stored entries carry no snapshot, so each one gets a plain 320 by 240
                        // placeholder image.
                        m.SnapShot = gh.CreateImageSource(new System.Windows.Size(320, 240), System.Windows.Media.Brushes.DarkSeaGreen);

                        _odata.Add(m);
                    }
                }
            }

            // The list box binds to the collection through DataContext, and the count text is set
            // only here.
            this.ListBoxGroups.DataContext = _odata;
            TextBoxCameraCount.Text = "Cameras : " + _odata.Count.ToString();
        }

        /// <summary>
        /// ButtonOk_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(!String.IsNullOrEmpty(this.SiteName))
            {
                bool ret_val = false;

                // Add site to group
                for (int i = 0; i < this.CameraID.Length; i++)
                {
                    // Each AddSite call loads, changes and saves the whole group list, so IDs
                    // added earlier stay saved if a later call fails. AddSite returns false when
                    // the group is not found, ignoring case and surrounding spaces. It skips an ID
                    // of -1 or one the site already holds, but still returns true for those.
                    ret_val = _multisite_mgr.AddSite(SelectedGroupName, this.SiteName, this.CameraID[i]);
                    // The first failure stops the loop, so later IDs are not tried.
                    if (!ret_val)
                        break;
                }

                if (ret_val)
                {
                    DialogResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show("There was an error saving the site information.", "Error", System.Windows.MessageBoxButton.OK);
                }
            }
            else
            {
                // With no site passed in there is nothing to save, so OK just closes with true.
                DialogResult = true;
            }
        }

        /// <summary>
        /// ButtonCancel_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes with false and saves nothing.
            DialogResult = false;
        }

        /// <summary>
        /// ButtonDelete_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Delete selected item
        /// </summary>
        /// <param name="m"></param>
        private void _DeleteSelectedItem(MultiSiteDataSource m)
        {
        }
    }
}
