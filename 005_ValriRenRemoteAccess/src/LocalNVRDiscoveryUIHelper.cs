/*
 * Provides the discovery interface for finding recorders through NVRDiscovery, reporting each
 * found recorder once. Apart from the event subscriptions, only starting, stopping, the
 * discovering state and the found list use the discovery object. The other members return empty
 * lists, empty strings, null or false. The ONVIF credential setter and both event handlers do
 * nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using System.Linq;

namespace ValriRen.RemoteAccess
{
    class LocalNVRDiscoveryUIHelper : IDiscoveryUIHelper
    {
        private NVRDiscovery _nvr_discovery = new NVRDiscovery();
        /// <summary>
        /// Remembers every device already returned by GetDiscoveredDevices, so later calls report
        /// only new ones.
        /// </summary>
        private List<CaptureDevice> _discovered_devices = new List<CaptureDevice>();
        public LocalNVRDiscoveryUIHelper()
        {
            _nvr_discovery.DeviceDiscovered += _nvr_discovery_DeviceDiscovered;
            _nvr_discovery.DeviceDiscoveryCompleted += _nvr_discovery_DeviceDiscoveryCompleted;
        }
        private void _nvr_discovery_DeviceDiscoveryCompleted(object sender, System.EventArgs e)
        {
        }
        private void _nvr_discovery_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
        }

        public CaptureDevice GetDeviceSteams(CaptureDevice device, bool display_progress_dlg_error, Window owner)
        {
            return null;
        }

        public List<CaptureDevice> GetDiscoveredDevices()
        {
            // Except uses CaptureDevice's default equality and also removes duplicates within the
            // discovered list; the result is appended so the next call skips these devices.
            List<CaptureDevice> ls = _nvr_discovery.DiscoveredDevices.Except(_discovered_devices).ToList();
            _discovered_devices.AddRange(ls);
            return ls;
        }

        public List<KeyValuePair<string, string>> GetPreviousONVIFUserPass()
        {
            return new List<KeyValuePair<string, string>>();
        }

        public bool IsDiscovering()
        {
            return _nvr_discovery.IsDiscovering();
        }

        public void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist)
        {
        }

        /// <summary>
        /// The device type argument is ignored, because the discovery object's Start is called
        /// without a filter.
        /// </summary>
        public void StartDiscovery(int discover_device_type)
        {
            _nvr_discovery.Start();
        }

        public void StopDiscovery()
        {
            _nvr_discovery.Stop();
        }

        public List<CaptureDevice> GetDeviceDiscoveryCache(int discover_device_type)
        {
            return new List<CaptureDevice>();
        }

        public CaptureDevice GetDeviceSteamsCache(CaptureDevice device)
        {
            return null;
        }

        public string GetPTZTemplate(string type)
        {
            return string.Empty;
        }

        public bool SetPTZTemplate(string type, string template)
        {
            return false;
        }

        public List<ValriRen.NVR.DeviceDiscovery.ManufacturerDeviceURLDatabase.ManufacturerDevice> GetManufacturerURLDatabase()
        {
            return new List<ValriRen.NVR.DeviceDiscovery.ManufacturerDeviceURLDatabase.ManufacturerDevice>();
        }

        public List<CaptureDevice> GetNVRDevices(ConnectionInformation connection)
        {
            return new List<CaptureDevice>();
        }

        public ServerGeneralSettings GetNVRSettings(ConnectionInformation connection)
        {
            return null;
        }
    }
}
