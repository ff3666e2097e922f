/*
 * Describes an ffmpeg run that reads raw MPEG-4 from standard input (pipe:) and writes an
 * image2pipe stream to standard output. The frame rate is FPS on both input and output and
 * defaults to 2, while qmin and qmax of 1 pin the quantizer; StreamCaptureRawM4V runs it.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FFMPEGRawM4VType : ICaptureType
    {
        private CaptureDevice _capturedevice;
        public CaptureTypeName Name { get; set; }
        public int FPS { get; set; }
        public string Resolution { get; set; }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public FFMPEGRawM4VType()
        {
            Name = CaptureTypeName.FFMPEG;
            FPS = 2;
        }

        public string GetCommandLine()
        {
            return " -r " + FPS.ToString() + " -vcodec mpeg4 -i pipe: -qmin 1 -qmax 1 -r " + FPS.ToString() + " -f image2pipe -";
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            return new StreamCaptureRawM4V();
        }
    }
}
