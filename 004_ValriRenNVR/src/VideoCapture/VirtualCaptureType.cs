using System;

namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.NVR.DeviceDiscovery;
    using System.Collections.Generic;

    /// <summary>
    /// Generic virtual device to load resource or do routine background work
    /// </summary>
    [Serializable]
    public class VirtualCaptureType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }

        private CaptureDevice _capturedevice;

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public int FPS { get; set; }

        private string _resolution = string.Empty;
        public string Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolution = value;
            }
        }

        public VirtualCaptureType()
        {
            Name = CaptureTypeName.VIRTUAL;
            FPS = 30;
        }

        /// <summary>
        /// Retrieves command key value pairs embedded in MediaStream Uri
        /// </summary>
        /// <returns>Key Value pairs</returns>
        public Dictionary<string, string> ParseCommandUri()
        {
            // With no assigned device or no selected stream, null is parsed and the result is an
            // empty dictionary.
            Dictionary<string, string> data = new Dictionary<string, string>();
            Uri capture_uri = null;
            if (_capturedevice != null)
            {
                if (_capturedevice.GetSelectedMediaStream() != null)
                {
                    capture_uri = _capturedevice.GetSelectedMediaStream().MediaStream;
                }
            }

            data = ParseCommand(capture_uri);

            return data;
        }

        /// <summary>
        /// Parse uri virtual:device_id?key=value to id key value arguments
        /// </summary>
        /// <param name="command">Virtual device command Uri</param>
        /// <returns>Key Value Pairs</returns>
        public static Dictionary<string, string> ParseCommand(Uri command)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            if (command != null)
            {
                //Scheme = virtual
                //Host = IP address of signal
                if (command.Scheme.ToUpper() == CaptureTypeName.VIRTUAL.ToString())
                {
                    // Only a scheme that matches VIRTUAL in any letter case is parsed; any other
                    // scheme gives an empty dictionary. The host becomes the id entry.
                    data["id"] = command.Host;

                    // Removes every question mark, not just the leading one. With no query, the
                    // single empty token still adds an entry with an empty key and an empty value.
                    string page = command.Query.Replace("?", string.Empty);
                    string[] tokens = page.Split(new char[] { '&' });
                    for (int x = 0; x < tokens.Length; x += 1)
                    {
                        string value = string.Empty;
                        string[] tagdata = tokens[x].Split(new char[] { '=' });
                        if (tagdata.Length > 0)
                        {
                            if (tagdata.Length > 1)
                                value = tagdata[1];

                            // A repeated key keeps its last value.
                            data[tagdata[0]] = value;
                        }
                    }
                }
            }

            return data;
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            return new VirtualCapture();
        }
    }
}
