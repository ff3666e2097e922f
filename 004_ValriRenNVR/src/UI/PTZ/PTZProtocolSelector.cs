/*
 * Picks the PTZ protocol implementation and the optional configuration editor for a capture device
 * from its PTZ property string. Both methods read that property with an empty-string default and
 * compare it with the protocol constants in a fixed order, returning on the first match. A missing
 * or unrecognised value makes both methods return null. Each call builds a new Constants object
 * and a new protocol or editor instance.
 */
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.PTZ
{
    public static class PTZProtocolSelector
    {
        /// <summary>
        /// ONVIF, serial Pelco D, ACTi and generic HTTP get their own control classes. Pelco P and
        /// both Pelco over-IP values get NullPTZProtocol, whose commands do nothing.
        /// </summary>
        public static IPTZProtocol SelectProtocol(CaptureDevice device)
        {
            Constants constants = new Constants();
            IPTZProtocol result = null;

            // The string == operator compares ordinally and case-sensitively, so a value that
            // differs from a constant only in letter case matches nothing.
            if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF)
            {
                return new ONVIF.PTZControl();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD)
            {
                return new RS485PelcoDControl();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP)
            {
                return new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP)
            {
                return new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP)
            {
                return new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ACTI_IP)
            {
                return new ACTiIPControl();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC)
            {
                return new HTTPGenericControl();
            }



            // Reached only when no constant matched, and returns null. Callers must handle a
            // device with no PTZ protocol or an unknown one.
            return result;
        }

        /// <summary>
        /// Serial Pelco D and Pelco P share RS485ConfigEditor, and ACTi and generic HTTP have their
        /// own editors. ONVIF and both Pelco over-IP values return null, meaning there is no
        /// editor.
        /// </summary>
        public static IPTZProtocolEditor SelectProtocolEditor(CaptureDevice device)
        {
            Constants constants = new Constants();
            IPTZProtocolEditor result = null;

            if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF)
            {
                return null;
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD)
            {
                return new RS485ConfigEditor();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP)
            {
                return new RS485ConfigEditor();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP)
            {
                return null;
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP)
            {
                return null;
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ACTI_IP)
            {
                return new ACTiIPConfigEditor();
            }
            else if (device.Properties.Get<string>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC)
            {
                return new HttpGenericConfigEditor();
            }

            // Null is returned here as well for a missing or unrecognised protocol value.
            return result;
        }
    }
}
