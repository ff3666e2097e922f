/*
 * Serializable settings for pulling frames from a remote recorder: rate, reconnect timeouts,
 * resolution code and which remote device or camera to read. ImageGrabberNotifier reads them from
 * the device's selected stream when it has no client of its own.
 */
namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.NVR.DeviceDiscovery;
    using ValriRen.WCF.Utilities;
    using System;
    using ValriRen.NVR.Networking;

    [Serializable]
    public class ImageGrabberType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }

        public int FPS { get; set; }

        public string Resolution { get; set; }

        public int InitialReconnectTimeoutSeconds { get; set; }

        public int ReconnectTimeoutSeconds { get; set; }
        
        public int TransmitResolution { get; set; }

        public int RemoteDeviceID { get; set; }

        public int RemoteCameraNumber { get; set; }

        /// <summary>
        /// Not serialized, so a deserialized instance has no client until one is assigned again.
        /// </summary>
        [NonSerialized]
        public WCFClientHelper<IDataRequest> Client = null;

        private CaptureDevice _capturedevice;

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public ImageGrabberType()
        {
            Name = CaptureTypeName.REMOTE;
            InitialReconnectTimeoutSeconds = 25;
            ReconnectTimeoutSeconds = 20;
            TransmitResolution = 9;
            RemoteDeviceID = -1;
            RemoteCameraNumber = -1;
            FPS = 5;
        }

        public Uri GetUri()
        {
            return _capturedevice.GetSelectedMediaStream().MediaStream;
        }

        public virtual ImageCaptureBase GetCaptureEngine()
        {
            return new ImageGrabber();
        }
    }
}
