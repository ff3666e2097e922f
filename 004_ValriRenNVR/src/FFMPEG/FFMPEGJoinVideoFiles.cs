/*
 * Joins several video files into one with ffmpeg's concat demuxer, copying the streams without
 * re-encoding. BeginJoin claims the instance through a busy flag and checks that every listed file
 * exists, deleting any existing output. It then writes the list of paths to a temporary file,
 * extracts ffmpeg and starts it on that list with stderr redirected. A separate thread parses
 * frame numbers from stderr to raise BuildProgress. When stderr ends, that thread closes the
 * process, clears the busy flag and raises BuildComplete, judged against
 * KnownTotalFramesofInputSource.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Util = ValriRen.Utilities;


namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGJoinVideoFiles : LoggingBase
    {
        #region Declarations

        /// <summary>
        /// Limits how many stderr lines are logged per run; because the check is "&lt;=" and the
        /// counter starts at 0, up to 201 lines are logged.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 200;

        private int _console_output_line_count = 0;
        /// <summary>
        /// Set in BeginJoin; cleared when validation fails or when the reader thread reaches the
        /// end of ffmpeg's output.
        /// </summary>
        private bool _this_instance_busy = false;
        /// <summary>
        /// Holds the first 8 characters of a new GUID and is copied into every event, so listeners
        /// can match events to the id BeginJoin returned.
        /// </summary>
        private string _request_id = string.Empty;

        private Process _nprocess01 = null;

        #endregion

        #region Properties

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

        /// <summary>
        /// The list order is the join order; each path is written inside single quotes into the
        /// concat list file.
        /// </summary>
        public List<string> InputVideoFiles { get; set; }

        /// <summary>
        /// Completion succeeds only when the last parsed frame is at least this value; at 0, the
        /// check passes even with no parsed frame.
        /// </summary>
        public int KnownTotalFramesofInputSource { get; set; }

        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }

        public FFMPEGParams FFMPEGParameters { get; set; }

        #endregion

        #region Events

        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        /// <summary>
        /// Both events are raised on the stderr reader thread.
        /// </summary>
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;

        #endregion

        #region Construction/Destruction

        public FFMPEGJoinVideoFiles()
        {
            FFMPEGParameters = new FFMPEGParams();
            // "-f concat" makes ffmpeg read the input as a text list of files, not as a video.
            FFMPEGParameters.InputModifier["f"] = "concat";
            // The list holds absolute paths, which the concat format refuses unless "-safe 0" precedes the input.
            FFMPEGParameters.InputModifier["safe"] = "0";
            // Stream copy means the inputs must share codecs and stream parameters for the joined
            // file to be usable.
            FFMPEGParameters.OutputModifier["c"] = "copy";
            InputVideoFiles = new List<string>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns once ffmpeg has started, and the outcome arrives through BuildComplete. While a
        /// run is still in progress it returns false with a busy message.
        /// </summary>
        public bool BeginJoin(out string requstid)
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
                    ret_val = _BeginJoin();
                }
                else
                {
                    _this_instance_busy = false;
                    // When a listed file is missing, _Validate sets no message, so ErrorMessage is
                    // only this suffix.
                    ErrorMessage += " Validation failed.";
                }
            }
            else
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "BeginJoin", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return ret_val;
        }

        private bool _Validate()
        {
            bool ret_val = false;
            if (!string.IsNullOrEmpty(VideoOutputFile))
            {
                // With an empty list the loop never runs, so this false result stands. Otherwise
                // the loop replaces it with whether every file exists, stopping at the first
                // missing one.
                ret_val = InputVideoFiles.Count > 1;
                foreach (string filename in InputVideoFiles)
                {
                    ret_val = File.Exists(filename);
                    if (!ret_val)
                    {
                        break;
                    }
                }

                if (ret_val)
                {
                    // The existing output is removed first; if the delete throws, validation fails
                    // with its own message.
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
            }
            else
                ErrorMessage = "No video output filename specified";
            return ret_val;
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty temp file and returns its path, which then
        /// receives one line per input. With inputs a.mp4 and b.mp4 the content is "file 'a.mp4'"
        /// and "file 'b.mp4'" on separate lines. An empty string is returned if the write fails.
        /// </summary>
        private string _CreateJoinFile()
        {
            string ret_val = Path.GetTempFileName();
            Util.File.TextFile tf = new Util.File.TextFile();

            string buf = string.Empty;
            foreach (string filename in InputVideoFiles)
            {
                buf += "file '" + filename + "'" + Environment.NewLine;
            }

            if(!tf.WriteAll(ret_val, buf))
                ret_val = string.Empty;

            return ret_val;
        }

        private bool _BeginJoin()
        {
            bool ret_val = false;
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginJoin", "Starting");

            string list_file = _CreateJoinFile();
            // An empty path means the list could not be written, and the else branch below then
            // reports the ffmpeg message for it.
            ret_val = !string.IsNullOrEmpty(list_file);


            string file_name = string.Empty;
            if (ret_val)
            {
                FFMPEGResource ffr = new FFMPEGResource();
                ret_val = ffr.ExtractFFMPEG(out file_name);
            }
  
           
            if (ret_val)
            {

                try
                {
                    _nprocess01 = new Process();
                    _nprocess01.StartInfo.FileName = file_name;
                    // The list path goes in as the "i" input modifier, quoted so paths with spaces
                    // survive. Each call overwrites the key, so only the latest list is used.
                    FFMPEGParameters.InputModifier["i"] = "\"" + list_file + "\"";
                    _nprocess01.StartInfo.Arguments = FFMPEGParameters.GetCommandLine();

                    System.Diagnostics.Debug.WriteLine("ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);

                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    // ffmpeg writes progress to stderr, so that is the only stream redirected.
                    _nprocess01.StartInfo.RedirectStandardError = true;

                    ret_val = _nprocess01.Start();
                    if (ret_val)
                    {
                        StreamReader stdread = _nprocess01.StandardError;
                        // A plain new Thread is a foreground thread, so it runs until ffmpeg's
                        // stderr ends.
                        Thread nthread = new Thread(new ParameterizedThreadStart(_JoinOutputReader));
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

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginJoin", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);


            return ret_val;
        }

        public bool IsBuilding()
        {
            return _this_instance_busy;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads stderr line by line and keeps the latest frame number from
        /// Utility.ParseFrameNumber. Each parsed frame raises a progress event.
        /// </summary>
        private void _JoinOutputReader(object state)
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
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_JoinOutputReader", line);
                }

                // buf holds the text since the last progress line and is dropped once it passes
                // 200 characters.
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

            // Reached after ffmpeg closes stderr; Close releases the Process object's resources.
            _nprocess01.Close();
            // Cleared before BuildComplete so a handler can reuse this instance right away.
            _this_instance_busy = false;

            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                // For example, with 3000 frames expected and a last parsed frame of 3000, Success
                // is true and ErrorMessage is cleared.
                ea.Success = last_frame >= KnownTotalFramesofInputSource;
                ea.PercentDone = 100;
                ErrorMessage = ea.Success ? string.Empty : "Error segmenting video, frames expected : " + KnownTotalFramesofInputSource + ", frames copied : " + last_frame.ToString();
                ea.RequestID = _request_id;

                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_JoinOutputReader", ea.Success ? "Join Completed Successfully" : "Join Failed");

                BuildComplete(this, ea);
            }

        }


        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                ea.Success = true;
                // The expected total is passed first and the current frame second; each progress
                // event also clears ErrorMessage.
                ea.PercentDone = Util.Math.Percentage.CalculatePercentage(KnownTotalFramesofInputSource, frame);
                ErrorMessage = string.Empty;
                ea.RequestID = _request_id;

                BuildProgress(this, ea);
            }
        }
        #endregion
    }
}
