/*
 * Turns a stream of JPEG images into encoded video held in memory, one request per instance at a
 * time. BeginStreamBuild checks the settings, starts ffmpeg with its three streams redirected and
 * starts a thread for each output stream; StreamBuildImagesAdd then pipes each image into stdin.
 * The stdout thread splits the output into VOPs with ObjectPlaneParser, keeping the GOP header
 * apart and queueing the rest for GetQueue. When stderr ends, the stderr thread stores the tail of
 * ffmpeg's log and whether any frame was sent. StreamBuildComplete closes the input, waits for
 * that result and frees the instance for the next request.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;

using ValriRen.NVR.FFMPEG.RawVideo;

using System.Diagnostics;

namespace ValriRen.NVR.FFMPEG
{
    public class VideoBuilderToBuffer
    {
        public enum VideoBuilderCodec
        {
            MPEG4 = 0,
            H264 = 1,
        }


        public Size OutputSize { get; set; }
        public int FrameRate { get; set; }
        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }
        public int BitRate { get; set; }
        public int QualityMinimum { get; set; }
        public int QualityMaximum { get; set; }
        public VideoBuilderCodec Codec { get; set; }
        public string FFMPEGCommandLine { get; set; }



        public string FFMPEGEXEPath
        {
            get { return _ffmpeg_exe_path; }
            set { _ffmpeg_exe_path = value; }
        }
        /// <summary>
        /// Set by BeginStreamBuild and cleared after a failed start or by StreamBuildComplete;
        /// while it is set, BeginStreamBuild refuses new requests.
        /// </summary>
        private bool _this_instance_busy = false;
        /// <summary>
        /// Created for each build; the stderr thread sets it after storing its log text and result,
        /// and StreamBuildComplete waits on it.
        /// </summary>
        AutoResetEvent _auto_reset_error;
        string _auto_reset_data_string;
        /// <summary>
        /// Images written in the current build; set back to 0 once the process starts.
        /// </summary>
        int _auto_reset_data_framecount = 0;
        bool _auto_reset_data_result = false;
        /// <summary>
        /// Empty means ffmpeg is extracted on the next build; after extraction it holds that path,
        /// so later builds on this instance reuse it.
        /// </summary>
        string _ffmpeg_exe_path = String.Empty;
        string _request_id = String.Empty;
        public int GOPlength { get; set; }
        byte[] _gop_header = new byte[0];
        /// <summary>
        /// Filled by the stdout thread and emptied by GetQueue, both under _sync.
        /// </summary>
        Queue<byte[]> _queue = new Queue<byte[]>();
        private object _sync = new object();


        #region Constructor
        /// <summary>
        /// The defaults pass _ValidateForStream: 320x240 is under the 8000 limit, 10 lies in 1–29,
        /// both quality values lie in 1–31, and a BitRate of 0 is allowed.
        /// </summary>
        public VideoBuilderToBuffer()
        {
            FFMPEGCommandLine = String.Empty;
            OutputSize = new Size(320, 240);
            FrameRate = 10;
            BitRate = 0;
            QualityMaximum = 16;
            QualityMinimum = 31;
            Codec = VideoBuilderCodec.MPEG4;
            GOPlength = 15;
        }
        #endregion Constructor



        #region Public Methods
        /// <summary>
        /// The request id is the first 8 characters of a new GUID string, i.e. its first group of
        /// hex digits. If validation or the start fails, the busy flag is cleared so the instance
        /// can be used again; on success it stays set until StreamBuildComplete.
        /// </summary>
        public bool BeginStreamBuild(out string requstid)
        {
            requstid = String.Empty;
            bool result = false;
            ErrorMessage = string.Empty;
            OutputLog = string.Empty;
            if (!_this_instance_busy)
            {
                _this_instance_busy = true;
                result = _ValidateForStream();

                if (result)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    requstid = _request_id;
                    result = _BeginStreamBuild();
                    if (!result)
                        _this_instance_busy = false;
                }
                else
                {
                    _this_instance_busy = false;
                    ErrorMessage += " Videbuilder, Validation failed.";
                }
            }
            else
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";

            return result;
        }
        #endregion Public Methods


        #region Private Methods
        /// <summary>
        /// The checks run in order: width and height each below 8000, FrameRate from 1 to 29, each
        /// quality value from 1 to 31, then BitRate from 0 to 100000. The first rule broken sets
        /// ErrorMessage and makes the result false. For example, FrameRate 30 fails the second
        /// check and the later ones are not run.
        /// </summary>
        private bool _ValidateForStream()
        {
            bool result = false;

            if (OutputSize.Width < 8000 && OutputSize.Height < 8000)
            {
                if (FrameRate > 0 && FrameRate < 30)
                {
                    result = true;
                    ErrorMessage = string.Empty;
                }
                else
                    ErrorMessage = "Invalid frame rate , " + FrameRate.ToString();
            }
            else
                ErrorMessage = "Invalid output size, " + OutputSize.ToString();

            if (result)
            {
                if (QualityMinimum < 1 || QualityMinimum > 31 || QualityMaximum < 1 || QualityMaximum > 31)
                {
                    result = false;
                    ErrorMessage = "Invalid Min or Max Quality setting";
                }
                else
                {
                    if (BitRate < 0 || BitRate > 100000)
                    {
                        result = false;
                        ErrorMessage = "Invalid BitRate setting";
                    }
                }
            }

            return result;
        }
        #endregion Private Methods




        #region Streaming Data
        System.Diagnostics.Process _nprocess01 = null;
        /// <summary>
        /// Uses FFMPEGEXEPath when set and otherwise extracts ffmpeg, keeping the path in
        /// _ffmpeg_exe_path. It builds the arguments for the chosen codec and starts the process
        /// and its two reader threads. On any failure it returns false with ErrorMessage set.
        /// </summary>
        private bool _BeginStreamBuild()
        {
            bool result = false;

            result = !String.IsNullOrEmpty(_ffmpeg_exe_path);
            if (!result)
            {
                FFMPEGResource vr = new FFMPEGResource();
                result = vr.ExtractFFMPEG(out _ffmpeg_exe_path);
            }

            if (result)
            {
                try
                {
                    _auto_reset_error = new AutoResetEvent(false);
                    _nprocess01 = new System.Diagnostics.Process();
                    _nprocess01.StartInfo.FileName = _ffmpeg_exe_path;
                    if (this.Codec == VideoBuilderCodec.H264)
                    {
                        // H264: MJPEG on stdin, audio off, libx264, scaled to exactly OutputSize
                        // when its width is above 0, written to stdout as raw data.
                        _nprocess01.StartInfo.Arguments =
                                " -r " + this.FrameRate.ToString() +
                                " -vcodec mjpeg -i pipe:"
                                + " -an "
                                + " -vcodec libx264" +
                                (this.OutputSize.Width > 0 ? " -s " + this.OutputSize.Width.ToString() + "x" + this.OutputSize.Height.ToString() : String.Empty)
                                + " -f rawvideo -";
                    }
                    else
                    {
                        // With no bitrate, both quality settings are set to 2 on the instance
                        // itself, so they stay 2 for later builds.
                        if(BitRate < 1)
                        {
                            QualityMinimum = 2;
                            QualityMaximum = 2;
                        }
                       

                        // Example with the defaults: " -r 10 -f image2pipe -vcodec mjpeg -i pipe:
                        // -an  -f rawvideo -vcodec mpeg4 -b:v 1k -q:v 0 -g 15 -vf scale=320:-1 -".
                        // The -1 lets ffmpeg take the height from the aspect ratio, so
                        // OutputSize.Height is not used here.
                        _nprocess01.StartInfo.Arguments =
                                " -r " + this.FrameRate.ToString()
                                + " -f image2pipe"
                                + " -vcodec mjpeg -i pipe:"
                                + " -an "
                                + " -f rawvideo -vcodec mpeg4"
                                + " -b:v 1k"
                                + " -q:v 0"
                                + " -g " + GOPlength.ToString() 
                                + (this.OutputSize.Width > 0 ? " -vf scale=" + this.OutputSize.Width.ToString() + ":-1" : String.Empty)
                                + " -";
                    }

                    // Kept on the instance so callers can read the exact arguments passed to
                    // ffmpeg.
                    FFMPEGCommandLine = _nprocess01.StartInfo.Arguments;
                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    _nprocess01.StartInfo.RedirectStandardInput = true;
                    _nprocess01.StartInfo.RedirectStandardOutput = true;
                    _nprocess01.StartInfo.RedirectStandardError = true;
                    result = _nprocess01.Start();
                    if (result)
                    {
                        StreamReader sr = _nprocess01.StandardError;
                        BinaryReader br = new BinaryReader(_nprocess01.StandardOutput.BaseStream);
                        _bw = new BinaryWriter(_nprocess01.StandardInput.BaseStream);
                        Thread th_error = new Thread(new ParameterizedThreadStart(_StreamBuildReadERROR));
                        th_error.Start(sr);
                        Thread th_read = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                        th_read.Start(br);

                        // The count restarts with each build, because the stderr thread's result
                        // compares against it.
                        _auto_reset_data_framecount = 0;
                    }
                    else
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                }
                catch (Exception e)
                {
                    result = false;
                    ErrorMessage = e.Message;
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }

            return result;
        }

        private BinaryWriter _bw;
        /// <summary>
        /// Writes one whole image and flushes so ffmpeg receives it at once. frame_count counts
        /// only successful writes and is returned on failure too. Before a build has started _bw is
        /// null, so the call fails and sets ErrorMessage.
        /// </summary>
        public bool StreamBuildImagesAdd(byte[] image_data, out int frame_count)
        {
            bool result = false;
            try
            {
                _bw.Write(image_data);
                _bw.Flush();
                result = true;
                _auto_reset_data_framecount++;
            }
            catch (Exception e)
            {
                result = false;
                ErrorMessage = "StreamBuildImagesAdd, error : " + e.Message;
            }
            frame_count = _auto_reset_data_framecount;
            return result;
        }

        /// <summary>
        /// Closing stdin ends ffmpeg's input so it can finish and close its outputs, which ends
        /// both threads. The wait of up to 10 seconds gives the stderr thread time to store its
        /// result. The value returned is that stored result, not the outcome of the wait. If no
        /// build was started, the busy flag is left unchanged.
        /// </summary>
        public bool StreamBuildComplete(out string message)
        {
            bool result = false;
            message = string.Empty;
            if (_bw != null)
            {
                _bw.Close();
                _nprocess01.Close();

                result = _auto_reset_error.WaitOne(10000);
                result = _auto_reset_data_result;
                message = _auto_reset_data_string;
                _this_instance_busy = false;
            }
            else
                message = "StreamBuildComplete, Binary Writer Null";

            return result;
        }

        public bool IsBuilding()
        {
            return _this_instance_busy;
        }



        /// <summary>
        /// Each pass parses the previous leftovers plus up to 2000 new bytes. An empty read means
        /// stdout has closed and ends the loop, and any exception ends it silently.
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
                    parser.VOPSequence = new List<ObjectPlaneParser.VOPType>();
                    List<byte[]> vops = parser.ReadM4VData(memory_stream, out extra_bytes);
                    if (parser.VOPSequence.Count > 0)
                    {
                        for (int i = 0; i < vops.Count; i++)
                        {
                            // Only a GOP_CONFIG with the parser's header length becomes the
                            // header; everything else is queued in output order, and the queue
                            // grows until GetQueue empties it.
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
                                lock (_sync)
                                {
                                    _queue.Enqueue(vops[i]);
                                }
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
        /// Keeps only the recent stderr text, clearing it once it passes 2000 characters. The result
        /// is true only when at least one frame was added.
        /// </summary>
        private void _StreamBuildReadERROR(object state)
        {
            string output = String.Empty;
            int auto_reset_data_framecount = 0;
            StreamReader sr = (StreamReader)state;

            do
            {
                string text = sr.ReadLine();
                // A null line at the end of the stream is appended as an empty line.
                output += text + Environment.NewLine;

                if (output.Length > 2000)
                    output = string.Empty;
            } while (!sr.EndOfStream);

            // Both values are stored before the event is set, so a StreamBuildComplete that
            // receives the signal reads this build's values.
            _auto_reset_data_string = output;

            if (_auto_reset_data_framecount > auto_reset_data_framecount)
                _auto_reset_data_result = true;
            else
                _auto_reset_data_result = false;

            _auto_reset_error.Set();
        }

        /// <summary>
        /// Removes and returns every queued VOP in the order produced, or an empty list when
        /// nothing is waiting; each VOP is handed out only once.
        /// </summary>
        public List<byte[]> GetQueue()
        {
            List<byte[]> result = new List<byte[]>();
            lock (_sync)
            {
                while (_queue.Count > 0)
                {
                    byte[] vop = _queue.Dequeue();
                    result.Add(vop);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the stored array itself; it is empty until this instance receives its first GOP
        /// header.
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
        #endregion
    }
}
