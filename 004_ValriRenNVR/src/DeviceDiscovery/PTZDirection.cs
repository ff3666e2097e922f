/*
 * Names the moves a PTZ command can carry, including None for no movement.
 */
using ValriRen.WCF.Utilities;

namespace ValriRen.NVR.DeviceDiscovery
{
    namespace PTZCommands
    {
        public enum PTZDirection { North, NorthEast, NorthWest, South, SouthEast, SouthWest, East, West, None, ZoomIn, ZoomOut, FocusIn, FocusOut, Setup, Preset };
    }
}
