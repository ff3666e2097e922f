/*
 * Encodes JPEG images into MPEG-4 video object planes one at a time by keeping an ffmpeg process
 * running with stdin, stdout and stderr redirected. Initialize starts the process and two threads:
 * one parses the m4v stream from stdout into VOPs, the other reads fps and bitrate figures from
 * stderr. EncodeImage writes an image to stdin and waits on an event in the shared
 * FFMPEGAutoResetData, which the stdout thread sets whenever it publishes a VOP. The GOP header
 * and the newest I-VOP are kept apart under _sync for GetGOPHeader and GetLastIFrame. Call
 * Initialize first and Close last.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class M4VBuilder
    {
        private BinaryReader _binary_reader;
        private BinaryWriter _binary_writer;

        #region Public Methods
        public M4VBuilder()
        {
             // -1 leaves constant-bitrate mode off; any value above 0 adds the bitrate arguments
             // in Initialize.
             ConstantBitrateKbs = -1;
             OutputSize = new Size(0, 0);
             FrameRate = 10;
             GOPlength = 15;
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// An empty or whitespace ffmpeg_exe triggers extraction through a new FFMPEGResource;
        /// otherwise the given path is used as is. It returns false with ErrorMessage set if
        /// extraction fails, the process doesn't start, or setup throws.
        /// </summary>
        public bool Initialize(string ffmpeg_exe)
        {
            bool result = true;

            FFMPEGResource vr = new FFMPEGResource();
            if (String.IsNullOrWhiteSpace(ffmpeg_exe))
                result = vr.ExtractFFMPEG(out ffmpeg_exe);

            if (result)
            {
                try
                {
                    // A fresh FFMPEGAutoResetData replaces the one from the field initializer, so
                    // data left from an earlier process is not seen by this one.
                    _auto_reset_data = new FFMPEGAutoResetData();
                    _nprocess = new System.Diagnostics.Process();
                    _nprocess.StartInfo.FileName = ffmpeg_exe;
                    // Images go in as MJPEG over stdin and come out as an m4v MPEG-4 stream on
                    // stdout ("-"). Example: ConstantBitrateKbs = 500 adds " -b:v 500k -minrate
                    // 500k -maxrate 500k -bufsize 750k", the buffer being 1.5 times the rate;
                    // GOPlength 15 gives " -g 15".
                    _nprocess.StartInfo.Arguments =
                            "-f image2pipe"
                            + " -r 10"
                            + " -vcodec mjpeg -i pipe:"
                            + " -f m4v -vcodec mpeg4"
                            + (ConstantBitrateKbs > 0
                                        ? String.Format(" -b:v {0}k -minrate {1}k -maxrate {2}k -bufsize {3}k", new object[] { ConstantBitrateKbs, ConstantBitrateKbs, ConstantBitrateKbs, Convert.ToInt32((ConstantBitrateKbs * 1.5)) })
                                        : String.Empty)
                            + " -q:v 1"
                            + " -vsync 1"
                            + " -pix_fmt yuv420p"
                            + " -g " + GOPlength.ToString()
                            + " -";

                    Debug.WriteLine(_nprocess.StartInfo.Arguments);
                    _nprocess.EnableRaisingEvents = false;
                    _nprocess.StartInfo.UseShellExecute = false;
                    _nprocess.StartInfo.CreateNoWindow = true;
                    _nprocess.StartInfo.RedirectStandardInput = true;
                    _nprocess.StartInfo.RedirectStandardOutput = true;
                    _nprocess.StartInfo.RedirectStandardError = true;
                    // All three streams are redirected, so stdout and stderr must keep being read
                    // by the threads started below or ffmpeg can stall on a full pipe.
                    result = _nprocess.Start();

                    if (result)
                    {
                        StreamReader errs = _nprocess.StandardError;
                        _binary_reader = new BinaryReader(_nprocess.StandardOutput.BaseStream);
                        _binary_writer = new BinaryWriter(_nprocess.StandardInput.BaseStream);

                        _auto_reset_data.BinaryInputStream = _binary_writer;
                        _auto_reset_data.BinaryOutputStream = _binary_reader;
                        _auto_reset_data.ErrorOutputStream = errs;

                        // Each thread receives its stream as the state argument. They are
                        // foreground threads by default and run until their stream ends.
                        Thread th_error = new Thread(new ParameterizedThreadStart(_StreamBuildReadERROR));
                        th_error.Start(errs);
                        Thread th_read = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                        th_read.Start(_binary_reader);
                    }
                    else
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                }
                catch (Exception e)
                {
                    ErrorMessage = e.Message;
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }

            return result;
        }


        /// <summary>
        /// Returns Timeout if no VOP was published within ParseTimeout milliseconds, and Error on
        /// an exception or when DataResult is false. It returns NoFrameParsed when the published
        /// data is empty, and otherwise Success with vop_data holding the VOP. ErrorMessage is
        /// overwritten with DataString on every call, even after an exception.
        /// </summary>
        public FFMPEGResult EncodeImage(byte[] image_data, out byte[] vop_data)
        {
            FFMPEGResult result = FFMPEGResult.Error;
            vop_data = new byte[0];

            try
            {
                // Reset before writing so that a signal left by an earlier VOP doesn't end the
                // wait at once.
                _auto_reset_data.BinaryAutoReset.Reset();
                _binary_writer.Write(image_data);
                _binary_writer.Flush();

                // The stdout thread sets this event after each VOP it publishes; the data read
                // below is whatever it published last.
                if (_auto_reset_data.BinaryAutoReset.WaitOne(_ParseTimeout))
                    result = FFMPEGResult.Success;
                else
                    result = FFMPEGResult.Timeout;
            }
            catch (Exception e)
            {
                result = FFMPEGResult.Error;
                ErrorMessage = "StreamBuildImagesAdd, error : " + e.Message;
            }

            if (result == FFMPEGResult.Success)
            {
                if (_auto_reset_data.DataResult == false)
                    result = FFMPEGResult.Error;
                else
                {
                    if(_auto_reset_data.Data.Length == 0)
                        result = FFMPEGResult.NoFrameParsed;
                }
            }

            if (result == FFMPEGResult.Success)
            {
                vop_data = _auto_reset_data.Data;
            }

            ErrorMessage = _auto_reset_data.DataString;
            return result;
        }


        /// <summary>
        /// Closing stdin ends ffmpeg's input so it can flush and exit, which in turn ends both
        /// reader threads; Process.Close only releases this object's resources. Setting both events
        /// afterwards releases any caller still waiting in EncodeImage.
        /// </summary>
        public bool Close()
        {
            bool result = false;
            if (_auto_reset_data.BinaryInputStream != null)
            {
                _auto_reset_data.BinaryInputStream.Close();
                try
                {
                    _nprocess.Close();
                }
                catch (Exception)
                {
                   
                }
            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";

            _auto_reset_data.ErrorAutoReset.Set();
            _auto_reset_data.BinaryAutoReset.Set();

            return result;
        }


        /// <summary>
        /// Runs on its own thread until stdout ends. Each pass parses the bytes left over last time
        /// plus up to 2000 new ones. ReadBytes returns fewer at the end of the stream and an empty
        /// array once it is closed, which ends the loop; any exception also ends it silently, and
        /// the reader is closed either way.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader br = (BinaryReader)state;
            MemoryStream memory_stream = new MemoryStream();
            byte[] read_buffer = new byte[0];
            ObjectPlaneParser parser = new ObjectPlaneParser();
            byte[] extra_bytes = new byte[0];
            try
            {
                do
                {
                    if (extra_bytes.Length != 0)
                        memory_stream.Write(extra_bytes, 0, extra_bytes.Length);

                    read_buffer = br.ReadBytes(2000);
                    memory_stream.Write(read_buffer, 0, read_buffer.Length);
                    // Reset before each parse so its entries line up index by index with the
                    // returned VOP list.
                    parser.VOPSequence = new List<ObjectPlaneParser.VOPType>();
                    List<byte[]> vops = parser.ReadM4VData(memory_stream, out extra_bytes);

                    if (parser.VOPSequence.Count > 0)
                    {
                        for (int i = 0; i < vops.Count; i++)
                        {
                            // Only a GOP_CONFIG of exactly the header length is kept as the
                            // header; every other VOP, including a GOP_CONFIG of another length,
                            // is published to EncodeImage.
                            if (parser.VOPSequence[i] == ObjectPlaneParser.VOPType.GOP_CONFIG
                                && vops[i].Length == parser.GOPHeaderLength())
                            {
                                lock (_sync)
                                {
                                    _gop_header = vops[i];
                                }

                            }
                            else
                            {
                                if (parser.VOPSequence[i] == ObjectPlaneParser.VOPType.I_VOP)
                                {
                                    lock (_sync)
                                    {
                                        _last_i_frame = vops[i];
                                    }
                                }

                                // A later VOP from the same read replaces the Data set by an
                                // earlier one and sets the event again.
                                _auto_reset_data.Data = vops[i];
                                _auto_reset_data.DataResult = true;
                                _auto_reset_data.BinaryAutoReset.Set();
                            }
                        }
                    }

                    memory_stream = new MemoryStream();
                } while (read_buffer.Length != 0);
            }
            catch (Exception)
            {
                
            }

            br.Close();
        }


        /// <summary>
        /// Reads stderr until it ends and passes each line to the fps and bitrate parsers. At the
        /// end of the stream ReadLine returns null, and _ParseLine catches the resulting exception
        /// and reports no match.
        /// </summary>
        private void _StreamBuildReadERROR(object state)
        {
            StreamReader sr = (StreamReader)state;
            do
            {
                string text = sr.ReadLine();
                _ParseFPS(text);
                _ParseBitrate(text);
                Debug.WriteLine(text);
            } while (!sr.EndOfStream);

            // Signals that stderr has ended; Close also sets this event.
            _auto_reset_data.ErrorAutoReset.Set();
        }

        /// <summary>
        /// Returns the stored array itself, not a copy; it is empty until the stdout thread sees
        /// the first GOP header.
        /// </summary>
        public byte[] GetGOPHeader()
        {
            byte[] result = new byte[0];
            lock (_sync)
            {
                result = _gop_header;
            }
            return result;
        }
        public byte[] GetLastIFrame()
        {
            byte[] result = new byte[0];
            lock (_sync)
            {
                result = _last_i_frame;
            }
            return result;
        }

        /// <summary>
        /// Returns the trimmed text between marker and end_marker. Without an end_marker the end is
        /// the last index, so the line's final character is left out. Example: for "fps=9.8 q=1.0"
        /// with "fps=" and "q=", start is 4 and end is 8, giving "9.8". It returns false for a
        /// missing end_marker, an end not after start, or a null line.
        /// </summary>
        private bool _ParseLine(string line, string marker, string end_marker, out string text)
        {
            text = string.Empty;
            bool result = false;
            string x = marker;
            try
            {
                if (line.Contains(x))
                {
                    int start = line.IndexOf(x) + x.Length;
                    int end = -1;
                    if (!String.IsNullOrEmpty(end_marker))
                        end = line.IndexOf(end_marker, start);
                    else
                        end = line.Length - 1;

                    if (end > start)
                    {
                        text = line.Substring(start, end - start).Trim();
                        result = true;
                    }
                }
            }
            catch (Exception)
            { }
            return result;
        }

        private void _ParseBitrate(string line)
        {
            string bitrate = string.Empty;
            if (_ParseLine(line, "bitrate=", string.Empty, out bitrate))
                Bitrate = bitrate;
        }

        private void _ParseFPS(string line)
        {
            string fps = string.Empty;
            if (_ParseLine(line, "fps=", "q=", out fps))
                FPS = fps;
        }
        #endregion Private Methods



        #region Properties
        public string FPS { get; set; }
        public string Bitrate { get; set; }
        public int ConstantBitrateKbs { get; set; }
        /// <summary>
        /// Milliseconds EncodeImage waits for a VOP; 100 by default.
        /// </summary>
        public int ParseTimeout
        {
            get { return _ParseTimeout; }
            set { _ParseTimeout = value; }
        }
        public Size OutputSize { get; set; }
        public int FrameRate { get; set; }
        public string ErrorMessage { get; set; }
        public int GOPlength { get; set; }


        /// <summary>
        /// Shared between EncodeImage and the stdout thread, and replaced on each Initialize.
        /// </summary>
        private FFMPEGAutoResetData _auto_reset_data = new FFMPEGAutoResetData();
        private int _ParseTimeout = 100;
        byte[] _gop_header = new byte[0];
        byte[] _last_i_frame = new byte[0];
        private object _sync = new object();

        private Process _nprocess = null;
        #endregion
    }
}
