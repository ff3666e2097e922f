using System;
using System.Drawing;
using static ValriRen.NVR.LoggingBase;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;
using ValriRen.Utilities.UI;
using System.Threading;

namespace ValriRen.NVR.FFMPEG
{
  /// <summary>
  /// Encodes JPEG stills into MPEG-4 VOPs. The encoder is rebuilt and warmed up whenever the frame
  /// resolution changes.
  /// </summary>
  public class FrameEncoder
  {
    public int GOPLength { get; set; }
    public TimeSpan EncodeTimeout { get; set; }
    public ILogMessaging Logging { get; set; }
    public int ConstantBitrateKbs { get; set; }
    private M4VBuilder _m4stream = null;
    /// <summary>
    /// Set only when warm-up finishes; Encode waits on it so that no frame reaches an encoder that
    /// is not ready.
    /// </summary>
    private AutoResetEvent _auto_reset = new AutoResetEvent(false);
    private Size? _resolution = null;
    public FrameEncoder()
    {
      ConstantBitrateKbs = -1;
      GOPLength = 25; //default
      Logging = new LogMessagingShim();
      // Default is 50 ms, passed on to the builder as ParseTimeout.
      EncodeTimeout = new TimeSpan(0, 0, 0, 0, 50); //default
    }

    private void _LogMessage(string section, string message)
    {
      System.Diagnostics.Debug.WriteLine(section + ", " + message);//always debug write
      Logging.Message(LogActivityType.DebugData, "FrameEncoder", section, message);
    }

    private byte[] _CreateWarmUpImage(System.Drawing.Size resolution)
    {
      ValriRen.Utilities.UI.Graphics graph = new ValriRen.Utilities.UI.Graphics();
      return graph.BitmapToJpegToBuffer(graph.CreateImage(resolution, System.Drawing.Color.Black));
    }

    public void Initialize(Size resolution)
    {
      if (_m4stream != null) _m4stream.Close();
      _m4stream = new M4VBuilder();
      _m4stream.ParseTimeout = System.Convert.ToInt32(EncodeTimeout.TotalMilliseconds);
      _m4stream.GOPlength = GOPLength;
      _m4stream.ConstantBitrateKbs = ConstantBitrateKbs;
      _m4stream.Initialize(string.Empty);

      // Warm-up runs on the thread pool, and the caller blocks on _auto_reset until it sets the
      // event.
      System.Threading.ThreadPool.QueueUserWorkItem(_EncodeWarmUp, resolution);
    }

    private void _EncodeWarmUp(object state)
    {
      byte[] data = _CreateWarmUpImage((Size)state);
      System.Diagnostics.Stopwatch Timed = new System.Diagnostics.Stopwatch();
      Timed.Start();
      // Feeds black frames until the first non-empty VOP appears, with a cap of 200 attempts.
      for (int i = 0; i < 200; i++)//large framecount for warmup, some cameras require 146+ frames to initialize!
      {
        FrameData framedata = new FrameData();
        framedata.Data.Add(data);
        framedata.PacketID = -2;
        byte[] vop;
        _m4stream.EncodeImage(framedata.Data[0], out vop);
        if (vop.Length > 0) break;
      }

      _LogMessage("Warmup", "GOT GOP : " + _m4stream.GetGOPHeader().Length + ", elapsed ms : " + Timed.ElapsedMilliseconds.ToString());
      // The resolution is recorded only after warm-up, so later frames of the same size skip
      // reinitialization.
      _resolution = (Size)state;
      _auto_reset.Set(); //wake up blocker

    }

    public void Encode(FrameData fd)
    {
      // Empty input is not passed to the encoder; the frame is left unchanged.
      if (fd.Data[0].Length > 0)//protocols... will look for length not null,  send 0 length into encoder + GOP will be stuck as there might never be an I frame.
      {
        byte[] data;
        Encode(fd.PacketID, fd.Data[0], new Size(fd.Width, fd.Height), out data);
        fd.Data.Clear();
        fd.Data.Add(data);
      }
    }

    public void Encode(SearchImage si, System.Drawing.Size resolution)
    {
      if (si.Data.Length > 0)//protocols... will look for length not null,  send 0 length into encoder + GOP will be stuck as there might never be an I frame.
      {
        byte[] data;
        Encode(si.PacketID, si.Data, new Size(resolution.Width, resolution.Height), out data);
        si.Data = data;
      }
    }

    public void Encode(int packet_id, byte[] image_data, Size resolution, out byte[] vop_data)
    {
      vop_data = new byte[0];

      //encode image to vop
      if (!_resolution.HasValue || _resolution != resolution)
      {
        // Reset before Initialize, so the wait below lasts until this new warm-up sets the event.
        _auto_reset.Reset();//block on current thread until gop encoded...
        this.Initialize(resolution); //force initialization on first packet
      }
      else _auto_reset.Set();//allow into streams

      //wait until encoding initialized...
      if (!_auto_reset.WaitOne(12000))
        _LogMessage("Encode", "Timeout waiting for Initialization Warmup");

      _LogMessage("Encode", "Data Size In : " + image_data.Length);

      if (image_data.Length != 0) {
        _m4stream.EncodeImage(image_data, out vop_data);//encode frame into vop
      }

      if (packet_id == -2)
      {
        vop_data = _m4stream.GetGOPHeader();//inject FFMPEG MPEG VOP GOP HEADER into frame stream
        _LogMessage("Encode", "GOP Size : " + vop_data.Length);
      }

      if (packet_id == -1)
      {
        vop_data = _m4stream.GetLastIFrame();//inject last I frame into frame stream
        _LogMessage("Encode", "First I Frame Size : " + vop_data.Length);
      }

      string type = "UNKNOWN";
      if (vop_data.Length > 0)
      {
        type = (new ObjectPlaneParser()).GetVOPType(vop_data).ToString();
      }
      _LogMessage("Encode", "Data Out Size : " + vop_data.Length + ", type : " + type);

      string fps = _m4stream.FPS;
      string bitrate = _m4stream.Bitrate;

    }


    public void EncodeOLD(FrameData fd)
    {
      Size resolution = new Size(fd.Width, fd.Height);

      //encode image to vop
      if (!_resolution.HasValue || _resolution != resolution)
      {
        _auto_reset.Reset();//block on current thread until gop encoded...
        this.Initialize(resolution); //force initialization on first packet
      }
      else _auto_reset.Set();//allow into streams

      //wait until encoding initialized...
      if (!_auto_reset.WaitOne(12000))
        _LogMessage("Encode", "Timeout waiting for Initialization Warmup");

      if (fd.Data.Count > 0)
      {
        _LogMessage("Encode", "Data Size In : " + fd.Data[0].Length);
        byte[] vop = new byte[0];
        if (fd.Data[0].Length != 0)
        {
          _m4stream.EncodeImage(fd.Data[0], out vop);//encode frame into vop
          fd.Data.Clear();
          fd.Data.Add(vop); //get all frame data together
        }

        if (fd.PacketID == -2)
        {
          fd.Data.Clear();
          fd.Data.Add(_m4stream.GetGOPHeader());//inject FFMPEG MPEG VOP GOP HEADER into frame stream
          _LogMessage("Encode", "GOP Size : " + fd.Data[0].Length);
        }

        if (fd.PacketID == -1)
        {
          fd.Data.Clear();
          fd.Data.Add(_m4stream.GetLastIFrame());//inject last I frame into frame stream
          _LogMessage("Encode", "First I Frame Size : " + fd.Data[0].Length);
        }

        string type = "UNKNOWN";
        if (fd.Data[0].Length > 0)
        {
          type = (new ObjectPlaneParser()).GetVOPType(fd.Data[0]).ToString();
        }
        _LogMessage("Encode", "Data Out Size : " + fd.Data[0].Length + ", type : " + type);

        string fps = _m4stream.FPS;
        string bitrate = _m4stream.Bitrate;
      }
    }


  }
}
