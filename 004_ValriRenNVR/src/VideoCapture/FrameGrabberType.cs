/*
 * Holds the settings for a WEBCLIENT capture run by a FrameGrabber engine, including the two
 * reconnect timeouts, and exposes the URI of the assigned device's selected media stream.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FrameGrabberType : ICaptureType
    {
        private CaptureDevice _capturedevice;
        public CaptureTypeName Name { get; set; }
        public int FPS { get; set; }
        public string Resolution { get; set; }
        public int InitialReconnectTimeoutSeconds { get; set; }
        public int ReconnectTimeoutSeconds { get; set; }
        public FrameGrabberType()
        {
            Name = CaptureTypeName.WEBCLIENT;
        }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }
        /// <summary>
        /// AssignDevice must be called first, because this dereferences the stored device.
        /// </summary>
        public Uri GetUri()
        {
            return _capturedevice.GetSelectedMediaStream().MediaStream;
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            return new FrameGrabber();
        }
    }
}
