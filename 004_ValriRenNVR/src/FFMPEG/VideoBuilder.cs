using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.FFMPEG
{
    /// <summary>
    /// Feeds JPEG frames to one ffmpeg process that writes them as an .mp4 file. One instance
    /// serves one build at a time.
    /// </summary>
    public class VideoBuilder
    {
        #region Nested Types
        public enum VideoBuilderCodec
        {
            MPEG4 = 0,
            H264 = 1,
        }

        /// <summary>
        /// Progress and completion of an ffmpeg job.
        /// </summary>
        public class BuildProgressEventArgs : EventArgs
        {
            public bool Success { get; set; }
            public int PercentDone { get; set; }
            public string RequestID { get; set; }
        }
        #endregion

        #region Properties
        public string VideoOutputFile { get; set; }
        public VideoBuilderCodec Codec { get; set; }

        /// <summary>
        /// When false, frames smaller than OutputSize keep their own size, and OutputSize is set to
        /// it at the first frame.
        /// </summary>
        public bool AllowUpscaling { get; set; }

        /// <summary>
        /// Size of the video; a width of 0 keeps the size of the frames.
        /// </summary>
        public System.Windows.Size OutputSize { get; set; }

        /// <summary>
        /// Frames per second of the video; 10, the capture rate the frame index and the players
        /// assume.
        /// </summary>
        public int FrameRate { get; set; }

        public string ErrorMessage { get; set; }
        #endregion

        #region Declarations
        private bool _this_instance_busy = false;
        private Process _process = null;
        private BinaryWriter _bw = null;
        private Thread _error_reader = null;
        private string _console_output = string.Empty;
        private int _frame_count = 0;
        #endregion

        #region Constructor
        public VideoBuilder()
        {
            VideoOutputFile = string.Empty;
            Codec = VideoBuilderCodec.MPEG4;
            OutputSize = new System.Windows.Size(320, 240);
            FrameRate = 10;
            ErrorMessage = string.Empty;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts ffmpeg reading JPEGs from its stdin. False with ErrorMessage set when the instance
        /// is busy, no output file is named or ffmpeg cannot be started. requstid is the first 8
        /// characters of a new GUID.
        /// </summary>
        public bool BeginStreamBuild(out string requstid)
        {
            requstid = string.Empty;
            ErrorMessage = string.Empty;
            bool result = false;
            if (_this_instance_busy)
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            else if (string.IsNullOrWhiteSpace(VideoOutputFile) || FrameRate < 1)
                ErrorMessage = "No video output filename or an invalid frame rate, " + FrameRate.ToString();
            else
            {
                string ffmpeg_exe;
                result = new FFMPEGResource().ExtractFFMPEG(out ffmpeg_exe);
                if (result)
                    result = _Start(ffmpeg_exe);
                else
                    ErrorMessage = "Failed to create ffmpeg.exe instance.";

                if (result)
                    requstid = Guid.NewGuid().ToString().Substring(0, 8);
            }

            return result;
        }

        /// <summary>
        /// Writes one whole JPEG to ffmpeg; frame_count is the number of frames written so far.
        /// </summary>
        public bool StreamBuildImagesAdd(byte[] image_data, out int frame_count)
        {
            bool result = false;
            try
            {
                if (_frame_count == 0 && !AllowUpscaling && OutputSize.Width > 0)
                {
                    using (Image image = Image.FromStream(new MemoryStream(image_data), false, false))
                    {
                        OutputSize = new System.Windows.Size(System.Math.Min(OutputSize.Width, image.Width), System.Math.Min(OutputSize.Height, image.Height));
                    }
                }

                _bw.Write(image_data);
                _bw.Flush();
                _frame_count++;
                result = true;
            }
            catch (Exception e)
            {
                ErrorMessage = "StreamBuildImagesAdd, error : " + e.Message;
            }

            frame_count = _frame_count;
            return result;
        }

        /// <summary>
        /// Ends the input and waits for ffmpeg to finish the file. True when ffmpeg succeeded and the
        /// file exists; message holds ffmpeg's console output.
        /// </summary>
        public bool StreamBuildComplete(out string message)
        {
            bool result = false;
            message = "StreamBuildComplete, build not started";
            if (_bw != null)
            {
                try
                {
                    _bw.Close();
                    _error_reader.Join();
                    _process.WaitForExit();
                    result = _process.ExitCode == 0 && File.Exists(VideoOutputFile);
                    message = _console_output;
                }
                catch (Exception e)
                {
                    message = "StreamBuildComplete, error : " + e.Message + Environment.NewLine + _console_output;
                }
                finally
                {
                    _process.Close();
                    _bw = null;
                    _this_instance_busy = false;
                }
            }

            if (!result)
                ErrorMessage = message;
            return result;
        }

        public bool IsBuilding()
        {
            return _this_instance_busy;
        }
        #endregion

        #region Private Methods
        private bool _Start(string ffmpeg_exe)
        {
            bool result = false;
            // Without upscaling the scale filter keeps frames that are smaller than OutputSize.
            string width = OutputSize.Width.ToString(), height = OutputSize.Height.ToString();
            string scale = OutputSize.Width <= 0 ? string.Empty
                : AllowUpscaling ? " -vf scale=" + width + ":" + height
                : " -vf \"scale='min(" + width + ",iw)':'min(" + height + ",ih)'\"";
            try
            {
                _process = new Process();
                _process.StartInfo.FileName = ffmpeg_exe;
                _process.StartInfo.Arguments = " -y -r " + FrameRate.ToString()
                    + " -f image2pipe -vcodec mjpeg -i pipe:"
                    + " -an"
                    + (Codec == VideoBuilderCodec.H264 ? " -vcodec libx264" : " -vcodec mpeg4 -q:v 3")
                    + " -pix_fmt yuv420p"
                    + scale
                    + " -r " + FrameRate.ToString()
                    + " -f mp4 \"" + VideoOutputFile + "\"";
                _process.StartInfo.UseShellExecute = false;
                _process.StartInfo.CreateNoWindow = true;
                _process.StartInfo.RedirectStandardInput = true;
                _process.StartInfo.RedirectStandardError = true;
                result = _process.Start();
                if (result)
                {
                    _console_output = string.Empty;
                    _frame_count = 0;
                    _this_instance_busy = true;
                    _bw = new BinaryWriter(_process.StandardInput.BaseStream);
                    StreamReader stderr = _process.StandardError;
                    // stderr is drained on its own thread so ffmpeg never stalls on it; only the
                    // recent output is kept.
                    _error_reader = new Thread(() =>
                    {
                        string line;
                        while ((line = stderr.ReadLine()) != null)
                        {
                            _console_output += line + Environment.NewLine;
                            if (_console_output.Length > 4000)
                                _console_output = _console_output.Substring(_console_output.Length - 2000);
                        }
                    });
                    _error_reader.IsBackground = true;
                    _error_reader.Start();
                }
                else
                    ErrorMessage = "Failed to start ffmpeg.exe process";
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                result = false;
            }

            return result;
        }
        #endregion
    }
}
