using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Edits the device's ACTiIPConfig in a property grid; OK writes it back to the device.
    /// </summary>
    public class ACTiIPConfigEditor : IPTZProtocolEditor
    {
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        public bool ShowDialog(CaptureDevice device, Window owner = null)
        {
            Constants CONST = new Constants();
            ACTiIPConfig PTZConfigSettings = device.Properties.GetPrivate<ACTiIPConfig>(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new ACTiIPConfig());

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
                device.Properties.SetPrivate(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, (ACTiIPConfig)wgeneral.ApplicationSettings);
                return true;
            }
            return false;
        }
    }
}
