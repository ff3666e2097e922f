// Stand-in for the ACTi OCX wrapper program: a window titled "ACTi OCX Wrapper" (ACTiIPControl looks for it by that
// title) hosting the "ACTIOCX" command service on a named pipe. It logs each command with its data and answers
// {"result": true} to STARTSESSION and an empty dictionary to the others; it drives no camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValriRen.WCF.Utilities;

namespace ACTiOCXWrapper
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }

    class MainForm : Form
    {
        private TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private BasicServiceContract _service = new BasicServiceContract();
        private WCFServerHelper<BasicServiceContract> _server = new WCFServerHelper<BasicServiceContract>();

        public MainForm()
        {
            Text = "ACTi OCX Wrapper";
            Width = 600;
            Height = 400;
            Controls.Add(_log);
            _service.CommandEvent += _OnCommand;
            _server.ServiceName = "ACTIOCX";
            _server.Port = 0;
            _server.MaximumMessageSize = Int32.MaxValue;
            Load += (sender, e) => _Log(_server.Start(_service, typeof(IBasicServiceContract)) ? "Service ACTIOCX started." : "Service ACTIOCX failed: " + _server.ErrorMessage);
            FormClosed += (sender, e) => _server.Stop();
        }

        private void _OnCommand(object sender, BasicServiceContract.CommandEventArgs e)
        {
            _Log(e.Name + " " + string.Join(", ", e.Data.Select(entry => entry.Key + "=" + entry.Value)));
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (e.Name == "STARTSESSION")
                reply["result"] = true;
            e.Data = reply;
        }

        private void _Log(string line)
        {
            BeginInvoke((Action)(() => _log.AppendText(DateTime.Now.ToString("T") + " " + line + Environment.NewLine)));
        }
    }
}
