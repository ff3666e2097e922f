/*
 * Shows a WinForms PTZ control panel (FormPTZControl) for one capture device inside a WPF window.
 * It turns the panel's direction events into calls on an IPTZControllerUIHelper, which sends the
 * camera commands and manages the session. PTZControllerUIHelper must be set before Show, because
 * Show, the event handler and the setup dialogs all call it without a null check. Show makes the
 * form a child of the owner's native window, starts a session, and shows the panel only if the
 * session opens. When the form closes, the session is ended and the form reference is dropped, so
 * IsOpen turns false. Presets are held as a number-to-name dictionary that is saved through the
 * helper and pushed to the form whenever it changes.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace ValriRen.NVR.UI.PTZ
{
    public class PTZController
    {
        private CaptureDevice _device = null;

        /// <summary>
        /// The Win32 SetParent call, which makes the WinForms form's native window a child of the
        /// WPF owner's window.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        public event EventHandler<SetupPTZDeviceEventArgs> SetupPTZDevice;
        public class SetupPTZDeviceEventArgs : EventArgs
        {
            public CaptureDevice Device { get; set; }

            public SetupPTZDeviceEventArgs(CaptureDevice device)
            {
                Device = device;
            }
        }

        public IPTZControllerUIHelper PTZControllerUIHelper { get; set; }

        /// <summary>
        /// Maps preset numbers to display names. UpdatePresets replaces the whole reference, so
        /// after Manage Presets this field points at the dialog's own dictionary rather than a
        /// copy.
        /// </summary>
        private Dictionary<int, string> _presets = new Dictionary<int, string>();

        /// <summary>
        /// Created when the field is initialised, with camera id -1 and an empty name. The
        /// constructor then fills in the real device id and camera name.
        /// </summary>
        private FormPTZControl _fptz = new FormPTZControl(-1, string.Empty);

        public CaptureDevice Device { get { return _device; } }


        public PTZController(CaptureDevice device)
        {

            _device = device;

            // The camera name comes from the device's properties and falls back to an empty string
            // when it is missing.
            _fptz.UpdateCameraInfo(device.ID, device.Properties.Get<string>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, string.Empty));

            _fptz.DirectionChange += _fptz_DirectionChange;

            _fptz.FormClosed += _fptz_FormClosed;

        }

        /// <summary>
        /// Ends the helper's session and drops the form. After this, IsOpen returns false, and
        /// members that use _fptz must not be called.
        /// </summary>
        private void _fptz_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            PTZControllerUIHelper.EndSession(_device);

            _fptz = null;
        }

        /// <summary>
        /// Enable true is a press that starts an action, and false is its release. On release, Stop
        /// is sent for every direction except Preset, so a preset goto is not followed by a stop
        /// command.
        /// </summary>
        private void _fptz_DirectionChange(object sender, FormPTZControl.DirectionChangedEventArgs e)
        {

            if (e.Enable)
            {
                System.Diagnostics.Debug.WriteLine(e.Direction.ToString());

                switch (e.Direction)
                {

                    // All eight compass directions go to MoveContinous with the direction
                    // unchanged. Zoom and focus values use their own helper calls below, and None
                    // does nothing.
                    case PTZDirection.North:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.NorthEast:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.NorthWest:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.South:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.SouthEast:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.SouthWest:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.East:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.West:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.None:
                        break;
                    case PTZDirection.ZoomIn:
                        PTZControllerUIHelper.ZoomContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.ZoomOut:
                        PTZControllerUIHelper.ZoomContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.FocusIn:
                        PTZControllerUIHelper.FocusContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZDirection.FocusOut:
                        PTZControllerUIHelper.FocusContinous(_device, e.Direction, e.Speed);
                        break;
                    // The setup prompt opens on the press event and blocks the handler until it is
                    // closed.
                    case PTZDirection.Setup:
                        _DoSetupDialog(_device);
                        break;
                    case PTZDirection.Preset:
                        // Passes both the preset number and its name from the event to the helper.
                        PTZControllerUIHelper.GotoPreset(_device, e.Preset, e.PresetName, e.Speed);
                        System.Diagnostics.Debug.WriteLine(e.ToString());
                        break;
                    default:
                        break;
                }
            }
            else
            {
                if (e.Direction != PTZDirection.Preset)
                    PTZControllerUIHelper.Stop(_device);
                
            }

        }

        /// <summary>
        /// Shows a setup prompt centred over the panel. Selection 0 adds one preset and selection 1
        /// opens the full preset manager. A cancelled prompt or any other selection changes
        /// nothing.
        /// </summary>
        private void _DoSetupDialog(CaptureDevice device)
        {
            WindowPTZSetupPrompt wptz = new WindowPTZSetupPrompt();

            CenterOverWinForm(wptz, GetWindowHandle(), GetWindowRectangle());

            if(wptz.ShowDialog().Value)
            {
                switch (wptz.Selection)
                {
                    case 0://Add Preset
                        WindowSetPresetName wsp = new WindowSetPresetName();

                        CenterOverWinForm(wsp, GetWindowHandle(), GetWindowRectangle());
                        
                        if(wsp.ShowDialog().Value)
                        {

                            // The helper chooses the preset number. Only a positive number counts
                            // as success. For example, a return of 3 sets _presets[3] to the typed
                            // name, replacing any earlier name at 3. The dictionary is then saved
                            // and sent to the form. A return of 0 or below leaves the presets
                            // unchanged.
                            int preset = PTZControllerUIHelper.SetPreset(device, wsp.PresetName);
                            
                            if (preset > 0)
                            {
                               
                                _presets[preset] = wsp.PresetName;

                                // Saving comes before UpdatePresets. Here UpdatePresets receives
                                // the same dictionary, so it only refreshes the form.
                                PTZControllerUIHelper.SavePresets(_device, _presets);

                                UpdatePresets(_presets);
                            }
                        }


                        break;
                    case 1://Manage Presets
                        WindowPTZSetup wp = new WindowPTZSetup();
                        CenterOverWinForm(wp, GetWindowHandle(), GetWindowRectangle());
                        // The manager dialog gets the device and the helper so it can edit presets
                        // itself. Only when it reports ChangesMade are its presets saved and
                        // adopted here.
                        wp.Device = device;
                        wp.PTZControllerUIHelper = PTZControllerUIHelper;
                        wp.ShowDialog();
                        if (wp.ChangesMade)
                        {
                            PTZControllerUIHelper.SavePresets(_device, wp.Presets);
                            UpdatePresets(wp.Presets);
                        }

                        break;
                    default:
                        break;
                }

            }

        }


        /// <summary>
        /// The form is reparented before the session is attempted. If StartSession fails, the form
        /// stays hidden but open, and an error box is shown over the owner.
        /// </summary>
        public void Show(Window owner)
        {
            WindowInteropHelper helper = new WindowInteropHelper(owner);
            bool connected = false;

            SetParent(_fptz.Handle, helper.Handle);

            connected = PTZControllerUIHelper.StartSession(_device);

            if (connected)
            {
                // The speed range is read from the helper only after a successful connection, then
                // the panel is shown.
                _fptz.UpdateSpeed(PTZControllerUIHelper.GetMinimumSpeed(_device), PTZControllerUIHelper.GetMaximumSpeed(_device), PTZControllerUIHelper.GetDefaultSpeed(_device));
                _fptz.Show();
            }
            else
            {
                MessageBox.Show(owner, "Error Connecting To PTZ", "PTZ Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Closing a shown form raises FormClosed, which ends the session and clears _fptz.
        /// Clearing it here as well makes IsOpen false even if that handler did not run.
        /// </summary>
        public void Close()
        {
            _fptz.Close();

            _fptz = null;
        }

        public bool IsOpen()
        {
            return _fptz != null;
        }

        public void UpdatePresets(Dictionary<int, string> presets)
        {
            _presets = presets;

            _fptz.UpdatePresets(presets);
        }

        /// <summary>
        /// Returns the form's Left, Top, Width and Height as WinForms reports them, in device
        /// pixels. CenterOverWinForm converts them to WPF units.
        /// </summary>
        public Rect GetWindowRectangle()
        {

            Rect rect = new Rect(_fptz.Left, _fptz.Top, _fptz.Width, _fptz.Height);

            return rect;
        }

        public IntPtr GetWindowHandle()
        {
            return _fptz.Handle;
        }

        public void UpdateSpeed(int minimum, int maximum, int default_value)
        {
            _fptz.UpdateSpeed(minimum, maximum, default_value);
        }

        /// <summary>
        /// Switches to another device and refreshes the panel's camera label. No new session is
        /// started.
        /// </summary>
        public void UpdateCameraInfo(CaptureDevice device)
        {
            _device = device;

            _fptz.UpdateCameraInfo(device.ID, device.Properties.Get<string>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, string.Empty));
        }

        /// <summary>
        /// Makes the dialog owned by the native handle and keeps it on top. Positioning waits for
        /// SourceInitialized, because the window's HwndSource and its DPI transform exist only from
        /// then on.
        /// </summary>
        private void CenterOverWinForm(Window window, IntPtr howner, Rect owner_rect)
        {

            WindowInteropHelper helper = new WindowInteropHelper(window);
            helper.Owner = howner;
            window.Topmost = true;

            window.SourceInitialized += (a, b) =>
            {
                HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(helper.Handle);

                // Without a source there is no transform, so the window keeps its default
                // placement.
                if (source == null)
                    return;

                // Converts device pixels to WPF device-independent units. At 144 DPI the scale is
                // 1/1.5, so an owner at (150,75) sized 600x450 becomes (100,50) sized 400x300.
                Matrix matrix = source.CompositionTarget.TransformFromDevice;

                Point endpoint = matrix.Transform(new Point(owner_rect.Width, owner_rect.Height));
                Point point = matrix.Transform(new Point(owner_rect.Left, owner_rect.Top));

                // Manual startup location makes WPF keep the Left and Top set below.
                window.WindowStartupLocation = WindowStartupLocation.Manual;

                // Centres on the owner. With the owner at (100,50) sized 400x300 and a 200x100
                // dialog, Left = 100 + (400 - 200) / 2 = 200 and Top = 50 + (300 - 100) / 2 = 150.
                window.Left = (point.X + (endpoint.X - window.Width) / 2);
                window.Top = (point.Y + (endpoint.Y - window.Height) / 2);

            };

        }

    }
}
