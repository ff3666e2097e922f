using ValriRen.NVR.Logging;
using ValriRen.NVR.ONVIF;
using ValriRen.Utilities.XML.Binary;
using System.Collections.Generic;
using System.Linq;
using WebServices;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Holds a camera's image options (each option name maps to its list of allowed values) and its
    /// current settings. These are either passed in or fetched from the device the first time they
    /// are needed.
    /// </summary>
    public class ONVIFImageSettingsManager
    {
        private CaptureDevice _device = null;
        private string _classname = "ONVIFImageSettingsManager";
        private List<Dictionary<string, List<int>>> _image_options = null;
        private List<Dictionary<string, int>> _image_settings = null;

        /// <summary>
        /// With both lists supplied, _InitDevice returns true without contacting a camera. No
        /// device is held, so the parameterless ApplySettings returns false.
        /// </summary>
        public ONVIFImageSettingsManager(List<Dictionary<string, List<int>>> image_options, List<Dictionary<string, int>> image_settings)
        {
            _image_options = image_options;
            _image_settings = image_settings;
        }
        /// <summary>
        /// The option and setting lists stay null until the first call that runs _InitDevice loads
        /// them from the device.
        /// </summary>
        public ONVIFImageSettingsManager(CaptureDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Check if options has been loaded.
        /// </summary>
        /// <returns>True, Options loaded</returns>
        public bool LoadSettings()
        {
            return _InitDevice();
        }
        /// <summary>
        /// Load settings from camera
        /// </summary>
        /// <returns>True, options loaded.</returns>
        private bool _InitDevice()
        {
            bool b = false;
            // Loads only once. When both lists are non-null, later calls return true without
            // contacting the camera, so every getter can call this freely.
            if (_image_options == null || _image_settings == null)
            {
                if (_device != null)
                {
                    ONVIFTools tools = new ONVIFTools();
                    Device onvif_device = null;
                    Media onvif_media = null;
                    Profile[] onvif_profiles = null;

                    // Imaging settings are requested only if the device channel lookup succeeds
                    // first.
                    b = tools.GetDeviceChannel(_device, out onvif_device, out onvif_media, out onvif_profiles);
                    if (b)
                    {
                        ValriRen.NVR.ONVIF.Imaging onvif_images = new Imaging();
                        b = onvif_images.GetImagingSettings(_device, out _image_options, out _image_settings);
                        if (!b)
                            Log.WriteToDebugErrorLog(_classname, "ONVIF", "ONVIF GetImagingSettings Failed");
                    }
                    else
                        Log.WriteToDebugErrorLog(_classname, "ONVIF", "ONVIF GetDeviceChannel Failed");
                }
                else
                    Log.WriteToDebugErrorLog(_classname, "ONVIF", "_InitDevice, Device null:" + (_device == null).ToString());

            }
            else
                b = true;
            return b;
        }
        /// <summary>
        /// Get a list of options
        /// </summary>
        /// <returns>Options</returns>
        public List<string> GetOptions()
        {
            List<string> list = new List<string>();
            if (_InitDevice())
            {
                foreach (Dictionary<string, List<int>> dict in _image_options)
                {
                    // Distinct removes duplicates only within one dictionary, so a name found in
                    // two dictionaries is listed twice.
                    list.AddRange(dict.Keys.Distinct().ToList());
                }
            }
            return list;
        }
        /// <summary>
        /// Get a list of all setting for an option (e.g Brightness)
        /// </summary>
        /// <param name="option">Name of the option (e.g Brightness)</param>
        /// <returns>Setting (e.g 15)</returns>
        public List<int> GetRange(string option)
        {
            List<int> l = new List<int>();
            if (_InitDevice())
            {
                foreach (Dictionary<string, List<int>> dict in _image_options)
                {
                    if (dict.ContainsKey(option))
                    {
                        // The first dictionary holding the option wins. A copy is returned, so
                        // callers cannot alter the stored range.
                        l = new List<int>(dict[option]);
                        break;
                    }
                }
            }
            return l;
        }
        /// <summary>
        /// Get suggested setting for an option.
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public int GetSetting(string option)
        {
            // Fallback when no stored setting exists: the first value of the option's range, or 0
            // when there is no range. For example, range [10, 20, 30] with no stored value gives
            // 10.
            int setting = GetRange(option).Count > 0 ? GetRange(option)[0] : 0;
            if (_InitDevice())
            {
                foreach (Dictionary<string, int> dict in _image_settings)
                {
                    if (dict.ContainsKey(option))
                    {
                        setting = dict[option];
                        break;
                    }
                }
            }
            return setting;
        }
        /// <summary>
        /// Check if an option is avaliable.
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public bool SettingExists(string option)
        {
            bool b= false;
            if (_InitDevice())
            {
                foreach (Dictionary<string, int> dict in _image_settings)
                {
                    // Stops at the first dictionary holding the option. An empty settings list, or
                    // a failed load, gives false.
                    b = dict.ContainsKey(option);
                    if (b)
                    {
                        break;
                    }
                }
            }
            return b;
        }
        /// <summary>
        /// Set suggested setting for an option.  This is not automatically sent to the camera, only 
        /// set in this class.   Use ApplySettings to transfer rhe setting to the camera.
        /// </summary>
        /// <param name="option"></param>
        /// <param name="setting"></param>
        public void SetSetting(string option, int setting)
        {
            if (_InitDevice())
            {
                if (SettingExists(option))
                {
                    foreach (Dictionary<string, int> dict in _image_settings)
                    {
                        if (dict.ContainsKey(option))
                        {
                            List<int> l = GetRange(option);
                            // A value outside the option's range is dropped without notice. For
                            // example, with range [0, 50, 100], a setting of 25 leaves the stored
                            // value unchanged. Only the first dictionary holding the option is
                            // changed.
                            if(l.Contains(setting))
                                dict[option] = setting;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Get the definitions that contains all options and ranges.
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string,List<int>>> GetONVIFOptions()
        {
            // Returns the stored list itself, not a copy, so a caller's changes affect this
            // instance. Never returns null.
            List<Dictionary<string,List<int>>> l = new List<Dictionary<string, List<int>>>();
            if(_image_options != null)
                l = _image_options;
            return l;
        }
        /// <summary>
        /// Get the suggest settings.
        /// </summary>
        /// <returns></returns>
        public List<Dictionary<string,int>> GetONVIFSettings()
        {
            List<Dictionary<string, int>> l = new List<Dictionary<string,int>>();
            if(_image_settings != null)
                l = _image_settings;
            return l;
        }
        public bool ApplySettings()
        {
            bool b = false;
            if (_device != null)
                b = ApplySettings(_device);
            return b;
        }
        public bool ApplySettings(CaptureDevice device)
        {
            bool b = false;
            Imaging im = new Imaging();
            // Does not call _InitDevice. If settings were never loaded, nothing is sent and false
            // is returned.
            if (_image_settings != null)
            {
                b = im.SetImagingSettings(device, _image_settings);
            }
            return b;
        }

        /// <summary>
        /// Convert settings and options to a byte array.
        /// </summary>
        /// <param name="image_options"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public static byte[] ConvertTo(List<Dictionary<string, List<int>>> image_options, List<Dictionary<string, int>> image_settings)
        {
            // Layout: a dictionary with the keys "options" and "settings", each value serialized
            // separately. ConvertFrom expects exactly this shape.
            byte[] bdata = new byte[0];
            Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
            Serialize s = new Serialize();
            data["options"] = s.ToArray(image_options);
            data["settings"] = s.ToArray(image_settings);
            bdata = s.ToArray(data);
            return bdata;
        }
        /// <summary>
        /// Convert settings (single entity) to a byte array.
        /// </summary>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public static byte[] ConvertTo(Dictionary<string, int> image_settings)
        {
            byte[] bdata = new byte[0];
            Serialize s = new Serialize();
            bdata = s.ToArray(image_settings);
            return bdata;
        }
        /// <summary>
        /// Convert a byte array to settings and options
        /// </summary>
        /// <param name="data"></param>
        /// <param name="image_options"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public static bool ConvertFrom(byte[] data, out List<Dictionary<string, List<int>>> image_options, out List<Dictionary<string, int>> image_settings)
        {
            Serialize s = new Serialize();
            // An explicit cast throws InvalidCastException if the data deserializes to some other
            // type.
            Dictionary<string, byte[]> data_dict = (Dictionary<string, byte[]>)s.FromArray(data);
            bool b = false;
            image_options = new List<Dictionary<string, List<int>>>();
            image_settings = new List<Dictionary<string, int>>();
            if (data_dict != null)
            {
                // Indexing a missing "options" or "settings" key throws KeyNotFoundException.
                image_options = (List<Dictionary<string, List<int>>>)s.FromArray(data_dict["options"]);
                image_settings = (List<Dictionary<string, int>>)s.FromArray(data_dict["settings"]);
                // True only when both parts deserialize to non-null. When the outer dictionary is
                // null, both outputs are empty lists. Otherwise either output may be null.
                b = (image_options != null && image_settings != null);
            }
            return b;
        }
        /// <summary>
        /// Convert a byte array to settings (single entity)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="image_settings"></param>
        /// <returns></returns>
        public static bool ConvertFrom(byte[] data, out Dictionary<string, int> image_settings)
        {
            Serialize s = new Serialize();
            bool b = false;
            image_settings = new Dictionary<string, int>();
            // Replaces the empty dictionary above, so the out value is null whenever false is
            // returned.
            image_settings = (Dictionary<string, int>)s.FromArray(data);
            b = image_settings != null;
            return b;
        }
    }
}
