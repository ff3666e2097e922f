/*
 * Code-behind for the login dialog. Callers set ConnectionInfo, PreviousConnections,
 * RememberLoginInfo and AutoLogin before ShowDialog, because the Loaded handler reads them to fill
 * the host combo box and credential fields. Login parses the combo text as host[:port], builds a
 * new ConnectionInformation and closes with DialogResult true, while Exit closes with false. The
 * dialog also drags its owner window along when moved, can open a device-discovery window, and
 * removes entries from PreviousConnections in place.
 */
using System;
using System.Collections.Generic;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.ClientServerCommon;

using ValriRen.NVR;

using ValriRen.NVR.Utilities;

namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Interaction logic for WindowLogin.xaml
    /// </summary>
    public partial class WindowLogin : Window
    {
		/// <summary>
		/// Read at load to set the checkbox and on combo selection to decide whether stored
		/// credentials are filled in; overwritten from the checkbox on login.
		/// </summary>
		public bool RememberLoginInfo { get; set; }

		/// <summary>
		/// Replaced by a new object on a successful login click, so callers must read it after
		/// ShowDialog rather than keep the instance they passed in.
		/// </summary>
		public ConnectionInformation ConnectionInfo { get; set; }

		// Client may have specified a previous connections dictionary object ... if so, they can store it to file at their leisure.
		public Dictionary<String, ConnectionInformation> PreviousConnections { get; set; }

		// Pass in alternative implementation if Local NVR discovery goes outside of known procedures
		public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

		public bool AutoLogin { get; set; }

		/// <summary>
		/// Dialog position relative to the owner, captured in Loaded and used by
		/// WindowLogin_LocationChanged to keep the owner at the same offset.
		/// </summary>
		private double _offset_left = 0;
		private double _offset_top = 0;

		/// <summary>
		/// Set by the remove handlers so that Exit asks for confirmation.
		/// </summary>
		private bool _connection_list_modified = false;

		public WindowLogin()
        {
            InitializeComponent();

			AutoLogin = false;

			// Default empty dictionary so the handlers work even when the caller never assigns
			// one.
			PreviousConnections = new Dictionary<String, ConnectionInformation>();

			_HideError();

			// Class handlers apply to every TextBox and PasswordBox in the application, not only
			// to the controls in this window.
			new RegisterSelectAllHandler(typeof(TextBox));
			new RegisterSelectAllHandler(typeof(PasswordBox));

			buttonExit.Click += ButtonExit_Click;
			buttonLogin.Click += ButtonLogin_Click;

			Loaded += WindowLogin_Loaded;

			// Pressing the left button anywhere not handled by a child control drags the whole
			// window.
			MouseLeftButtonDown += (object sender, MouseButtonEventArgs e) => { DragMove(); };

			LocationChanged += WindowLogin_LocationChanged; ;

			textBoxSerial.PreviewKeyDown += textBoxSerial_PreviewKeyDown;
			textBoxUser.PreviewKeyDown += textBoxUser_PreviewKeyDown;
			textBoxPass.PreviewKeyDown += textBoxPass_PreviewKeyDown;

			textBoxSerial.SelectionChanged += textBoxSerial_SelectionChanged;
		}

		/// <summary>
		/// The selected item's text is used as the dictionary key, so credentials are filled only
		/// when that text is a key and Remember is on.
		/// </summary>
		private void textBoxSerial_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (textBoxSerial.SelectedItem != null)
			{
				String key = (String)((ComboBoxItem)textBoxSerial.SelectedItem).Content;

				if (PreviousConnections.ContainsKey(key))
				{
					if (PreviousConnections[key].User == null)
						PreviousConnections[key].User = new UserInformation();

					if (RememberLoginInfo)
					{
						textBoxUser.Text = PreviousConnections[key].User.Username;
						textBoxPass.Password = PreviousConnections[key].User.Password;
					}
				}
			}
		}

		/// <summary>
		/// Enter in the password box only focuses the Login button; it does not click it.
		/// </summary>
		private void textBoxPass_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				buttonLogin.Focus();
			}
		}

		private void textBoxSerial_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return)
			{
				textBoxUser.Focus();
			}
		}

		private void textBoxUser_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter || e.Key == Key.Return )
			{
				textBoxPass.Focus();
			}
		}

		/// <summary>
		/// Example: owner at (100,100) and dialog loaded at (300,250) gives offsets 200 and 150;
		/// moving the dialog to (400,300) moves the owner to (200,150). Offsets of zero or below
		/// disable the behavior.
		/// </summary>
		private void WindowLogin_LocationChanged(object sender, EventArgs e)
		{
			if (_offset_left > 0 && _offset_top > 0)
			{
				this.Owner.Left = Left - _offset_left;
				this.Owner.Top = Top - _offset_top;
			}
		}

		private void WindowLogin_Loaded(object sender, RoutedEventArgs e)
		{
			// Offsets are taken before anything else. This requires Owner to be set, since
			// Owner.Left is read.
			_offset_left = Left - Owner.Left;
			_offset_top = Top - Owner.Top;

			_LoadPreviousConnectionsList();

			if (ConnectionInfo != null)
			{
				if (ConnectionInfo.User == null)
					ConnectionInfo.User = new UserInformation();

				// A port of 0 is treated as unset and replaced by the default service port.
				if(ConnectionInfo.Port == 0)
					ConnectionInfo.Port = (new Constants()).APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT;

				// The port is shown as ":port" only for plain host entries whose port differs from
				// the default; serial-number and gateway entries show just the host.
				textBoxSerial.Text = ConnectionInfo.Host + (ConnectionInfo.IsSerialNumber() || ConnectionInfo.IsGateWay() ? string.Empty : ConnectionInfo.Port != (new Constants()).APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT ? ":" + ConnectionInfo.Port.ToString() : string.Empty);

				textBoxUser.Text = ConnectionInfo.User.Username;
				textBoxPass.Password = ConnectionInfo.User.Password;

				checkBoxRemember.IsChecked = RememberLoginInfo;

				// Auto-login runs the login click at once, which closes the dialog only if the
				// host and password are not blank.
				if (AutoLogin)
				{
					ButtonLogin_Click(null, null);
				}
			} else
            {
				// A fresh object ensures ButtonLogin_Click can read SiteName and the other fields
				// it carries over.
				ConnectionInfo = new ConnectionInformation();

				checkBoxRemember.IsChecked = false;
			}


        }

		/// <summary>
		/// Rebuilds the combo items from the dictionary: plain hosts appear as their key without a
		/// default port, while serial-number and gateway entries appear as the bare host.
		/// </summary>
		private void _LoadPreviousConnectionsList()
		{
			textBoxSerial.Items.Clear();

			if(PreviousConnections == null)
				PreviousConnections = new Dictionary<String, ConnectionInformation>();

			foreach(ConnectionInformation ci in PreviousConnections.Values)
			{
				if(!ci.IsSerialNumber() && !ci.IsGateWay())
				{
					ComboBoxItem item = new ComboBoxItem();
					item.Content = ci.GetKeyNoPortIfDefault(); 
					textBoxSerial.Items.Add(item);
				} else {
					ComboBoxItem item = new ComboBoxItem();
					item.Content = ci.Host;
					textBoxSerial.Items.Add(item);
				}
			}
		}

		private void ButtonLogin_Click(object sender, RoutedEventArgs e)
		{
			// validation for not empty and other issues
			if(!string.IsNullOrWhiteSpace(textBoxSerial.Text) && !string.IsNullOrWhiteSpace(textBoxPass.Password))
			{
				// Otherwise, if previous connection had an open stream, it will restart it ...
				String _current_siename = ConnectionInfo.SiteName;
				// The site, camera and device values are copied so the rebuilt ConnectionInfo
				// keeps them.
				int _current_camera_number = ConnectionInfo.CameraNumber;
				int _current_camera_position = ConnectionInfo.CameraPosition;
				int _current_device_id = ConnectionInfo.DeviceID;

				ConnectionInfo = new ConnectionInformation();

				// Example: "nvr1:8080" gives host "nvr1" and port 8080. "nvr1:abc" or "nvr1:70000"
				// fails the UInt16 parse, and "nvr1" has no port part; in those cases the port
				// comes from the check below.
				String[] serial_components = textBoxSerial.Text.Split(':');

				ConnectionInfo.Host = serial_components[0].Trim(); 

				if(serial_components.Length > 1)
                {
					UInt16 port = 0;
					if(UInt16.TryParse(serial_components[1], out port))
					{
						ConnectionInfo.Port = Convert.ToInt32(port);
					}
                }

				// A port below 1 after parsing falls back to the default service port.
				if (ConnectionInfo.Port < 1)
						ConnectionInfo.Port = (new Constants()).APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT;

				ConnectionInfo.User.Username = textBoxUser.Text.Trim(); 
				ConnectionInfo.User.Password = textBoxPass.Password;

				ConnectionInfo.SiteName = _current_siename;
				ConnectionInfo.CameraNumber = _current_camera_number;
				ConnectionInfo.CameraPosition = _current_camera_position;
				ConnectionInfo.DeviceID = _current_device_id;

				RememberLoginInfo = checkBoxRemember.IsChecked.Value;

				// Setting DialogResult closes the modal dialog and makes ShowDialog return true.
				DialogResult = true;
			} else
			{
				_DisplayError("Invalid Entry");
			}
		}

		private void _DisplayError(String message)
		{
			LabelError.Visibility = Visibility.Visible;
			LabelError.Content = message;
		}

		private void _HideError()
		{
			LabelError.Visibility = Visibility.Collapsed;
			LabelError.Content = String.Empty;
		}

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
			if(_connection_list_modified)
			{
				// Answering No leaves DialogResult unset, so the dialog stays open.
				if(MessageBox.Show("In order to save the modifications made to the connection list, you must connect to at least one site.\r\nDo you wish to exit without saving ?", "Confirm Exit", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
					DialogResult = false;
				}
			} else
            {
				DialogResult = false;
			}
        }

		private void buttonPorts_Click(object sender, RoutedEventArgs e)
		{
		}

		private void buttonFindNVR_Click(object sender, RoutedEventArgs e)
		{
			// Instantiate and always use New since Local instances are bound to discover all processors ( and any changes to constructor)
			// very fast though
			WindowFindDevice wfd = new WindowFindDevice();
			wfd.Owner = this;
			wfd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The discovery helper passed in is used when given; otherwise a new local helper is
			// created for each search.
			wfd.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper != null ? DeviceDiscoveryUIHelper : new LocalNVRDiscoveryUIHelper();
			wfd.FindDevicesOfType = BM.Find.DeviceType.NETWORK_VIDEO_RECORDER;

			// The chosen device is written as host:port, always including the port even if it is
			// the default.
			if (wfd.ShowDialog().Value)
				textBoxSerial.Text = wfd.SelectedDevice.DeviceURI.Host + ":" + wfd.SelectedDevice.DeviceURI.Port.ToString();
		}

		/// <summary>
		/// Only the first highlighted item is handled. The break afterwards is required because
		/// _LoadPreviousConnectionsList clears textBoxSerial.Items, and continuing the enumeration
		/// over the changed collection would throw.
		/// </summary>
		private void textBoxSerialRemoveSelected_Click(object sender, RoutedEventArgs e)
		{
			foreach(ComboBoxItem item in textBoxSerial.Items)
			{
				if(item.IsHighlighted)
				{
					String key = String.Empty;

					foreach (ConnectionInformation ci in PreviousConnections.Values)
					{
						// An item matches either by its display key or by its bare host; either
						// way the dictionary entry is removed using GetKeyNoPortIfDefault.
						if(!ci.IsSerialNumber() && (String)item.Content == ci.GetKeyNoPortIfDefault())
						{
							key = ci.GetKeyNoPortIfDefault();
						} else if((String)item.Content == ci.Host)
						{
							key = ci.GetKeyNoPortIfDefault();
						}

						if (!string.IsNullOrEmpty(key))
							break;
					}

					if (!string.IsNullOrEmpty(key) && MessageBox.Show("Remove : " + (String)item.Content + " ?", "Please Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						_connection_list_modified = true;

						PreviousConnections.Remove(key);

						_LoadPreviousConnectionsList();
					}

					break;
				}
			}
		}

		private void textBoxSerialRemoveAll_Click(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show("Remove All Previous Connections ?", "Please Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				// The caller's dictionary is cleared in place, so the caller's own reference also
				// becomes empty.
				_connection_list_modified = true;

				PreviousConnections.Clear();

				_LoadPreviousConnectionsList();
			}
		}

		/// <summary>
		/// Adds select-all-on-focus behavior to text and password boxes: the first click on an
		/// unfocused box focuses it, and focus or a double click selects all of its content.
		/// </summary>
		public class RegisterSelectAllHandler
		{
			public RegisterSelectAllHandler(Type type)
			{
				if(type == typeof(TextBox))
                {
					EventManager.RegisterClassHandler(typeof(TextBox), TextBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
					EventManager.RegisterClassHandler(typeof(TextBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText));
					EventManager.RegisterClassHandler(typeof(TextBox), TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText));
				}

				if (type == typeof(PasswordBox))
                {
					// The TextBox event fields name routed events inherited from UIElement and
					// Control, so they also apply to PasswordBox.
					EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
					EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText));
					EventManager.RegisterClassHandler(typeof(PasswordBox), TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText));
				}
			}

			/// <summary>
			/// Swallowing the first click stops the caret placement from clearing the selection
			/// that SelectAllText makes when the box gains focus.
			/// </summary>
			void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
			{
				// Find the TextBox
				DependencyObject parent = e.OriginalSource as UIElement;
				// The click source may be an inner part of the box, so the visual tree is walked
				// up to a TextBox first and then, failing that, to a PasswordBox.
				while (parent != null && !(parent is TextBox))
					parent = VisualTreeHelper.GetParent(parent);

				if(parent == null)
                {
					parent = e.OriginalSource as UIElement;
					while (parent != null && !(parent is PasswordBox))
						parent = VisualTreeHelper.GetParent(parent);
				}

				if (parent != null)
				{
					if(parent is TextBox)
                    {
						TextBox textBox = (TextBox)parent;
						if (!textBox.IsKeyboardFocusWithin)
						{
							// If the text box is not yet focused, give it the focus and
							// stop further processing of this click event.
							textBox.Focus();
							e.Handled = true;
						}
					} else if(parent is PasswordBox)
                    {
						PasswordBox pwBox = (PasswordBox)parent;
						if (!pwBox.IsKeyboardFocusWithin)
						{
							// If the text box is not yet focused, give it the focus and
							// stop further processing of this click event.
							pwBox.Focus();
							e.Handled = true;
						}
					}
				}
			}

			/// <summary>
			/// Runs on keyboard focus and double click; only the element that raised the event has
			/// its content selected.
			/// </summary>
			void SelectAllText(object sender, RoutedEventArgs e)
			{
				if (e.OriginalSource is TextBox)
				{
					TextBox textBox = e.OriginalSource as TextBox;
					if (textBox != null)
						textBox.SelectAll();
				}

				if (e.OriginalSource is PasswordBox)
				{
					PasswordBox pwBox = e.OriginalSource as PasswordBox;
					if (pwBox != null)
						pwBox.SelectAll();
				}
			}
		}
	}
}
