/*
 * Dialog for adding or editing a site's connection, bound to a SiteDataItem. AddDataContext has to
 * be called before the dialog is shown: it sets the binding source and keeps a clone of the
 * Connection. Cancel puts that clone back, undoing edits made through the bindings. Save closes
 * with true only when validation passes, and Remove closes with true and DeleteItem set. The port
 * check box sets both ports to zero and keeps the old text, so unchecking the box restores it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;


namespace SiteManager
{
    /// <summary>
    /// Interaction logic for WindowAddEdit.xaml
    /// </summary>
    public partial class WindowAddEdit : Window
    {
        private UniversalConnectionInformation _connection_copy;
        /// <summary>
        /// The caller sets this to true before showing the dialog to reveal the Remove button.
        /// Loaded resets it, so it ends true only when Remove is clicked.
        /// </summary>
        public bool DeleteItem { get; set; }

        /// <summary>
        /// Port text backups used by CheckBoxPort_Click; they stay "0" until the box is first
        /// checked.
        /// </summary>
        private string _old_general_port = "0";

        private string _old_setup_port = "0";
        public WindowAddEdit()
        {
            InitializeComponent();
            buttonRemove.Visibility = Visibility.Hidden;
            DeleteItem = false;
            this.Loaded += new RoutedEventHandler(WindowAddEdit_Loaded);
        }

        void WindowAddEdit_Loaded(object sender, RoutedEventArgs e)
        {
            buttonRemove.Visibility = (DeleteItem == true) ? Visibility.Visible : Visibility.Hidden;
            DeleteItem = false;
            TextBoxUsername.Focus();
            buttonCancel.Focus();

            // The check box is cleared only when both ports are non-zero; otherwise it keeps the
            // state set in XAML.
            if (MainGrid.DataContext != null)
                if (((SiteDataItem)MainGrid.DataContext).Connection.Port1 != 0 && ((SiteDataItem)MainGrid.DataContext).Connection.Port2 != 0)
                {
                    CheckBoxPort.IsChecked = false;
                }
        }

        public void AddDataContext(object  datacontext)
        {
            MainGrid.DataContext = datacontext;

            //make a copy
            ValriRen.Utilities.XML.Binary.Serialize clone = new ValriRen.Utilities.XML.Binary.Serialize();
            // Cancel swaps this object in as the Connection, which discards whatever the two-way
            // bindings wrote to the object being edited.
            _connection_copy = (UniversalConnectionInformation)clone.CloneObject(((SiteDataItem)datacontext).Connection);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no AddDataContext call the copy is null, and edits made before Cancel stay in
            // place.
            if (_connection_copy != null)
            {
                ((SiteDataItem)MainGrid.DataContext).Connection = _connection_copy;
            }
            this.DialogResult = false;
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            if (IsValid() == true)
            {
                this.DialogResult = true;
            }
        }

        /// <summary>
        /// Pushes the current text through the binding so that its validation rules run even if the
        /// box never lost focus. It then reports whether the box is free of errors.
        /// </summary>
        private bool ForceValidation(TextBox textbox)
        {
            textbox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            return (!Validation.GetHasError(textbox));
        }

        private void TextBoxUsername_Error(object sender, ValidationErrorEventArgs e)
        {

        }

        /// <summary>
        /// Checks stop at the first failure, so later boxes are not revalidated; an invalid
        /// username, for example, leaves the site name unchecked. The ports are checked only when
        /// the check box is clear, and the password is checked last.
        /// </summary>
        private bool IsValid()
        {
            bool ret = false;
            ret = ForceValidation(TextBoxUsername);
            ret = (ret == true) ? ForceValidation(textBoxSiteName) : ret;
            ret = (ret == true) ? ForceValidation(textBoxSerialIP) : ret;

            if (ret == true)
            {
                //if the check box is checked, do not require the ports
                if (CheckBoxPort.IsChecked.Value == false)
                {
                    ret = (ret == true) ? ForceValidation(textboxVideoClipServerPort) : ret;
                    ret = (ret == true) ? ForceValidation(textBoxGeneralPort) : ret;
                }
            }

            // The password box has no binding, so its rule is run by hand on the Password text.
            AddSiteUserPassValidators password_validator = new AddSiteUserPassValidators();
            password_validator.MaximumLength = 1;    
            password_validator.MaximumLength = 20;    
            password_validator.ValidationType = AddSiteUserPassValidators.ValidationTypes.UsernamePassword;
            ret = ret == true ? password_validator.Validate(textBoxPassword.Password, null).IsValid : ret;
            
            return ret;
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {
            DeleteItem = true;
            this.DialogResult = true;
        }

        /// <summary>
        /// Colours the password box white or red using the same rule IsValid uses.
        /// </summary>
        private void textBoxPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            AddSiteUserPassValidators password_validator = new AddSiteUserPassValidators();
            password_validator.MaximumLength = 1;
            password_validator.MaximumLength = 20;
            password_validator.ValidationType = AddSiteUserPassValidators.ValidationTypes.UsernamePassword;
            if (password_validator.Validate(textBoxPassword.Password, null).IsValid == true)
            {
                textBoxPassword.Background = Brushes.White;
            }
            else
            {
                textBoxPassword.Background = Brushes.Red;
            }
        }

        /// <summary>
        /// Port text reaches Connection only when it parses as an integer. General port goes to
        /// Port1 and video clip server port to Port2. For example, checking the box writes "0" to
        /// both boxes, giving Port1 = 0 and Port2 = 0. Unchecking restores "8080", which sets the
        /// port back to 8080, while text like "abc" leaves it as it was.
        /// </summary>
        private void CheckBoxPort_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            if (CheckBoxPort.IsChecked.Value == true)
            {
                //backup
                _old_setup_port = textboxVideoClipServerPort.Text;
                _old_general_port = textBoxGeneralPort.Text;

                //set
                textboxVideoClipServerPort.Text = "0";
                textBoxGeneralPort.Text = "0";

                ret = true;
            }
            else
            {
                //restore
                textboxVideoClipServerPort.Text = _old_setup_port;
                textBoxGeneralPort.Text = _old_general_port;
                // && short-circuits, so the second port is revalidated only if the first passes.
                // If either port fails, the Connection ports are left unchanged.
                ret = ForceValidation(textboxVideoClipServerPort) && ForceValidation(textBoxGeneralPort);
            }

            if (ret == true)
            {
                int port = 0;
                if (int.TryParse(textBoxGeneralPort.Text, out port) == true)
                {
                    ((SiteDataItem)MainGrid.DataContext).Connection.Port1 = port;
                }

                if (int.TryParse(textboxVideoClipServerPort.Text, out port) == true)
                {
                    ((SiteDataItem)MainGrid.DataContext).Connection.Port2 = port;
                }
            }
            
        }
    }
}
