/*
 * Enums for camera stream schemes and discovery standards. The interface lets the discovery UI
 * start and stop discovery, read discovered and cached devices and streams, and keep earlier ONVIF
 * user and password pairs. It also edits PTZ templates by type and queries an NVR's devices and
 * settings.
 */
using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR.Networking;


namespace ValriRen.NVR.DeviceDiscovery
{
    public enum DeviceScheme 
    { 
        RTSP = 0, 
        HTTP = 1, 
        SNAPSHOT = 2, 
        Unknown = 3, 
        /// <summary>
        /// Explicit values: VIRTUAL (4) and NVR (5) come after Unknown (3).
        /// </summary>
        VIRTUAL = 4, 
        NVR = 5 
    }

    public enum DeviceStandard 
    { 
        ONVIF = 0, 
        UPNP = 1, 
        Other = 2, 
        Encoder = 3 
    }

    public interface IDiscoveryUIHelper
    {
        void StartDiscovery(int discover_device_type);
        void StopDiscovery();
        bool IsDiscovering();
        List<CaptureDevice> GetDiscoveredDevices();
        List<KeyValuePair<string, string>> GetPreviousONVIFUserPass();
        void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> userpasslist);
        CaptureDevice GetDeviceSteams(CaptureDevice device, bool display_progress_dlg_error, Window owner);
        List<CaptureDevice> GetDeviceDiscoveryCache(int discover_device_type);
        CaptureDevice GetDeviceSteamsCache(CaptureDevice device);
        string GetPTZTemplate(string type);
        bool SetPTZTemplate(string type, string template);

        List<ManufacturerDeviceURLDatabase.ManufacturerDevice> GetManufacturerURLDatabase();
        List<CaptureDevice> GetNVRDevices(ConnectionInformation connection);
        
        ServerGeneralSettings GetNVRSettings(ConnectionInformation connection);
    }
}
