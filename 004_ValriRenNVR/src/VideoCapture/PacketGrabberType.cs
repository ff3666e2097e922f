/*
 * Serializable capture type for remote packet capture that keeps a rate and a resolution and
 * creates a PacketGrabber engine.
 */
namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.NVR.DeviceDiscovery;
    using System;
    [Serializable]
    public class PacketGrabberType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }

        public int FPS { get; set; }

        public string Resolution { get; set; }

        private CaptureDevice _capturedevice;

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public PacketGrabberType()
        {
            Name = CaptureTypeName.REMOTE;
        }


        /// <summary>
        /// AssignDevice must run first, because the URI comes from the assigned device's selected
        /// media stream.
        /// </summary>
        public Uri GetUri()
        {
            return _capturedevice.GetSelectedMediaStream().MediaStream;
        }

        public virtual ImageCaptureBase GetCaptureEngine()
        {
            return new PacketGrabber();
        }
    }
}
