/*
 * Builds one MP4 clip for a bookmark's camera and time range from recorded files. It catalogs the
 * recordings, reads each file's frame-time index, and can cut the first and last files to the
 * bookmark's start and end. It then joins the files, embeds a per-frame subtitle track showing the
 * camera label and capture time, and writes a merged frame index into the result. Each FFMPEG step
 * starts asynchronously and is then waited on: the worker method registers the request id, blocks
 * on an AutoResetEvent, and the completion callback stores the result in a shared field and
 * signals. Because that event and result field are shared, one instance runs one build at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ValriRen.NVR.Database;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Holds the shared wait handle, the result field and the request-title map used by the
    /// blocking FFMPEG helpers, so an instance must not run two extractions at once.
    /// </summary>
    public class VideoDatabaseFastClipExtractor
    {
        /// <summary>
        /// Passed to the VideoDatabaseBackup created in the one-argument Start; the ID property
        /// reads and replaces it.
        /// </summary>
        private string _reference_id = string.Empty;

        public string ID
        {
            get { return _reference_id; }
            set { _reference_id = value; }
        }

        /// <summary>
        /// May be null; the constructor then leaves DatabaseAccessMethod unset for the caller to
        /// supply.
        /// </summary>
        private IORequestGroup _iogroup = null;

        /// <summary>
        /// Replaced by each split, join or embed call before its request starts, and signalled by
        /// f_BuildComplete, which wakes the waiting helper.
        /// </summary>
        private AutoResetEvent _autoreset;

        /// <summary>
        /// Written by f_BuildComplete just before it signals, and read by the waiting helper as its
        /// return value.
        /// </summary>
        private bool _build_success;

        /// <summary>
        /// Raised by _DoProgress for every report; a handler that sets Cancel makes _DoProgress
        /// return true, and the checkpoints in Start stop on that.
        /// </summary>
        public event  EventHandler<VideoDatabaseBackup.DatabaseBackupProgressEventArgs> VideoDatabaseFastClipExtractorProgress;

        /// <summary>
        /// Maps an FFMPEG request id to a display title and the overall percentage passed to
        /// _DoProgress; events for ids not in the map are not reported.
        /// </summary>
        private Dictionary<string, Tuple<string,int>> _message_title= new Dictionary<string,Tuple<string,int>>();
        /// <summary>
        /// Raised by 10 each time a split starts, so the first trim reports with 70 and the second
        /// with 80; the value keeps growing across extractions on the same instance.
        /// </summary>
        private int _split_percentdone_rep_value = 60;
        public IVideoDatabaseAccess DatabaseAccessMethod { get;set; }
        public VideoDatabaseFastClipExtractor(string reference_id,IORequestGroup iogroup) 
        {
            _reference_id=reference_id;
            _iogroup = iogroup;
            if (_iogroup != null)
                DatabaseAccessMethod = new VideoDatabaseDefaultAccess(_iogroup);
            TrimVideo=false;
        }
        /// <summary>
        /// Catalogs the bookmark's recordings and hands them to the two-argument Start; a failure
        /// in either part is reported once as a completed, unsuccessful progress event.
        /// </summary>
        public void Start(VideoBookmark bookmark)
        {
            string message = string.Empty;
            VideoDatabaseBackup vdb = new VideoDatabaseBackup(_reference_id,_iogroup);
            vdb.DatabaseAccessMethod = this.DatabaseAccessMethod;
            vdb.DatabaseBackupProgress += new EventHandler<VideoDatabaseBackup.DatabaseBackupProgressEventArgs>(vdb_DatabaseBackupProgress);
            // Sets the backup camera-id list on the bookmark to just its own camera before the
            // catalog is built from that bookmark.
            bookmark.Properties.Set(new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>() { bookmark.CameraID });
            Dictionary<long, CameraRecordCatalog> catalog;
            bool complete = vdb.GetCatalog(bookmark, out catalog);
            if (complete)
            {
                complete=Start(bookmark, catalog);
            }
            else
            {
                message += "Failed To Catalog Files ";
            }
            if (!complete)
            {
                _DoProgress(false, true, 100, 100, message);
            }
        }
        /// <summary>
        /// Returns false when a step fails or a checked progress report is cancelled. It needs at
        /// least one file whose index can be read, because first_table_index supplies the FPS and
        /// the index that is written out.
        /// </summary>
        public  bool Start(VideoBookmark bookmark,Dictionary<long,CameraRecordCatalog> catalog_full)
        {
            var success = true;
            string message = string.Empty;

            _DoProgress(true, false, 20, 0, "Sorting Catalog..");
            // Only used to order the catalog, so it gets an empty id and no IO group.
            VideoCatalogBuilder catalog_build = new VideoCatalogBuilder(string.Empty,null); 
            var sort_catalog = catalog_build.SortAscending(catalog_full);

            ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer indexer = new ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer();
            var collected_timeindex = new List<DateTime>();
            _DoProgress(true, false, 20, 20, "Reading Indexes From Files...");
            ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileFrameIndexTable tableIndex;
            int beginning_split_frame = -1;
            int beginning_split_total = 0;
            int end_split_frame = -1;
            ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileFrameIndexTable first_table_index=null;
            DateTime last_time=new DateTime();

            var bad_files = new List<CameraRecordCatalog>();
            string new_video_filename;
            for (int i = 0; i < sort_catalog.Count; i++)
            {
                // A file whose index cannot be read is passed over: it adds no frames and no
                // progress report, and it stays in the catalog.
                if (indexer.ExtractIndex(sort_catalog[i].DataFilePath, out tableIndex))
                {
                    // The first readable table later becomes the template for the merged index,
                    // keeping its FPS and other fields.
                    if (first_table_index == null) first_table_index = tableIndex;
                    if (TrimVideo)
                    {
                        if (i == 0)
                        {
                            // Only the first catalog entry is trimmed at the front. The first
                            // frame at or after StartDate becomes the cut point; when there is
                            // none, 0 keeps the whole file.
                            if (!tableIndex.GetEqualOrGreaterThanPosition(bookmark.StartDate, out beginning_split_frame))
                                beginning_split_frame = 0;
                            tableIndex.RemoveBeginningToIndex(beginning_split_frame);
                            // The frame count left after the cut is passed to the split as the
                            // known total of its input.
                            beginning_split_total = tableIndex.TimeIndex.Count;
                        }
                        if (i == (sort_catalog.Count - 1))
                        {
                            // When no frame is at or before EndDate, 0 means the last file keeps
                            // all its frames.
                            if (!tableIndex.GetEqualOrLessThanPosition(bookmark.EndDate, out end_split_frame))
                                end_split_frame = 0;
                            // An end point on the last frame needs no cut. Zero stands for "no
                            // trim" here: the split step checks for it, and the index keeps every frame.
                            if (end_split_frame == (tableIndex.TimeIndex.Count - 1))
                                end_split_frame = 0;
                            if (end_split_frame > 0)
                                tableIndex.RemoveAfterIndexToEnd(end_split_frame);
                        }
                    }
                    // Files must not go back in time. last_time starts at the default DateTime,
                    // the smallest value, so the first readable file is always kept. A file whose
                    // first frame is one second earlier than the previous file's last frame is set
                    // aside and its frames are not collected.
                    if (tableIndex.TimeIndex[0] >= last_time)
                    {
                        collected_timeindex.AddRange(tableIndex.TimeIndex);
                        last_time = tableIndex.TimeIndex[tableIndex.TimeIndex.Count - 1];
                    }
                    else
                    {
                        bad_files.Add(sort_catalog[i]);
                    }
                    int percentComplete = ValriRen.Utilities.Math.Percentage.CalculatePercentage(sort_catalog.Count, i);
                    // _DoProgress returns true on cancel, so success turns false and the loop
                    // stops. The percentage uses i rather than i + 1, so the last file reports
                    // slightly under 100.
                    success=!_DoProgress(true, false, 40, percentComplete,"Reading Index " + (i + 1).ToString() + " of " + (sort_catalog.Count));
                    if (!success)
                    {
                        break;
                    }
                }
            }
            // Set-aside files are removed after the loop so the loop index stays in step with the
            // catalog while it runs.
            foreach (var bf in bad_files)
            {
                sort_catalog.Remove(bf);
            }
            if (success)
            {
                if (TrimVideo)
                {
                    // A false return here means no cancel, so the trims go ahead.
                    if (!_DoProgress(true, false, 60, 40, "Trimming Video Files..."))
                    {
                        if (beginning_split_frame > 0)
                        {
                            // Cuts from the found frame to the end; an end frame of 0 means no end
                            // cut. A successful cut swaps the catalog path for the temporary
                            // output, so the join uses the trimmed file.
                            success = _SplitFile(sort_catalog[0].DataFilePath,beginning_split_frame,0,beginning_split_total,out new_video_filename);
                            if(success)
                                sort_catalog[0].DataFilePath = new_video_filename;
                        }
                        // The last file is cut only when the first cut succeeded and an end point
                        // was found. With a single file, the end cut applies to the file the first
                        // cut made, and its end point was found after the leading frames were removed.
                        if (success && end_split_frame>0)
                        {
                            success = _SplitFile(sort_catalog[sort_catalog.Count-1].DataFilePath, 0, end_split_frame, 0, out new_video_filename);
                            if (success)
                                sort_catalog[sort_catalog.Count - 1].DataFilePath = new_video_filename;
                        }
                    }
                    else
                    {
                        message += "Cancelled By User.";
                    }
                }
            }
            if (success)
            {
                success = !_DoProgress(true, false, 90, 60, "Joining Video Files...");

                string output_filename = string.Empty;
                // The joined file goes into the server documents folder. Its name is the camera
                // id, an underscore and the first 12 characters of a new GUID's default string
                // form, which are eight hex digits, a hyphen and three more.
                output_filename = Path.Combine(Utilities.General.GetServerMyDocumentsFolder(), bookmark.CameraID.ToString()+"_"+Guid.NewGuid().ToString().Substring(0,12)+".mp4");
                if (success)
                {
                    var files = sort_catalog.Select(cat => cat.DataFilePath).ToList();
                    success = _JoinFiles(files, output_filename,collected_timeindex.Count);
                }
                if (success)
                {
                    success = !_DoProgress(true, false, 100, 90, "Creating and Embedding Subtitles...");
                    if (success)
                    {
                        string to_delete_filename=string.Empty;
                        // The subtitle file takes the joined file's folder and base name with an
                        // .srt extension.
                        var subtile_filename = Path.Combine(Path.GetDirectoryName(output_filename), Path.GetFileNameWithoutExtension(output_filename) + ".srt");
                        // A blank camera name falls back to "Camera # " plus the camera number as
                        // the text of every cue.
                        if (this.CreateSubTitleFile(collected_timeindex, first_table_index.FPS, string.IsNullOrWhiteSpace(bookmark.CameraName) ? "Camera # " + bookmark.CameraNumber.ToString() : bookmark.CameraName, subtile_filename))
                        {
                            // Without an OutputFilename, the clip keeps the joined file's folder
                            // under the bookmark's default name. A folder gets the default name
                            // added, and anything else is used as the full path.
                            var final_outputfilename = Path.Combine(Path.GetDirectoryName(output_filename),bookmark.GetDefaulVideoFileName());
                            if (!string.IsNullOrEmpty(bookmark.OutputFilename))
                            {
                                if (ValriRen.Utilities.Folder.IsFolder(bookmark.OutputFilename))
                                {
                                    final_outputfilename = Path.Combine(bookmark.OutputFilename, bookmark.GetDefaulVideoFileName());
                                }
                                else
                                    final_outputfilename = bookmark.OutputFilename;

                            }
                            // This checks bookmark.OutputFilename itself, so only a file named
                            // there directly is removed first; a delete failure is ignored.
                            if (File.Exists(bookmark.OutputFilename))
                            {
                                try
                                {
                                    File.Delete(bookmark.OutputFilename);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // On success the joined file is marked for deletion and the index goes
                            // into the embedded output. On failure the joined file, without
                            // subtitles, stays as the result.
                            if (_EmbedSubtitleFile(output_filename, subtile_filename, final_outputfilename,collected_timeindex.Count))
                            {
                                to_delete_filename = output_filename;
                                output_filename = final_outputfilename;
                            }
                        }

                        // The merged index copies the first file's table but takes all collected
                        // times. For example, 750 frames at 25 FPS gives a DurationInSeconds of
                        // 30.
                        first_table_index.TimeIndex = collected_timeindex;
                        first_table_index.TotalFrames = collected_timeindex.Count;
                        first_table_index.DurationInSeconds = (decimal)first_table_index.TotalFrames / (decimal)first_table_index.FPS;
                        var new_ext_data = VideoBuilderAndIndexer.GetExtendedDataFromBookmark(bookmark);
                        foreach (var pair in new_ext_data)
                        {
                            first_table_index.ExtendedData[pair.Key] = pair.Value;
                        }
                        // The method's result becomes whether this index append succeeds.
                        success = indexer.AppendIndex(output_filename, first_table_index);
                        // The subtitle file is deleted before the joined file. If deleting one
                        // throws, the catch drops the rest, and a leftover file does not fail the
                        // extraction.
                        try
                        {
                            File.Delete(subtile_filename);
                            File.Delete(to_delete_filename);
                        }
                        catch (Exception)
                        {
                        }
                        // Sent even when AppendIndex failed; the return value carries that
                        // outcome.
                        _DoProgress(true, true, 100, 90, "Completed");
                    }
                    else
                    {
                        message += "User Cancelled ";
                    }
                }
                else
                {
                    message += "Video File Join Failed ";
                }
            }
            else
            {
                message += "Video File Split Failed ";
            }
            return success;
        }
        /// <summary>
        /// Writes an SRT file with one cue per frame: the cue number, its time range, the message
        /// line and that frame's capture time. An empty time list writes nothing and returns false.
        /// </summary>
        private bool CreateSubTitleFile(List<DateTime> time_index, int fps,string message,string filename)
        {
            bool success = false;
            ValriRen.Utilities.File.TextFile tf = new ValriRen.Utilities.File.TextFile();

            TimeSpan time = new TimeSpan(0,0,0,0,0);
            // Cue times are computed from the frame number, so they do not drift. An fps of 0
            // throws.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < time_index.Count; i++)
            {
                // At 25 FPS, frame i = 3 starts at 3 × 10,000,000 / 25 = 1,200,000 ticks, shown as
                // 00:00:00,120, and ends at 00:00:00,160.
                var time_start=new TimeSpan((long)i * TimeSpan.TicksPerSecond / fps).ToString("hh\\:mm\\:ss\\,fff");
                time = new TimeSpan((long)(i + 1) * TimeSpan.TicksPerSecond / fps);
                var time_end=time.ToString("hh\\:mm\\:ss\\,fff");

                sb.Append((i+1).ToString()+Environment.NewLine+
                          time_start+" --> "+time_end+Environment.NewLine+
                            message+Environment.NewLine+
                         time_index[i].ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING)+Environment.NewLine+Environment.NewLine);
            }
            if(sb.Length>0)
                success=tf.WriteAll(filename, sb.ToString());
            return success;
        }
        /// <summary>
        /// Cuts one file into a new temporary file and blocks until FFMPEG reports completion. The
        /// temporary path is returned only when the split started.
        /// </summary>
        private bool _SplitFile(string filename,int start_frame,int end_frame,int frame_total,out string outputfilename)
        {
            // The event is created before the request starts, so a completion that fires before
            // WaitOne leaves it signalled and the wait returns at once.
            _autoreset = new AutoResetEvent(false);
            bool success = false;
            outputfilename = string.Empty;
            ValriRen.NVR.FFMPEG.FFMPEGSplitVideoFile split = new ValriRen.NVR.FFMPEG.FFMPEGSplitVideoFile();
            split.BuildProgress += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildProgress);
            split.BuildComplete += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildComplete);
            split.StartFrame = start_frame;
            split.EndFrame = end_frame;
            split.KnownTotalFramesofInputSource = frame_total;
            split.VideoInputFile = filename;
            split.VideoOutputFile = Path.GetTempFileName();
            split.FFMPEGParameters.OutputModifier["f"] = "mp4";
            string request_id;
            success = split.BeginSplit(out request_id);
            if (success)
            {
                _split_percentdone_rep_value += 10;
                // The title is added after the split starts, so progress events that arrive
                // earlier do not pass the map check and are not reported.
                _message_title[request_id] = new Tuple<string, int>("Trimming File : " + Path.GetFileName(filename),_split_percentdone_rep_value);
                _autoreset.WaitOne();
                success = _build_success;
                outputfilename = split.VideoOutputFile;
            }
            return success;
        }
        /// <summary>
        /// Joins the files in list order into the given path, blocking like _SplitFile; the
        /// collected frame count is passed as the known input total.
        /// </summary>
        private bool _JoinFiles(List<string>files,string filename,int total_frames)
        {
            _autoreset = new AutoResetEvent(false);
            bool success = false;
            string request_id;
            ValriRen.NVR.FFMPEG.FFMPEGJoinVideoFiles join = new ValriRen.NVR.FFMPEG.FFMPEGJoinVideoFiles();
            join.KnownTotalFramesofInputSource = total_frames;
            join.BuildProgress += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildProgress);
            join.BuildComplete += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildComplete);
            join.VideoOutputFile = filename;
            join.InputVideoFiles = files;
            success=join.BeginJoin(out request_id);
            if (success)
            {
                _message_title[request_id] = new Tuple<string, int>("Joining Files",90);
                _autoreset.WaitOne();
                success = _build_success;
            }
            return success;
        }

        /// <summary>
        /// Writes a copy of the video with the subtitle file embedded to the output path, waiting
        /// for completion the same way.
        /// </summary>
        private bool _EmbedSubtitleFile(string video_filename,string subtitle_filename,string output_filename,int total_frames)
        {
            _autoreset = new AutoResetEvent(false);
            bool success = false;
            string request_id;
            ValriRen.NVR.FFMPEG.FFMPEGEmbedSubtitleFile embed = new ValriRen.NVR.FFMPEG.FFMPEGEmbedSubtitleFile();
            embed.VideoInputFile = video_filename;
            embed.VideoOutputFile = output_filename;
            embed.SubTitleFilename = subtitle_filename;
            embed.KnownTotalFramesofInputSource = total_frames;
            embed.BuildProgress += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildProgress);
            embed.BuildComplete += new EventHandler<FFMPEG.VideoBuilder.BuildProgressEventArgs>(f_BuildComplete);
            success = embed.BeginEmbed(out request_id);
            if (success)
            {
                _message_title[request_id] = new Tuple<string, int>("Embedding Subtiltes",95);
                _autoreset.WaitOne();
                success = _build_success;
            }
            return success;
        }
        /// <summary>
        /// Reports success only when the build succeeded and reached 100 percent. It then stores
        /// the result and wakes the blocked helper, so it must run after that helper's
        /// AutoResetEvent was created.
        /// </summary>
        void f_BuildComplete(object sender, FFMPEG.VideoBuilder.BuildProgressEventArgs e)
        {
            if(_message_title.ContainsKey(e.RequestID))
            {
                _DoProgress(e.Success?e.PercentDone>=100:false,false, _message_title[e.RequestID].Item2, e.PercentDone, _message_title[e.RequestID].Item1);
            }
            _build_success = e.Success;
            _autoreset.Set();
        }

        /// <summary>
        /// Forwards FFMPEG progress under the request's title and overall percentage; the cancel
        /// flag from _DoProgress is not used here.
        /// </summary>
        void f_BuildProgress(object sender, FFMPEG.VideoBuilder.BuildProgressEventArgs e)
        {
            if (_message_title.ContainsKey(e.RequestID))
            {
                _DoProgress(e.Success,false, _message_title[e.RequestID].Item2, e.PercentDone, _message_title[e.RequestID].Item1);
            }
        }
        /// <summary>
        /// Relays catalog progress with an overall value of 20. The second assignment replaces the
        /// first, so the backup is told to cancel exactly when it reports failure.
        /// </summary>
        private void vdb_DatabaseBackupProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            e.Cancel=_DoProgress(e.Success,false,20, e.Progress, e.Message);
            e.Cancel = !e.Success;
        }
        /// <summary>
        /// Raises the progress event and returns whatever Cancel the handler left, or false with no
        /// subscriber.
        /// </summary>
        private bool _DoProgress(bool success,bool completed,int overall_percentage_rep, int percent_done, string message)
        {
            bool cancel = false;
            VideoDatabaseBackup.DatabaseBackupProgressEventArgs e = new VideoDatabaseBackup.DatabaseBackupProgressEventArgs();
            e.Success = success;
            e.Completed = completed;
            // The reported value is overall_percentage_rep × (100 / percent_done), and 0 when
            // percent_done is 0. For example, (20, 20) gives 100, and (60, 40) gives 150.
            e.Progress =percent_done>0? Convert.ToInt32(overall_percentage_rep*((double)100/percent_done)):0;
            e.Message = message;
            var handler = VideoDatabaseFastClipExtractorProgress;
            if (handler != null)
                handler(this, e);
            cancel = e.Cancel;
            return cancel;
        }
        /// <summary>
        /// Off by default; when on, Start cuts the first and last files to the bookmark's start and
        /// end before joining.
        /// </summary>
        public bool TrimVideo
        {
            get;
            set;
        }
    }
}
