/*
 * Lists the stored site groups and lets the user add, delete and rename them. Selecting a group
 * opens WindowMultiSiteMgr with the site name, camera arrays and snapshots passed through
 * unchanged. That child dialog's result becomes this dialog's result, which also closes it. A
 * caller can set SelectedGroupName before showing the dialog. If the name exactly matches a listed
 * group, the child opens as soon as loading finishes. Renaming swaps the normal button panel for a
 * rename panel and back.
 */
using System.Windows;
using System.Windows.Media;
using ValriRen.WPF.UI;
using System;
using System.Collections.Generic;
using ValriRen.Server.Divis;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// This class is used for displaying and managing site groups for multisite attachment enabling.
    /// </summary>
    public partial class WindowMultiSiteMgrGrps : Window
    {
        /// <summary>
        /// Set by a caller beforehand to jump straight to that group, or set by the Select button.
        /// </summary>
        public string SelectedGroupName { get; set; }

        // This is the selected site name.
        public string SiteName { get; set; }

        /// <summary>
        /// Handed on unchanged to the child window together with CameraNumber and SnapShot.
        /// </summary>
        public string[] CameraName { get; set; }
        // Define camera number identifer for this site.
        public int[] CameraNumber { get; set; }

        // List of snapshot images for this site, one for each camera.
        public ImageSource[] SnapShot { get; set; }

        private MultiSiteManager _multisite_mgr = new MultiSiteManager();

        public WindowMultiSiteMgrGrps()
        {
            InitializeComponent();

            // Empty arrays mean the child window gets non-null arrays even when the caller sets
            // none.
            CameraName = new string[0];
            CameraNumber = new int[0];
            SnapShot = new ImageSource[0];

            // The group check runs in Loaded, once the dialog is open. The code path it starts
            // assigns DialogResult, which WPF accepts only on a window shown with ShowDialog.
            this.Loaded += new RoutedEventHandler(WindowMultiSiteMgrGrps_Loaded);
        }

        private void WindowMultiSiteMgrGrps_Loaded(object sender, RoutedEventArgs e)
        {
            // Display groups.
            LoadGroups();

            // If group name is not empty; this indicates that input is requested. 
            // First check to see if group exists, if so, then do the other "pop up"
            // and return its exit status.

            if (!string.IsNullOrEmpty(SelectedGroupName))
            {
                bool result = false;

                for (int index = 0; index < this.ListBoxGroups.Items.Count; index++)
                {
                    // Exact, case-sensitive comparison with the listed names, unlike the manager's
                    // GroupExists.
                    result = (string)this.ListBoxGroups.Items[index] == SelectedGroupName;

                    if (result)
                    {
                        break;
                    }
                }

                if (result)
                {
                    _DisplayMultiSiteMgrWindow();
                }
            }
        }

        // Loads group names from multisite manager.
        private void LoadGroups()
        {
            // Cleared first so each reload after an add, delete or rename does not duplicate
            // entries.
            this.ListBoxGroups.Items.Clear();

            List<string> groups = _multisite_mgr.GetGroups();
            foreach (string group in groups)
            {
                this.ListBoxGroups.Items.Add(group);
            }
        }

        private void ButtonAddNew_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.TextBoxNewGroup.Text) ||
                this.TextBoxNewGroup.Text.Trim().Length == 0)
            {
                MessageBoxValriren.Show(this, "Please enter a valid group name.");
                this.TextBoxNewGroup.Text = string.Empty;
            }
            else
            {
                // Checked here only to show a specific message. AddGroup would also refuse a
                // duplicate name.
                if (_multisite_mgr.GroupExists(this.TextBoxNewGroup.Text.Trim()))
                {
                    MessageBoxValriren.Show(this, "Group name already exists.");
                }
                else
                {
                    if (!_multisite_mgr.AddGroup(this.TextBoxNewGroup.Text.Trim()))
                    {
                        MessageBoxValriren.Show(this, "Failed to create group name.");
                    }
                    else
                    {
                        this.TextBoxNewGroup.Text = string.Empty;
                        LoadGroups();
                    }
                }
            }
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (this.ListBoxGroups.SelectedItem != null)
            {
                string group = (string)this.ListBoxGroups.SelectedItem;

                if (MessageBoxValriren.Show(this, "Delete group : " + group + " ?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // This also deletes the sites stored for the group.
                    _multisite_mgr.RemoveGroup(group);
                    LoadGroups();
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            if (this.ListBoxGroups.SelectedItem != null)
            {
                SelectedGroupName = (string)this.ListBoxGroups.SelectedItem;

                _DisplayMultiSiteMgrWindow();
            }
        }

        private void _DisplayMultiSiteMgrWindow()
        {
            WindowMultiSiteMgr window = new WindowMultiSiteMgr();
            window.Owner = this;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.SelectedGroupName = SelectedGroupName;

            window.SiteName = this.SiteName;

            window.CameraName = this.CameraName;
            window.CameraNumber = this.CameraNumber;
            window.SnapShot = this.SnapShot;

            // Assigning the child's result closes this dialog and passes its outcome back to the
            // caller.
            this.DialogResult = window.ShowDialog();
        }

        private void ButtonRename_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.TextboxNewName.Text) && this.TextboxNewName.Text.Trim().Length > 0)
            {
                if (this.ListBoxGroups.SelectedItem != null)
                {
                    string old_name = (string)this.ListBoxGroups.SelectedItem;

                    // The manager trims the new name and refuses one that clashes with another
                    // group. On false, nothing is shown, and the rename panel stays open with the
                    // typed text.
                    if (_multisite_mgr.RenameGroup(old_name, this.TextboxNewName.Text))
                    {
                        LoadGroups();
                        this.TextboxNewName.Text = string.Empty;
                        this.StackPanelRename.Visibility = System.Windows.Visibility.Collapsed;
                        this.StackPanelNormal.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    MessageBoxValriren.Show(this, "Please selet a group to rename.");
                }
            }
            else
            {
                MessageBoxValriren.Show(this, "Please enter a valid name.");
            }
        }

        private void ButtonStartRename_Click(object sender, RoutedEventArgs e)
        {
            if (this.ListBoxGroups.SelectedItem != null)
            {
                // Starts from the current name, so the user edits it instead of retyping it.
                this.TextboxNewName.Text = (string)this.ListBoxGroups.SelectedItem;

                this.StackPanelNormal.Visibility = System.Windows.Visibility.Collapsed;
                this.StackPanelRename.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                MessageBoxValriren.Show(this, "Please selet a group to rename.");
            }
        }

        private void ButtonRenameCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clears the field so an earlier, abandoned rename does not carry over to the next
            // one.
            this.TextboxNewName.Text = string.Empty;
            this.StackPanelRename.Visibility = System.Windows.Visibility.Collapsed;
            this.StackPanelNormal.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
