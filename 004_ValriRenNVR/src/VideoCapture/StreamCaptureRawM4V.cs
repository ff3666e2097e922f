/*
 * Runs ffmpeg as a child process that decodes data written to its standard input, and turns the
 * image stream on its standard output into CapturedData items. Start queues _Start on the thread
 * pool, which builds the command line from the stream's FFMPEGRawM4VType, extracts the ffmpeg
 * binary and launches it. Callers such as PacketGrabber then push data through StreamBuildVOPAdd.
 * A dedicated thread cuts standard output into JPEG images at the FF D8 and FF D9 markers. A pool
 * thread parses ffmpeg's console lines for resolution, fps, elapsed time, duplicates, bitrate and
 * drops. _sync guards the stop flag and the sync id these threads share.
 */
using ValriRen.NVR.FFMPEG;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class StreamCaptureRawM4V : ImageCaptureBase
    {
        private BinaryWriter _bw;
        Process nprocess = new Process();
        private Object _sync = new object();
        /// <summary>
        /// Holds the last id passed to StreamBuildVOPAdd(int, byte[]). Each emitted image is tagged
        /// with the value current when the image completes, not necessarily the id of the packet
        /// that produced it.
        /// </summary>
        private int _sync_id = 0;
        /// <summary>
        /// Stop sets this under _sync, and _Start checks it under the same lock before launching,
        /// so a Stop that runs first prevents the launch.
        /// </summary>
        private bool _stop_requested = false;
        public override bool Start()
        {
            // This clears a stop left by an earlier run before the launch is queued.
            lock (_sync) { _stop_requested = false; }
            ThreadPool.QueueUserWorkItem(_Start);
            return true;
        }

        private void _Start(Object state)
        {
            string cmd = string.Empty;
            base.Start();
            AlwaysGetlastImageAdded = true;
            DeviceDiscovery.DeviceMediaStream ds;
            bool ret = false;
            // The selected stream's capture type must be FFMPEGRawM4VType; any other type makes
            // the cast null, and GetCommandLine then throws.
            ds = Device.GetSelectedMediaStream();
            ret = ds != null;
            if (ret)
            {
                cmd = (ds.CaptureType as FFMPEGRawM4VType).GetCommandLine();
            }
            string ffmpeg_file_path = string.Empty;
            FFMPEGResource res = new FFMPEGResource();
            // Without a selected stream or an extracted ffmpeg binary, nothing launches and no
            // connecting item is queued.
            if (ret && res.ExtractFFMPEG(out ffmpeg_file_path))
            {
                CapturedData capturedata = new CapturedData();
                capturedata.Data = null;
                capturedata.Properties.Set("connecting", "Connecting " + Device.DeviceURI + "...");
                Enqueue(capturedata);
                nprocess.StartInfo.FileName = ffmpeg_file_path;
                nprocess.StartInfo.Arguments = cmd;

                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;

                // Checking the flag and starting the process under one lock keeps Stop from
                // running between the two.
                lock (_sync) { ret = !_stop_requested && nprocess.Start(); }
                if (ret)
                {
                    // Output and error are drained on separate threads so that neither pipe fills
                    // up and blocks ffmpeg.
                    StreamReader reader = nprocess.StandardError;
                    // StreamBuildVOPAdd writes through _bw, which exists only from this point on.
                    _bw = new System.IO.BinaryWriter(nprocess.StandardInput.BaseStream);
                    BinaryReader binary_reader = new BinaryReader(nprocess.StandardOutput.BaseStream);
                    Thread t1 = new Thread(_ReadBinaryData);
                    t1.Start(binary_reader);
                    ThreadPool.QueueUserWorkItem(_ReadConsoleOutput, reader);

                }
            }
        }

        private void _SetSyncID(int id)
        {
            lock (_sync)
            {
                _sync_id = id;
            }
        }

        private int _GetSyncID()
        {
            int ret = 0;
            lock (_sync)
            {
                ret = _sync_id;
            }
            return ret;
        }
        /// <summary>
        /// The sync id is recorded before the write, so images completed after this write carry it.
        /// </summary>
        public bool StreamBuildVOPAdd(int sync_id, byte[] data)
        {
            _SetSyncID(sync_id);
            return StreamBuildVOPAdd(data);
        }
        public bool StreamBuildVOPAdd(byte[] data)
        {
            bool ret = false;
            try
            {
                // Flush passes the bytes to ffmpeg at once. Any write error, including a null
                // writer, returns false.
                _bw.Write(data);
                _bw.Flush();
                ret = true;
            }
            catch (Exception e)
            {
                ret = false;
                Debug.WriteLine("StreamBuildVOPAdd, error : " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Closing the writer closes ffmpeg's input. The return value is false in both branches,
        /// and message is set only when no writer exists.
        /// </summary>
        public bool StreamBuildComplete(out string message)
        {
            bool ret = false;
            message = string.Empty;
            if (_bw != null)
            {
                _bw.Close();
            }
            else
                message = "StreamBuildComplete, Binary Writer Null";
            return ret;
        }
        /// <summary>
        /// Reassembles JPEG images from standard output, where one image can span several reads and
        /// one read can hold several images.
        /// </summary>
        private void _ReadBinaryData(Object state)
        {
            BinaryReader output = (BinaryReader)state;
            // Holds the image being built. It is replaced by a new stream after each image is
            // queued, so a queued stream is never written again.
            MemoryStream sw = new MemoryStream();
            byte[] buffer = new byte[0];
            byte[] chunk = new byte[30000];
            try
            {
                bool started = false;
                bool ended = false;
                do
                {
                    // Read returns whatever bytes are available; an empty buffer at end of stream
                    // ends the loop.
                    int read = output.Read(chunk, 0, chunk.Length);
                    buffer = new byte[read];
                    Array.Copy(chunk, buffer, read);
                    // For example, bytes 00 FF D8 AA FF D9 00 give the image FF D8 AA FF D9. The
                    // leading 00 is dropped, the D8 pair starts copying, and the D9 pair is
                    // written by the end branch, which queues the image.
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (buffer.Length > i + 1)
                        {
                            if (buffer[i] == 0xFF && buffer[i + 1] == 0xD8)
                            {
                                started = true;
                                ended = false;
                            }
                            else if (buffer[i] == 0xFF && buffer[i + 1] == 0xD9)
                            {
                                started = false;
                                ended = true;
                            }
                        }
                        // Bytes between a start marker and an end marker are copied, and bytes
                        // outside them are dropped.
                        if (started)
                        {
                            sw.WriteByte(buffer[i]);
                        }
                        else if (ended)
                        {
                            // The end branch writes both FF and D9, then skips the D9 with i++.
                            sw.WriteByte(buffer[i]);
                            sw.WriteByte(buffer[i + 1]);
                            // A lone FF D9 with no image before it leaves exactly 2 bytes and is
                            // discarded.
                            if (sw.Length > 2) //minimum jpg size
                            {
                                CapturedData capdata = new CapturedData();
                                capdata.Data = sw;
                                capdata.Properties.Set("syncid", _GetSyncID());
                                Enqueue(capdata);
                                Dequeue(300);
                            }
                            sw = new MemoryStream();
                            i++;
                            ended = false;
                        }
                    }
                }

                while (buffer.Length > 0);
            }
            catch (Exception e)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, CaptureEngineKey.ToString(), "_ReadBinaryData Exception, " + e.Message);
            }

            _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "_ReadBinaryData Ended");
        }


        /// <summary>
        /// Reads ffmpeg's error stream line by line until it ends, passing each line to every
        /// parser and to the debug log.
        /// </summary>
        private void _ReadConsoleOutput(Object state)
        {
            StreamReader reader = (StreamReader)state;
            try
            {
                do
                {
                    string l = reader.ReadLine();
                    _ParseResolution(l);
                    _ParseFPS(l);
                    _ParseTimeConnected(l);
                    _ParseDuplicateFrames(l);
                    _ParseBitrate(l);
                    _ParseFramesDropped(l);
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), l);
                } while (!reader.EndOfStream);
                reader.Close();
            }
            catch (Exception e)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, CaptureEngineKey.ToString(), "_ReadConsoleOutput Exception, " + e.Message);
            }
        }

        private void _ParseResolution(string line)
        {
            // Take the line 'Stream #0:0: Video: mpeg4 (Simple Profile), yuv420p, 640x480 [SAR 1:1
            // DAR 4:3], q=2-31'. The text after Video: splits into four comma fields, and field 2
            // splits on x into two parts. Its first word, 640x480, becomes SourceResolution.
            // _source_res_set keeps only the first match.
            if (!_source_res_set &&
                line.Contains("Stream #") &&
               line.Contains("Video:"))
            {
                string marker = "Video:";
                int indexof = line.IndexOf(marker) + marker.Length;
                string resline = line.Substring(indexof);
                string[] args = resline.Split(new char[] { ',' });
                if (args.Length > 3)
                {
                    string[] wxh = args[2].Trim().Split(new char[] { 'x' });
                    if (wxh.Length == 2)
                    {
                        SourceResolution = args[2].Trim().Split(new string[] { " " }, StringSplitOptions.None)[0];
                        _source_res_set = true;
                    }
                }
            }
        }
        void _ParseFPS(string line)
        {
            string text = string.Empty;
            // A progress line such as 'frame=120 fps= 25 q=1.0 size=N/A time=00:00:04.80
            // bitrate=N/A dup=3 drop=0' gives fps 25, time 00:00:04.80, bitrate N/A, dup 3 and
            // drop 0.
            if (_ParseLine(line, "fps=", "q=", out text))
                FFMPEG_FPS = text;
        }
        void _ParseDuplicateFrames(string line)
        {
            string text = string.Empty;
            if (_ParseLine(line, "dup=", " ", out text))
                DuplicatedFrames = text;
        }
        void _ParseBitrate(string line)
        {
            string text = string.Empty;
            if (_ParseLine(line, "bitrate=", "dup=", out text))
                Bitrate = text;
        }
        void _ParseFramesDropped(string line)
        {
            string text = string.Empty;
            if (_ParseLine(line, "drop=", string.Empty, out text))
                FramesDropped = text.Split(' ')[0];
        }
        /// <summary>
        /// Returns the trimmed text between the marker and end_marker, e.g. "fps= 25 q=" gives
        /// "25". With no end marker it runs to the end of the line. A null line
        /// throws and is caught, returning false.
        /// </summary>
        bool _ParseLine(string line, string marker, string end_marker, out string text)
        {
            text = string.Empty;
            bool ret = false;
            string key = marker;
            try
            {
                if (line.Contains(key))
                {

                    int indexof = line.IndexOf(key) + key.Length;

                    // A missing end marker gives -1 and adjacent markers give an empty span. Both
                    // fail the test below and return false.
                    int end_location = -1;
                    if (!string.IsNullOrEmpty(end_marker))
                        end_location = line.IndexOf(end_marker, indexof);
                    else
                        end_location = line.Length;
                    if (end_location > indexof)
                    {
                        text = line.Substring(indexof, end_location - indexof).Trim();
                        ret = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        void _ParseTimeConnected(string line)
        {
            string text = string.Empty;
            if (_ParseLine(line, "time=", "bitrate=", out text))
                ElapsedTime = text;
        }

        public override void Stop()
        {
            // The flag is set first, so a launch still waiting in _Start sees it and does not
            // start ffmpeg.
            lock (_sync) { _stop_requested = true; }
            base.Stop();
            try
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, CaptureEngineKey.ToString(), "Stop() Called, FFMPEG Process Terminated.");
                // Kill throws if the process never started or has already exited, and the empty
                // catch lets Stop finish in those cases. Ending the process closes its pipes,
                // which ends both reader threads.
                nprocess.Kill();
                nprocess.Close();
            }
            catch
            {
            }
        }
    }
}
