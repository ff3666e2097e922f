/*
 * Pipeline stage that records flagged frames into video files of bounded length. For each frame,
 * ProcessImage asks _SaveFrame whether the frame belongs in a video. On yes, it starts a
 * VideoBuilderAndIndexer if none is building and adds the frame, preceded by any pre-record frames
 * that _BufferImageForPreRecord kept. On no while a build is running, it adds the final frame,
 * ends the build, stamps the file details on that frame and prepares a fresh builder. Post record,
 * pre record and encode size are copied into private fields only when a build starts, so a change
 * takes effect with the next file. Every frame goes on to the output queue.
 */
namespace ValriRen.NVR.VideoCapture
{
    using ValriRen.NVR.VideoDatabase;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class VideoBuildCompartment : ImageProcessingCompartmentBase
    {
        private Constants _constants = new Constants();
        private VideoBuilderAndIndexer _video_filecreator = null;
        
        /// <summary>
        /// Video build duration in seconds
        /// </summary>
        public int VideoDurationSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// Video buffer file output path
        /// </summary>
        public string VideoOutputPath
        {
            get;
            set;
        }

        /// <summary>
        /// Time after which flagged frames stop being added and the current file is closed. Reset
        /// to now plus VideoDurationSeconds whenever a file starts, ends or fails.
        /// </summary>
        private DateTime _video_stoptime;

        /// <summary>
        /// Resize size of video frame. Timestamp overlay will no longer be correct for bounding boxes.
        /// </summary>
        public Size? VideoEncodeResolution { get; set; }

        /// <summary>
        /// PostRecordSeconds when a notification is received to save image, how many seconds to record after receiving notification to save
        /// </summary>
        public int PostRecordSeconds { get; set; }

        /// <summary>
        /// Minimum number of seconds to post record to ensure correct playback post record
        /// </summary>
        private int MINIMUM_POSTRECORD_SECONDS = 5;
        
        /// <summary>
        /// PreRecordMilliseconds when a notification is received to save image, how many milliseconds to record before receiving notification to save image.
        /// </summary>
        public int PreRecordMilliseconds
        {
            get;
            set;
        }

        /// <summary>
        /// To allow upsampling video size beyond original resolution, used for PTZ currently.
        /// </summary>
        public bool AllowUpscaling { get; set; }

        /// <summary>
        /// Temporary buffer for prerecordmilliseconds value of images when normal running. Used to push buffer to video creator when the detection timestamp is ahead of current time.
        /// </summary>
        private List<ImageData> buffered_images = new List<ImageData>();
        
        /// <summary>
        /// Time of the last frame flagged for saving, used to measure the post record period
        /// </summary>
        private DateTime _post_saveimage_countdown = new DateTime();

        /// <summary>
        /// Copies of the public settings taken when a build starts and used for the whole file.
        /// _SaveFrame raises the post record copy to 5 seconds when it is lower.
        /// </summary>
        private int _internal_postrecordseconds = 5;
        private int _internal_prerecordmilliseconds = 0;
        private Size? _internal_videoencoderesolution = null;

        public VideoBuildCompartment()
            : base()
        {
            AllowUpscaling = false;
            VideoOutputPath = string.Empty;
            VideoDurationSeconds = 30;
            _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
            PostRecordSeconds = 5;
            VideoEncodeResolution = null;
            PreRecordMilliseconds = 0;
            _post_saveimage_countdown = DateTime.Now;

            _internal_postrecordseconds = PostRecordSeconds;
            _internal_prerecordmilliseconds = PreRecordMilliseconds;
            _internal_videoencoderesolution = VideoEncodeResolution;
        }

        /// <summary>
        /// Details of the last finished file. ProcessImage merges them into every later frame's
        /// properties.
        /// </summary>
        private Utilities.BasicPropertyBag _last_vfile_info = new Utilities.BasicPropertyBag();

        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_videobuildcompartmentINPUT", InputQueue.Count);

            // Each frame carries the last file's details, so downstream stages see them until the
            // next file finishes.
            image_data.Properties.Add(_last_vfile_info);
            
            // Also recreates the builder after a failed add has set it to null.
            if (_video_filecreator == null)
                _video_filecreator = new VideoBuilderAndIndexer();

            // Only a captured image can start or extend a file.
            bool flag = image_data.IsCapturedImage();
            if (flag)
                flag = _SaveFrame(_video_stoptime, image_data);
            
            if (flag)
            {
                if (!_video_filecreator.IsBuilding)
                {
                    // The settings are frozen here for the file about to start.
                    _internal_postrecordseconds = PostRecordSeconds;
                    _internal_prerecordmilliseconds = PreRecordMilliseconds;
                    _internal_videoencoderesolution = VideoEncodeResolution;

                    flag = _video_filecreator.Start(
                        image_data.ImageKey, 
                        _GetSize(image_data,_video_filecreator.OutputSize),
                        AllowUpscaling,
                        VideoOutputPath,
                        "");

                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Video file creator Started");
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Prerecord :" + _internal_prerecordmilliseconds.ToString() + " , PostRecord :" + _internal_postrecordseconds.ToString());
                    if (flag)
                    {
                        // The file's length limit counts from its start.
                        _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                    }
                    else
                        _WriteToLog(LoggingBase.LogActivityType.Error, "ProcessImage", image_data.ImageKey.ToString() + " , Video file creator failed to start");
                }

                if (flag)
                {
                    // The current frame is appended to the pre-record buffer, so the flush below
                    // writes the older buffered frames and then this one.
                    _BufferImageForPreRecord(image_data);
                    int video_duration_ms = 0;

                    if (buffered_images.Count > 0)
                    {
                        while (flag && buffered_images.Count > 0)
                        {
                            ImageData _data = buffered_images[0];
                            // Every buffered frame is stamped with its own receive time.
                            flag = _video_filecreator.AddFrameToVideoBuild(_data.Data.ToArray(), _data.TimeReceived, out video_duration_ms, _GetFrameMetaData(_data));
                            // When an add fails, the rest of the buffer is discarded, not retried.
                            if (flag)
                                buffered_images.RemoveAt(0);
                            else
                                buffered_images.Clear();
                        }
                    }
                    else
                    {
                        flag = _video_filecreator.AddFrameToVideoBuild(image_data.Data.ToArray(), image_data.TimeReceived, out video_duration_ms, _GetFrameMetaData(image_data));
                    }

                    // A failed add abandons the file; a new builder is created on the next frame.
                    if (!flag)
                    {
                        _WriteToLog(LoggingBase.LogActivityType.Error, "_video_filecreator.AddFrameToVideoBuild", "Error adding frame");
                        _video_filecreator.TerminateVideoBuild();
                        _video_filecreator = null;
                        _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                    }
                }
            }
            else
            {
                if (_video_filecreator.IsBuilding)
                {
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Save ended on PostRecordSeconds criteria , if no preceeding log entry  for _SaveFrame:Save ended on VideoDurationSeconds criteria.");
                    int video_duration_ms = 0;

                    // When the frame that ended the save is a captured image, it is still written
                    // as the file's last frame.
                    if (image_data.IsCapturedImage())
                        flag = _video_filecreator.AddFrameToVideoBuild(image_data.Data.ToArray(), image_data.TimeReceived, out video_duration_ms, _GetFrameMetaData(image_data));
                    else
                        flag = true;

                    if (flag)
                    {
                        flag = _video_filecreator.EndVideoBuild();
                        if (flag)
                        {
                            image_data.Properties.Set("vfile_outputname", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile);
                            // The first and last time index entries give the file's start and end
                            // times.
                            image_data.Properties.Set("vfile_starttime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[0]);
                            image_data.Properties.Set("vfile_endtime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[_video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex.Count - 1]);
                            image_data.Properties.Set("vfile_frames", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TotalFrames);
                            image_data.Properties.Set("vfile_codec", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.Codec.ToString());
                            image_data.Properties.Set("vfile_resolution", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.OutputSize.Width.ToString() + "x" + _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.OutputSize.Height.ToString());
                            image_data.Properties.Set("vfile_cameraid", image_data.ImageKey);

                            _last_vfile_info.Set("resolution_record",image_data.Properties.Get<string>("vfile_resolution", string.Empty));
                            _last_vfile_info.Set("database_entrystarttime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[0]);
                            _last_vfile_info.Set("database_entryendtimetime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[_video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex.Count - 1]);
                            _last_vfile_info.Set("database_entryframes", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TotalFrames);
                            _last_vfile_info.Set("database_entrytempfile",_video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile);

                            image_data.Properties.Add(_last_vfile_info);
                            _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Put on queue , "+ _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile );
                        }
                        else
                            _WriteToLog(LoggingBase.LogActivityType.Error, "ProcessImage", image_data.ImageKey.ToString() + " , Video index failed");
                    }
                    else
                        _video_filecreator.TerminateVideoBuild();

                    // A fresh builder and stop time are ready for the next file, whatever the
                    // outcome of this one.
                    _video_filecreator = null;
                    _video_filecreator = new VideoBuilderAndIndexer();
                    _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                }
                else if (image_data.IsCapturedImage())
                    _BufferImageForPreRecord(image_data);
            }

            OutputQueue.Enqueue(image_data);
            image_data.Properties.Set("buffercount_videobuildcompartmentOUTPUT", OutputQueue.Count);
        }

        private string _GetFrameMetaData(ImageData image_data)
        {
            return image_data.Properties.Get<string>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MULTICAMERA_METADATA, string.Empty);
        }

        /// <summary>
        /// Decides whether the frame is saved to the video being built.
        /// A frame flagged for saving is saved until the video stop time is passed;
        /// unflagged frames are saved for the post record period after the last flagged frame.
        /// </summary>
        /// <param name="stop_time">Next video duration start time</param>
        /// <param name="image_data">Video frame to check</param>
        /// <returns>result</returns>
        private bool _SaveFrame(DateTime stop_time, ImageData image_data)
        {
            bool save = false;
            // With no output path nothing is saved, and every frame logs the error.
            save = !string.IsNullOrWhiteSpace(VideoOutputPath);


            if (save)
            {
                save = image_data.Properties.Get<bool>("save_image", false);
                if (save)
                {
                    // Every flagged frame restarts the post record period, even a frame past the
                    // stop time.
                    _post_saveimage_countdown = image_data.TimeReceived;

                    // Past the stop time the frame is refused, which makes ProcessImage close the
                    // file. The stop time is reset, so the next flagged frame opens a new file,
                    // and steady flagging is split into files of about VideoDurationSeconds each.
                    if (image_data.TimeReceived > stop_time)
                        save = false;

                    //time hit
                    if (Math.Abs(stop_time.Subtract(image_data.TimeReceived).TotalSeconds) < 0)
                        save = false;

                    if (!save)
                    {
                        _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "_SaveFrame", image_data.ImageKey.ToString() + " , Save ended on VideoDurationSeconds criteria");
                    }
                }
                else
                {
                    // E.g. a PostRecordSeconds of 2 is raised to 5 here and stays raised until the
                    // next file copies the setting again.
                    if (_internal_postrecordseconds < MINIMUM_POSTRECORD_SECONDS)
                        _internal_postrecordseconds = MINIMUM_POSTRECORD_SECONDS;

                    // With the last flagged frame at 10.0 s and 5 s post record, an unflagged
                    // frame at 13.0 s is saved and one at 15.0 s is not.
                    if (Math.Abs(image_data.TimeReceived.Subtract(_post_saveimage_countdown).TotalSeconds) < _internal_postrecordseconds)
                        save = true;
                }
            }
            else
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveFrame", "Video file output buffer path no set");

            return save;
        }

        /// <summary>
        /// Finds the source size from the decoded resolution text, else the source text, else
        /// default_size. With an encode resolution set, its width is kept and the height follows
        /// the source aspect ratio; e.g. source 1920x1080 with encode 640x480 gives a ratio of 3
        /// and a size of 640x360.
        /// </summary>
        private Size _GetSize(ImageData image_data, Size default_size)
        {
            Size size = default_size;
            Size size_source = default_size;

            string resolution_text = image_data.Properties.Get<string>("resolution_decoded", string.Empty);

            if (string.IsNullOrWhiteSpace(resolution_text))
                resolution_text = image_data.Properties.Get<string>("resolution_source", string.Empty);

            if (!string.IsNullOrWhiteSpace(resolution_text))
            {
                Size parsed_size;
                if (_ParseSize(resolution_text, out parsed_size))
                {
                    size_source = parsed_size;
                }
            }

            if (_internal_videoencoderesolution.HasValue)
            {
                size = _internal_videoencoderesolution.Value;

                //check aspect ratio of source = encoded size
                double ratiowidth = size_source.Width / size.Width;

                double height = Math.Round(size_source.Height / ratiowidth);

                size = new Size(size.Width, height);
            }
            else
            {
                size = size_source;
                //use source size
            }

            return size;
        }

        /// <summary>
        /// Accepts only a width and a height split by a lowercase x, e.g. 1280x720. Input such as
        /// 1280X720 or 1x2x3 fails and leaves size at 0x0.
        /// </summary>
        private bool _ParseSize(string size_text, out Size size)
        {
            bool parsed = false;
            size = new Size();
            string[] parts = size_text.Split(new char[] { 'x' });
            if (parts.Length == 2)
            {
                int width = 0;
                int height = 0;
                if (int.TryParse(parts[0], out width))
                {
                    if (int.TryParse(parts[1], out height))
                    {
                        size = new Size(width, height);
                        parsed = true;
                    }
                }
            }
            return parsed;
        }

        /// <summary>
        /// Keeps a sliding window of the last pre-record milliseconds of frames, measured back from
        /// the newest frame. Does nothing when pre record is 0.
        /// </summary>
        private void _BufferImageForPreRecord(ImageData image_data)
        {
            if (_internal_prerecordmilliseconds > 0)
            {
                if (buffered_images.Count > 0)
                {
                    //find prerecord cut point
                    //remove images not prerecordmilliseconds
                    for (int x = buffered_images.Count - 1; x >= 0; x -= 1)
                    {
                        if (image_data.TimeReceived.Subtract(buffered_images[x].TimeReceived).TotalMilliseconds > _internal_prerecordmilliseconds 
                            || image_data.TimeReceived.Subtract(buffered_images[x].TimeReceived).TotalMilliseconds< 0)
                        {
                            buffered_images.RemoveAt(x);
                        }
                    }
                }

                buffered_images.Add(image_data);
                image_data.Properties.Set("buffercount_prerecord", buffered_images.Count);
            }
        }
    }
}
