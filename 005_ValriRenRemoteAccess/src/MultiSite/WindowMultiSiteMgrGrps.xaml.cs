/*
 * Lets the user pick, add, rename and delete multi-site groups stored through MultiSiteManager,
 * then hands the chosen group to WindowMultiSiteMgr. The list box holds plain group-name strings,
 * and the handlers cast the selected item back to string. LoadGroups rebuilds that list from
 * storage after every change. The caller may set SelectedGroupName, SiteName and the parallel
 * camera arrays before showing this window; these are passed on to the manager window, whose
 * dialog result becomes this window's. If SelectedGroupName already names a listed group when the
 * window loads, the manager window opens straight away.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using ValriRen.RemoteAccess.MultiSite;

using ValriRen.NVR;
using ValriRen.NVR.Networking;

namespace ValriRen.RemoteAccess.MultiSite
{
    /// <summary>
    /// WindowMultiSiteMgrGrps
    /// </summary>
    public partial class WindowMultiSiteMgrGrps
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
        /// New
        /// </summary>
        public WindowMultiSiteMgrGrps()
        {
            InitializeComponent();

            // Empty arrays rather than null, so the manager window can read CameraID.Length and
            // loop over the arrays even when the caller supplies no cameras.
            CameraName = new string[] {};
            CameraID = new int[] {};
            SnapShot = new System.Windows.Media.ImageSource[] {};

            // The group check runs on Loaded, after the caller has had the chance to set
            // SelectedGroupName.
            this.Loaded += new System.Windows.RoutedEventHandler(WindowMultiSiteMgrGrps_Loaded);
        }

        /// <summary>
        /// WindowMultiSiteMgrGrps_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WindowMultiSiteMgrGrps_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The list must be filled before the loop below can look for SelectedGroupName in it.
            LoadGroups();

            if(!String.IsNullOrEmpty(SelectedGroupName))
            {
                // This is a valid selected group.... Lets check that the passed name is valid
                bool bSelected = false;
                for(int i=0; i < ListBoxGroups.Items.Count; i++)
                {
                    // Matching is exact and case-sensitive, so a stored group "Home" is not found
                    // for "home". In that case the window simply stays open on the list.
                    bSelected = ((string)ListBoxGroups.Items[i]) == SelectedGroupName;
                    if (bSelected)
                        break;
                }

                if(bSelected)
                {
                    _DisplayMultiSiteMgrWindow();
                }
            }
        }

        /// <summary>
        /// Load the groups
        /// </summary>
        private void LoadGroups()
        {
            // Clear
            ListBoxGroups.Items.Clear();

            // Load
            List<string> group_names = _multisite_mgr.GetGroups();
            // Names arrive in stored order. Clearing first keeps entries from repeating across
            // reloads, and it also drops the current selection.
            foreach (string name in group_names)
            {
                ListBoxGroups.Items.Add(name);
            }

        }

        /// <summary>
        /// ButtonAddNew_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonAddNew_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Validate
            if (String.IsNullOrEmpty(TextBoxNewGroup.Text) || TextBoxNewGroup.Text.Trim().Length == 0)
            {
                // Text made only of spaces counts as empty, and it is cleared from the box.
                System.Windows.MessageBox.Show("Please enter a valid group name.", "Error", System.Windows.MessageBoxButton.OK);
                TextBoxNewGroup.Text = String.Empty;
                return;
            }

            // New group
            if (this._multisite_mgr.GroupExists(TextBoxNewGroup.Text.Trim()))
            {
                // GroupExists trims and ignores case, so "home " is refused when "Home" exists.
                // The text is left in place for the user to edit.
                System.Windows.MessageBox.Show("Group name already exists.", "Error", System.Windows.MessageBoxButton.OK);
                return;
            }

            // AddGroup repeats the empty and duplicate checks and returns false for any name it
            // rejects, so this message covers whatever the checks above let through.
            if (!this._multisite_mgr.AddGroup(TextBoxNewGroup.Text.Trim()))
            {
                System.Windows.MessageBox.Show("Failed to create group name.", "Error", System.Windows.MessageBoxButton.OK);
                return;
            }

            // The box is cleared only after a successful add, and the reload then shows the new
            // group.
            TextBoxNewGroup.Text = String.Empty;

            LoadGroups();
        }

        /// <summary>
        /// ButtonDelete_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonDelete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(ListBoxGroups.SelectedItem != null)
            {
                string group_name = (string)ListBoxGroups.SelectedItem;

                // Nothing is removed unless the user answers Yes.
                if (System.Windows.MessageBox.Show("Delete group : " + group_name + " ?", "Confirm", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    // The name comes from the list, so it matches the stored name exactly.
                    // RemoveGroup needs this because it removes by exact match after its
                    // case-insensitive existence check.
                    this._multisite_mgr.RemoveGroup(group_name);

                    LoadGroups();
                }
            }
        }

        /// <summary>
        /// ButtonCancel_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; WPF allows this only when the window was
            // opened with ShowDialog.
            DialogResult = false;
        }

        /// <summary>
        /// ButtonSelect_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSelect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(ListBoxGroups.SelectedItem != null)
            {
                // Stored here so _DisplayMultiSiteMgrWindow can pass it on.
                SelectedGroupName = (string)ListBoxGroups.SelectedItem;

                _DisplayMultiSiteMgrWindow();
            }
        }

        /// <summary>
        /// Display
        /// </summary>
        private void _DisplayMultiSiteMgrWindow()
        {
            // Display Multi site manager
            WindowMultiSiteMgr multisite_mgr_window = new WindowMultiSiteMgr();

            // Owner together with CenterOwner centres the manager window over this one.
            multisite_mgr_window.Owner = this;
            
            //Display relative to owner
            multisite_mgr_window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            multisite_mgr_window.SelectedGroupName = this.SelectedGroupName;

            // The array properties are assigned by reference, so the manager window works with the
            // same arrays the caller passed in.
            multisite_mgr_window.SiteName = this.SiteName;
            multisite_mgr_window.CameraName = this.CameraName;
            multisite_mgr_window.CameraID = this.CameraID;
            multisite_mgr_window.SnapShot = this.SnapShot;

            // ShowDialog blocks until the manager window closes. Its result is copied into
            // DialogResult, which closes this window too, so choosing a group ends both windows
            // with one result.
            DialogResult = multisite_mgr_window.ShowDialog().Value;
        }

        /// <summary>
        /// ButtonRename_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonRename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(TextboxNewName.Text) && TextboxNewName.Text.Trim().Length > 0)
            {
                if (ListBoxGroups.SelectedItem != null)
                {
                    // Try to rename
                    string group_name = (string)ListBoxGroups.SelectedItem;

                    // RenameGroup fails when the old group is gone or the new name already exists
                    // ignoring case; it trims the new name before storing it. For example, "Home"
                    // to "HOME" is refused because "Home" itself matches. On failure the rename
                    // panel stays open and no message is shown.
                    if (_multisite_mgr.RenameGroup(group_name, TextboxNewName.Text))
                    {
                        LoadGroups();

                        TextboxNewName.Text = String.Empty;

                        // Only a successful rename switches back to the normal panel.
                        StackPanelRename.Visibility = System.Windows.Visibility.Collapsed;
                        StackPanelNormal.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    // No Group selected
                    System.Windows.MessageBox.Show("Please selet a group to rename.", "Alert", System.Windows.MessageBoxButton.OK);
                }
            }
            else
            {
                // Invalid entry
                System.Windows.MessageBox.Show("Please enter a valid name.", "Error", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// ButtonStartRename_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonStartRename_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Renaming takes two steps. This handler shows the rename panel filled with the
            // current name, and ButtonRename_Click or ButtonRenameCancel_Click switches back.
            if (ListBoxGroups.SelectedItem != null)
            {
                // Set existing name
                TextboxNewName.Text = (string)ListBoxGroups.SelectedItem;

                //Swap panels
                StackPanelNormal.Visibility = System.Windows.Visibility.Collapsed;
                StackPanelRename.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                System.Windows.MessageBox.Show("Please selet a group to rename.", "Alert", System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// ButtonRenameCancel_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonRenameCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //Cleanup
            TextboxNewName.Text = String.Empty;

            //Swap panels
            StackPanelRename.Visibility = System.Windows.Visibility.Collapsed;
            // Cancel stores nothing; only the text box and panels change.
            StackPanelNormal.Visibility = System.Windows.Visibility.Visible;
        }
       
    }
}
