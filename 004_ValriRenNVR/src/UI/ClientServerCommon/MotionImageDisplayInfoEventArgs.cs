/*
 * Carries one camera image with its time, motion flag, image state, message, data file name and
 * minute position to event handlers as a single argument object.
 */
using System;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class MotionImageDisplayInfoEventArgs : EventArgs
    {
        public int CameraID { get; set; }
        public byte[] ImageData { get; set; }
        public DateTime Time { get; set; }
        public string Message { get; set; }
        public bool MotionDetected { get; set; }
        public ImageState State { get; set; }
        public string DatafileName { get; set; }
        public MinutePositionInformation MinutePositionInfo { get; set; }
    }
}
