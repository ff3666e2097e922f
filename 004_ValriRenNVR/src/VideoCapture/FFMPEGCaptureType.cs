/*
 * Builds an ffmpeg command line from two option dictionaries keyed by option name without the
 * dash. The order is input options, then -i with the assigned device's selected stream, then
 * output options, then a final - so ffmpeg writes to standard output. FPS reads and writes the r
 * output option. AssignDevice must run before GetCommandLine or BuildInputCommand, and
 * GetCaptureEngine pairs this type with StreamCapture.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FFMPEGCaptureType : ICaptureType
    {
        private CaptureDevice _capturedevice;
        private string _resolution = string.Empty;
        public CaptureTypeName Name { get; set; }
        public Dictionary<string, string> InputModifier { get; set; }
        public Dictionary<string, string> OutputModifier { get; set; }
        public int FPS
        {
            get
            {
                int fps = 0;
                // A missing r entry reads as 0, and a non-numeric value makes Convert.ToInt32
                // throw.
                if (OutputModifier.ContainsKey("r"))
                    fps = Convert.ToInt32(OutputModifier["r"]);
                return fps;
            }
            set
            {
                OutputModifier["r"] = value.ToString();
            }
        }

        public string Resolution { get { return _resolution; } set { _resolution = value; } }
        public FFMPEGCaptureType()
        {
            Name = CaptureTypeName.FFMPEG;
            InputModifier = new Dictionary<string, string>();
            OutputModifier = new Dictionary<string, string>();
        }
        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }
        public string GetCommandLine()
        {
            string cmd = string.Empty;
            
            // These options are written into OutputModifier itself and stay there after the call.
            // An existing q:v is kept, while an, f and vsync are always set. Because an has an
            // empty value, it renders as -an followed by the separator space.
            OutputModifier["an"] = string.Empty;
            if (!OutputModifier.ContainsKey("q:v"))
                OutputModifier["q:v"] = "0";
            OutputModifier["f"] = "image2pipe";
            OutputModifier["vsync"] = "2";
            cmd = BuildInputCommand(cmd);
            // cmd is never empty after BuildInputCommand, so output2 always lands right after the
            // input part, before the other output options. It is then removed, so later calls
            // leave it out.
            if (OutputModifier.ContainsKey("output2"))
            {
                if (!String.IsNullOrEmpty(cmd))
                    cmd = cmd + " " + OutputModifier["output2"];
                OutputModifier.Remove("output2");
            }

            foreach (KeyValuePair<string, string> kp in OutputModifier)
            {
                if (!String.IsNullOrEmpty(cmd))
                    cmd = cmd + " ";
                cmd = cmd + "-" + kp.Key + " " + kp.Value + "";
            }

            cmd = cmd + " -";
            return cmd;
        }
        public string BuildInputCommand(string command = "")
        {
            foreach (KeyValuePair<string, string> kp in InputModifier)
            {
                if (!String.IsNullOrEmpty(command))
                    command = command + " ";
                command = command + "-" + kp.Key + " " + kp.Value + "";
            }
            // Quotes in the stream text are backslash-escaped because the text is wrapped in
            // quotes. With no input options the result begins with a space, as in ' -i "url"'.
            string input = Convert.ToString(_capturedevice.GetSelectedMediaStream()).Replace("\"", "\\\"");
            command = command + " -i \"" + input + "\"";
            return command;
        }
        public ImageCaptureBase GetCaptureEngine()
        {
            return new StreamCapture();
        }
    }
}
