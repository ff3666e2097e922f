/*
 * Cuts a frame range out of one video into a new file with ffmpeg's trim filter, dropping the
 * audio and encoding the video as mpeg4. BeginSplit claims the instance through a busy flag,
 * checks that the input exists and deletes any existing output. It then builds the trim filter
 * from StartFrame and EndFrame, extracts ffmpeg and starts it with stderr redirected. A reader
 * thread turns parsed frame numbers into progress events, with percentages measured against the
 * length of the range. When stderr ends, that thread clears the busy flag and raises
 * BuildComplete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Util = ValriRen.Utilities;


namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGSplitVideoFile : LoggingBase
    {
        #region Declarations

        /// <summary>
        /// Up to 201 stderr lines are logged per run, because the check is "&lt;=" and the counter
        /// starts at 0.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 200;

        private int _console_output_line_count = 0;
        /// <summary>
        /// Set in BeginSplit; cleared when validation fails or when the reader thread reaches the
        /// end of ffmpeg's output.
        /// </summary>
        private bool _this_instance_busy = false;
        /// <summary>
        /// Holds the first 8 characters of a new GUID and is copied into each event so listeners
        /// can tell runs apart.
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
        /// Index of the first frame kept.
        /// </summary>
        public int StartFrame { get; set; }
        /// <summary>
        /// Index of the last frame kept, inclusive; 0 means keep everything through the end of the
        /// input.
        /// </summary>
        public int EndFrame { get; set; }
        /// <summary>
        /// Used as the end of the range only when EndFrame is 0, for both progress and the success
        /// check.
        /// </summary>
        public int KnownTotalFramesofInputSource { get; set; }

        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }

        public FFMPEGParams FFMPEGParameters { get; set; }

        #endregion

        #region Events

        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;

        #endregion

        #region Construction/Destruction

        public FFMPEGSplitVideoFile()
        {
            FFMPEGParameters = new FFMPEGParams();
            // "-an" takes no value and drops audio from the output.
            FFMPEGParameters.OutputModifier["an"] = string.Empty;
            // Filters cannot run on a stream copy, so the trimmed video is re-encoded as mpeg4.
            FFMPEGParameters.OutputModifier["vcodec"] = "mpeg4";
            FFMPEGParameters.InputModifier["vcodec"] = "mpeg4";
            KnownTotalFramesofInputSource = 0;
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Returns once ffmpeg starts, and the result comes through BuildComplete. A second call
        /// during a run returns false with a busy message.
        /// </summary>
        public bool BeginSplit(out string requstid)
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
                    ret_val = _BeginSplit();
                }
                else
                {
                    _this_instance_busy = false;
                    ErrorMessage += " Validation failed.";
                }
            }
            else
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "BeginSplit", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return ret_val;
        }

        /// <summary>
        /// Needs an output name and an existing input file. An existing output file is deleted
        /// first, and a failed delete fails validation.
        /// </summary>
        private bool _Validate()
        {
            bool ret_val = false;
            if (!string.IsNullOrEmpty(VideoOutputFile))
            {
                ret_val = File.Exists(VideoInputFile);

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
            }
            else
                ErrorMessage = "No video output filename specified";
            return ret_val;
        }

        private bool _BeginSplit()
        {
            bool ret_val = false;
            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginSplit", "Starting");

            FFMPEGResource ffr = new FFMPEGResource();

            string file_name = string.Empty;

            ret_val = ffr.ExtractFFMPEG(out file_name);
           
            if (ret_val)
            {

                try
                {
                    _nprocess01 = new Process();
                    _nprocess01.StartInfo.FileName = file_name;

                    // trim's end_frame is the first frame dropped, hence EndFrame + 1. For
                    // example, StartFrame 100 and EndFrame 199 give
                    // "trim=start_frame=100:end_frame=200", keeping 100 frames. With EndFrame 0
                    // only start_frame is set.
                    FFMPEGParameters.OutputModifier["vf"] = "trim=start_frame=" + StartFrame.ToString() + (EndFrame != 0 ? ":end_frame=" + (EndFrame + 1).ToString() : string.Empty);
                    _nprocess01.StartInfo.Arguments = FFMPEGParameters.GetCommandLine();
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);

                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    // ffmpeg reports progress on stderr, so only stderr is redirected.
                    _nprocess01.StartInfo.RedirectStandardError = true;

                    ret_val = _nprocess01.Start();
                    if (ret_val)
                    {
                        StreamReader stdread = _nprocess01.StandardError;
                        // A plain new Thread is a foreground thread and runs until ffmpeg's stderr
                        // ends.
                        Thread nthread = new Thread(new ParameterizedThreadStart(_FFMPEGSSplitOutputReader));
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

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_BeginSplit", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return ret_val;
        }

        public bool IsBuilding()
        {
            return _this_instance_busy;
        }

        #endregion

        #region Private Methods

        private void _FFMPEGSSplitOutputReader(object state)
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
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", line);
                }

                // buf holds the text since the last progress line and is reset past 200
                // characters.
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

            _nprocess01.Close();
            // Cleared before BuildComplete so a handler can start another split on this instance.
            _this_instance_busy = false;

            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                // The target is the range length. For StartFrame 100 and EndFrame 199 a last frame
                // of at least 99 is needed. With EndFrame 0, 1000 known frames and StartFrame 100,
                // at least 900 is needed.
                ea.Success = EndFrame > 0 ? last_frame >= (EndFrame-StartFrame) : last_frame >= (KnownTotalFramesofInputSource - StartFrame);
                ea.PercentDone = 100;
                ErrorMessage = ea.Success ? string.Empty : "Error segmenting video, frames needed : " + (EndFrame > 0 ? (EndFrame - StartFrame) : (KnownTotalFramesofInputSource - StartFrame))  + ", frames copied : " + last_frame.ToString();
                ea.RequestID = _request_id;

                if (string.IsNullOrEmpty(ErrorMessage))
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", "Completed Successfully");
                else
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", ErrorMessage);

                BuildComplete(this, ea);
            }

        }


        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {
                VideoBuilder.BuildProgressEventArgs ea = new VideoBuilder.BuildProgressEventArgs();
                ea.Success = true;
                // Uses the same range length as the completion check. For example, with StartFrame
                // 100 and EndFrame 199 this is 99, and frame 50 is measured against 99.
                int known_total = EndFrame > 0 ? (EndFrame - StartFrame) : (KnownTotalFramesofInputSource - StartFrame);
                ea.PercentDone = Util.Math.Percentage.CalculatePercentage(known_total, frame);
                ErrorMessage = string.Empty;
                ea.RequestID = _request_id;

                BuildProgress(this, ea);
            }
        }
        #endregion
    }
}
