/*
 * Runs ffmpeg in the background to add a subtitle file to a video: the video and audio streams are
 * copied unchanged and the subtitles are stored as mov_text. BeginEmbed claims the instance
 * through a busy flag, then checks the paths and deletes any existing output. It then tags the run
 * with a short request id, extracts the ffmpeg executable and starts it with only stderr
 * redirected. A separate thread reads that stderr until it ends, raising BuildProgress for each
 * frame number it parses. It then closes the process, clears the busy flag and raises
 * BuildComplete, judged against KnownTotalFramesofInputSource.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Util = ValriRen.Utilities;

namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGEmbedSubtitleFile : LoggingBase
    {
        
        /// <summary>
        /// Limits how many stderr lines are logged per run; the check is "&lt;=" on a counter that
        /// starts at 0, so up to 201 lines are logged.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 200;

        private int _console_output_line_count = 0;
        /// <summary>
        /// Set in BeginEmbed; cleared when validation fails or when the reader thread reaches the
        /// end of ffmpeg's output.
        /// </summary>
        private bool _this_instance_busy = false;
        /// <summary>
        /// Holds the first 8 characters of a new GUID and is copied into every progress and
        /// completion event, so listeners can match events to the id BeginEmbed handed out.
        /// </summary>
        private string _request_id = string.Empty;

        private Process _nprocess01 = null;

        /// <summary>
        /// Stored on FFMPEGParameters rather than locally, so assigning a new FFMPEGParams also
        /// replaces the paths and the codec modifiers set in the constructor.
        /// </summary>
        public string VideoOutputFile
        {
            get
            {
                return this.FFMPEGParameters.OutputTarget;
            }
            set
            {
                this.FFMPEGParameters.OutputTarget = value;
            }
        }

        public string VideoInputFile
        {
            get
            {
                return this.FFMPEGParameters.InputSource;
            }
            set
            {
                this.FFMPEGParameters.InputSource = value;
            }
        }

        /// <summary>
        /// Not part of FFMPEGParams; _BeginEmbed places it as its own "-i" input ahead of the
        /// generated command line.
        /// </summary>
        public string SubTitleFilename { get; set; }

        /// <summary>
        /// Completion counts as success only when the last parsed frame is at least this value;
        /// left at 0, the check passes even if no frame was parsed.
        /// </summary>
        public int KnownTotalFramesofInputSource { get; set; }

        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }

        public FFMPEGParams FFMPEGParameters { get; set; }

        /// <summary>
        /// Both events are raised on the stderr reader thread, not on the thread that called
        /// BeginEmbed.
        /// </summary>
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;

        public FFMPEGEmbedSubtitleFile()
        {
            FFMPEGParameters = new FFMPEGParams();
            // "copy" keeps the video and audio streams as they are, without re-encoding; only the
            // subtitle stream is encoded, as mov_text.
            FFMPEGParameters.OutputModifier["c:v"] = "copy";
            FFMPEGParameters.OutputModifier["c:a"] = "copy";
            FFMPEGParameters.OutputModifier["c:s"] = "mov_text";
        }

        /// <summary>
        /// Returns as soon as ffmpeg is started; true means the process launched, and the outcome
        /// arrives later through BuildComplete. Calling it while a run is in progress returns false
        /// with a busy message.
        /// </summary>
        public bool BeginEmbed(out string requstid)
        {
            _console_output_line_count = 0;
            requstid = string.Empty;
            ErrorMessage = string.Empty;
            OutputLog = string.Empty;
            bool ret_val = false;
            if (!_this_instance_busy)
            {
                _this_instance_busy = true;
                ret_val = _Validate();
                if (ret_val)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    requstid = _request_id;
                    ret_val = _BeginEmbed();
                }
                else
                {
                    _this_instance_busy = false;
                    // Appended to any message _Validate set, so the caller sees the specific cause
                    // followed by this suffix.
                    ErrorMessage += " Videbuilder, Validation failed.";
                }
            }
            else
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "BeginJoin", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return ret_val;
        }

        /// <summary>
        /// Needs an output name, an existing input video and an existing subtitle file. An output
        /// file already present is deleted first, and a failed delete fails validation.
        /// </summary>
        private bool _Validate()
        {
            bool ret_val = false;
            if (!string.IsNullOrEmpty(VideoOutputFile))
            {
                ret_val = File.Exists(VideoInputFile);
                if (ret_val)
                    ret_val = File.Exists(SubTitleFilename);
                else
                    ErrorMessage = "Input video file not found";

                if (ret_val)
                {
                    if (File.Exists(VideoOutputFile))
                    {
                        try
                        {
                            File.Delete(VideoOutputFile);
                        }
                        catch (Exception)
                        {
                            ErrorMessage = "Output file already exists, failed to delete";
                            ret_val = false;
                        }
                    }
                }
                else
                    ErrorMessage = "Subtitle file not found";
            }
            else
                ErrorMessage = "No video output filename specified";
            return ret_val;
        }

        /// <summary>
        /// The subtitle path is the first "-i" argument, followed by the arguments FFMPEGParameters
        /// builds. Any exception while creating or starting the process is caught and its message
        /// becomes ErrorMessage.
        /// </summary>
        private bool _BeginEmbed()
        {
            bool ret_val = false;
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginEmbed", "Starting");
            string file_name = string.Empty;
            FFMPEGResource ffr = new FFMPEGResource();
            ret_val = ffr.ExtractFFMPEG(out file_name);

            if (ret_val)
            {
                try
                {
                    _nprocess01 = new Process();
                    _nprocess01.StartInfo.FileName = file_name;

                    _nprocess01.StartInfo.Arguments = "-i \"" + SubTitleFilename + "\"" + this.FFMPEGParameters.GetCommandLine();
                    System.Diagnostics.Debug.WriteLine("ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);

                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    // ffmpeg writes its progress lines to stderr, which is why stderr is the only
                    // stream redirected and read.
                    _nprocess01.StartInfo.RedirectStandardError = true;

                    ret_val = _nprocess01.Start();
                    if (ret_val)
                    {
                        StreamReader stdread = _nprocess01.StandardError;
                        // A plain new Thread is a foreground thread, so it keeps running until
                        // ffmpeg's stderr ends, even if the caller stops waiting.
                        Thread nthread = new Thread(new ParameterizedThreadStart(_EmbedOutputReader));
                        nthread.Start(stdread);
                    }
                    else
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                }
                catch (Exception exp)
                {
                    ret_val = false;
                    ErrorMessage = exp.Message;
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginEmbed", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return ret_val;
        }

        public bool IsBuilding()
        {
            return _this_instance_busy;
        }

        /// <summary>
        /// Reads ffmpeg's stderr one line at a time. Frame numbers come from
        /// Utility.ParseFrameNumber, and the most recent one is kept for the completion check.
        /// </summary>
        private void _EmbedOutputReader(object state)
        {
            string buf = string.Empty;
            int last_frame = 0;

            StreamReader stdread = (StreamReader)state;

            do
            {
                string line = stdread.ReadLine();
                if (_console_output_line_count <= MAX_CONSOLE_OUTPUT_LOG_LINES)
                {
                    _console_output_line_count++;
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_EmbedOutputReader", line);
                }

                // buf collects the text since the last progress line and is emptied once it passes
                // 200 characters, so it cannot grow for the length of the run.
                buf += line + Environment.NewLine;

                int frame_number = 0;
                if (Utility.ParseFrameNumber(line, out frame_number))
                {
                    last_frame = frame_number;
                    buf = string.Empty;
                    _DoBuildProgress(frame_number);
                }

                if (buf.Length > 200)
                    buf = string.Empty;

            } while (!stdread.EndOfStream);

            // Reached once ffmpeg has closed stderr; Close releases the Process object's
            // resources.
            _nprocess01.Close();
            // Cleared before BuildComplete is raised, so a handler can start a new request on this
            // same instance.
            _this_instance_busy = false;

            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                // For example, with 1500 frames expected and a last parsed frame of 1498, Success
                // is false and ErrorMessage reports both counts.
                ea.Success = last_frame >= KnownTotalFramesofInputSource;
                ea.PercentDone = 100;
                ErrorMessage = ea.Success ? string.Empty : "Error embedding subtitles, frames expected : " + KnownTotalFramesofInputSource + ", frames done : " + last_frame.ToString();
                ea.RequestID = _request_id;

                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_EmbedOutputReader", ea.Success ?"Completed Successfully":"Failed");

                BuildComplete(this, ea);
            }
        }

        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                ea.Success = true;
                // Passes the expected total first and the current frame second; any progress event
                // also clears ErrorMessage.
                ea.PercentDone = Util.Math.Percentage.CalculatePercentage(KnownTotalFramesofInputSource, frame);
                ErrorMessage = string.Empty;
                ea.RequestID = _request_id;

                BuildProgress(this, ea);
            }
        }
    }
}
