using System;
using System.Collections.Generic;
using System.Linq;

using ValriRen.NVR.Logging;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoCapture;

namespace ValriRen.NVR
{
    /* Description:  class GUI to NVR communication/retrieval/interaction
     * Designed to handle all functionality programmed with in the media stream.
     * 
    */

    public class DeviceHandler : LoggingBase
    {
        /// <summary>
        /// Devices keyed by their own ID. Adding a device with an existing ID replaces the stored
        /// one.
        /// </summary>
        private Dictionary<int, CaptureDevice> _devices = new Dictionary<int, CaptureDevice>();

        /// <summary>
        /// Capture engines keyed by the same device ID. A device may be present here without an
        /// engine, but the start, stop and running checks consult only this dictionary.
        /// </summary>
        private Dictionary<int, ImageCaptureBase> _capture_engines = new Dictionary<int, ImageCaptureBase>();


        /// <summary>
        /// default constructor
        /// </summary>
        public DeviceHandler()
        {
            
        }

        /// <summary>
        /// Add a colllection of devices to the list of active devices
        /// </summary>
        /// <param name="devices">collection of devices to be added</param>
        public void Add(List<CaptureDevice> devices)
        {
            // Each device is added in order, so a later duplicate ID wins.
            foreach (var d in devices)
            {
                Add(d);
            }
        }

        /// <summary>
        /// Add a device to the list of active devices
        /// </summary>
        /// <param name="device">device to be added</param>
        public void Add(CaptureDevice device)
        {
            //track our device - if it does not exist or update current if found
            _devices[device.ID] = device;

            // An engine is created and stored only when the device has a selected stream with a
            // capture type. Otherwise any engine already kept under this ID stays in place.
            ImageCaptureBase capture = new ImageCaptureBase();

            //create a capture device based on our selections and track it
            var selected_media = device.GetSelectedMediaStream();
            if (selected_media != null && selected_media.CaptureType != null)
            {
                Stop(device.ID);
                capture = selected_media.CaptureType.GetCaptureEngine();
                capture.Device = device;
                // The key lets GetCaptureEngine(int) find the engine by scanning engines instead
                // of looking up the dictionary key.
                capture.CaptureEngineKey = device.ID;
                _capture_engines[device.ID] = capture;
            }
        }

        /// <summary>
        /// remove all devices from the NVR (clears all lists)
        /// </summary>
        public void RemoveDevices()
        {
            //make sure our devices are not running
            Stop();

            // Devices are stopped before the lists are cleared, so no engine is left running
            // without a reference held here.
            _devices.Clear();
            _capture_engines.Clear();
        }

        /// <summary>
        /// Remove the device from all lists
        /// </summary>
        /// <param name="id">the id of the device to be removed from NVR</param>
        public void RemoveDevice(int id)
        {
            // The stop comes before removal, because Stop(id) only reaches engines that are still
            // in the dictionary.
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Removing device, id : " + id);

            //make sure we are not running our device
            Stop(id);

            //now remove from our list so when our controls update, they don't recognize the missing member
            _devices.Remove(id);
            _capture_engines.Remove(id);
        }

        /// <summary>
        /// Retrieve a device based on its ID
        /// </summary>
        /// <param name="id">ID of the device to retrieve</param>
        /// <param name="device">Device of intrest</param>
        /// <returns>Boolean indicating if the device was found</returns>
        public bool Get(int id, out CaptureDevice device)
        {
            // On a miss the out value is null and the result is false.
            device = null;
            bool found = _devices.ContainsKey(id);
            if (found) device = _devices[id];
            return found;
        }

        /// <summary>
        /// get a collection of all managed devices 
        /// </summary>
        /// <returns>collection of all devices</returns>
        public List<CaptureDevice> GetDevices()
        {
            List<CaptureDevice> list = new List<CaptureDevice>();

            foreach (int i in _devices.Keys)
            {
                list.Add(_devices[i]);
            }
            return list;
        }

        /// <summary>
        /// retrieve a specific device from the NVR
        /// </summary>
        /// <param name="id">the device id to retrieve</param>
        /// <returns>returns the instance of the managed device</returns>
        public CaptureDevice GetDevice(int id)
        {
            CaptureDevice device = null;
            if (_devices.ContainsKey(id))
            {
                device = _devices[id];
            }
            return device;
        }

        /// <summary>
        /// retrieve all device id's
        /// </summary>
        /// <returns>collection of device id's being managed</returns>
        public List<int> GetDeviceID()
        {
            List<int> list = new List<int>();
            // A new list is returned, so callers can change it without affecting the managed set.
            list.AddRange(_devices.Keys);
            return list;
        }

        /// <summary>
        /// starts the capture of a specific device in the Device list 
        /// </summary>
        /// <param name="id">the identifier of the specific device to be started</param>
        /// <returns>boolean result</returns>
        public bool Start(int id)
        {
            bool result = false;

            // An unknown ID returns false. The start message is still logged afterwards.
            if (_capture_engines.ContainsKey(id))
            {
                // A running engine counts as success and is not restarted.
                result = _capture_engines[id].IsRunning();
                if (!result)
                {
                    // A value of zero is treated as unset. The defaults are 20 for the first
                    // reconnect wait and 5 for later ones; non-zero settings are kept.
                    if (_capture_engines[id].InitialReconnectTimeoutSeconds == 0) _capture_engines[id].InitialReconnectTimeoutSeconds = 20;
                    if (_capture_engines[id].ReconnectTimeoutSeconds == 0) _capture_engines[id].ReconnectTimeoutSeconds = 5;
                    result = _capture_engines[id].Start();
                }
            }
            _WriteToLog(LoggingBase.LogActivityType.Information, "Starting device , id : " + id.ToString());
            return result;
        }

        /// <summary>
        /// stops the capture of a specific device in the Device list 
        /// </summary>
        /// <param name="id">the identifier of the specific device to be stopped</param>
        public void Stop(int id)
        {
            // Unknown IDs are ignored silently, with nothing logged.
            if (_capture_engines.ContainsKey(id))
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, "Stopping Device : " + id);
                _capture_engines[id].Stop();
            }
        }

        /// <summary>
        /// determines if NVR is running
        /// </summary>
        public bool IsRunning()
        {
            // True as soon as any one engine reports running. With no engines the answer is false.
            bool is_running = false;
            foreach (int i in _capture_engines.Keys)
            {
                is_running = _capture_engines[i].IsRunning();
                if (is_running)
                {
                    break;
                }
            }
            return is_running;
        }

        /// <summary>
        /// determines if a specific device in NVR is running
        /// </summary>
        /// <param name="id">identifier for the device in NVR</param>
        /// <returns>returns whether the device is running</returns>
        public bool IsRunning(int id)
        {
            bool is_running = false;
            if (_capture_engines.ContainsKey(id))
            {
                is_running = _capture_engines[id].IsRunning();
            }
            return is_running;
        }

        /// <summary>
        /// starts all devices in the Device list 
        /// </summary>
        /// <returns>boolean result</returns>
        public bool Start()
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "Attempting to start : " + _capture_engines.Keys.Count.ToString() + " devices");
            // An empty set counts as failure. One failed start makes the total false, but the
            // remaining devices are still tried.
            bool result = (_capture_engines.Keys.Count > 0);

            //clone our list and start our devices
            List<int> ids = _capture_engines.Keys.ToList();
            foreach (int id in ids)
            {
                if (!Start(id)) result = false;
            }
            return result;
        }

        /// <summary>
        /// stops all devices in the Device list 
        /// </summary>
        public void Stop()
        {
            // The keys are copied first, for the same reason as in Start().
            List<int> ids = _capture_engines.Keys.ToList();
            foreach (int id in ids)
            {
                Stop(id);
            }
        }

        /// <summary>
        /// retrieves all capture engines
        /// </summary>
        /// <returns>a collection of capture engines</returns>
        public List<ImageCaptureBase> GetCaptureEngine()
        {
            List<ImageCaptureBase> list = new List<ImageCaptureBase>();
            list.AddRange(_capture_engines.Values);
            return list;
        }

        /// <summary>
        /// retrieves a specific capture engine
        /// </summary>
        /// <param name="id">the id of the engine to retrieve</param>
        /// <returns></returns>
        public ImageCaptureBase GetCaptureEngine(int id)
        {
            // Returns null when no engine carries that key.
            ImageCaptureBase engine = null;
            foreach (var entry in _capture_engines.Values)
            {
                if (entry.CaptureEngineKey == id)
                {
                    engine = entry;
                    break;
                }
            }
            return engine;
        }
    }
}
