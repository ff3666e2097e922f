/*
 * Capture type that creates an ImageGrabberNotifier engine instead of the base ImageGrabber.
 */
namespace ValriRen.NVR.VideoCapture
{
    using System;
    [Serializable]
    public class ImageGrabNotifierType : ImageGrabberType
    {
        public override ImageCaptureBase GetCaptureEngine()
        {
            return new ImageGrabberNotifier();
        }
    }
}
