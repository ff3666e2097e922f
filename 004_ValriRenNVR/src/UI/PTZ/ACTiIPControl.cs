/*
 * Controls a camera's pan, tilt, zoom, focus and presets by forwarding requests to a separate OCX
 * wrapper process through a WCF client. PTZStartSession first makes sure the wrapper is running:
 * it looks for the wrapper's window by title and otherwise launches the executable from the
 * application directory. It then sends a session-start request carrying host, credentials, ports,
 * vendor and speed. Each request is a string-keyed dictionary serialized to bytes and passed with
 * a command name to the service's Command method, and only the start reply is read back. Move
 * calls record which kind of motion began, so PTZStop can send STOP under the matching command,
 * and the device from the latest call is kept for later requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.Utilities;
using ValriRen.Utilities.XML;
using System.Web.Script.Serialization;
using ValriRen.WCF.Utilities;
using ValriRen.NVR.DeviceDiscovery;
using PTZCommands = ValriRen.NVR.DeviceDiscovery.PTZCommands;
using System.Threading;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Implements IPTZProtocol by turning each call into a named command plus a serialized
    /// dictionary for the wrapper service; it holds per-instance state (last device, last motion
    /// kind), so one instance serves one camera session at a time.
    /// </summary>
    public class ACTiIPControl : LoggingBase, IPTZProtocol
    {
        /// <summary>
        /// Kind of motion last started by MoveContinous; PTZStop reads it to pick the command that
        /// receives STOP, and None means nothing is sent.
        /// </summary>
        private enum MoveAction { Direction, Zoom, Focus, None };
        /// <summary>
        /// Client for the wrapper's service; its service name and message size are set in the
        /// constructor before any command is sent.
        /// </summary>
        private WCFClientHelper<IBasicServiceContract> _client = new WCFClientHelper<IBasicServiceContract>();
        /// <summary>
        /// Turns request dictionaries into byte arrays for Command and turns the start-session
        /// reply back into a dictionary.
        /// </summary>
        private ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
        private Constants constants = new Constants();

        /// <summary>
        /// Set by MoveContinous and never reset, so calling PTZStop twice sends STOP twice under
        /// the same command.
        /// </summary>
        private MoveAction _last_action = MoveAction.None;

        /// <summary>
        /// Command names passed as the first argument to the service's Command method.
        /// </summary>
        private string CMD_STARTSESSION = "STARTSESSION";
        private string CMD_ENDSESSION = "ENDSESSION";
        private string CMD_MOVE = "move";
        private string CMD_ZOOM = "zoom";
        private string CMD_FOCUS = "focus";
        private string CMD_PRESET = "preset";

        /// <summary>
        /// Keys of the dictionaries exchanged with the service; "result" is read only from the
        /// start-session reply.
        /// </summary>
        private string DATAKEY_ID = "ID";
        private string DATAKEY_RESULT = "result";
        private string DATAKEY_HOST = "host";
        private string DATAKEY_USERNAME = "username";
        private string DATAKEY_PASSWORD = "password";
        private string DATAKEY_CONTROLPORT = "controlport";
        private string DATAKEY_RTSPPORT = "rtspport";
        private string DATAKEY_VENDOR = "vendor";
        private string DATAKEY_PROTOCOL = "protocol";
        private string DATAKEY_ADDRESS = "address";
        private string DATAKEY_PANSPEED = "panspeed";
        private string DATAKEY_TILTSPEED = "tiltspeed";
        private string DATAKEY_CMD = "movecmd";
        private string DATAKEY_PRESET = "preset";
        private string WINDOW_NAME_ACTIOCX = "ACTi OCX Wrapper";

        /// <summary>
        /// Device from the most recent call; PTZStop and PTZEndSession take the ID from here, so
        /// one of the device-taking methods must run first.
        /// </summary>
        private CaptureDevice _device;

        /// <summary>
        /// Speed range and default exposed to callers; the methods in this class pass the given
        /// speed through as is and do not clamp it to these bounds.
        /// </summary>
        private int _MinimumSpeed = 1;
        public int MinimumSpeed
        {
            get { return _MinimumSpeed; }
            set { _MinimumSpeed = value; }
        }

        private int _MaximumSpeed = 5;
        public int MaximumSpeed
        {
            get { return _MaximumSpeed; }
            set { _MaximumSpeed = value; }
        }

        private int _DefaultSpeed = 3;
        public int DefaultSpeed
        {
            get { return _DefaultSpeed; }
            set { _DefaultSpeed = value; }
        }

        public ACTiIPControl()
        {
            // Selects the wrapper's service endpoint by name, and the maximum message size is
            // raised to Int32.MaxValue so large payloads are not rejected by the size limit.
            this._client.ServiceName = "ACTIOCX";
            this._client.MaximumMessageSize = Int32.MaxValue;
        }

        #region PRIVATE METHODS
        /// <summary>
        /// Returns true if a window with the wrapper's title already exists, or if starting the
        /// wrapper executable succeeds; a failed start is logged and gives false.
        /// </summary>
        private bool _IsOCXServerRunning()
        {
            bool result = false;

            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACTiOCXWrapper.exe");

            ValriRen.Utilities.Windows win = new ValriRen.Utilities.Windows();
            // Presence of the window stands for a running wrapper, so a process that has not yet
            // created its window counts as not running and would be started again.
            IntPtr ptr = win.WindowExists(WINDOW_NAME_ACTIOCX);
            result = (ptr != IntPtr.Zero);

            if (!result) 
            { 
                System.Diagnostics.Process ocx_process = new System.Diagnostics.Process();
                ocx_process.StartInfo.FileName = path;
                try
                {
                    result = ocx_process.Start();
                    this.WriteToDebugLog("ACTi _IsOCXServerRunning", "OCX Server Started : " + result.ToString());
                    // Waits one second after launch to give the new process time to come up before
                    // the caller sends its first command.
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception Ex)
                {
                    this.WriteToDebugErrorLog("ACTi _IsOCXServerRunning", Ex.Message);
                }
            }
            else
            {
                this.WriteToDebugLog("ACTi _IsOCXServerRunning", "OCX Server Is Already Running");
            }
            return result;
        }

        #endregion

        #region IPTZProtocol Members
        /// <summary>
        /// Returns true only if the wrapper is running, the device has a PTZ protocol config, the
        /// client is connected, a media stream is selected and the service reply's result is true;
        /// any failure along the way yields false.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            _device = device;
            bool result = false;
            result = this._IsOCXServerRunning();

            if (result)
            {
                // Reads the PTZ protocol config stored on the device; a missing config ends the
                // session start with false.
                ACTiIPConfig config = device.Properties.GetPrivate<ACTiIPConfig>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);
                result = (config != null);
                if (result)
                {
                    DeviceMediaStream stream = device.GetSelectedMediaStream();
                    result = (_client.IsConnected() && stream != null);
                    if (result)
                    {
                        Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                        data_dictionary[this.DATAKEY_ID] = device.ID;
                        data_dictionary[this.DATAKEY_HOST] = stream.MediaStream.Host;
                        data_dictionary[this.DATAKEY_USERNAME] = string.Empty;
                        data_dictionary[this.DATAKEY_PASSWORD] = string.Empty;
                        // Credentials come from the stream's user info in "user:password" form;
                        // without exactly one colon, for example "a:b:c", both stay empty.
                        if (!string.IsNullOrWhiteSpace(stream.MediaStream.UserInfo) && stream.MediaStream.UserInfo.Contains(':'))
                        {
                            string[] userinfo = stream.MediaStream.UserInfo.Split(':');
                            if (userinfo.Length == 2)
                            {
                                data_dictionary[this.DATAKEY_USERNAME] = userinfo[0];
                                data_dictionary[this.DATAKEY_PASSWORD] = userinfo[1];
                            }
                        }
                        //Control Port is not necessarily the port the URL uses.
                        data_dictionary[this.DATAKEY_CONTROLPORT] = config.ControlPort;
                        //RTSP port is the port the URL uses.
                        data_dictionary[this.DATAKEY_RTSPPORT] = stream.MediaStream.Port;

                        data_dictionary[this.DATAKEY_ADDRESS] = config.Address;
                        // A vendor such as "Group | Model" contributes only the trimmed text after
                        // the first bar, here "Model"; a vendor without a bar is sent unchanged.
                        data_dictionary[this.DATAKEY_VENDOR] = (config.Vendor.Contains('|') ? config.Vendor.Split('|')[1].Trim() : config.Vendor);
                        data_dictionary[this.DATAKEY_PROTOCOL] = config.Protocol;
                        // Convert.ToInt32 rounds a float to the nearest integer, with ties going
                        // to the even one, so 2.5 becomes 2 and 3.5 becomes 4; the same value is
                        // used for pan and tilt.
                        data_dictionary[this.DATAKEY_PANSPEED] = Convert.ToInt32(speed);
                        data_dictionary[this.DATAKEY_TILTSPEED] = Convert.ToInt32(speed);
                        byte[] data_as_array = serialize.ToArray(data_dictionary);

                        try
                        {
                            byte[] result_array = _client.TheService.Command(this.CMD_STARTSESSION, data_as_array);
                            data_dictionary = (Dictionary<string, object>)serialize.FromArray(result_array);

                            // A reply without a boolean "result" entry throws here and is caught
                            // below, so it counts as a failed start.
                            result = (bool)data_dictionary[this.DATAKEY_RESULT];
                        }
                        catch (Exception)
                        {
                            result = false;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Maps the requested direction and zoom or focus onto a command name and a movecmd word,
        /// then sends them with the rounded speed; the service's reply and any exception are
        /// ignored.
        /// </summary>
        public void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed)
        {
            _device = device;
            string action = String.Empty;
            string move_cmd = String.Empty;

            // Diagonal directions map to compound words, for example NorthEast becomes move with
            // UPRIGHT.
            switch (direction)
            {
                case PTZCommands.PTZDirection.North:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "UP";
                    break;
                case PTZCommands.PTZDirection.NorthEast:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "UPRIGHT";
                    break;
                case PTZCommands.PTZDirection.NorthWest:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "UPLEFT";
                    break;
                case PTZCommands.PTZDirection.South:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "DOWN";
                    break;
                case PTZCommands.PTZDirection.SouthEast:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "DOWNRIGHT";
                    break;
                case PTZCommands.PTZDirection.SouthWest:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "DOWNLEFT";
                    break;
                case PTZCommands.PTZDirection.East:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "RIGHT";
                    break;
                case PTZCommands.PTZDirection.West:
                    _last_action = MoveAction.Direction;
                    action = this.CMD_MOVE;
                    move_cmd = "LEFT";
                    break;
            }

            // This switch runs second, so a zoom or focus value replaces any direction chosen
            // above, and _last_action then records Zoom or Focus.
            switch (zoom)
            {
                case PTZCommands.PTZDirection.ZoomIn:
                    _last_action = MoveAction.Zoom;
                    action = this.CMD_ZOOM;
                    move_cmd = "IN";
                    break;
                case PTZCommands.PTZDirection.ZoomOut:
                    _last_action = MoveAction.Zoom;
                    action = this.CMD_ZOOM;
                    move_cmd = "OUT";
                    break;
                case PTZCommands.PTZDirection.FocusIn:
                    _last_action = MoveAction.Focus;
                    action = this.CMD_FOCUS;
                    move_cmd = "IN";
                    break;
                case PTZCommands.PTZDirection.FocusOut:
                    _last_action = MoveAction.Focus;
                    action = this.CMD_FOCUS;
                    move_cmd = "OUT";
                    break;
            }

            // When the client is not connected, the request is silently dropped, but _last_action
            // has already been updated.
            if (_client.IsConnected())
            {
                Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                data_dictionary[this.DATAKEY_ID] = this._device.ID;
                data_dictionary[this.DATAKEY_CMD] = move_cmd;
                data_dictionary[this.DATAKEY_PANSPEED] = Convert.ToInt32(speed);
                data_dictionary[this.DATAKEY_TILTSPEED] = Convert.ToInt32(speed);
                byte[] data_as_array = serialize.ToArray(data_dictionary);

                try
                {
                    byte[] result_array = _client.TheService.Command(action, data_as_array);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Stores the camera's current position under the given preset number by sending the preset
        /// command with movecmd SET; the outcome is not reported.
        /// </summary>
        public void SetPreset(CaptureDevice device, int preset_number)
        {
            _device = device;
            if (_client.IsConnected())
            {
                Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                data_dictionary[this.DATAKEY_ID] = this._device.ID;
                data_dictionary[this.DATAKEY_CMD] = "SET";
                data_dictionary[this.DATAKEY_PRESET] = preset_number;
                byte[] data_as_array = serialize.ToArray(data_dictionary);

                try
                {
                    byte[] result_array = _client.TheService.Command(this.CMD_PRESET, data_as_array);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Sends the preset command with movecmd GOTO and the preset number; the reply is discarded
        /// and exceptions are swallowed.
        /// </summary>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
            _device = device;
            if (_client.IsConnected())
            {
                Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                data_dictionary[this.DATAKEY_ID] = this._device.ID;
                data_dictionary[this.DATAKEY_CMD] = "GOTO";
                data_dictionary[this.DATAKEY_PRESET] = preset_number;
                byte[] data_as_array = serialize.ToArray(data_dictionary);

                try
                {
                    byte[] result_array = _client.TheService.Command(this.CMD_PRESET, data_as_array);
                }
                catch (Exception)
                {
                }
            }
        }
        public List<int> GetPresets(CaptureDevice device)
        {
            _device = device;
            return null;
        }
        public void ClearAllPresets(CaptureDevice device)
        {
            _device = device;
        }
        public void RemovePreset(CaptureDevice device, int preset_number)
        {
            _device = device;
        }
        /// <summary>
        /// Ends the motion started by MoveContinous by sending STOP to the move, zoom or focus
        /// command recorded in _last_action.
        /// </summary>
        public void PTZStop()
        {
            string action = String.Empty;
            string move_cmd = String.Empty;

            switch (_last_action)
            {
                case MoveAction.Direction:
                    action = this.CMD_MOVE;
                    break;
                case MoveAction.Zoom:
                    action = this.CMD_ZOOM;
                    break;
                case MoveAction.Focus:
                    action = this.CMD_FOCUS;
                    break;
                case MoveAction.None:
                    break;
            }

            // With no motion recorded, no request is made, so stopping before any move is a no-op.
            if (_last_action != MoveAction.None)
            {
                if (_client.IsConnected())
                {
                    Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                    // Uses the device stored by the last call rather than a parameter; a stop
                    // before any device-taking call would dereference a null _device.
                    data_dictionary[this.DATAKEY_ID] = this._device.ID;
                    data_dictionary[this.DATAKEY_CMD] = "STOP";

                    byte[] data_as_array = serialize.ToArray(data_dictionary);

                    try
                    {
                        byte[] result_array = _client.TheService.Command(action, data_as_array);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            return null;
        }
        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            return null;
        }
        /// <summary>
        /// Sends ENDSESSION with only the ID of the device stored by the last call; the reply is
        /// ignored and exceptions are swallowed.
        /// </summary>
        public void PTZEndSession(CaptureDevice device)
        {
            if (_client.IsConnected())
            {
                Dictionary<string, object> data_dictionary = new Dictionary<string, object>();
                data_dictionary[this.DATAKEY_ID] = this._device.ID;

                byte[] data_as_array = serialize.ToArray(data_dictionary);

                try
                {
                    byte[] result_array = _client.TheService.Command(this.CMD_ENDSESSION, data_as_array);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
