using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Edits the device's PTZ configuration of type TConfig in a property grid (a new one when the
    /// device has none); OK writes it back to the device.
    /// </summary>
    public class PTZConfigEditor<TConfig> : IPTZProtocolEditor where TConfig : ApplicationConfigurationObject, new()
    {
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        public bool ShowDialog(CaptureDevice device, Window owner = null)
        {
            Constants CONST = new Constants();
            TConfig PTZConfigSettings = device.Properties.GetPrivate<TConfig>(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new TConfig());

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
                device.Properties.SetPrivate(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, (TConfig)wgeneral.ApplicationSettings);
                return true;
            }
            return false;
        }
    }
}
