/*
 * Asks for a user name and password, offering earlier pairs in a combo box that fills the text
 * boxes when one is picked. The caller sets User, Pass and PreviousUserPass before showing the
 * window. On OK it reads back User and Pass, and a pair not already in the list is appended to
 * that same list with IsNewUserInfo left true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValriRen.NVR.UI.ClientServerCommon
{
	/// <summary>
	/// Interaction logic for WindowUserPass.xaml
	/// </summary>
	public partial class WindowUserPass : Window
	{
		public string WindowTitle { get; set; }
		public string User { get; set; }
		public string Pass { get; set; }
		public List<KeyValuePair<string, string>> PreviousUserPass { get; set; }
		public bool IsNewUserInfo { get; set; }
		private class UserPass
		{
			public string User { get; set; }
			public string Pass { get; set; }
			public UserPass(string user, string pass)
			{
				User = user;
				Pass = pass;
			}

			/// <summary>
			/// Gives the text of an entry as the user name, a colon and the password.
			/// </summary>
			public override string ToString()
			{
				return User + " : " + Pass;
			}
		}

		public WindowUserPass()
		{
			InitializeComponent();
			this.PreviousUserPass = new List<KeyValuePair<string, string>>();
			IsNewUserInfo = true;

			this.Loaded += WindowUserPass_Loaded;
		}

		void WindowUserPass_Loaded(object sender, RoutedEventArgs e)
		{
			TextBoxUser.Text = User;
			TextBoxPass.Text = Pass;
			List<UserPass> userpass_list = new List<UserPass>();
			foreach (var userpass in PreviousUserPass)
				userpass_list.Add(new UserPass(userpass.Key, userpass.Value));
			ComboBoxUser.DataContext = userpass_list;
		}

		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			User = TextBoxUser.Text;
			Pass = TextBoxPass.Text;
			foreach (var userpass in PreviousUserPass)
			{
				// Both name and password must match for the pair to count as known.
				if (userpass.Key == User && userpass.Value == Pass)
				{
					IsNewUserInfo = false;
					break;
				}
			}

			if (IsNewUserInfo)
				PreviousUserPass.Add(new KeyValuePair<string,string>(User, Pass));
			DialogResult = true;
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		private void ComboBoxUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (ComboBoxUser.SelectedItem != null)
			{
				UserPass up = (UserPass)ComboBoxUser.SelectedItem;
				// An entry with a blank or whitespace user name leaves the text boxes unchanged.
				if (!string.IsNullOrWhiteSpace(up.User))
				{
					TextBoxUser.Text = up.User;
					TextBoxPass.Text = up.Pass;
				}
			}
		}
	}
}
