/*
 * Builds or loads an index of the video datafiles in one folder and plays frames from them through
 * a FramePlayer. LoadFolder first tries the saved index; if there is none, or it looks stale and
 * the user agrees, it reads each matching datafile's frame index in parallel, groups the files
 * into per-day tables and writes the index back to the folder. GetStartImage picks the day table
 * and datafile for a date and sets the current camera; until it succeeds, Play does nothing. When
 * the player runs off either end of a file, _player_AttemptToReadPast swaps in the neighbouring
 * datafile from the same day table. Each reported frame is cut out with ffmpeg and passed on
 * through GotFrame, and the latest image is kept for LastImage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;

using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Networking;
using ValriRen.NVR.FFMPEG;
using ValriRen.Utilities.XML.Binary;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace GarvoDor
{
    /// <summary>
    /// Keeps the folder index as three linked structures: datafile references keyed by reference
    /// ID, day tables keyed by DataID, and a collection that maps each date to day table IDs.
    /// </summary>
    public class LocalFolderPlayer
    {
        // Locations
        public string                                               Folder                  { get; set; }

        // Extended Data
        public BasicPropertyBag                                     ExtendedData { get { return _extended_data; } }

        // Camera Names
        public Dictionary<int, string>                              CameraNames { get; set; }

        // DateTime Ranges, do not modify
        ValriRen.NVR.Database.DayTableCollection                   _daytable_collection    = new ValriRen.NVR.Database.DayTableCollection();
        /// <summary>
        /// Returns the live collection rather than a copy, so changes made by a caller end up in
        /// the file written by _SaveIndex.
        /// </summary>
        public ValriRen.NVR.Database.DayTableCollection            DayTableCollection { get { return _daytable_collection; } }

        // Date Time Ranges Records, Identifies unique times for a camera, do not modify
        Dictionary<long, ValriRen.NVR.Database.DayTable>           _daytable_record        = new Dictionary<long, ValriRen.NVR.Database.DayTable>();
        /// <summary>
        /// Keyed by the DataID values handed out in _AddToDayTable; _LoadDaytable reads it by the
        /// first ID listed for a date.
        /// </summary>
        public Dictionary<long, ValriRen.NVR.Database.DayTable>    DayTableRecords { get { return _daytable_record; } }

        // Datafile Reference, do not modify
        DatafileReferenceManager                                    _dfr_manager            = new DatafileReferenceManager();
        public Dictionary<long, DataFileReference>                  DataFileReferences { get { return _dfr_manager.GetReference(); } }

        // Run-time structures
        ValriRen.NVR.Database.DayTable                             _dt                                 = new ValriRen.NVR.Database.DayTable();
        /// <summary>
        /// -1 means no camera has been chosen yet; Play ignores every call until GetStartImage
        /// finds a datafile.
        /// </summary>
        int                                                         _current_camera_id                  = -1;
        /// <summary>
        /// Filled by ExtractFFMPEG in the constructor and passed to every frame extraction.
        /// </summary>
        string                                                      _ffmpeg_exe                         = string.Empty;
        FramePlayer                                                 _player                             = new FramePlayer();
        Constants                                                   _constants                          = new Constants();
        /// <summary>
        /// Set to null when playback starts in a direction; LastImage reports NOIMAGE while it is
        /// null.
        /// </summary>
        SearchImage                                          _last_image_data;
        private BasicPropertyBag                                    _extended_data                      = new BasicPropertyBag();

        /// <summary>
        /// Nothing is loaded here; LoadFolder must fill the index before GetStartImage can find any
        /// data.
        /// </summary>
        public LocalFolderPlayer()
        {
            CameraNames                 = new Dictionary<int, string>();

            FFMPEGResource f = new FFMPEGResource();
            f.ExtractFFMPEG(out _ffmpeg_exe);

            _player.ServingToRemote     = false;
            _player.SetPlaySpeed(0);
            _player.GotFrame            += _player_GotFrame;
            _player.AttemptToReadPast   += _player_AttemptToReadPast;
        }

        /// <summary>
        /// Makes concurrent GetStartImage calls run one at a time, because each one switches the
        /// player's datafile and index.
        /// </summary>
        object _sync                                                = new object();
        public event EventHandler<SearchFrameInformationArgs> GotFrame;
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        #region Loading Of Folders

        /// <summary>
        /// async_cb shows progress and returns true to ask for cancellation. The result is true
        /// when a saved index was loaded or at least one datafile was indexed, and Folder is
        /// updated only in that case.
        /// </summary>
        public bool LoadFolder(string folder, ProgressUIUpdateCallbackDelegate async_cb)
        {
            bool ret                                                = false;

            async_cb("Loading index from folder...");
            // try_index is true when no saved index could be loaded.
            bool try_index                                          = !_LoadIndex(folder);
            
            if (!try_index)
            {
                ret                                                 = true;
                async_cb("Checking if index is current...");
                // When the user answers No, the loaded index is kept and ret stays true.
                if(_CheckForStaleIndex(folder))
                {
                    try_index                                       = MessageBox.Show("Datafiles exist that are newer than the index.\r\nReIndex files ?",
                                                                                      "Alert",
                                                                                      MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                }
            }

            if (try_index)
            {
                async_cb("Indexing...");

                // Starts from empty structures so a rebuild never mixes with an index loaded a
                // moment earlier.
                _dfr_manager                                        = new DatafileReferenceManager();
                _daytable_collection                                = new ValriRen.NVR.Database.DayTableCollection();
                _daytable_record                                    = new Dictionary<long, ValriRen.NVR.Database.DayTable>();

                ret                                                 = false;
                var files                                           = _GetDBFiles(folder);

                // reference_id counts the files indexed so far and also supplies their IDs;
                // files_processed is the running DataID counter that _AddToDayTable advances.
                long reference_id                                   = 0;
                long files_processed                                = 0;

                var nfiles                                          = files.LongCount();
                object sync                                         = new object();

                Parallel.For(0,
                             nfiles,
                             (i) =>
                             {
                                 bool cancel_file_cb = false;

                                 // The check uses the count of indexed files, not the loop index,
                                 // and reads it without a lock, so every iteration that runs
                                 // before the first success sees 0 and reports "Processing File
                                 // 1".
                                 if ((reference_id % 200) == 0)
                                 {
                                     lock (sync)
                                     {
                                         cancel_file_cb = async_cb("Processing File " + (reference_id + 1) + " of " + files.Count);
                                     }
                                 }

                                 VideoFileFrameIndexTable index   = null;
                                 // A cancel request only skips the file in the iteration that
                                 // received it; iterations that did not call async_cb still index
                                 // their files.
                                 if (VideoDatabaseBackup.GetIndexFromFile(files[(int)i], out index) && !cancel_file_cb)
                                 {
                                     ret                                     = true;
                                     // Interlocked.Increment returns the new value, so subtracting
                                     // 1 gives unique IDs that start at 0 across threads; the
                                     // third file to finish gets ID 2, whatever its place in the
                                     // list.
                                     long new_reference_id                   = Interlocked.Increment(ref reference_id) - 1;
                                     DataFileReference vdi                   = new DataFileReference();
                                     vdi.ReferenceID                         = new_reference_id;
                                     vdi.CameraID                            = index.CameraID;
                                     vdi.Filename                            = files[(int)i];
                                     vdi.Index                               = index;

                                     _dfr_manager.Add(vdi.ReferenceID, vdi);
                                 }
                              });

                // Day tables are built one file at a time in the order GetIDs returns, because
                // _AddToDayTable shares the DataID counter and the dictionaries.
                var ids                                             = _dfr_manager.GetIDs();
                for(int i = 0; i < ids.Count(); i++)
                {
                    bool cancel_cb                                  = async_cb("Updating Index " + (i+1) + " of " + (ids.Count));
                    
                    _AddToDayTable(_dfr_manager.GetIndex(ids[i]),
                       _dfr_manager.GetReference(ids[i]),
                       ref files_processed);

                    // Cancelling here leaves the remaining files out of the day tables, but the
                    // index is still saved below if any file was read.
                    if (cancel_cb)
                    {
                        break;
                    }
                }

                if (ret)
                {
                    _SaveIndex(folder);
                }
            }

            if (ret)
            {
                Folder = folder;
            }

            return ret;
        }

        private List<string> _GetDBFiles(string folder)
        {
            List<string> ret                                        = new List<string>();

            try
            {
                // A missing or unreadable folder yields an empty list, so the rebuild indexes
                // nothing and LoadFolder returns false.
                ret.AddRange(Directory.GetFiles(folder, _constants.DATABASE.FILENAMES.DATAFILENAMEMASK));
            }
            catch (Exception ) { }

            return ret;
        }

        /// <summary>
        /// dt.Add is given the camera, the file's first and last TimeIndex entries and its
        /// reference ID, and returns further day tables through list_dt; dt joins that list. Each
        /// table with a date gets the next DataID and is stored in the records, then is merged into
        /// the table already registered for its date or becomes that date's entry. Reading
        /// TimeIndex[0] needs the index to hold at least one entry.
        /// </summary>
        private void _AddToDayTable(VideoFileFrameIndexTable index, DataFileReference dfr, ref long daytable_id)
        {
            ValriRen.NVR.Database.DayTable dt                      = new ValriRen.NVR.Database.DayTable();

            List<ValriRen.NVR.Database.DayTable> list_dt;
            dt.Add(dfr.CameraID, index.TimeIndex[0], index.TimeIndex[index.TimeIndex.Count - 1], dfr.ReferenceID, out list_dt);
            list_dt.Add(dt);

            foreach (var spanning_day in list_dt)
            {
                if (spanning_day.Date.HasValue)
                {
                    // Only tables that have a date take an ID, so the counter passed by reference
                    // goes up once per dated table, and keys stay distinct across all files.
                    spanning_day.DataID                                = daytable_id;
                    _daytable_record[spanning_day.DataID.Value]         = spanning_day;

                    if (_daytable_collection.HasDayTableID(spanning_day.Date.Value))
                    {
                        long nid                                        = _daytable_collection.GetDayTableID(spanning_day.Date.Value)[0];

                        // Merging into the table that was registered first means _LoadDaytable,
                        // which reads only the first ID for a date, sees every file of that day.
                        // The new table also stays stored under its own DataID.
                        if (_daytable_record.ContainsKey(nid)) _daytable_record[nid].Add(spanning_day);
                    }
                    else
                    {
                        _daytable_collection.Add(spanning_day.DataID.Value, spanning_day);
                    }

                    daytable_id++;
                }
            }
        }
       
        /// <summary>
        /// Writes everything into one property bag. Camera names are written only when there are
        /// some, and the extended data entries are added at the top level beside the index keys.
        /// </summary>
        private void _SaveIndex(string folder)
        {
            var all = new BasicPropertyBag();
            
            all.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION, _daytable_collection);
            all.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS, _daytable_record);
            all.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE, _dfr_manager.GetReference());
            
            if (CameraNames.Count > 0)
            {
                all.Set(_constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, CameraNames);
            }
            
            if (_extended_data.Count() > 0)
            {
                all.Add(_extended_data);
            }

            Serialize s = new Serialize();
            s.ToDisk(Path.Combine(folder, _constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), all, true);
        }

        /// <summary>
        /// Rewrites the whole index file into Folder, which only a successful LoadFolder sets.
        /// </summary>
        public void UpdateExtendedData(string key, string data)
        {
            _extended_data.Set(key, data);
            _SaveIndex(Folder);
        }

        /// <summary>
        /// Staleness is judged by the number of files alone: any difference, more or fewer, counts
        /// as stale, while swapping one file for another keeps the count and is not detected. An
        /// error while listing the folder counts as not stale.
        /// </summary>
        private bool _CheckForStaleIndex(string folder)
        {
            bool ret                                                = false;

            try
            {
                ret                                                 = _dfr_manager.Count() != Directory.GetFiles(folder, _constants.DATABASE.FILENAMES.DATAFILENAMEMASK).Length;
            }
            catch (Exception ) { }

            return ret;
        }

        /// <summary>
        /// Replaces every index structure with what FolderPlayerIndexIO returned; when it returns
        /// null, the current state is left as it was and the result is false.
        /// </summary>
        private bool _LoadIndex(string folder)
        {
            bool ret                                                = false;
            FolderPlayerIndexIO.FolderPlayerIndex all               = null;

            all                                                     = FolderPlayerIndexIO.Load(folder);
            if (all != null)
            {
                _dfr_manager.SetReference(all.DatafileReferences);
                _daytable_collection                                = all.DayTables;
                _daytable_record                                    = all.DayTableRecords;
                CameraNames                                         = all.CameraNames;
                _extended_data                                      = all.ExtendedData;
                ret                                                 = true;
            }

            return ret;
        }

        #endregion

        /// <summary>
        /// Raised when the player steps past either end of the current file. On success it swaps in
        /// the neighbouring file and sets the position just outside it, so the next step lands on
        /// its first or last frame. On failure Cancel stops the move; _GetNextDatafile has already
        /// reported NODATAFOUND.
        /// </summary>
        void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            VideoFileFrameIndexTable index = null;
            string datafile_name = string.Empty;

            if (_GetNextDatafile(_player.FrameIndextable.CameraID,
                                 e.Frame.Time,
                                 e.Direction,
                                 out index,
                                 out datafile_name))
            {
                _player.FrameIndextableSourceFile = datafile_name;
                _player.FrameIndextable = index;

                if (e.Direction == FramePlayer.PlayDirection.Forward ||
                    e.Direction == FramePlayer.PlayDirection.SingleForward)
                {
                    // Forward play moves from -1 to position 0, the new file's first frame.
                    _player.SetCurrentPosition(-1);
                }

                if (e.Direction == FramePlayer.PlayDirection.Reverse ||
                    e.Direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    // For a file with 300 entries the position becomes 300, so the next reverse
                    // step lands on frame 299.
                    _player.SetCurrentPosition(index.TimeIndex.Count);
                }

                if (e.Direction == FramePlayer.PlayDirection.SingleForward ||
                    e.Direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    // A single step shows the new file's first or last frame at once.
                    e.Cancel = true;
                    _player.GetFrame(e.Direction == FramePlayer.PlayDirection.SingleForward ? 0 : index.TimeIndex.Count - 1);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Uses the time of the frame at the boundary as the reference and searches only the day
        /// table chosen by _LoadDaytable.
        /// </summary>
        bool _GetNextDatafile(int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out string datafile_name)
        {
            bool ret                                                    = false;
            vindex                                                      = null;
            datafile_name                                               = string.Empty;

            List<long> datafile_ids                                     = new List<long>();
            
            // Stop leaves datafile_ids empty, which is reported as no data found.
            if (direction == FramePlayer.PlayDirection.Forward ||
                direction == FramePlayer.PlayDirection.SingleForward)
            {
                datafile_ids                                            = _dt.GetNextDataID(camera_id, time);
            }

            if (direction == FramePlayer.PlayDirection.Reverse ||
                direction == FramePlayer.PlayDirection.SingleReverse)
            {
                datafile_ids                                            = _dt.GetPreviousDataID(camera_id, time);
            }

            // Only the first ID returned is used; any others are ignored.
            if (datafile_ids.Count > 0)
            {
                ret                                                     = _LoadIndex(datafile_ids, out vindex, out  datafile_name);
            }
            else
            {
                var img                                                 = new SearchImage();
                img.State                                               = ImageState.NODATAFOUND;
                _last_image_data                                        = img;

                var args                                                = new SearchFrameInformationArgs(img);
                args.CameraNumber                                       = _current_camera_id;
                args.DataFilename                                       = datafile_name;
                if (GotFrame != null) GotFrame(this, args);
            }

            return ret;
        }

        /// <summary>
        /// The caller must pass a non-empty list, since only datafile_ids[0] is read. When the
        /// reference manager does not hold that ID, the outputs stay null and empty and the result
        /// is false.
        /// </summary>
        bool _LoadIndex(List<long> datafile_ids, out VideoFileFrameIndexTable vindex, out string datafile_name)
        {
            bool ret                                            = false;
            vindex                                              = null;
            datafile_name                                       = string.Empty;

            if (_dfr_manager.Exists(datafile_ids[0]))
            {
                datafile_name                                   = _dfr_manager.GetFilename(datafile_ids[0]);
                vindex                                          = _dfr_manager.GetIndex(datafile_ids[0]);
                ret                                             = true;
            }

            return ret;
        }

        /// <summary>
        /// Converts a frame position into a seek time in seconds. The frame period 1/framerate is
        /// rounded to one decimal place, so a rate of 10 gives 0.1 and position 25 seeks to 2.5 s,
        /// while a rate of 3 gives 0.3. With rounding to even, rates of 20 or more give 0.0, so
        /// every position seeks to the start, and a rate of 0 throws when dividing.
        /// </summary>
        private bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
        {
            image_data                              = new byte[0];

            decimal frame_period                    = (decimal)framerate;
            decimal time_offset                     = Decimal.One / frame_period;
            time_offset                             = Math.Round(time_offset, 1);

            decimal pos                             = ((decimal)position) * time_offset;
            string cmdline                          = String.Empty;
            return FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, pos, 0, 0, out image_data, out cmdline);
        }

        /// <summary>
        /// Takes the codec from the index's extended data, or an empty string if it has none, and
        /// extracts the frame at a fixed rate of 10, so position p is read at p × 0.1 s. A failed
        /// extraction is reported as NOIMAGE with no camera number or file name.
        /// </summary>
        void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            byte[] frame = new byte[0];

            var index                                           = ((FramePlayer)sender).FrameIndextable;
            var article                                         = string.Empty;
            if (index.ExtendedData.ContainsKey(_constants.PLAYER.EXTENDEDDATAKEYS.CODEC))
            {
                article                                         = index.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.CODEC];
            }

            bool ret                                            = GetFrame(_ffmpeg_exe,
                                                                        _player.FrameIndextableSourceFile,
                                                                        article,
                                                                        10,
                                                                        e.Frame.Position,
                                                                        out frame);

            var image                                           = new SearchImage();

            if (ret)
            {
                image.State                                     = ImageState.VALID;
                image.Data                                      = frame;
                image.Time                                      = e.Frame.Time;

                _last_image_data                                = image;

                var args                                        = new SearchFrameInformationArgs(image);
                args.CameraNumber                               = _current_camera_id;
                args.DataFilename                               = _player.FrameIndextableSourceFile;
                args.CurrentFramePosition                       = e.Frame.Position;

                if (GotFrame != null) GotFrame(this, args);
            }
            else
            {
                image.State                                     = ImageState.NOIMAGE;
                _last_image_data                                = image;
                if (GotFrame != null) GotFrame(this, new SearchFrameInformationArgs(image));
            }
             
            _last_image_data                                    = image;
        }

        /// <summary>
        /// Takes the first day table ID listed for the date. When the date has no IDs, _dt keeps
        /// the table of the previously chosen date; when the record is missing, an empty table is
        /// used.
        /// </summary>
        private void _LoadDaytable(DateTime selecteddate)
        {
            var ids         = _daytable_collection.GetDayTableID(selecteddate);
            if (ids.Count > 0)
            {
                if (_daytable_record.ContainsKey(ids[0]))
                {
                    _dt     = _daytable_record[ids[0]];
                }
                else
                {
                    _dt = new DayTable();
                }
            }
        }

        public bool IsPlaying()
        {
            return _player.IsPlaying();
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        public void Play(FramePlayer.PlayDirection direction)
        {
            if (_current_camera_id != -1)
            {
                // Clearing the last image makes LastImage report NOIMAGE until a new frame
                // arrives; a Stop keeps the frame on screen.
                if (direction != FramePlayer.PlayDirection.Stop)
                {
                    _last_image_data = null;
                }
                _player.Play(_current_camera_id, direction);
            }
        }

        public void Stop()
        {
            // Unlike Play, this sends the stop even when no camera has been chosen.
            _player.Play(_current_camera_id, FramePlayer.PlayDirection.Stop);
        }

        /// <summary>
        /// When there is no image, a new NOIMAGE object is returned on each call, so the caller
        /// never gets null.
        /// </summary>
        public SearchImage LastImage()
        {
            if (_last_image_data != null)
            {
                return _last_image_data;
            }
            else
            {
                return new SearchImage
                {
                    State = ImageState.NOIMAGE
                };
            }
        }

        /// <summary>
        /// Loads the day table for the date, then positions the player in the datafile for the
        /// camera and time. Only a success changes the current camera; a failure raises GotFrame
        /// with NOIMAGE.
        /// </summary>
        public void GetStartImage(int camera_id, DateTime selected_date)
        {
            var img                 = new SearchImage();
            lock (_sync)
            {
                _LoadDaytable(selected_date);
                if (_GetDatafile(_dt,  camera_id,  selected_date))
                {
                    _current_camera_id = camera_id;
                }
                else
                {
                    img.State               = ImageState.NOIMAGE;
                    _last_image_data        = img;
                    if (GotFrame != null) GotFrame(this, new SearchFrameInformationArgs(img));
                }
            }
        }

        private bool _GetDatafile(DayTable dt, int camera_id, DateTime time)
        {
            bool ret                        = false;
            // The search starts 1 ms before the selected time rather than exactly at it.
            List<long> datafile_ids         = dt.GetNextDataID(camera_id, time.AddMilliseconds(-1));
            if (datafile_ids.Count > 0)
            {
                VideoFileFrameIndexTable index          = null;
                string datafile_name                    = string.Empty;

                if (_LoadIndex(datafile_ids, out index, out datafile_name))
                {
                    ret                                = true;
                    
                    int frame_position                  = 0;
                    // Falls back to the file's first frame when no frame at or after the requested
                    // time exists.
                    if (index.GetEqualOrGreaterThanPosition(time, out frame_position) == false)
                    {
                        frame_position = 0;
                    }

                    _player.FrameIndextableSourceFile   = datafile_name;
                    _player.FrameIndextable             = index;

                    _player.GetFrame(frame_position);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null until a frame index table has been set, which happens only after
        /// GetStartImage finds a datafile.
        /// </summary>
        public LocalSearchFilePlayer.InFileBookmark GetBookmarkForCurrentPosition()
        {
            LocalSearchFilePlayer.InFileBookmark bookmark    = null;
            if (_player.FrameIndextable != null)
            {
                int position                            = _player.GetCurrentPosition();
                FramePlayer.FrameInformation frameinfo  = _player.GetFrameInformation(position);
                bookmark                                = new LocalSearchFilePlayer.InFileBookmark();
                bookmark.FrameInformation               = frameinfo;
                bookmark.CameraID                       = _current_camera_id;
            }

            return bookmark;
        }
    }
}
