/*
 * Runs an external ffmpeg process for the device's selected media stream and turns its output into
 * frames. Standard output is scanned for JPEG start and end markers, and each complete image is
 * enqueued through the base class. Standard error lines are parsed for resolution, fps, elapsed
 * time, duplicate and dropped frames and bitrate, stored in base-class properties read when images
 * are handed out. Start returns at once and launches on a new thread. Stop asks ffmpeg to quit
 * through stdin, kills it after repeated tries, then runs the base stop. The base watchdog's
 * restart calls these overrides, so a restart quits and relaunches ffmpeg.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriRen.NVR.Utilities;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using ValriRen.Database;
using Microsoft.Win32;
using System.IO.Compression;
using System.ServiceModel.Channels;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;

namespace ValriRen.NVR.VideoCapture
{
    public class StreamCapture : ImageCaptureBase
    {
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 100;
        private int _console_output_line_count = 0;
        /// <summary>
        /// A single Process object is reused across restarts; Stop closes it, and _Start sets
        /// StartInfo again before each launch.
        /// </summary>
        private System.Diagnostics.Process _nprocess = new System.Diagnostics.Process();
        /// <summary>
        /// Becomes true once a frame is enqueued; if the stdout reader ends without one,
        /// _last_error is set, and the next connecting message shows it.
        /// </summary>
        private bool _get_one_image = false;
        private string _last_sec = string.Empty;
        /// <summary>
        /// Counts frames within the wall-clock second recorded in _last_sec, and restarts at zero
        /// when the second changes.
        /// </summary>
        private int fps_count = 0;
        /// <summary>
        /// Launching happens on a new thread so the caller, including the watchdog, is not blocked;
        /// the return value is true whatever the launch outcome.
        /// </summary>
        public override bool Start()
        {
            System.Threading.Thread t = new Thread(_Start);
            t.Start();
            return true;
        }

        /// <summary>
        /// Order matters: counters are reset, then base.Start arms the watchdog, the command is
        /// built, ffmpeg is extracted, a connecting message is queued, and the process is started,
        /// retried once, wired to reader threads and deprioritised. args stays empty when no media
        /// stream is selected.
        /// </summary>
        private void _Start(object state)
        {
            _console_output_line_count = 0;
            _get_one_image = false;
            string args = string.Empty;
            // Called before anything can fail, so the watchdog is armed and restarts the engine
            // after the initial timeout even if the launch below fails.
            base.Start();
            bool found_stream;
            DeviceMediaStream dms = Device.GetSelectedMediaStream();
            found_stream = (dms != null);
            if (found_stream)
            {
                args = (dms.CaptureType as FFMPEGCaptureType).GetCommandLine();
            }
            
            
            
            string ffpeg_exe_path = string.Empty;
            this._WriteToLog(LogActivityType.Information, this.CaptureEngineKey.ToString(), "FFMPEG command : " + args);
            FFMPEG.FFMPEGResource rf = new ValriRen.NVR.FFMPEG.FFMPEGResource();
            // If extraction fails, nothing is queued and no error text is set; recovery is left to
            // the watchdog timeout.
            if (rf.ExtractFFMPEG(out ffpeg_exe_path))
            {
                CapturedData ms = new CapturedData();
                ms.Data = null;
                // Queued first so consumers get a status image before any frame; it shows the
                // previous _last_error if one is set.
                this._UpdateConnectingMessage(ms);
                this.Enqueue(ms);


                _nprocess.StartInfo.FileName = ffpeg_exe_path;
                _nprocess.StartInfo.Arguments = args;
                _nprocess.EnableRaisingEvents = false;
                // UseShellExecute must be false for stream redirection. Stdout carries the images,
                // stderr the statistics, and stdin the quit command that Stop sends.
                _nprocess.StartInfo.UseShellExecute = false;
                _nprocess.StartInfo.CreateNoWindow = true;
                _nprocess.StartInfo.RedirectStandardOutput = true;
                _nprocess.StartInfo.RedirectStandardError = true;
                _nprocess.StartInfo.RedirectStandardInput = true;
                try
                {
                    found_stream = _nprocess.Start();
                }
                catch (Exception) 
                {
                    

                }
                // One retry after a 200 ms pause; if it also fails, the error text is kept for the
                // next connecting message.
                if (!found_stream)
                {
               
                //need to try one more time or it fails...
                Thread.Sleep(200);
                try
                {
                    found_stream = _nprocess.Start();
                }
                catch (Exception ex)
                {
                    _last_error = "Failed To Start Channel (xA)";
                    this._WriteToLog(LogActivityType.Error, "_Start", "Failed to start ffmeg (1), " + ex.Message);
                }
                }
            
                if (found_stream)
                {
                    System.IO.StreamReader console_output_reader = null;
                    System.IO.BinaryReader output_reader = null;

                    try
                    {
                        // Stderr is read as text lines, and stdout as raw bytes because it carries
                        // concatenated JPEG images.
                        console_output_reader = _nprocess.StandardError;
                        output_reader = new BinaryReader(_nprocess.StandardOutput.BaseStream);
                    }
                    catch (Exception ex)
                    {
                        found_stream = false;
                        this._WriteToLog(LogActivityType.Error, "_Start", "Failed to start ffmeg (2), " + ex.Message);
                        _last_error = "Failed To Start Channel (xB)";
                    }

                    //we got the handles, let's spawn a thread to read
                    if (found_stream)
                    {
                        // Each reader runs on its own thread and ends when its stream reaches its
                        // end, which happens when ffmpeg exits.
                        System.Threading.Thread bin_reading_thread = new System.Threading.Thread(_ReadBinaryData);
                        bin_reading_thread.Start(output_reader);

                        System.Threading.Thread console_reading_thread = new System.Threading.Thread(_ReadConsoleOutput);
                        console_reading_thread.Start(console_output_reader);
                    }

                    //lower the process priority...


                    if (found_stream)
                    {
                        try
                        {
                            // Lowers ffmpeg's scheduling priority; a failure is only logged, and
                            // capture continues.
                            _nprocess.PriorityClass = System.Diagnostics.ProcessPriorityClass.BelowNormal;
                        }
                        catch (Exception ex)
                        {

                            this._WriteToLog(LogActivityType.Error, "_Start", "Faile to change ffmpeg.exe (capture.exe) process affinity, " + ex.Message);
                        }
                    }
                }
                else _last_error = "Channel Command Error";
            }
        }

        /// <summary>
        /// Reads stdout in chunks of up to 200000 bytes. FF D8 starts an image and FF D9 ends it;
        /// the bytes between are collected in jpeg_image. The flags and jpeg_image persist across
        /// reads, so an image spanning chunks keeps accumulating. A zero-byte read ends the loop.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            System.IO.BinaryReader br = (System.IO.BinaryReader)state;
            System.IO.MemoryStream jpeg_image = new System.IO.MemoryStream();
            byte[] buffer = new byte[0];
            byte[] chunk = new byte[200000];

            try
            {
                bool start_of_image = false;
                bool end_of_image = false;
                do
                {

                    // Read returns whatever bytes are available, and an empty buffer
                    // ends the loop once the decoder exits.
                    int read = br.Read(chunk, 0, chunk.Length);
                    // Copies only the bytes actually read, so buffer.Length is the read count and
                    // the loop condition sees 0 at end of stream.
                    buffer = new byte[read];
                    Array.Copy(chunk, buffer, read);
                    for (int x = 0; x < buffer.Length; x++)
                    {
                        // A marker is a byte pair, so the check needs a following byte within this
                        // chunk.
                        if (buffer.Length > x + 1)
                        {
                            if (buffer[x] == 0xFF && buffer[x + 1] == 0xD8)
                            {
                                start_of_image = true;
                                end_of_image = false;
                            }
                            else if ((buffer[x] == 0xFF) & (buffer[x + 1] == 0xD9))
                            {
                                start_of_image = false;
                                end_of_image = true;
                            }
                        }

                        // While inside an image, every byte is kept, including the FF D8 pair
                        // itself.
                        if (start_of_image)
                        {
                            jpeg_image.WriteByte(buffer[x]);
                        }
                        else if (end_of_image)
                        {
                            jpeg_image.WriteByte(buffer[x]);
                            jpeg_image.WriteByte(buffer[x + 1]);
                            // More than two bytes means real data was collected before the end
                            // marker; a bare FF D9 with no start gives length 2 and is discarded.
                            if (jpeg_image.Length > 2)
                            {
                                CapturedData ms = new CapturedData();
                                ms.Data = jpeg_image;
                                this.Enqueue(ms);
                                _get_one_image = true;

                                // Removes the oldest item once more than 300 are queued, so an
                                // idle consumer cannot grow the queue without bound.
                                this.Dequeue(300);

                                string curr_second = System.DateTime.Now.ToString("ss");
                                if (_last_sec != curr_second)
                                {
                                    _last_sec = curr_second;
                                    fps_count = 0;
                                }
                                fps_count++;
                            }
                            // A new stream is used for each image because the previous one now
                            // belongs to the enqueued item.
                            jpeg_image = new System.IO.MemoryStream();
                            x++;
                            end_of_image = false;
                        }



                    }
                } while (buffer.Length != 0);
            }
            catch (Exception ex)
            {
                this._WriteToLog(LogActivityType.Error, this.CaptureEngineKey.ToString(), "_ReadBinaryData Exception, " + ex.Message);
            }

            this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "_ReadBinaryData Ended");
            br.Close();

            if (!_get_one_image)
                _last_error = "Connection Failed";
        }

        /// <summary>
        /// Feeds each stderr line to every parser in turn, then logs it, until the stream ends.
        /// </summary>
        private void _ReadConsoleOutput(object state)
        {
            System.IO.StreamReader console_output = (System.IO.StreamReader)state;
            try
            {
                do
                {
                    string line = console_output.ReadLine();
                    this._ParseResolution(line);
                    this._ParseFPS(line);
                    this._ParseTimeConnected(line);
                    this._ParseDuplicateFrames(line);
                    this._ParseBitrate(line);
                    this._ParseFramesDropped(line);

                    // The count check runs before incrementing, so with a limit of 100 the first
                    // 101 lines are logged.
                    if (_console_output_line_count <= this.MAX_CONSOLE_OUTPUT_LOG_LINES)
                    {
                        _console_output_line_count++;
                        this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(),"Line#" + _console_output_line_count.ToString()+ ": " +line);
                    }
                } while (console_output.EndOfStream == false);
                console_output.Close();
            }
            catch (Exception ex)
            {
                this._WriteToLog(LogActivityType.Error, this.CaptureEngineKey.ToString(), "_ReadConsoleOutput Exception, " + ex.Message);
            }
        }

        /// <summary>
        /// For the line above, the text after "Video:" splits into " h264 (High)", " yuv420p", "
        /// 1280x720" and more, so field 2 parses to "1280x720". If field 2 fails, every field
        /// containing 'x' is tried until one parses. Lines with three or fewer fields are ignored.
        /// </summary>
        private void _ParseResolution(string line)
        {
            //  Stream #0:0: Video: h264 (High), yuv420p, 1280x720, 15 fps, 15 tbr, 90k tbn, 180k tbc
            string video_marker = "Video:";
            if ((line.Contains("Stream #")) && (line.Contains(video_marker)))
            {
                int start_pos = line.IndexOf(video_marker) + video_marker.Length;
                string sub_text = line.Substring(start_pos);
                string[] data = sub_text.Split(',');
                if (data.Length > 3)
                {                   
                    if (!_ParseResolution2(data[2]))
                    {
                        for (int i = 0; i < data.Length; i++)
                        {
                            if ((data[i].Contains('x') == true)  && (_ParseResolution2(data[i]) == true))
                            {
                                break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Trims the text and requires exactly one 'x', then keeps the part before the first space:
        /// "1280x720 [SAR 1:1 DAR 16:9]" gives "1280x720". The first success sets SourceResolution;
        /// later ones overwrite DecodedResolution.
        /// </summary>
        private bool _ParseResolution2(string text)
        {
            bool parse_complete = false;
            string trimmed = text.Trim();
            string[] dims = trimmed.Split('x');
            if (dims.Length == 2)
            {
                string res = trimmed.Split(new string[] { " " }, StringSplitOptions.None)[0];
                if (!_source_res_set)
                {
                    this.SourceResolution = res;
                    _source_res_set = true;
                    parse_complete = true;
                }
                else
                {
                    this.DecodedResolution = res;
                    parse_complete = true;
                }
            }
            return parse_complete;
        }

        private void _ParseFPS(string line)
        {

            string text = string.Empty;
            // A status line such as "frame= 100 fps= 15 q=-1.0" yields "15".
            if (this._ParseLine(line, "fps=", "q=", out text))
                this.FFMPEG_FPS = text;
        }

        private void _ParseDuplicateFrames(string line)
        {
            string text = string.Empty;
            // "dup=3 drop=0" yields "3", the text up to the next space.
            if (this._ParseLine(line, "dup=", " ", out text))
                this.DuplicatedFrames = text;
        }

        private void _ParseBitrate(string line)
        {
            string text = string.Empty;
            // "bitrate= 512.0kbits/s" yields "512.0".
            if (this._ParseLine(line, "bitrate=", "kbit", out text))
                this.Bitrate = text;
        }

        private void _ParseFramesDropped(string line)
        {
            string text = string.Empty;
            // With no end marker, the rest of the line is taken and only its first word kept:
            // "drop=2 speed=1x" gives "2".
            if (this._ParseLine(line, "drop=", string.Empty, out text))
                this.FramesDropped = text.Split(' ')[0];
        }

        /// <summary>
        /// Takes the text between marker and end_marker; for example, "fps= 15 q=" gives "15". With
        /// no end marker, the text runs to the line end.
        /// </summary>
        private bool _ParseLine(string line, string marker, string end_marker, out string text)
        {
            text = string.Empty;
            bool handled = false;
            string fps_marker = "" + marker;
            try
            {
                if (line.Contains(fps_marker))
                {
                    int start_pos = line.IndexOf(fps_marker) + fps_marker.Length;
                    int end_pos = -1;
                    if (!string.IsNullOrEmpty(end_marker))
                        end_pos = line.IndexOf(end_marker, start_pos);
                    else end_pos = line.Length;

                    // If the end marker is missing, IndexOf gives -1, and if it follows the start
                    // at once, the span is empty; both fail this test and return false.
                    if (end_pos > start_pos)
                    {
                        text = line.Substring(start_pos, end_pos - start_pos);

                        text = text.Trim();
                        handled = true;
                    }
                }
            }
            catch (Exception) { }
            
            return handled;
        }

        private void _ParseTimeConnected(string line)
        {
            string text = string.Empty;
            // "time=00:01:05.20 bitrate=" yields "00:01:05.20".
            if (this._ParseLine(line, "time=", "bitrate=", out text))
                this.ElapsedTime = text;
        }

        /// <summary>
        /// Sends "q" to ffmpeg, waits 50 ms, then resends up to five more times while it is still
        /// running, pausing 500 ms between tries only while audio recording is on. After five
        /// retries the process is killed, then closed. Exceptions are swallowed so base.Stop always
        /// runs.
        /// </summary>
        public override void Stop()
        {
            bool videoaudio_recording = false;
            if (Device != null)
            {
                videoaudio_recording = this.Device.Properties.Get<bool>((new Constants()).VIDEOCAPTURE.DEVICE.PROPERTIES.AUDIO_RECORDINGON, false);
            }
            

            try
            {
                this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "StreamCapture::Stop() Called");
                // IsRunning is true while the watchdog timer is set; base.Stop below clears it, so
                // a second Stop skips the process shutdown.
                if (base.IsRunning())
                {
                    this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Terminating FFMPEG process");
                    var count = 0;
                    _nprocess.StandardInput.WriteLine("q\n");
                    Thread.Sleep(50);
                    while ((_nprocess.HasExited == false) && (count < 5))
                    {
                        this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "FFMPEG process, still running sending q command , retry #" + (count + 1).ToString());
                        count++;
                        _nprocess.StandardInput.WriteLine("q\n");
                        if (videoaudio_recording)
                            Thread.Sleep(500);
                    }

                    if (count >= 5)
                    {
                        this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "FFMPEG process, still running sending kill");
                        _nprocess.Kill();
                    }
                    
                    _nprocess.Close();
                   
                    
                }
                else this._WriteToLog(LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Engine was not running.");
            }
            catch { }
            // Marks the stop as external, queues the disconnected message and disarms the
            // watchdog.
            base.Stop();
        }
    }
}
