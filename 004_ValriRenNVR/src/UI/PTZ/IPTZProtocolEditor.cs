/*
 * Declares a dialog that edits a capture device's PTZ protocol, with an optional owner window.
 */
using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    public interface IPTZProtocolEditor
    {
        IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }
        bool ShowDialog(CaptureDevice device, Window owner = null);
    }
}
