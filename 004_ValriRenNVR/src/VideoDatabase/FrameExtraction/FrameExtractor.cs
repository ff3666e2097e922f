/*
 * Extracts one image from a video file through the FFMPEG helpers: GetFrame converts the frame
 * position to seconds using the frame rate, then asks ffmpeg for the frame at that time, scaled to
 * width and height.
 */
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
	public class FrameExtractor : IFrameExtractor
	{
		public bool GetFrame(
			string request_id,
			int camera_id,
			string ffmpeg_exe_path,
			string video_filename,
			VideoFileFrameIndexTable vindex, 
			FramePlayer.PlayDirection direction,
			int framerate,
			string codec,
			int position,
			int width,
			int height,
			out byte[] image_data,
			out string ffmpeg_message)
		{
			ffmpeg_message = string.Empty;
			
			decimal seconds_from_position = ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(framerate, position);

			bool success = false;

			success = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds_from_position, width, height, out image_data, out ffmpeg_message);

			return success;
		}
	}
}
