using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;
using ValriRen.NVR.UI.PTZ;
using ValriRen.WCF.Utilities;
using WebServices;

namespace ValriRen.NVR.ONVIF
{
    /// <summary>
    /// Pan, tilt, zoom and presets over the camera's ONVIF PTZ service. A session keeps the PTZ
    /// channel and the token of the profile the commands apply to. A preset number is the ONVIF
    /// preset's name.
    /// </summary>
    public class PTZControl : IPTZProtocol
    {
        private ONVIFTools _onvif = new ONVIFTools();
        private PTZ _ptz_channel = null;
        private string _profile_token = string.Empty;

        #region speeds
        /// <summary>
        /// Speeds are steps from MinimumSpeed to MaximumSpeed; MaximumSpeed is ONVIF's full
        /// velocity 1.
        /// </summary>
        private int _MinimumSpeed = 1;
        public int MinimumSpeed { get { return _MinimumSpeed; } set { _MinimumSpeed = value; } }

        private int _MaximumSpeed = 10;
        public int MaximumSpeed { get { return _MaximumSpeed; } set { _MaximumSpeed = value; } }

        private int _DefaultSpeed = 5;
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }
        #endregion

        #region IPTZProtocol Members
        /// <summary>
        /// Reads the camera's services and media profiles, takes the first profile with a PTZ
        /// configuration (else the first profile) and opens the PTZ channel for it.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            _ptz_channel = null;
            Device device_channel;
            Media media_channel;
            Profile[] profiles;
            if (_onvif.GetDeviceCapabilities(device) && _onvif.GetDeviceChannel(device, out device_channel, out media_channel, out profiles) && profiles.Length > 0)
            {
                Profile profile = profiles.FirstOrDefault(p => p.PTZConfiguration != null) ?? profiles[0];
                PTZ ptz_channel;
                PTZConfigurationOptions options;
                if (_onvif.GetDevicePTZ(device, device_channel, ref profile, out ptz_channel, out options))
                {
                    _ptz_channel = ptz_channel;
                    _profile_token = profile.token;
                }
            }
            return _ptz_channel != null;
        }

        /// <summary>
        /// East and West pan, North and South tilt, the diagonals do both; ZoomIn and ZoomOut zoom.
        /// With no pan, tilt or zoom the camera is stopped.
        /// </summary>
        public void MoveContinous(CaptureDevice device, PTZDirection direction, PTZDirection zoom, float speed)
        {
            int x = 0, y = 0, z = 0;
            switch (direction)
            {
                case PTZDirection.North: y = 1; break;
                case PTZDirection.NorthEast: x = 1; y = 1; break;
                case PTZDirection.NorthWest: x = -1; y = 1; break;
                case PTZDirection.South: y = -1; break;
                case PTZDirection.SouthEast: x = 1; y = -1; break;
                case PTZDirection.SouthWest: x = -1; y = -1; break;
                case PTZDirection.East: x = 1; break;
                case PTZDirection.West: x = -1; break;
            }
            if (zoom == PTZDirection.ZoomIn) z = 1;
            if (zoom == PTZDirection.ZoomOut) z = -1;

            if (x == 0 && y == 0 && z == 0)
            {
                PTZStop();
                return;
            }
            float velocity = _ScaleSpeed(speed);
            PTZSpeed ptz_speed = new PTZSpeed();
            if (x != 0 || y != 0)
                ptz_speed.PanTilt = new Vector2D() { x = x * velocity, y = y * velocity };
            if (z != 0)
                ptz_speed.Zoom = new Vector1D() { x = z * velocity };
            _Channel().ContinuousMove(_profile_token, ptz_speed, null);
        }

        /// <summary>
        /// Stores the current position under the preset named preset_number, creating it or
        /// overwriting the preset of that name.
        /// </summary>
        public void SetPreset(CaptureDevice device, int preset_number)
        {
            PTZPreset preset = _FindPreset(preset_number);
            _Channel().SetPreset(_profile_token, preset_number.ToString(), preset == null ? null : preset.token);
        }

        /// <summary>
        /// A speed of 0 or less leaves the speed to the camera. An unknown preset number moves
        /// nothing.
        /// </summary>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
            PTZPreset preset = _FindPreset(preset_number);
            if (preset != null)
            {
                float velocity = _ScaleSpeed(speed);
                PTZSpeed ptz_speed = speed > 0 ? new PTZSpeed() { PanTilt = new Vector2D() { x = velocity, y = velocity }, Zoom = new Vector1D() { x = velocity } } : null;
                _Channel().GotoPreset(_profile_token, preset.token, ptz_speed);
            }
        }

        /// <summary>
        /// The numbers of the presets whose names are numbers; other presets are left out.
        /// </summary>
        public List<int> GetPresets(CaptureDevice device)
        {
            return _NumberedPresets().Select(p => p.Key).ToList();
        }

        public void ClearAllPresets(CaptureDevice device)
        {
            foreach (KeyValuePair<int, PTZPreset> preset in _NumberedPresets())
            {
                _Channel().RemovePreset(_profile_token, preset.Value.token);
            }
        }

        public void RemovePreset(CaptureDevice device, int preset_number)
        {
            PTZPreset preset = _FindPreset(preset_number);
            if (preset != null)
                _Channel().RemovePreset(_profile_token, preset.token);
        }

        public void PTZStop()
        {
            _Channel().Stop(_profile_token, true, true);
        }

        /// <summary>
        /// Both CallProcedure overloads return null without running codeBlock, as the other
        /// protocols do.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            return null;
        }

        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            return null;
        }

        /// <summary>
        /// Stops the camera and drops the channel.
        /// </summary>
        public void PTZEndSession(CaptureDevice device)
        {
            if (_ptz_channel != null)
            {
                PTZStop();
                _ptz_channel = null;
            }
        }
        #endregion

        #region helpers
        private PTZ _Channel()
        {
            if (_ptz_channel == null)
                throw new InvalidOperationException("No ONVIF PTZ session, PTZStartSession has not succeeded.");
            return _ptz_channel;
        }

        /// <summary>
        /// MaximumSpeed gives ONVIF's velocity 1; faster speeds are capped there.
        /// </summary>
        private float _ScaleSpeed(float speed)
        {
            return Math.Min(1f, speed / _MaximumSpeed);
        }

        private List<KeyValuePair<int, PTZPreset>> _NumberedPresets()
        {
            List<KeyValuePair<int, PTZPreset>> presets = new List<KeyValuePair<int, PTZPreset>>();
            foreach (PTZPreset preset in _Channel().GetPresets(new GetPresetsRequest() { ProfileToken = _profile_token }).Preset ?? new PTZPreset[0])
            {
                int number;
                if (int.TryParse(preset.Name, out number))
                    presets.Add(new KeyValuePair<int, PTZPreset>(number, preset));
            }
            return presets;
        }

        private PTZPreset _FindPreset(int preset_number)
        {
            return _NumberedPresets().FirstOrDefault(p => p.Key == preset_number).Value;
        }
        #endregion
    }
}
