/*
 * Stores values grouped first by a named section and then by an integer image key, using one
 * BasicPropertyBag per section whose keys are the image key's decimal text. A single lock wraps
 * every method, so each Set, Get, Exists or Remove runs as one step against concurrent callers. A
 * section is created on its first Set and goes away only through Remove(section). Removing a
 * section's last key leaves an empty section that Exists(section) still reports.
 */
using ValriRen.NVR.Utilities;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoCapture
{
    public class CapturekeyPropertyBag
    {
        private Dictionary<string, BasicPropertyBag> _properties = new Dictionary<string, BasicPropertyBag>();
        private object _sync = new object();

        public void Set(string  section, int image_key, object data)
        {
            lock (_sync)
            {
                if (!_properties.ContainsKey(section))
                    _properties[section] = new BasicPropertyBag();

                _properties[section].Set(image_key.ToString(), data);
            }
        }

        /// <summary>
        /// Returns default_value when the section is missing; otherwise the inner bag is asked with
        /// the same default, so a missing key is handled by that bag.
        /// </summary>
        public T Get<T>(string section, int image_key, T default_value)
        {
            T found = default_value;
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                {
                    found = _properties[section].Get<T>(image_key.ToString(), default_value);
                }
            }
                return found;
        }

        public bool Exists(string section, int image_key)
        {
            bool found = false;
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                {
                    found = _properties[section].Exists(image_key.ToString());
                }
            }
            return found;
        }

        public bool Exists(string section)
        {
            bool found = false;
            lock (_sync)
            {
                found = _properties.ContainsKey(section);
            }
            return found;
        }

        public void Remove(string section, int image_key)
        {
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                    _properties[section].Remove(image_key.ToString());
            }
        }

        public void Remove(string section)
        {
            lock (_sync)
            {
                _properties.Remove(section);
            }
        }
    }
}
