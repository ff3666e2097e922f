/*
 * Turns pan, tilt, zoom, focus, preset and stop requests for a camera address into seven-byte
 * Pelco-D frames. Each public method picks the command bits and data bytes, and _Message adds the
 * sync byte and checksum; speeds pass through _Speed. The class keeps no state, so calls need no
 * order and each returns a new array.
 */
namespace ValriRen.NVR.UI.PTZ.RS485Protocols
{
    /// <summary>
    /// Builds Pelco-D frames: sync 0xFF, address, command 1, command 2, data 1 (pan speed),
    /// data 2 (tilt speed or preset), checksum = sum of bytes 2 to 6 modulo 256.
    /// </summary>
    public class PelcoD
    {
        #region Enums
        public enum Pan { Left, Right }
        public enum Tilt { Up, Down }
        public enum Zoom { Wide, Tele }
        public enum Focus { Near, Far }
        public enum PresetAction { Set, Goto }
        #endregion

        #region Constants
        /// <summary>
        /// Speeds arrive as the controller's steps 1 to MAXIMUM_SPEED and are scaled to the
        /// protocol's 0x00 to 0x3F.
        /// </summary>
        private const uint MAXIMUM_SPEED = 7;
        private const uint MAXIMUM_PROTOCOL_SPEED = 0x3F;
        private const byte SYNC = 0xFF;
        private const byte CMD2_RIGHT = 0x02;
        private const byte CMD2_LEFT = 0x04;
        private const byte CMD2_UP = 0x08;
        private const byte CMD2_DOWN = 0x10;
        private const byte CMD2_ZOOM_TELE = 0x20;
        private const byte CMD2_ZOOM_WIDE = 0x40;
        private const byte CMD2_FOCUS_FAR = 0x80;
        /// <summary>
        /// Focus near is the one action carried in command 1 rather than command 2.
        /// </summary>
        private const byte CMD1_FOCUS_NEAR = 0x01;
        /// <summary>
        /// Preset set and goto are whole command 2 values, not bits, and carry the preset number in
        /// data 2.
        /// </summary>
        private const byte CMD2_PRESET_SET = 0x03;
        private const byte CMD2_PRESET_GOTO = 0x07;
        #endregion

        #region Public Methods
        public byte[] CameraPan(uint address, Pan pan, uint speed)
        {
            return _Message(address, 0, _PanBit(pan), _Speed(speed), 0);
        }

        public byte[] CameraTilt(uint address, Tilt tilt, uint speed)
        {
            return _Message(address, 0, _TiltBit(tilt), 0, _Speed(speed));
        }

        public byte[] CameraPanTilt(uint address, Pan pan, uint pan_speed, Tilt tilt, uint tilt_speed)
        {
            // The pan and tilt bits do not overlap, so OR sets both directions in one frame, e.g.
            // Right with Up gives 0x0A.
            return _Message(address, 0, (byte)(_PanBit(pan) | _TiltBit(tilt)), _Speed(pan_speed), _Speed(tilt_speed));
        }

        public byte[] CameraZoom(uint address, Zoom zoom)
        {
            return _Message(address, 0, zoom == Zoom.Tele ? CMD2_ZOOM_TELE : CMD2_ZOOM_WIDE, 0, 0);
        }

        public byte[] CameraFocus(uint address, Focus focus)
        {
            return focus == Focus.Near ? _Message(address, CMD1_FOCUS_NEAR, 0, 0, 0) : _Message(address, 0, CMD2_FOCUS_FAR, 0, 0);
        }

        public byte[] Preset(uint address, byte preset, PresetAction action)
        {
            return _Message(address, 0, action == PresetAction.Set ? CMD2_PRESET_SET : CMD2_PRESET_GOTO, 0, preset);
        }

        public byte[] CameraStop(uint address)
        {
            // All-zero commands and data form the stop frame; for address 1 it is FF 01 00 00 00
            // 00 01.
            return _Message(address, 0, 0, 0, 0);
        }
        #endregion

        #region Private Methods
        private byte _PanBit(Pan pan)
        {
            return pan == Pan.Right ? CMD2_RIGHT : CMD2_LEFT;
        }

        private byte _TiltBit(Tilt tilt)
        {
            return tilt == Tilt.Up ? CMD2_UP : CMD2_DOWN;
        }

        private byte _Speed(uint speed)
        {
            // Speeds above 7 count as 7, then integer math scales by 63/7: 1 gives 9, 4 gives 36,
            // 7 gives 63 (0x3F), and 0 gives 0.
            return (byte)(System.Math.Min(speed, MAXIMUM_SPEED) * MAXIMUM_PROTOCOL_SPEED / MAXIMUM_SPEED);
        }

        private byte[] _Message(uint address, byte command1, byte command2, byte data1, byte data2)
        {
            byte[] message = new byte[] { SYNC, (byte)address, command1, command2, data1, data2, 0 };
            // The checksum leaves out the sync byte, e.g. address 1 panning right at speed 7 gives
            // 1+0+2+63+0 = 66 (0x42).
            message[6] = (byte)((message[1] + message[2] + message[3] + message[4] + message[5]) % 256);
            return message;
        }
        #endregion
    }
}
