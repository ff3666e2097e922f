using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Edits the device's RS485Config in a property grid; OK writes it back to the device.
    /// </summary>
    public class RS485ConfigEditor : IPTZProtocolEditor
    {
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        public bool ShowDialog(CaptureDevice device, Window owner = null)
        {
            Constants CONST = new Constants();
            RS485Config PTZConfigSettings = device.Properties.GetPrivate<RS485Config>(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config());

            WindowPropertyGrid wgeneral = new WindowPropertyGrid();
            if (owner != null)
            {
                wgeneral.Owner = owner;
                wgeneral.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            wgeneral.ApplicationSettings = PTZConfigSettings;
            wgeneral.Height = 350;
            if (wgeneral.ShowDialog().Value)
            {
                device.Properties.SetPrivate(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, (RS485Config)wgeneral.ApplicationSettings);
                return true;
            }
            return false;
        }
    }
}
