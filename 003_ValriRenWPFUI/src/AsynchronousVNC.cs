/*
 * Starts a VNC viewer against the video clip server. It first asks the server's IClipStatus
 * service for the VNC port and falls back to a manual port dialog if that fails. Connect builds an
 * AsyncVNCStateinfo and runs _DoVNCConnect under a ProgressSplash with DisplayFailure turned off.
 * If the splash dialog returns false, Connect calls DisplayManualPortSelectionDlg with the same
 * state. The manual path reads and writes ConnectionInfo.SetupPort, so a port the user enters is
 * kept on the login parameters the caller passed in.
 */
using System;
using System.Windows;
using ValriRen.NVR.UI;
using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;
using System.Windows.Threading;

namespace ValriRen.WPF.UI
{
    public class AsynchronousVNC
    {
        public class AsyncVNCStateinfo
        {
            private UILoginParameters _login_params = null;
            private Window _main_window = null;
            public UILoginParameters LoginParams
            {
                get { return _login_params; }
                set { _login_params = value; }
            }
            public Window MainWindow
            {
                get { return _main_window; }
                set { _main_window = value; }
            }
        }

        /// <summary>
        /// Returns true when either the automatic attempt or the manual one starts the viewer; the
        /// manual dialog appears only after the splash dialog returns false.
        /// </summary>
        public bool Connect(Window MainWindow, UILoginParameters login_param)
        {
            AsyncVNCStateinfo state_info = new AsyncVNCStateinfo();
            state_info.LoginParams = login_param;
            state_info.MainWindow = MainWindow;
            ProgressSplash.ProgressSplashInitArgs args = new ProgressSplash.ProgressSplashInitArgs(MainWindow, System.Windows.WindowStartupLocation.CenterOwner, "[VNC Connect] Please Wait...", "Connecting to..." + login_param.ConnectionInfo.VideoClipServer.IPAddress + "::" + login_param.ConnectionInfo.VideoClipServer.Port.ToString());
            ProgressSplash ps = new ProgressSplash();
            ps.DisplayFailure = false;
            ps.Callback = new ProgressSplash.ProgressSplashCallback(_DoVNCConnect, state_info, args);
            bool success = (bool)ps.ShowDialog();
            if (success == false)
            {
                success = DisplayManualPortSelectionDlg(state_info);
            }
            return success;
        }

        private delegate void TestkDelegate(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb);

        private bool _DoVNCConnect(object state, ProgressSplash.ProgressUIUpdateCallbackDelegate async_cb)
        {
            string text = "FATAL ERROR: Required Property Not Set, 1001";
            AsyncVNCStateinfo _state = (AsyncVNCStateinfo)state;
            bool results = false;

            WCFClientHelper<IClipStatus> client = new WCFClientHelper<IClipStatus>();
            client.IPAddress = _state.LoginParams.ConnectionInfo.VideoClipServer.IPAddress;
            client.Port = _state.LoginParams.ConnectionInfo.VideoClipServer.Port;
            client.ServiceName = _state.LoginParams.ConnectionInfo.VideoClipServer.ServiceName;
            client.ConnectionRetries = 0;
            if (client.IsConnected())
            {
                try
                {
                    text = "Requesting VNC Port";
                    async_cb.BeginInvoke(text, null, null);
                    Int32 vnc_port = client.TheService.GetVNCPort();
                    // A port of zero or less counts as failure: the viewer is not started and the
                    // error text is reported instead.
                    if (vnc_port > 0)
                    {
                        text = "Starting the VNC Viewer.";
                        async_cb.BeginInvoke(text, null, null);

                        VNCViewer viewer = new VNCViewer();

                        results = viewer.StartVNC(_state.LoginParams.ConnectionInfo.VideoClipServer.IPAddress, vnc_port);
                        if (!results)
                            text = "Failed to start VNC." + Environment.NewLine + viewer.ErrorMessage;
                    }
                    else
                        text = "Error, Failed to get VNC Port";
                }
                catch (Exception)
                { }
                // Close runs whether or not GetVNCPort or StartVNC threw, because the catch above
                // absorbs the exception.
                client.Close();
            }
            else
                text = client.ErrorMessage;
            // Only failures are reported here. On failure, text holds the most recent message,
            // which after a caught exception is the last progress text that was sent.
            if (results == false)
                async_cb.BeginInvoke(text, null, null);
            return results;
        }
        /// <summary>
        /// Shows WindowVNCManual pre-filled with SetupPort. On OK, the chosen port is stored back
        /// into SetupPort before StartVNC runs. A failed start is shown in a message box, because
        /// the progress splash has already closed by this point.
        /// </summary>
        private bool DisplayManualPortSelectionDlg(object state)
        {
            AsyncVNCStateinfo _state = (AsyncVNCStateinfo)state;
            bool results = false;
            WindowVNCManual vnc_wnd = new WindowVNCManual();
            vnc_wnd.VNCPort = _state.LoginParams.ConnectionInfo.SetupPort;
            vnc_wnd.Owner = _state.MainWindow;
            vnc_wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if ((bool)vnc_wnd.ShowDialog())
            {
                _state.LoginParams.ConnectionInfo.SetupPort = vnc_wnd.VNCPort;
                VNCViewer viewer = new VNCViewer();
                results = viewer.StartVNC(_state.LoginParams.ConnectionInfo.VideoClipServer.IPAddress, _state.LoginParams.ConnectionInfo.SetupPort);
                if (results == false)
                {
                    MessageBoxValriren.Show(_state.MainWindow, "Failed to start VNC." + Environment.NewLine + viewer.ErrorMessage);
                }
            }
            return results;
        }
    }
}
