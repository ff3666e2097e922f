/*
 * Holds the shared state for one FFMPEG exchange: a text result, a success flag, a byte buffer, a
 * frame count, the process streams and two AutoResetEvents used for signalling. The constructor
 * resets every member except the three stream properties, which stay null until they are assigned.
 */
using System.Threading;
using System.IO;

namespace ValriRen.NVR.FFMPEG
{
  public class FFMPEGAutoResetData
  {
    public string DataString { get; set; }
    public bool DataResult { get; set; }
    public byte[] Data { get; set; }
    public AutoResetEvent BinaryAutoReset { get; set; }
    public AutoResetEvent ErrorAutoReset { get; set; }
    public int FrameCount { get; set; }
    public BinaryWriter BinaryInputStream { get; set; }
    public BinaryReader BinaryOutputStream { get; set; }
    public StreamReader ErrorOutputStream { get; set; }
    public string FFMPEGFileName { get; set; }

    public FFMPEGAutoResetData()
    {
      _AutoResetData(string.Empty);
    }

    private void _AutoResetData(string ffmpeg_filename)
    {
      FFMPEGFileName = ffmpeg_filename;
      DataString = string.Empty;
      DataResult = false;
      Data = new byte[] { };
      // Both events start unsignaled, so any WaitOne blocks until some code calls Set.
      BinaryAutoReset = new AutoResetEvent(false);
      ErrorAutoReset = new AutoResetEvent(false);
      FrameCount = 1;
    }

  }
}
