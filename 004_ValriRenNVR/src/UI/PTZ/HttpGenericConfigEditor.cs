/*
 * Opens an HTTP PTZ configuration in a property-grid dialog and writes it back to the capture
 * device only when the dialog is accepted. ShowDialog reads the stored HttpGenericConfig from the
 * device's private properties and wires two custom buttons to wgeneral_CustomButtonClicked. On OK
 * it saves whatever object the grid holds at that point. The handler loads and saves templates
 * through DeviceDiscoveryUIHelper, which must be set before the dialog opens for those buttons to
 * do anything.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.PTZ;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    public class HttpGenericConfigEditor : IPTZProtocolEditor
    {

        private DeviceDiscovery.IDiscoveryUIHelper _DeviceDiscoveryUIHelper = null;
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper
        {
            get
            {
                return _DeviceDiscoveryUIHelper;
            }
            set
            {
                _DeviceDiscoveryUIHelper = value;
            }
        }

        public bool ShowDialog(CaptureDevice device, Window owner = null)
        {
            Constants CONST = new Constants();
            // A new HttpGenericConfig is passed as the fallback for a device that has no stored
            // PTZ settings yet.
            HttpGenericConfig PTZConfigSettings = device.Properties.GetPrivate<HttpGenericConfig>(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new HttpGenericConfig());

            WindowPropertyGrid wgeneral = new WindowPropertyGrid();
            wgeneral.SetCustomButton(1, "Load Template");
            wgeneral.SetCustomButton(2, "Save As Template");
            // The handler is attached to a window created on each call, so it is tied to this
            // dialog alone.
            wgeneral.CustomButtonClicked += wgeneral_CustomButtonClicked;

            if (owner != null)
            {
                wgeneral.Owner = owner;
                wgeneral.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            // The grid edits this object directly, and the button handler may replace it with a
            // loaded template before OK is pressed.
            wgeneral.ApplicationSettings = PTZConfigSettings;
            wgeneral.Height = 350;
            if (wgeneral.ShowDialog().Value)
            {
                // The cast holds because the grid only receives HttpGenericConfig objects, either
                // read from the device or produced by FromString<HttpGenericConfig>.
                PTZConfigSettings = (ValriRen.NVR.UI.PTZ.HttpGenericConfig)wgeneral.ApplicationSettings;
                device.Properties.SetPrivate(CONST.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, PTZConfigSettings);
                return true;
            }
            return false;
        }

        private void wgeneral_CustomButtonClicked(object sender, WindowPropertyGrid.CustomButtonClickedEventArgs e)
        {
            string template = string.Empty;
            bool success = false;
            if (_DeviceDiscoveryUIHelper != null)
            {
                // Prefixes the HTTP PTZ extension constant with "*." to form the file pattern
                // given to the helper, and both buttons use it.
                string extenstion = "*." + new ValriRen.NVR.Constants().PTZ.CONFIGURATION_FILE_EXTENTIONS.HTTP_PTZ;

                if (e.ButtonNumber == 1 && e.ApplicationSettings != null)
                {
                    template = _DeviceDiscoveryUIHelper.GetPTZTemplate(extenstion);
                    // An empty or whitespace result leaves the current settings untouched.
                    if (!string.IsNullOrWhiteSpace(template))
                    {
                        ValriRen.Utilities.XML.Serialize xml = new ValriRen.Utilities.XML.Serialize();
                        e.ApplicationSettings = xml.FromString<HttpGenericConfig>(template);
                        // ResetDataContext is set together with the new object so the window can
                        // rebind the grid to the loaded template.
                        e.ResetDataContext = true;
                    }
                }
                if (e.ButtonNumber == 2 && e.ApplicationSettings != null)
                {
                    ValriRen.Utilities.XML.Serialize xml = new ValriRen.Utilities.XML.Serialize();
                    // Serializes the settings currently in the grid, including edits not yet saved
                    // to the device. The XML goes to the helper only if serialization succeeded.
                    success = xml.ToString(out template, e.ApplicationSettings);
                    if (success)
                    {
                        success = _DeviceDiscoveryUIHelper.SetPTZTemplate(extenstion, template);
                    }

                }
            }
            else
                MessageBox.Show("Not supported in this version.\r\nError : IDiscoveryUIHelper not defined.", "Not Available", MessageBoxButton.OK);

        }
    }
}
