/*
 * Writes a sequence of image frames into an MPEG4 file through VideoBuilder while collecting a
 * per-frame time index, then appends that index for the output file through VideoFileIndexer.
 * Start creates a fresh VideoFileCreatorSet in _video_creator, and every later call works on that
 * shared set. AddFrameToVideoBuild pushes each frame and its timestamp. EndVideoBuild completes
 * the stream, fills totals, duration and extended data, and writes the index, while
 * TerminateVideoBuild only completes the stream. The static GetExtendedDataFromBookmark produces a
 * key/value map of the same type EndVideoBuild accepts as extra data.
 */
namespace ValriRen.NVR.VideoDatabase
{
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class VideoBuilderAndIndexer : LoggingBase
    {
        private VideoFileCreatorSet _video_creator;

        /// <summary>
        /// Builds the extended-data map from a bookmark; "created" is the local time of this call,
        /// not a time taken from the bookmark, and null or empty text fields are left out.
        /// </summary>
        public static Dictionary<string, string> GetExtendedDataFromBookmark(VideoBookmark bookmark)
        {
            var extended_data = new Dictionary<string, string>();
            extended_data["created"] = DateTime.Now.ToString();

            if (!string.IsNullOrEmpty(bookmark.CameraName)) extended_data["cameraname"] = bookmark.CameraName;
            if (!string.IsNullOrEmpty(bookmark.SiteName)) extended_data["sitename"] = bookmark.SiteName;
            if (!string.IsNullOrEmpty(bookmark.CreatedbyUsername)) extended_data["user"] = bookmark.CreatedbyUsername;
            if (!string.IsNullOrEmpty(bookmark.ID)) extended_data["id"] = bookmark.ID;
            if (!string.IsNullOrEmpty(bookmark.Notes)) extended_data["notes"] = bookmark.Notes;
            // A CameraNumber of -1 falls back to the backup camera id list in the properties,
            // joined with commas, e.g. [3, 7] gives "3,7"; an empty list leaves "cameranumber"
            // unset.
            if (bookmark.CameraNumber != -1) extended_data["cameranumber"] = bookmark.CameraNumber.ToString();
            else
            {
                var folderplayer_constants = new Constants().PLAYER.FOLDERPLAYER;
                var backup_camera_ids = bookmark.Properties.Get<List<int>>(folderplayer_constants.BACKUP_CAMERAID_LIST, new List<int>());
                if (backup_camera_ids.Count > 0)
                {
                    extended_data["cameranumber"] = string.Join(",", backup_camera_ids.Select(i => i.ToString()).ToList());
                }
            }

            // The "exdata" entries are copied last, so they overwrite any key set above that has
            // the same name.
            if (bookmark.Properties.Exists("exdata"))
            {
                var exdata = bookmark.Properties.Get<Dictionary<string, string>>("exdata", new Dictionary<string, string>());
                foreach (var item in exdata)
                {
                    extended_data[item.Key] = item.Value;
                }
            }

            return extended_data;
        }

        public VideoFileCreatorSet VideoFileCreatorWorkingSet
        {
            get { return _video_creator; }
        }

        /// <summary>
        /// False when Start has not been called yet.
        /// </summary>
        public bool IsBuilding
        {
            get
            {
                bool building = false;
                if (_video_creator != null)
                {
                    building = _video_creator.VideoFileBuilder.IsBuilding();
                }
                return building;
            }
        }

        /// <summary>
        /// Before Start the getter returns 320x240 and the setter does nothing.
        /// </summary>
        public System.Windows.Size OutputSize
        {
            get
            {
                System.Windows.Size size = new System.Windows.Size(320, 240);
                if (_video_creator != null)
                {
                     size = _video_creator.VideoFileBuilder.OutputSize;
                }
                return size;
            }
            set
            {
                if (_video_creator != null)
                {
                    _video_creator.VideoFileBuilder.OutputSize = value;
                }
            }
        }

        private Constants _constants = new Constants();

        public VideoBuilderAndIndexer()
        {

        }

        /// <summary>
        /// Each call replaces _video_creator with a new set, so the builder and index table of any
        /// earlier build are no longer reachable from this object.
        /// </summary>
        public bool Start(int cameraid, System.Windows.Size size, bool allow_upscaling, string output_path, string filename = "")
        {
            _video_creator = new VideoFileCreatorSet();
            return _StartVideoBuild(cameraid, _video_creator, size, allow_upscaling, output_path, filename);
        }

        private bool _StartVideoBuild(int cameraid, VideoFileCreatorSet video_creator, System.Windows.Size size, bool allow_upscaling, string output_path, string filename)
        {
            bool success = false;
            video_creator.VideoIndexTable.CameraID = cameraid;

            // Without a filename the name is the camera id, an underscore and the first 12
            // characters of a new GUID, e.g. "5_3f2a9c1e-7b4.mp4"; a given name keeps only its
            // base name, so "clip.avi" becomes "clip.mp4" under output_path.
            if (string.IsNullOrEmpty(filename))
                filename = System.IO.Path.Combine(output_path, cameraid.ToString() + "_" + Guid.NewGuid().ToString().Substring(0, 12) + ".mp4"); // NOTE : Only MPEG4 supported at present.
            else
            {
                filename = System.IO.Path.Combine(output_path, System.IO.Path.GetFileNameWithoutExtension(filename) + ".mp4"); // NOTE : Only MPEG4 supported at present.
            }

            video_creator.VideoFileBuilder.VideoOutputFile = filename;
            video_creator.VideoFileBuilder.Codec = VideoBuilder.VideoBuilderCodec.MPEG4;

            _WriteToLog(LogActivityType.Information, "Begin build , " + video_creator.VideoFileBuilder.VideoOutputFile);
            video_creator.VideoFileBuilder.AllowUpscaling = allow_upscaling;
            video_creator.VideoFileBuilder.OutputSize = size;
            string temp_message = string.Empty;

            // The message from BeginStreamBuild is discarded; only its boolean result is returned.
            success = video_creator.VideoFileBuilder.BeginStreamBuild(out temp_message);

            return success;
        }

        /// <summary>
        /// Start must have been called first, because _video_creator is used without a null check.
        /// The timestamp is added whatever the builder returns, so TotalFrames later counts calls
        /// rather than frames the builder accepted.
        /// </summary>
        public bool AddFrameToVideoBuild(byte[] image_data, DateTime frame_time, out int frame_count, string frame_metadata = "")
        {
            bool success = _video_creator.VideoFileBuilder.StreamBuildImagesAdd(image_data, out frame_count);

            _video_creator.VideoIndexTable.TimeIndex.Add(frame_time);

            if (!string.IsNullOrEmpty(frame_metadata))
            {
                // Metadata from all frames goes into one value, each prefixed with "|", e.g.
                // frames with "a" then "b" give "|a|b".
                if (!_video_creator.VideoIndexTable.ExtendedData.ContainsKey(_constants.PLAYER.EXTENDEDDATAKEYS.FRAME_METADATA))
                    _video_creator.VideoIndexTable.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.FRAME_METADATA] = "";

                _video_creator.VideoIndexTable.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.FRAME_METADATA] += "|" + frame_metadata;
            }

            return success;
        }

        public bool EndVideoBuild()
        {
            return EndVideoBuild(new Dictionary<string, string>());
        }

        /// <summary>
        /// The index is written only if the stream completes; the additional entries are copied
        /// after the built-in keys and can override codec, resolution or fps. Returns false if
        /// either completion or AppendIndex fails.
        /// </summary>
        public bool EndVideoBuild(Dictionary<string, string> additional_extended_data)
        {
            string message = string.Empty;
            bool success = _video_creator.VideoFileBuilder.StreamBuildComplete(out message);

            if (!success)
                _WriteToLog(LogActivityType.Error, "Videobuilder error, " + message);
            else
            {
                _video_creator.VideoIndexTable.TotalFrames = _video_creator.VideoIndexTable.TimeIndex.Count;

                _video_creator.VideoIndexTable.FPS = _video_creator.VideoFileBuilder.FrameRate;
                // Duration is frames divided by frame rate, rounded to one decimal, e.g. 125
                // frames at 10 fps gives 12.5; a FrameRate of zero makes the decimal division
                // throw.
                _video_creator.VideoIndexTable.DurationInSeconds = Math.Round((decimal)_video_creator.VideoIndexTable.TotalFrames / (decimal)_video_creator.VideoFileBuilder.FrameRate,1);
                _video_creator.VideoIndexTable.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.CODEC] = _video_creator.VideoFileBuilder.Codec.ToString();
                _video_creator.VideoIndexTable.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.RESOLUTION] = _video_creator.VideoFileBuilder.OutputSize.Width.ToString() + "x" + _video_creator.VideoFileBuilder.OutputSize.Height.ToString();
                _video_creator.VideoIndexTable.ExtendedData["fps"] = "10";

                foreach (var item in additional_extended_data)
                {
                    _video_creator.VideoIndexTable.ExtendedData[item.Key] = item.Value;
                }

                //Write video index file
                success = _video_creator.VideoIndexer.AppendIndex(_video_creator.VideoFileBuilder.VideoOutputFile, _video_creator.VideoIndexTable);

                if (!success)
                    _WriteToLog(LogActivityType.Error, "Video index failed");
            }

            return success;
        }

        /// <summary>
        /// Calls StreamBuildComplete as EndVideoBuild does, but fills no index fields and appends
        /// no index; a failure is only logged.
        /// </summary>
        public void TerminateVideoBuild()
        {
            _WriteToLog(LogActivityType.Error, "_TerminateVideoBuild", "Videobuilder Terminating");

            string message = string.Empty;
            bool success = _video_creator.VideoFileBuilder.StreamBuildComplete(out message);

            if (!success)
                _WriteToLog(LogActivityType.Error, "_TerminateVideoBuild", _video_creator.VideoFileBuilder.VideoOutputFile + ", Videobuilder error, " + message);
        }

        /// <summary>
        /// Groups the builder, frame index table and indexer used by one build; the constructor
        /// creates all three.
        /// </summary>
        public class VideoFileCreatorSet
        {
            public VideoBuilder VideoFileBuilder { get; set; }
            public VideoFileFrameIndexTable VideoIndexTable { get; set; }
            public VideoFileIndexer VideoIndexer { get; set; }

            public VideoFileCreatorSet()
            {
                VideoFileBuilder = new VideoBuilder();
                VideoIndexTable = new VideoFileFrameIndexTable();
                VideoIndexer = new VideoFileIndexer();
            }
        }
    }
}
