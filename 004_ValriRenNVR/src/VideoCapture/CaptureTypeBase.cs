/*
 * Names the kinds of capture engine, and declares a capture type that is bound to a device, has
 * FPS and resolution settings, and hands out its engine.
 */
using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.VideoCapture {
  public enum CaptureTypeName
  {
    FFMPEG,
    REMOTE,
    VLC,
    BOARD_DIVIS,
    WEBCLIENT,
    VIRTUAL,
    UNKNOWN
  }

  public interface ICaptureType
  {
    CaptureTypeName Name { get; set; }
    void AssignDevice( CaptureDevice capturedevice );
    int FPS { get; set; }
    string Resolution { get; set; }
    ImageCaptureBase GetCaptureEngine();
  }
}
