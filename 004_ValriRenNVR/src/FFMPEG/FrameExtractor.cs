using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace ValriRen.NVR.FFMPEG
{
    /// <summary>
    /// Reads frames of a video file back as JPEG images through ffmpeg.
    /// </summary>
    public static class FrameExtractor
    {
        #region Public Methods
        /// <summary>
        /// Time in seconds of a frame position at the given frame rate, e.g. position 25 at 10 fps
        /// gives 2.5.
        /// </summary>
        public static decimal ConvertPositionToSeconds(int fps, int position)
        {
            return (decimal)position / (decimal)fps;
        }

        /// <summary>
        /// Seeks to seconds and returns the frame there as one JPEG. A width or height of 0 keeps
        /// the video's own size. message holds ffmpeg's console output.
        /// </summary>
        public static bool ExtractOneFrame(string ffmpeg_exe, string video_file, string codec, decimal seconds, int width, int height, out byte[] image_data, out string message)
        {
            return ExtractFrames(ffmpeg_exe, video_file, codec, seconds, width, height, 1, out image_data, out message);
        }

        /// <summary>
        /// Splits a stream of JPEGs into the single images, each from its FF D8 start marker to its
        /// FF D9 end marker.
        /// </summary>
        public static List<byte[]> ParseFrames(byte[] data)
        {
            List<byte[]> frames = new List<byte[]>();
            int start = -1;
            for (int i = 0; i < data.Length - 1; i++)
            {
                if (data[i] == 0xFF && data[i + 1] == 0xD8 && start < 0)
                {
                    start = i;
                }
                else if (data[i] == 0xFF && data[i + 1] == 0xD9 && start >= 0)
                {
                    byte[] frame = new byte[i + 2 - start];
                    Array.Copy(data, start, frame, 0, frame.Length);
                    frames.Add(frame);
                    start = -1;
                    i++;
                }
            }

            return frames;
        }

        /// <summary>
        /// Seeks to seconds and returns up to frame_count frames as back-to-back JPEGs that ffmpeg
        /// writes to stdout; ParseFrames splits them. True when ffmpeg ends without error and gave
        /// at least one byte.
        /// </summary>
        public static bool ExtractFrames(string ffmpeg_exe, string video_file, string codec, decimal seconds, int width, int height, int frame_count, out byte[] data, out string console_output)
        {
            data = new byte[0];
            string arguments = " -ss " + seconds.ToString(CultureInfo.InvariantCulture)
                + (string.IsNullOrWhiteSpace(codec) ? string.Empty : " -vcodec " + codec.Trim().ToLowerInvariant())
                + " -i \"" + video_file + "\""
                + " -an -frames:v " + frame_count.ToString()
                + (width > 0 && height > 0 ? " -s " + width.ToString() + "x" + height.ToString() : string.Empty)
                + " -f image2pipe -vcodec mjpeg -q:v 2 -";

            bool result = false;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ffmpeg_exe;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();

                    // stderr is drained on its own task so a full pipe cannot stall ffmpeg while
                    // stdout is read.
                    Task<string> error_reader = process.StandardError.ReadToEndAsync();
                    using (MemoryStream output = new MemoryStream())
                    {
                        process.StandardOutput.BaseStream.CopyTo(output);
                        data = output.ToArray();
                    }

                    process.WaitForExit();
                    console_output = "ffmpeg" + arguments + Environment.NewLine + error_reader.Result;
                    result = process.ExitCode == 0 && data.Length > 0;
                }
            }
            catch (Exception e)
            {
                console_output = "ffmpeg" + arguments + Environment.NewLine + e.Message;
            }

            return result;
        }
        #endregion
    }
}
