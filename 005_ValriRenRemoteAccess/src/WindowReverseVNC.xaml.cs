/*
 * Dialog that takes a host and port and passes them to ReverseVNC through RemoteProcedureCalls on
 * Connection. Callers set Host, Port, Connection and AutoConnect before showing it. On load the
 * fields are filled in; with AutoConnect the request is sent at once and the dialog closes when it
 * succeeds. OK copies the fields back into the properties before sending.
 */
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.RemoteAccess
{
    /// <summary>
    /// Interaction logic for WindowReverseVNC.xaml
    /// </summary>
    public partial class WindowReverseVNC : Window
    {
        public string Host { get; set; }
        public int Port { get; set; }

        public bool AutoConnect { get; set; }

        public ConnectionInformation Connection { get; set; }

        public WindowReverseVNC()
        {
            InitializeComponent();
            this.AutoConnect = false;
            this.Loaded += new RoutedEventHandler(WindowReverseVNC_Loaded);
        }

        private void WindowReverseVNC_Loaded(object sender, RoutedEventArgs e)
        {
            this.textboxHost.Text = this.Host;
            this.textBoxPort.Text = this.Port.ToString();

            if (this.AutoConnect)
            {
                if (this.Connect())
                {
                    this.DialogResult = true;
                }
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Host = this.textboxHost.Text;
            int port = 0;

            if (int.TryParse(this.textBoxPort.Text, out port))
                this.Port = port;

            if (this.Connect())
                this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private bool Connect()
        {
            bool status = false;
            // Valid ports are 1 to 65535; for example, 0 or 70000 shows "Invalid Entry" and keeps
            // the dialog open.
            if (!string.IsNullOrEmpty(this.Host) && this.Port > 0 && this.Port < 65536 && this.Connection != null)
            {
                new RemoteProcedureCalls(this, this.Connection).ReverseVNC(this.Host, this.Port);
                // Success means only that the request was issued without throwing; no reply from
                // ReverseVNC is checked.
                status = true;
            }
            else
            {
                SelectionMenuHelper.ShowDialogA(this, "Invalid Entry", -1, "Ok");
            }

            return status;
        }
    }
}
