/*
 * Drives a pan-tilt-zoom camera over an RS-485 serial line by turning IPTZProtocol calls into
 * PelcoD command packets and writing them to a serial port. PTZStartSession builds the port from
 * the device's RS485Config and opens it. The move, preset and stop methods reopen the port if
 * needed, read the camera address, ask the PelcoD instance for a byte packet and hand it to
 * _SendData. The port and the last camera address are shared state held in fields, so a session
 * must be started before commands are sent. PTZEndSession closes and releases the port.
 */
using ValriRen.NVR.UI.PTZ.RS485Protocols;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ValriRen.NVR.UI.PTZ
{
    public class RS485PelcoDControl : IPTZProtocol
    {
        /// <summary>
        /// The one serial port for this instance; null until PTZStartSession finds a config, and
        /// set back to null by _Close so the next session rebuilds it.
        /// </summary>
        private SerialPort sp;
        Constants constants = new Constants();
        PelcoD pelco = new PelcoD();
        /// <summary>
        /// Camera address written into every packet; it starts at 1 and is overwritten on each move
        /// or preset call.
        /// </summary>
        private uint addr = 1;

        #region IPTZProtocol Members
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }
        public int MinimumSpeed { get { return _MinimumSpeed; } set { _MinimumSpeed = value; } }
        public int MaximumSpeed { get { return _MaximumSpeed; } set { _MaximumSpeed = value; } }
        /// <summary>
        /// Speed range 1 to 7 with default 5 reported to callers; the class itself does not clamp
        /// speeds to this range.
        /// </summary>
        private int _MinimumSpeed = 1;
        private int _MaximumSpeed = 7;
        private int _DefaultSpeed = 5;

        public bool PTZStartSession(ValriRen.NVR.DeviceDiscovery.CaptureDevice device, float speed)
        {
            bool ret = false;
            // A speed of 0 tears down any current port so the config is read again below. With a
            // nonzero speed and a port already present, nothing is rebuilt and the method returns
            // false because ret stays false.
            if (speed == 0) { _Close(); }
            if (sp == null)
            {
                // The port settings come from the device's private PTZ config; with no config
                // (null default) no port is made and the method returns false.
                RS485Config conf = device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);
                if (conf != null)
                {
                    // The port name is "COM" plus the configured number, e.g. ComPort 3 gives
                    // "COM3".
                    sp = new SerialPort("COM" + conf.ComPort.ToString(), conf.BaudRate,conf.Parity, conf.DataBits, conf.StopBits);
                    ret = _Open();
                }
            }
            return sp != null && ret;
        }

        private void _Close()
        {
            if (sp != null)
            {
                if (sp.IsOpen) { sp.Close(); }
                sp.Dispose();
                sp = null;
            }
        }

        /// <summary>
        /// Opens the port when it is not already open and reports whether it is open afterward; an
        /// exception from Open is swallowed and yields false, and callers carry on to the write
        /// regardless.
        /// </summary>
        private bool _Open()
        {
            bool ret = false;
            try
            {
                ret = sp.IsOpen;
                if (!ret)
                {
                    sp.Open();
                    ret = true;
                }
            }
            catch (Exception) { }
            return ret;
        }

        public void MoveContinous(ValriRen.NVR.DeviceDiscovery.CaptureDevice device, ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection direction, ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection zoom, float speed)
        {
            _Open();
            // The address is read from the PTZ configuration and defaults to 1. It is kept in the
            // field so that PTZStop can reuse it.
            addr = Convert.ToUInt32(device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);
            // The empty packet is the default when neither switch matches, e.g. a direction with
            // no case and no zoom value, and _SendData then sends nothing.
            byte[] data = new byte[0];
            switch (direction)
            {
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.North:
                    // Convert.ToUInt32 rounds the float speed to the nearest integer, with halves
                    // going to the even one: 4.6 gives 5, 4.5 gives 4.
                    data = pelco.CameraTilt(this.addr,PelcoD.Tilt.Up,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.NorthEast:
                    data = pelco.CameraPanTilt(this.addr,PelcoD.Pan.Right,Convert.ToUInt32(speed),PelcoD.Tilt.Up,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.NorthWest:
                    data = pelco.CameraPanTilt(this.addr,PelcoD.Pan.Left,Convert.ToUInt32(speed),PelcoD.Tilt.Up,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.South:
                    data = pelco.CameraTilt(this.addr,PelcoD.Tilt.Down,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.SouthEast:
                    data = pelco.CameraPanTilt(this.addr,PelcoD.Pan.Right,Convert.ToUInt32(speed),PelcoD.Tilt.Down,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.SouthWest:
                    data = pelco.CameraPanTilt(this.addr,PelcoD.Pan.Left,Convert.ToUInt32(speed),PelcoD.Tilt.Down,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.East:
                    data = pelco.CameraPan(this.addr,PelcoD.Pan.Right,Convert.ToUInt32(speed));
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.West:
                    data = pelco.CameraPan(this.addr,PelcoD.Pan.Left,Convert.ToUInt32(speed));
                    break;
            }
            // Only one packet is sent per call: when the zoom argument is a zoom or focus value,
            // its packet replaces any pan or tilt packet built above.
            switch (zoom)
            {
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.ZoomIn:
                    data = pelco.CameraZoom(this.addr,PelcoD.Zoom.Tele);
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.ZoomOut:
                    data = pelco.CameraZoom(this.addr, PelcoD.Zoom.Wide);
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.FocusIn:
                    data = pelco.CameraFocus(this.addr,PelcoD.Focus.Near);
                    break;
                case ValriRen.NVR.DeviceDiscovery.PTZCommands.PTZDirection.FocusOut:
                    data = pelco.CameraFocus(this.addr,PelcoD.Focus.Far);
                    break;
            }
            _SendData(data);
        }
        public void SetPreset(ValriRen.NVR.DeviceDiscovery.CaptureDevice device, int preset_number)
        {
            _Open();
            addr = Convert.ToUInt32(device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);
            // Convert.ToByte throws OverflowException for a preset number below 0 or above 255,
            // before anything is written.
            byte[] data = pelco.Preset(addr, Convert.ToByte(preset_number), PelcoD.PresetAction.Set);
            _SendData(data);
        }
        /// <summary>
        /// The speed argument is not used; the goto packet carries only the address and the preset
        /// number.
        /// </summary>
        public void GotoPreset(ValriRen.NVR.DeviceDiscovery.CaptureDevice device, float speed, int preset_number)
        {
            _Open();
            addr = Convert.ToUInt32(device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);
            byte[] data = pelco.Preset(addr, Convert.ToByte(preset_number), PelcoD.PresetAction.Goto);
            _SendData(data);
        }
        public List<int> GetPresets(ValriRen.NVR.DeviceDiscovery.CaptureDevice device)
        {
            return null;
        }
        public void ClearAllPresets(ValriRen.NVR.DeviceDiscovery.CaptureDevice device)
        {
        }
        public void RemovePreset(ValriRen.NVR.DeviceDiscovery.CaptureDevice device, int preset_number)
        {
        }
        /// <summary>
        /// Sends the stop packet to the address kept from the last move or preset call, or to 1 if
        /// none has run yet.
        /// </summary>
        public void PTZStop()
        {
            _Open();
            byte[] data = pelco.CameraStop(this.addr);
            _SendData(data);
        }

        /// <summary>
        /// Writes the whole packet in one call; empty packets are skipped and any write exception
        /// is swallowed, so the caller gets no sign of failure.
        /// </summary>
        private void _SendData(byte[] data)
        {
            if(data.Length > 0)
            {
                try
                {
                    this.sp.Write(data,0,data.Length);
                }
                catch(Exception) { }
            }
        }

        public ValriRen.WCF.Utilities.ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            return null;
        }

        public ValriRen.WCF.Utilities.ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            return null;
        }

        /// <summary>
        /// Closing also disposes the port and clears the field, so a later PTZStartSession creates
        /// a new one.
        /// </summary>
        public void PTZEndSession(ValriRen.NVR.DeviceDiscovery.CaptureDevice device)
        {
            _Close();
        }
        #endregion
    }
}
