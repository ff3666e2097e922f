using ValriRen.NVR.DeviceDiscovery;
using ValriRen.WCF.Utilities;
using System;
using System.Net;
using PTZCommands = ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Drives a camera by the HTTP commands of its HttpGenericConfig: each command is sent as a GET,
    /// relative commands resolve against the camera's DeviceURI, and "{0}" in a command is replaced
    /// by the current speed. The config has no preset commands, so the preset members are the null
    /// protocol's: they send nothing and GetPresets returns an empty list.
    /// </summary>
    public class HTTPGenericControl : NullPTZProtocol, IPTZProtocol
    {
        #region Fields
        private Constants _constants = new Constants();
        private HttpGenericConfig _config;
        private CaptureDevice _device;
        private int _speed;
        private int? _sent_speed;
        #endregion

        #region Properties
        public new int MinimumSpeed { get; set; }
        public new int MaximumSpeed { get; set; }
        public new int DefaultSpeed { get; set; }
        #endregion

        #region IPTZProtocol Members
        /// <summary>
        /// Loads the device's config (false when it has none) and takes the speed bounds from it:
        /// Minimum not below Maximum gives 1 and 100, a Default outside the bounds gives Minimum.
        /// </summary>
        public new bool PTZStartSession(CaptureDevice device, float speed)
        {
            _device = device;
            _config = device.Properties.GetPrivate<HttpGenericConfig>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);
            if (_config == null)
                return false;

            bool valid_range = _config.MinimumSpeed < _config.MaximumSpeed;
            MinimumSpeed = valid_range ? _config.MinimumSpeed : 1;
            MaximumSpeed = valid_range ? _config.MaximumSpeed : 100;
            DefaultSpeed = (_config.DefaultSpeed < MinimumSpeed || _config.DefaultSpeed > MaximumSpeed) ? MinimumSpeed : _config.DefaultSpeed;
            _speed = DefaultSpeed;
            _sent_speed = null;
            return true;
        }

        public new void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed)
        {
            _device = device;
            _SetSpeed(speed);
            switch (direction)
            {
                case PTZCommands.PTZDirection.North: _Send(_config.PANUp); break;
                case PTZCommands.PTZDirection.NorthEast: _Send(_config.PANRightUp); break;
                case PTZCommands.PTZDirection.East: _Send(_config.PANRight); break;
                case PTZCommands.PTZDirection.SouthEast: _Send(_config.PANRightDown); break;
                case PTZCommands.PTZDirection.South: _Send(_config.PANDown); break;
                case PTZCommands.PTZDirection.SouthWest: _Send(_config.PANLeftDown); break;
                case PTZCommands.PTZDirection.West: _Send(_config.PANLeft); break;
                case PTZCommands.PTZDirection.NorthWest: _Send(_config.PANLeftUp); break;
            }
            switch (zoom)
            {
                case PTZCommands.PTZDirection.ZoomIn: _Send(_config.ZoomIn); break;
                case PTZCommands.PTZDirection.ZoomOut: _Send(_config.ZoomOut); break;
                case PTZCommands.PTZDirection.FocusIn: _Send(_config.FocusIn); break;
                case PTZCommands.PTZDirection.FocusOut: _Send(_config.FocusOut); break;
            }
        }

        public new void PTZStop()
        {
            if (_config != null)
                _Send(_config.MoveStop);
        }

        /// <summary>
        /// Runs codeBlock on this protocol until it succeeds or attempts runs are used up.
        /// </summary>
        public new ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            ServiceResult<TResult> result = new ServiceResult<TResult>();
            for (int attempt = 0; attempt < attempts && !result.IsSuccess; attempt++)
            {
                try
                {
                    result.ResultData = codeBlock(this);
                    result.Result = ServiceResultType.RequestSuccess;
                }
                catch (Exception ex)
                {
                    result.Message = "Request Failure";
                    result.ExtendedMessage = ex.Message;
                    result.Result = ex is WebException ? ServiceResultType.CommunicationFailure : ServiceResultType.RequestFailure;
                }
            }
            return result;
        }

        public new ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            return CallProcedure<bool>(protocol => { codeBlock(protocol); return true; }, attempts);
        }

        public new void PTZEndSession(CaptureDevice device)
        {
            _config = null;
            _device = null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sends the SetSpeed command when the speed differs from the one last sent.
        /// </summary>
        private void _SetSpeed(float speed)
        {
            _speed = Convert.ToInt32(speed);
            if (_sent_speed != _speed && !string.IsNullOrWhiteSpace(_config.SetSpeed))
            {
                _Send(_config.SetSpeed);
                _sent_speed = _speed;
            }
        }

        /// <summary>
        /// Sends one command as a GET with the config's credentials; a blank command sends nothing.
        /// </summary>
        private void _Send(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return;

            Uri uri = new Uri(_device.DeviceURI, command.Replace("{0}", _speed.ToString()));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            if (!string.IsNullOrEmpty(_config.Username))
                request.Credentials = new NetworkCredential(_config.Username, _config.Password);
            using (WebResponse response = request.GetResponse())
            {
            }
        }
        #endregion
    }
}
