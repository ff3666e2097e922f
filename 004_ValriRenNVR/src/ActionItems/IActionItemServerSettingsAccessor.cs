/*
 * Contract through which action items read, write and remove byte data stored under a key and name
 * pair, and look up devices and their properties.
 */
using System.Collections.Generic;

namespace ValriRen.NVR.ActionItems
{
    public interface IActionItemServerSettingsAccessor
    {
        void SetData(string key, string name, byte[] data);
        byte[] GetData(string key, string name);
        void RemoveData(string key, string name);
        Dictionary<int, string> GetDeviceInfo(bool all_camera_option);
        List<string> GetDeviceProperties();
        List<string> GetDevicePropertyValues(string property_name);
    }
}
