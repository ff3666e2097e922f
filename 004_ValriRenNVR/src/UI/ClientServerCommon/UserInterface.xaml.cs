/*
 * A window that reads users from UserManagerUIHelper into a list and shows one at a time in the
 * form fields, camera rows and authorization boxes. Picking a user or pressing New calls
 * _ShowUser, which sets _edited_user and refills the form. Save builds a user from the form,
 * checks it, then calls Update under the old username or Add for a new user. After a save or
 * removal the list is reloaded through _LoadUsers. UserManagerUIHelper must be set before the
 * window loads, because the Loaded handler calls it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.UserAccess;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Lists the users of the NVR and edits one at a time: credentials, level, authorization flags
    /// and camera rights. The last administrator can be neither removed nor demoted.
    /// </summary>
    public partial class UserInterface : Window
    {
        #region Properties
        /// <summary>
        /// Used without a null check in every handler.
        /// </summary>
        public IUserManagerUIHelper UserManagerUIHelper { get; set; }
        #endregion

        #region Fields
        /// <summary>
        /// The user being edited as loaded, null for a new user.
        /// </summary>
        private UserInformation _edited_user;
        /// <summary>
        /// Filled once in the Loaded handler, one entry per single-bit UserAuthority value; Save
        /// and _ShowUser walk it to write and show the flags.
        /// </summary>
        private Dictionary<UserAuthority, CheckBox> _authority_boxes = new Dictionary<UserAuthority, CheckBox>();
        /// <summary>
        /// A row's index is its camera number, and the shown number is one higher: row 0 shows
        /// camera 1.
        /// </summary>
        private ObservableCollection<CameraPermissionsDisplaySource> _cameras = new ObservableCollection<CameraPermissionsDisplaySource>();
        private Dictionary<int, string> _camera_names = new Dictionary<int, string>();
        /// <summary>
        /// Read once on load; every user shown gets this many camera rows.
        /// </summary>
        private int _maximum_cameras;
        #endregion

        #region Constructor
        public UserInterface()
        {
            InitializeComponent();
            this.Loaded += UserInterface_Loaded;
        }
        #endregion

        #region Event Handlers
        private void UserInterface_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxLevel.ItemsSource = Enum.GetValues(typeof(UserLevel));
            // One box per single-bit flag; LiveView (0) is always granted and All is every flag.
            foreach (UserAuthority authority in Enum.GetValues(typeof(UserAuthority)))
            {
                int value = (int)authority;
                // value & (value - 1) clears the lowest set bit, so the result is 0 only for a
                // single bit: 4 & 3 = 0 gets a box, 6 & 5 = 4 does not.
                if (value != 0 && (value & (value - 1)) == 0)
                {
                    CheckBox box = new CheckBox { Content = authority.ToString(), Margin = new Thickness(4) };
                    wrapPanelAuthorization.Children.Add(box);
                    _authority_boxes[authority] = box;
                }
            }
            _maximum_cameras = UserManagerUIHelper.GetMaximumSupportedCameras();
            _camera_names = UserManagerUIHelper.GetCameraNames();
            listBoxCameras.DataContext = _cameras;
            // No username matches null, so the form opens blank as a new user.
            _LoadUsers(null);
        }

        private void listBoxUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listBoxUsers.SelectedItem != null)
                _ShowUser((UserInformation)listBoxUsers.SelectedItem);
        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            // The SelectionChanged handler ignores a null selection, so the blank form must be
            // shown here directly.
            listBoxUsers.SelectedItem = null;
            _ShowUser(null);
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            UserInformation user = (UserInformation)listBoxUsers.SelectedItem;
            if (user == null)
                return;
            // An administrator is removed only when IsAnyAdminUserLeft returns true for this
            // username.
            if (user.AuthorityLevel == UserLevel.Administrator && !UserManagerUIHelper.IsAnyAdminUserLeft(user.Username))
            {
                SelectionMenuHelper.ShowDialogOk(this, "The last administrator cannot be removed.");
                return;
            }
            // Only a dialog result of 0 removes the user.
            if (SelectionMenuHelper.ShowDialogYesNo(this, "Remove user " + user.Username + " ?") == 0)
            {
                UserManagerUIHelper.Remove(user.Username);
                _LoadUsers(null);
            }
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // _edited_user itself is not written to, so the demotion check below still reads the
            // level as loaded, and Update finds the user under the old username even after a
            // rename.
            UserInformation user = _edited_user != null ? _edited_user.Copy() : new UserInformation();
            user.Username = textBoxUsername.Text.Trim();
            user.Password = passwordBoxPassword.Password;
            foreach (KeyValuePair<UserAuthority, CheckBox> authority in _authority_boxes)
                user.SetAuthorization(authority.Key, authority.Value.IsChecked == true);
            // Rights are keyed by camera number (CAMERA_NUMBER); the rows are in that order.
            for (int camera_number = 0; camera_number < _cameras.Count; camera_number++)
                user.SetCameraAccess(camera_number, _cameras[camera_number].Permitted);
            // Setting flags or rights re-enables a disabled account, so the chosen level goes last.
            user.AuthorityLevel = (UserLevel)comboBoxLevel.SelectedItem;

            string message = null;
            // Only the first failing check sets the message, and Update or Add run only after
            // every check has passed.
            if (!user.ValidateUsername())
                message = "The username must be 1 to 20 letters or digits.";
            else if (!user.ValidatePassword())
                message = "The password must be 1 to 20 letters or digits.";
            else if (_edited_user != null && _edited_user.AuthorityLevel == UserLevel.Administrator && user.AuthorityLevel != UserLevel.Administrator
                && !UserManagerUIHelper.IsAnyAdminUserLeft(_edited_user.Username))
                message = "The last administrator cannot be demoted.";
            else if (!(_edited_user != null ? UserManagerUIHelper.Update(_edited_user.Username, user) : UserManagerUIHelper.Add(user)))
                message = "The user could not be saved.";

            // On success the list is reloaded and the saved user is selected again by its possibly
            // new name.
            if (message != null)
                SelectionMenuHelper.ShowDialogOk(this, message);
            else
                _LoadUsers(user.Username);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reloads the user list and selects the named user (or shows an empty new user).
        /// </summary>
        private void _LoadUsers(string selected_username)
        {
            List<UserInformation> users = UserManagerUIHelper.GetUsers();
            listBoxUsers.ItemsSource = users;
            // Setting the selection to a matching user raises SelectionChanged, which shows that
            // user; with no match nothing is raised, so the blank form is shown below.
            UserInformation selected = users.FirstOrDefault(u => u.Username == selected_username);
            listBoxUsers.SelectedItem = selected;
            if (selected == null)
                _ShowUser(null);
        }

        private void _ShowUser(UserInformation user)
        {
            _edited_user = user;
            // A blank UserInformation supplies the defaults of the new-user form.
            UserInformation shown = user ?? new UserInformation();
            textBoxUsername.Text = shown.Username;
            passwordBoxPassword.Password = shown.Password;
            comboBoxLevel.SelectedItem = shown.AuthorityLevel;
            foreach (KeyValuePair<UserAuthority, CheckBox> authority in _authority_boxes)
                authority.Value.IsChecked = (shown.Authorization & authority.Key) == authority.Key;

            _cameras.Clear();
            // Cameras with no stored name get a null name, and cameras absent from CameraAccess
            // get false, because TryGetValue leaves the default when the key is missing.
            for (int camera_number = 0; camera_number < _maximum_cameras; camera_number++)
            {
                string name;
                bool permitted;
                _camera_names.TryGetValue(camera_number, out name);
                shown.CameraAccess.TryGetValue(camera_number, out permitted);
                _cameras.Add(new CameraPermissionsDisplaySource(camera_number + 1, permitted, name));
            }
        }
        #endregion
    }
}
