/*
 * Serves decoded video frames by position from an in-memory cache that ffmpeg fills in the
 * background. GetFrame looks up the frame in the list kept for the video file; on a miss it
 * extracts that one frame synchronously through ExtractFrames, which stores it and queues a batch
 * read-ahead. After a frame is served, GetBalanceCount measures how many cached frames lie ahead
 * in the play direction, and when that is MinimumFramesInCache or fewer another batch is queued.
 * _ReadAhead lets one batch run at a time, splits ffmpeg's output into frames, stores an
 * end-of-file marker when fewer frames arrive than asked, and can carry on into the next datafile
 * through GetNextDatafileHandler. Lists are keyed by video file name in the process-wide default
 * cache.
 */
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;

namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
    /// <summary>
    /// Frame extractor running ffmpeg in background, extracting batch frames and placing them in cache.
    /// Requesting frame is peneding while first time is extracted from ffmpeg, all other frames are read from cache.    
    /// </summary>
    public class CachingFrameExtractor : IFrameExtractor
    {
        /// <summary>
        /// How many frames extractor is reading ahead if not in cache
        /// </summary>
        public int ReadAheadFrames { get; set; }

        /// <summary>
        /// Maintains read ahead frames in cache if read count falls under this value
        /// </summary>
        public int MinimumFramesInCache { get; set; }

        /// <summary>
        /// Wait time for getting frame from cache
        /// </summary>
        public int WaitTimeout { get; set; }

        /// <summary>
        /// Cache expiration for frames in cache
        /// </summary>
        public TimeSpan CacheExpiration { get; set; }

        /// <summary>
        /// Called when read ahead position is at the end of current datafile , and next datafile can be read if available
        /// </summary>
        public IDatafileLens GetNextDatafileHandler { get; set; }


        public CachingFrameExtractor()
        {
            // Defaults: 60 frames per batch, top-up at 5 or fewer cached frames ahead, a 2000 ms
            // wait and a five minute sliding expiration.
            ReadAheadFrames = 60;
            MinimumFramesInCache = 5;
            WaitTimeout = 2000;
            CacheExpiration = new TimeSpan(0, 5, 0);
            _cache = MemoryCache.Default;
        }

        private ObjectCache _cache = null;
        /// <summary>
        /// Position of the cache entry that records the total number of frames found in a file
        /// </summary>
        private int _total_frames_found_marker = -99;

        /// <summary>
        /// read ahead busy
        /// </summary>
        private long _is_busy = 0;

        /// <summary>
        /// Guards every read and write of the per-file lists, since read-ahead adds to them from
        /// pool threads while GetFrame reads them.
        /// </summary>
        private object _sync = new object();
        private object _entry_sunc = new object();

        public bool GetFrame(string request_id, int camera_id, string ffmpeg_exe_path , string video_filename, VideoFileFrameIndexTable vindex,FramePlayer.PlayDirection direction, int framerate, string codec, int position, int width, int height, out byte[] image_data, out string ffmpeg_message)
        {
            bool success_get = false;
            image_data = new byte[0];
            ffmpeg_message = string.Empty;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            PositionData pos;
            success_get = GetFromCache(video_filename, position, out pos);
            sw.Stop();
            Debug.WriteLine(string.Format("caching extractor getframe speed : {0} success : {1}", sw.ElapsedMilliseconds, success_get));
            if (!success_get)
            {
                // Extracts only the requested frame, then reads it back from the cache, where
                // ExtractFrames stored it, so that pos gets the stored entry.
                success_get = ExtractFrames(request_id, camera_id, ffmpeg_exe_path, video_filename, vindex, direction, framerate, codec, position, width, height, 1, out image_data, out ffmpeg_message);
                if (success_get) success_get = GetFromCache(video_filename, position, out pos);
            }
            if (success_get)
            {
                image_data = pos.ImageData;
                ffmpeg_message = pos.FFMPEGMessage;
                #region check read ahead
                int balance = 0;
                int fp, lp;
                // Counts frames ahead only when this position itself is cached; fp and lp are the
                // lowest and highest cached positions.
                balance = GetBalanceCount(video_filename, direction , position, out fp, out lp);
                if (balance <= MinimumFramesInCache)
                {
                    // Only the local position is moved; the extraction below starts at lp + 1, or
                    // before the first cached frame in reverse.
                    if(direction == PlayDirection.Forward || direction == PlayDirection.SingleForward) position = lp+1;//startig at the end of the camera cache
                    // Asks enough to refill to the minimum plus a full batch; with a minimum of 5,
                    // balance 3 and 60 frames per batch, 62 frames are requested.
                    int read_ahead = MinimumFramesInCache - balance + this.ReadAheadFrames;
                    // Reverse play extracts the block that ends just before the first cached
                    // frame, clamped to position 1; with fp 100 and 62 frames the batch starts at
                    // 38 and fills positions 38 to 99. Forward play continues after the last
                    // cached frame.
                    int start_position = (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse) ? Math.Max(1, fp - read_ahead) : lp + 1;
                    ExtractionParams ep = new ExtractionParams(request_id, camera_id , ffmpeg_exe_path, video_filename, vindex,direction, framerate, codec, start_position, width, height,read_ahead);
                    Debug.WriteLine(String.Format("cachingframeextractor read ahead requested{0}, balance : {1}", read_ahead, balance));
                    // When a batch is already running, _ReadAhead only logs and returns, so this
                    // request is dropped; the next GetFrame checks the balance again.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_ReadAhead), ep);
                }
                #endregion
            }
            return success_get;
        }

        /// <summary>
        /// Returns how many frames are there in cache between frame of position_read and max/last frame known in progress of being read , for direction of play
        /// </summary>
        private int GetBalanceCount(string video_filename, PlayDirection direction, int position_read, out int first_position_in_cache , out int last_position_in_cache)
        {
            int balance = 0;
            first_position_in_cache = 0;
            last_position_in_cache = 0;
            lock (_sync)
            {
                if (_cache.Contains(video_filename))
                {
                    //check if it is in cache
                    object opos = ((List<PositionData>)_cache[video_filename]).FirstOrDefault<PositionData>(p => p.Position == position_read);
                    if (opos != null)
                    {
                        // The sentinel entry is in the same list, so its position takes part in
                        // this sort too.
                        List<int> pos_in_cache = ((List<PositionData>)_cache[video_filename]).Select(p => p.Position).ToList<int>();
                        pos_in_cache.Sort();
                        last_position_in_cache = pos_in_cache[pos_in_cache.Count - 1];
                        first_position_in_cache = pos_in_cache[0];
                        if (direction == PlayDirection.Forward || direction == PlayDirection.SingleForward)
                            balance = Math.Abs(last_position_in_cache - position_read);
                        if (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse)
                            balance = Math.Abs(position_read - first_position_in_cache);
                    }
                }
            }
            return balance;
        }

        /// <summary>
        /// True only when an entry with exactly this position is cached; when duplicates exist the
        /// first one added is returned.
        /// </summary>
        private bool GetFromCache(string video_filename, int position, out PositionData position_data)
        {
            bool success = false;
            position_data = null;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            int fp, lp;
            GetBalanceCount(video_filename, PlayDirection.Forward, position, out fp, out lp);
            sw.Stop();
            Debug.WriteLine(string.Format("spin until speed : {0}", sw.ElapsedMilliseconds));
            lock (_sync)
            {
                if (_cache.Contains(video_filename))
                {
                    //check if it is in cache
                    object opos = ((List<PositionData>)_cache[video_filename]).FirstOrDefault<PositionData>(p => p.Position == position);
                    if (opos != null)
                    {
                        position_data = ((List<PositionData>)_cache[video_filename]).First<PositionData>(p => p.Position == position);
                        Debug.WriteLine("frame from cache");
                        success = true;
                        //simulate playback times of original frames
                        if(position_data.PlaybackDelay > 0) Thread.Sleep(Convert.ToInt32(position_data.PlaybackDelay));
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// check if requested position is already beyond end
        /// </summary>
        /// <returns></returns>
        private bool EOF(string video_filename, int position_requested)
        {
            bool eof = false;
            lock (_sync)
            {
                if (_cache.Contains(video_filename))
                {
                    //check if it is in cache
                    object opos = ((List<PositionData>)_cache[video_filename]).FirstOrDefault<PositionData>(p => p.Position == _total_frames_found_marker);
                    if (opos != null)
                    {
                        //check if within scope of position
                        int frame_count = ((List<PositionData>)_cache[video_filename]).First<PositionData>(p => p.Position == _total_frames_found_marker).TotalFramesFound;
                        if (frame_count > -1) eof = position_requested > frame_count;
                    }
                }
            }
            return eof;
        }

        /// <summary>
        /// True when no read-ahead batch is marked as running.
        /// </summary>
        private bool CanRead()
        {
            return (System.Threading.Interlocked.Read(ref _is_busy) == 0);
        }


        /// <summary>
        /// The first entry for a file creates its list under a sliding expiration, and later
        /// entries are appended to it. Entries for an existing position are added, not replaced.
        /// </summary>
        private void AddToCache(PositionData position_data)
        {
            lock (_sync)
            {
                if (!_cache.Contains(position_data.EParams.VideoFilename))
                {
                    CacheItemPolicy cip = new CacheItemPolicy();
                    cip.SlidingExpiration = CacheExpiration;
                    _cache.Set(position_data.EParams.VideoFilename, new List<PositionData>(), cip);
                }
                ((List<PositionData>)_cache[position_data.EParams.VideoFilename]).Add(position_data);
                Debug.WriteLine(String.Format("Added frame {0}",position_data.Position));
            }
        }

        /// <summary>
        /// Initial thread extracts ahead frame batch
        /// </summary>
        private void _ReadAhead(object state)
        {
            // The atomic swap from 0 to 1 lets only one batch run at a time across all files; any
            // other call takes the BUSY branch at once.
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy2, 1, 0) == 0)
            {
                Debug.WriteLine("cachingframeextractor reading ahead");
                System.Threading.Interlocked.Exchange(ref _is_busy, 1);
                ExtractionParams ep = (ExtractionParams)state;
                bool result_extract = false;
                byte[] frames_data = new byte[0];
                string message = string.Empty;
                bool process_frames = false;
                // Kept in a local because it shrinks when the loop carries on into the next
                // datafile.
                int read_ahead = ep.ReadAhead;
                do
                {
                    Stopwatch sw = new Stopwatch();
                    result_extract = false;
                    // A position already past the known end skips ffmpeg, which leaves
                    // result_extract false and ends the loop.
                    if (!EOF(ep.VideoFilename, ep.Position))
                    {
                        sw.Start();
                        // The frame position is converted to seconds with the frame rate to give
                        // ffmpeg its seek point.
                        result_extract = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractFrames(ep.FFMPEGExePath, ep.VideoFilename, ep.Codec, ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(ep.FrameRate, ep.Position), ep.Width, ep.Height, read_ahead, out frames_data, out message);
                        sw.Stop();
                    }
                    if (result_extract)
                    {
                        //adds to cache
                        //add ffmpeg console message as well for one frame
                        PositionData position_data = null;
                        // With a single frame the raw output is stored as it is, without being
                        // split.
                        if (read_ahead == 1)
                        {
                            position_data = new PositionData(ep, frames_data, message);
                            AddToCache(position_data);
                            process_frames = false;
                        }
                        else //add ffmpeg console messages only one time 
                        {
                            // Frames are numbered one after another from the batch start. The same
                            // ep object is changed for each frame, but each PositionData copies
                            // its Position when it is built.
                            int pos_w = ep.Position;
                            List<byte[]> frames = ValriRen.NVR.FFMPEG.FrameExtractor.ParseFrames(frames_data);
                            int count = frames.Count;
                            Debug.WriteLine(String.Format("cachingframeextractor extracted {0} frames of {1} requested , in {2} ms", count, read_ahead, sw.ElapsedMilliseconds));
                            // Each frame's delay is the batch time divided by the frame count,
                            // using integer division: 1200 ms for 60 frames gives 20 ms.
                            double playback_delay = count > 0 ? sw.ElapsedMilliseconds / count : 0;
                            foreach (byte[] frame in frames)
                            {
                                ep.Position = pos_w;
                                position_data = new PositionData(ep, frame, message);
                                position_data.PlaybackDelay = playback_delay;
                                AddToCache(position_data);
                                pos_w++;
                            }
                            // Fewer frames than asked is taken as the end of the file: a batch
                            // starting at 100 that yields 30 frames leaves pos_w at 130, so 129 is
                            // recorded as the frame count.
                            if (count < read_ahead)
                            {//last position check
                                position_data = new PositionData(ep, new byte[0], message);
                                position_data.Position = _total_frames_found_marker;
                                position_data.TotalFramesFound = pos_w - 1;
                                position_data.PlaybackDelay = playback_delay;
                                AddToCache(position_data);
                                Debug.WriteLine("end of file");
                                if (ep.VideoIndex != null && GetNextDatafileHandler != null)
                                {
                                    //find next datafile
                                    PlayDirection pd = PlayDirection.Forward;
                                    if (ep.Direction == PlayDirection.Reverse || ep.Direction == PlayDirection.SingleReverse) pd = PlayDirection.Reverse;
                                    // The next datafile is searched from the last timestamp of the
                                    // current index going forward, or from its first going back.
                                    DateTime time = ep.VideoIndex.TimeIndex[ep.VideoIndex.TimeIndex.Count-1];
                                    if (pd == PlayDirection.Reverse) time = ep.VideoIndex.TimeIndex[0];
                                    VideoFileFrameIndexTable vindex;
                                    long data_id;
                                    string datafilename;
                                    DatafileInfo dfi;
                                    bool attempt_to_read_past_end;
                                    process_frames = GetNextDatafileHandler.GetNextDatafile(ep.RequestID, ep.CameraID,time, pd ,out vindex, out data_id , out datafilename, out dfi, out attempt_to_read_past_end);
                                    if (process_frames)
                                    {
                                        // The loop carries on at position 1 of the next file for
                                        // the frames still missing: 60 asked and 30 received
                                        // leaves 30 to ask for.
                                        ep.VideoFilename = datafilename;
                                        ep.Position = 1; double frate = (double)ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(ep.FrameRate, ep.Position);
                                        read_ahead = read_ahead - count;
                                    }                                
                                }
                                else process_frames = false; //done reading
                            }
                            else process_frames = false;//done reading
                        }
                    }
                    else process_frames = false;

                } while (process_frames);
                // The entry gate is cleared before _is_busy, so a new batch may start while
                // _is_busy still reads 1.
                _is_busy2 = 0;
                Debug.WriteLine("cachingframeextractor DONE reading ahead");
                System.Threading.Interlocked.Exchange(ref _is_busy, 0);
            }
            else
            {
                Debug.WriteLine("cachingframeextractor BUSY");
            }
        }

        /// <summary>
        /// Extracts frame data, and initiates read ahead 
        /// </summary>
        private bool ExtractFrames(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, FramePlayer.PlayDirection direction, int framerate, string codec, int position, int width, int height, int frames, out byte[] data, out string console_output)
        {
            bool success = false;
            data = new byte[0];
            console_output = string.Empty;
            if (!EOF(video_filename, position))
            {
                success = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractFrames(ffmpeg_exe_path, video_filename, codec, ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(framerate, position), width, height, frames, out data, out console_output);                
            }
            if (success)
            {
                ExtractionParams ep = new ExtractionParams(request_id, camera_id, ffmpeg_exe_path, video_filename, vindex, direction, framerate, codec, position, width, height , this.MinimumFramesInCache);
                PositionData position_data = new PositionData(ep, data, console_output);
                AddToCache(position_data);
                //initiate read ahead
                ThreadPool.QueueUserWorkItem(new WaitCallback(_ReadAhead), ep);
            }
            return success;
        }

        private long _is_busy2 = 0;

        /// <summary>
        /// Settings for one extraction; read-ahead changes Position and VideoFilename as it moves
        /// through a file and on to the next.
        /// </summary>
        private class ExtractionParams
        {
            /// <summary>
            /// Client request id
            /// </summary>
            public string RequestID { get; set; }
            public int CameraID { get; set; }
            public string FFMPEGExePath { get; set; }
            public string VideoFilename { get; set; }
            public int FrameRate { get; set; }
            public string Codec { get; set; }
            public int Position { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
            public VideoFileFrameIndexTable VideoIndex { get; set; }
            public PlayDirection Direction { get; set; }
            public int ReadAhead { get; set; }

            public ExtractionParams(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable index, PlayDirection direction, int framerate, string codec, int position, int width, int height , int read_ahead)
            {
                this.FFMPEGExePath = ffmpeg_exe_path;
                this.VideoFilename = video_filename;
                this.FrameRate = framerate;
                this.Codec = codec;
                this.Position = position;
                this.Width = width;
                this.Height = height;
                this.VideoIndex = index;
                this.Direction = direction;
                this.RequestID = request_id;
                this.CameraID = camera_id;
                this.ReadAhead = read_ahead;
            }
        }

        /// <summary>
        /// One cached entry. TotalFramesFound stays -1 except in the end marker, and Position is
        /// copied when the entry is built.
        /// </summary>
        private class PositionData
        {
            public int Position { get; set; }
            public byte[] ImageData { get; set; }
            public string FFMPEGMessage { get; set; }
            public DateTime ReceiveTime { get; set; }
            public ExtractionParams EParams { get; set; }
            public int TotalFramesFound { get; set; }
            public double PlaybackDelay { get; set; }
            public PositionData(ExtractionParams extraction_params, byte[] image_data, string ffmpeg_message)
            {
                this.Position = extraction_params.Position;
                this.ImageData = image_data;
                this.FFMPEGMessage = ffmpeg_message;
                this.ReceiveTime = DateTime.Now;
                this.EParams = extraction_params;
                this.TotalFramesFound = -1;
                this.PlaybackDelay = 0;
            }
        }


    }
}
