/*
 * Extracts one frame as image bytes from a video file through an ffmpeg executable path, using a
 * frame index, position and size; ffmpeg's output comes back in ffmpeg_message.
 */
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
    public interface IFrameExtractor
    {
        bool GetFrame( string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, FramePlayer.PlayDirection direction, int framerate, string codec, int position, int width, int height, out byte[] image_data, out string ffmpeg_message );
    }
}
