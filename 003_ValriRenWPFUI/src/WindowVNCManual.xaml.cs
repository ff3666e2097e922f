/*
 * Modal dialog that shows VNCPort when loaded, accepts only a valid port on OK, and returns false
 * on Cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.WPF.UI
{
	/// <summary>
	/// Interaction logic for WindowVNCManual.xaml
	/// </summary>
	public partial class WindowVNCManual : Window
	{
		public int VNCPort{get;set;}

		#region Construction
		public WindowVNCManual()
		{
			InitializeComponent();
			this.Loaded+=new RoutedEventHandler(WindowVNCManual_Loaded);
		}

		void WindowVNCManual_Loaded(object sender, RoutedEventArgs e)
		{
			TextBoxVNCPort.Text=VNCPort.ToString();
		}
		#endregion

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult=false;
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			int port=0;
			if(int.TryParse(TextBoxVNCPort.Text,out port))
			{
				// Only 2 to 65535 is accepted, for example 5900; "1", "65536" or non-numeric text
				// leaves the dialog open and VNCPort unchanged.
				if(port>1 &&  port <65536)
				{
					VNCPort=port;
					this.DialogResult=true;
				}
			}
		}
	}
}
