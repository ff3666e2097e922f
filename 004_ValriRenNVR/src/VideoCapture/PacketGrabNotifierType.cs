/*
 * Packet capture type whose engine is an ImageGrabberNotifier set to Mode 0, ClientRequestsUrls.
 */
namespace ValriRen.NVR.VideoCapture
{
    public class PacketGrabNotifierType : PacketGrabberType
    {
        public override ImageCaptureBase GetCaptureEngine()
        {
            ImageGrabberNotifier engine = new ImageGrabberNotifier();
            engine.Mode = 0;
            return engine;
        }
    }
}
