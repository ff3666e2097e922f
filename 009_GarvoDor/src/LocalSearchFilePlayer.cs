/*
 * Plays back frames from one recorded video data file for local search. It loads the file's frame
 * index, positions a FramePlayer at the frame at or after a requested time, and turns each frame
 * the player reports into image bytes by running ffmpeg at that frame's time offset. Those images
 * go to subscribers through GotFrame, together with the camera, file and position. The index,
 * loaded by SetDataFileName or lazily by GetStartImage, is shared with the player and is also
 * where bookmarks and extended key/value data are read and written back. GetStartImage must
 * succeed before Play does anything, because it is what sets the current camera id. A
 * double-buffered frame cache with a background fill thread offers a second path that extracts
 * many frames in one ffmpeg run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;

namespace GarvoDor
{
    public class LocalSearchFilePlayer
    {
        /// <summary>
        /// Pairs two FrameBuffers: one is read from while the other is filled in the background,
        /// and they swap roles when a read misses. _read indexes the read buffer, and the write
        /// buffer is always the other one. _write_buffer_busy is true from a swap until the fill
        /// reports it is finished, so it means a fill is pending or running.
        /// </summary>
        class FrameBufferHandler
        {
            FrameBuffer[] _buffer = new FrameBuffer[2];
            int _read = 0;
            bool _write_buffer_busy = false;
            /// <summary>
            /// Position of the most recently pushed frame; the next fill starts one past it, so the
            /// first fill starts at position 1.
            /// </summary>
            int _last_position_added = 0;

            public FrameBufferHandler()
            {
                _buffer[0] = new FrameBuffer();
                _buffer[1] = new FrameBuffer();
            }

            /// <summary>
            /// Applies file, direction and size to both buffers. A buffer drops its frames only
            /// when the file or direction differs from what it holds, so calling this before every
            /// read keeps cached frames when nothing changed.
            /// </summary>
            public void SetupBuffers(string filename, FramePlayer.PlayDirection direction, int buffer_size)
            {
                // initialize both buffers
                _GetReadBuffer().SetupBuffer(filename, direction, buffer_size);
                _GetWriteBuffer().SetupBuffer(filename, direction, buffer_size);
            }

            public int GetBufferSize()
            {
                return(_GetWriteBuffer().BufferSize);
            }

            /// <summary>
            /// Returns an empty array on a miss rather than null. A miss discards the whole read
            /// buffer and, if no fill is pending, swaps roles: the previously filled buffer becomes
            /// readable and the emptied one is flagged for refilling. Example: the read buffer
            /// holds 10 to 19 and Pop(25) misses, so that buffer is cleared, the other buffer
            /// becomes the read buffer, and the cleared one waits for a fill.
            /// </summary>
            public byte[] Pop(int position)
            {
                byte[] frame = new byte[0];
                FrameBuffer FrameBuffer = _GetReadBuffer();

                if (FrameBuffer.Exists(position))
                {
                    frame = FrameBuffer.Pop(position);
                }
                else
                {
                    FrameBuffer.Clear();
                    // if write buffer not busy then we switch read and write buffers
                    if (!_write_buffer_busy)
                    {
                        _read = (_read == 0) ? 1 : 0;
                        _write_buffer_busy = true;
                    }
                }

                return(frame);
            }

            /// <summary>
            /// Writes to the write buffer only, replacing any frame already stored at that
            /// position, and records the position so the next fill continues after it.
            /// </summary>
            public void Push(byte[] frame, int position)
            {
                FrameBuffer write_buffer = _GetWriteBuffer();
                write_buffer.Add(frame, position);
                _last_position_added = position;
            }

            FrameBuffer _GetReadBuffer()
            {
                return (_buffer[_read]);
            }

            FrameBuffer _GetWriteBuffer()
            {
                int ix = (_read == 0) ? 1 : 0;
                return (_buffer[ix]);
            }

            public void SetWriteBufferFinished()
            {
                _write_buffer_busy = false;
            }

            /// <summary>
            /// Returns the busy flag, so true means a swap has requested a fill that
            /// FillFrameBuffer has not yet completed.
            /// </summary>
            public bool IsWriteBufferReady()
            {
                return (_write_buffer_busy);
            }

            public int GetNextFileReadPosition()
            {
                return (_last_position_added + 1);
            }
        }

        /// <summary>
        /// Holds decoded frames keyed by frame position for one file and play direction. The
        /// ConcurrentDictionary lets the fill thread add frames while the playback thread reads and
        /// removes them.
        /// </summary>
        class FrameBuffer
        {
            ConcurrentDictionary<int, byte[]> _frames = new ConcurrentDictionary<int, byte[]>();
            /// <summary>
            /// Frame count requested per fill; SetupBuffer overwrites this default of 120.
            /// </summary>
            int _buffer_size_max = 120;
            string _filename = string.Empty;
            int _last_position_popped = -1;
            FramePlayer.PlayDirection _direction = FramePlayer.PlayDirection.Stop;

            public int BufferSize
            {
                get { return (_buffer_size_max); }
                set { _buffer_size_max = value; }
            }

            public FramePlayer.PlayDirection Direction()
            {
                return(_direction);
            }

            /// <summary>
            /// Changing either the file or the direction empties the buffer, because positions
            /// cached under another file or direction do not belong to the new one.
            /// </summary>
            void SetFilename(string filename, FramePlayer.PlayDirection direction)
            {
                if(filename != _filename || direction != _direction)
                {
                    // flush frame buffer because the file has changed
                    _frames.Clear();
                }

                _filename = filename;
                _direction = direction;
            }

            public void SetupBuffer(string filename, FramePlayer.PlayDirection direction, int size)
            {
                BufferSize = size;
                SetFilename(filename, direction);
            }

            public int Count()
            {
                return(_frames.Count());
            }

            public void Add(byte[] frame, int position)
            {
                // just replace if needed
                _frames[position] = frame;
            }

            public void Clear()
            {
                _frames.Clear();
            }

            public bool Exists(int position)
            {
                return(_frames.ContainsKey(position));
            }

            public int GetNextFileReadPosition()
            {
                int ret_val = _last_position_popped + 1;
                if (_frames.Count > 0)
                {
                    if (_direction == FramePlayer.PlayDirection.Forward)
                    {
                        foreach (int key in _frames.Keys)
                        {
                            if (key > ret_val)
                            {
                                ret_val = key + 1;
                            }
                        }
                    }
                    if (_direction == FramePlayer.PlayDirection.Reverse)
                    {
                        ret_val = GetFirstPosition() - GetFrameCountToRead();
                    }
                }

                return (ret_val);
            }

            public int GetFirstPosition()
            {
                int first = 0;
                if (_frames.Count > 0)
                {
                    first = int.MaxValue;
                    foreach (int key in _frames.Keys)
                    {
                        if (key < first)
                        {
                            first = key;
                        }
                    }
                }

                return (first);
            }

            public int GetFrameCountToRead()
            {
                return (_buffer_size_max);
            }

            /// <summary>
            /// Removes and returns the frame at position, or returns an empty array if it is
            /// absent. With remove_notneeded it also discards every frame already passed in the
            /// play direction: at or below position going forward, at or above it in reverse. With
            /// Stop nothing else is removed. Example, going forward with keys 3, 4, 5 and 6: Pop(5)
            /// returns frame 5 and leaves only 6.
            /// </summary>
            public byte[] Pop(int position, bool remove_notneeded = true)
            {
                byte[] frame = new byte[0];
                if (Exists(position))
                {
                    frame = _frames[position];
                    byte[] removed_frame;
                    _frames.TryRemove(position, out removed_frame);
                    _last_position_popped = position;
                    // Takes a snapshot of the keys so entries can be removed while iterating over
                    // them.
                    List<int> keys = _frames.Keys.ToList();
                    if (remove_notneeded && _direction == FramePlayer.PlayDirection.Forward)
                    {
                        foreach (int key in keys)
                        {
                            if (key <= position)
                            {
                                // remove
                                _frames.TryRemove(key, out removed_frame);
                            }
                        }
                    }
                    if (remove_notneeded && _direction == FramePlayer.PlayDirection.Reverse)
                    {
                        foreach (int key in keys)
                        {
                            if (key >= position)
                            {
                                // remove
                                _frames.TryRemove(key, out removed_frame);
                            }
                        }
                    }
                }

                return (frame);
            }
        }
        
        /// <summary>
        /// Bookmark for one frame inside a data file. ToString writes it and FromString reads it
        /// back in this form: position, time as yyyyMMddHHmmssfff, then description, separated by
        /// _field_delimiter. FromString accepts exactly three fields, so a description containing
        /// the delimiter character is rejected on read.
        /// </summary>
        public class InFileBookmark : INotifyPropertyChanged
        {
            const string DATETIME_FORMAT = "yyyyMMddHHmmssfff";
            const string DISPLAY_DATETIME_FORMAT1 = "MMM dd yyyy, HH:mm:ss.fff";
            const string DISPLAY_ERROR_MESSAGE = "Error";

            string _Description = string.Empty;
            int _TotalCustomColumns = 4;
            /// <summary>
            /// A single control character, ASCII code 2, separates the serialized fields.
            /// </summary>
            string _field_delimiter = Encoding.ASCII.GetString(new byte[] {2});
            string _DisplayTime = string.Empty;
            int _SelectedValue = -1;

            public int CameraID { get; set; }
            public FramePlayer.FrameInformation FrameInformation { get; set; }
            public string Description
            {
                get { return _Description; }
                // Raises DisplayName rather than Description, since DisplayName is the property
                // that shows the description.
                set { _Description = value; NotifyPropertyChanged("DisplayName"); }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Without a description the tip invites editing; with one it shows the frame time; it
            /// shows Error only when no FrameInformation is set.
            /// </summary>
            public string ToolTipText
            {
                get
                {
                    string _text = DISPLAY_ERROR_MESSAGE;
                    if (FrameInformation != null)
                    {
                        if (string.IsNullOrEmpty(_Description))
                        {
                            _text = "Frame # " + FrameInformation.Position + ", Click edit to add a description.";
                        }
                        else
                        {
                            _text = FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1);
                        }
                    }

                    return (_text);
                }
            }

            public string DisplayTime
            {
                // Requires FrameInformation to be set; ToDisplayString reads it through this
                // getter.
                get { return (FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1)); }
                set { _DisplayTime = value; }
            }

            /// <summary>
            /// Shows the description if one is set, otherwise the formatted frame time; returns an
            /// empty string when there is no FrameInformation.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    if (FrameInformation != null)
                    {
                        string _text = string.Empty;
                        if (!string.IsNullOrEmpty(_Description))
                        {
                            _text = _Description;
                        }
                        else if (FrameInformation != null)
                        {
                            _text = FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1);
                        }
                        else
                        {
                            _text = DISPLAY_ERROR_MESSAGE;
                        }

                        return (_text);
                    }
                    return (string.Empty);
                }

                set { _Description = value; }
            }

            /// <summary>
            /// Exposes the bookmarked frame position, or -1 when no frame is attached.
            /// </summary>
            public int SelectedValue
            {
                get
                {
                    int position = -1;
                    if (FrameInformation != null)
                    {
                        position = FrameInformation.Position;
                    }

                    return (position);
                }

                set { _SelectedValue = value; }
            }

            public InFileBookmark()
            {

            }

            /// <summary>
            /// Returns an empty string when no frame is attached. Otherwise the output always has
            /// three fields, the last possibly empty, because a null description is first replaced
            /// by an empty one.
            /// </summary>
            public override string ToString()
            {
                string svalue = string.Empty;
                if (FrameInformation != null)
                {
                    if(string.IsNullOrEmpty(_Description))
                    {
                        _Description = string.Empty;
                    }
                    svalue = FrameInformation.Position.ToString() + _field_delimiter +
                        FrameInformation.Time.ToString(DATETIME_FORMAT) + _field_delimiter +
                        _Description;
                }

                return (svalue);
            }

            public string ToDisplayString()
            {
                return (DisplayTime + " - " + DisplayName);
            }

            /// <summary>
            /// Returns false for empty input, a field count other than three, a non-integer
            /// position or an empty time field. If the time field is present but does not parse,
            /// the method still succeeds: the description is taken and FrameInformation keeps its
            /// previous value, which is null on a new bookmark.
            /// </summary>
            public bool FromString(string data)
            {
                bool success = false;
                if (!string.IsNullOrEmpty(data))
                {
                    string[] flist = data.Split(new string[] { _field_delimiter }, StringSplitOptions.None);
                    if (flist.Length == _TotalCustomColumns - 1)
                    {
                        int position = 0;
                        if (int.TryParse(flist[0], out position) && !string.IsNullOrEmpty(flist[1]))
                        {
                            DateTime dtime;
                            if (_TryParseDateTime(flist[1], out dtime))
                            {
                                FrameInformation = new FramePlayer.FrameInformation(dtime, position);
                            }

                            _Description = flist[2];
                            success = true;
                        }
                    }
                }

                return (success);
            }

            /// <summary>
            /// Accepts only a 17-character string laid out as year (4 digits), then month, day,
            /// hour, minute and second (2 each), then milliseconds (3). Non-digit text or
            /// out-of-range parts throw inside the try and yield false with a default DateTime.
            /// </summary>
            bool _TryParseDateTime(string sdatetime, out DateTime datetime)
            {
                // 012345678901234567890123
                // 20150211151628898
                bool success = false;
                datetime = new DateTime();

                try
                {
                    if (sdatetime.Length == 17)
                    {
                        datetime = new DateTime(Convert.ToInt32(sdatetime.Substring(0, 4)),
                                                Convert.ToInt32(sdatetime.Substring(4, 2)),
                                                Convert.ToInt32(sdatetime.Substring(6, 2)),
                                                Convert.ToInt32(sdatetime.Substring(8, 2)),
                                                Convert.ToInt32(sdatetime.Substring(10, 2)),
                                                Convert.ToInt32(sdatetime.Substring(12, 2)),
                                                Convert.ToInt32(sdatetime.Substring(14, 3)));
                        success = true;
                    }
                }
                catch (Exception)
                {
                }

                return (success);
            }

            void NotifyPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }

        /// <summary>
        /// Stays -1 until GetStartImage finds a data file; Play does nothing while it is -1.
        /// </summary>
        int _current_camera_id = -1;
        /// <summary>
        /// Most recent image result, OK or NoData. It is null after Play starts moving until the
        /// next frame arrives, and LastImage turns that null into a NoData placeholder.
        /// </summary>
        SearchImage _last_image_data = null;
        string _ffmpeg_exe = string.Empty;      // location of ffmpeg
        FramePlayer _player = new FramePlayer();
        string _datafilename = string.Empty;
        /// <summary>
        /// Frame index of the current data file. It is handed to _player once a start image is
        /// loaded, and the bookmark and extended-data methods write it back to the file.
        /// </summary>
        VideoFileFrameIndexTable _vindex;
        FrameBufferHandler _buffer_handler = new FrameBufferHandler();
        object _sync_last_res = new object();
        object _sync = new object();
        /// <summary>
        /// Holds 0 or 1 and is taken with Interlocked.CompareExchange, so only one buffer fill
        /// thread runs at a time.
        /// </summary>
        int _is_busy;

        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        public event EventHandler<SearchFrameInformationArgs> GotFrame;

        /// <summary>
        /// Extracts the bundled ffmpeg and keeps its path for every frame extraction. The player
        /// starts at speed 0, and its GotFrame event drives image extraction in _player_GotFrame.
        /// </summary>
        public LocalSearchFilePlayer()
        {
            FFMPEGResource ffmpeg_res = new FFMPEGResource();
            ffmpeg_res.ExtractFFMPEG(out _ffmpeg_exe);

            _player.ServingToRemote = false;
            _player.SetPlaySpeed(0);
            _player.GotFrame += _player_GotFrame;
            _player.AttemptToReadPast += _player_AttemptToReadPast;
        }

        
        /// <summary>
        /// Replaces the current file and reloads its index at once. Whatever the indexer returns
        /// becomes _vindex; if a failed load leaves it null, _GetDatafile tries the load again.
        /// </summary>
        public void SetDataFileName(string filename)
        {
            _datafilename = filename;
            _vindex = null;
            _LoadIndex(_datafilename, out _vindex);
        }

        public string GetDataFileName()
        {
            return (_datafilename);
        }

        /// <summary>
        /// Sets Cancel on every AttemptToReadPast notification, so the player is refused in all
        /// cases.
        /// </summary>
        void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            e.Cancel = true;
        }

        bool _LoadIndex(string datafile_name, out VideoFileFrameIndexTable vindex)
        {
            vindex = null;

            // load index file
            return (GetIndexFromFile(datafile_name, out vindex));
        }

        /// <summary>
        /// Maps a frame position to a time offset and extracts that single frame with ffmpeg. The
        /// per-frame duration is 1/framerate rounded to one decimal place: at 10 fps that is 0.1 s,
        /// so position 25 becomes 2.5 s. A framerate of zero throws DivideByZeroException.
        /// </summary>
        bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position,
            out byte[] image_data)
        {
            image_data = new byte[0];

            // one second/framerate = time between frames 

            decimal frames_per_second = (decimal)framerate;
            decimal one_frame_seconds_duration = 1 / frames_per_second;

            one_frame_seconds_duration = Math.Round(one_frame_seconds_duration, 1);

            // convert the position to time, note video capture rate is always 10 frames per second currently
            decimal video_time_offset = position * one_frame_seconds_duration;

            string text_output = string.Empty;
            return FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, 
                video_time_offset, 0, 0, out image_data, out text_output);
        }

        /// <summary>
        /// Buffered path: serves the frame from the read buffer when present, starts a background
        /// fill whenever one is pending, and falls back to a single-frame ffmpeg extraction on a
        /// miss. The buffers are set up for 320 frames per fill on every call, which flushes them
        /// only when the file or direction changes.
        /// </summary>
        bool GetFrame_buffertest(string ffmpeg_exe, string video_file, string codec, int framerate, int position, 
            FramePlayer.PlayDirection direction,
            out byte[] image_data)
        {
            bool success = false;

            _buffer_handler.SetupBuffers(video_file, direction, 320);
            image_data = _buffer_handler.Pop(position);
            success = (image_data.Length > 0);
            if (_buffer_handler.IsWriteBufferReady())
            {
                new Thread(() =>
                {
                    // Threads that lose this race exit without filling; the flag is cleared after
                    // the fill so the next pending swap can start one.
                    if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
                    {
                        FillFrameBuffer(_buffer_handler, ffmpeg_exe, video_file, codec, framerate, position);
                        _is_busy = 0;
                    }
                }).Start();
            }

            if (success)
            {
                Thread.Sleep(10);
            }

            if (!success)
            {
                // one second/framerate = time between frames 
                decimal frames_per_second = (decimal)framerate;
                decimal one_frame_seconds_duration = 1 / frames_per_second;

                one_frame_seconds_duration = Math.Round(one_frame_seconds_duration, 1);

                // convert the position to time, note video capture rate is always 10 frames per second currently
                decimal video_time_offset = position * one_frame_seconds_duration;

                string text_output = string.Empty;
                success = FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec,
                    video_time_offset, 0, 0, out image_data, out text_output);
            }

            return (success);
        }

        /// <summary>
        /// Fills the write buffer with one ffmpeg run of GetBufferSize frames, starting one past
        /// the last pushed position, and numbers the parsed frames consecutively from there. The
        /// busy flag is cleared whether or not extraction succeeded. Example: with 319 as the last
        /// position pushed and 10 fps, the fill starts at position 320, which is 32.0 s.
        /// </summary>
        bool FillFrameBuffer(FrameBufferHandler buffer_handler, string ffmpeg_exe, string video_file, 
            string codec, int framerate, int start_position)
        {
            bool success = false;
            if (buffer_handler.IsWriteBufferReady())
            {
                byte[] image_data = new byte[0];

                // one second/framerate = time between frames 

                decimal frames_per_second = (decimal)framerate;
                decimal one_frame_seconds_duration = 1 / frames_per_second;

                one_frame_seconds_duration = Math.Round(one_frame_seconds_duration, 1);

                // convert the position to time, note video capture rate is always 10 frames per second currently
                // position is always at the start of the next read
                int position = buffer_handler.GetNextFileReadPosition();
                decimal video_time_offset = position * one_frame_seconds_duration;

                string text_output = string.Empty;
                Stopwatch sw = new Stopwatch();
                sw.Start();
                success = FrameExtractor.ExtractFrames(ffmpeg_exe, video_file, codec,
                    video_time_offset, 0, 0, buffer_handler.GetBufferSize(), out image_data, out text_output);

                if (success)
                {
                    List<byte[]> frames = FrameExtractor.ParseFrames(image_data);
                    for (int ix = 0; ix < frames.Count; ++ix)
                    {
                        buffer_handler.Push(frames[ix], position + ix);
                    }
                }

                sw.Stop();

                buffer_handler.SetWriteBufferFinished();
            }

            return (success);
        }


        bool GetFrame_orig(string ffmpeg_exe, string video_file, string codec, int framerate, int position,
            out byte[] image_data)
        {
            image_data = new byte[0];

            // one second/framerate = time between frames 

            decimal frames_per_second = (decimal)framerate;
            decimal one_frame_seconds_duration = 1 / frames_per_second;

            one_frame_seconds_duration = Math.Round(one_frame_seconds_duration, 1);

            // convert the position to time, note video capture rate is always 10 frames per second currently
            decimal video_time_offset = position * one_frame_seconds_duration;

            string text_output = string.Empty;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool success = FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec,
                video_time_offset, 0, 0, out image_data, out text_output);
            sw.Stop();

            return (success);
        }

        bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;
            VideoFileIndexer fi = new VideoFileIndexer();
            return (fi.ExtractIndex(filename, out index));
        }

        /// <summary>
        /// Runs for each frame the player reports. It reads the codec from the index's extended
        /// data (empty if absent), extracts the image with a fixed 10 fps timing and raises
        /// GotFrame. On success the event carries the image, time, camera, file and position; on
        /// failure it carries a bare NoData image without those details.
        /// </summary>
        void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            byte[] image_data = new byte[0];

            VideoFileFrameIndexTable vindex = ((FramePlayer)sender).FrameIndextable;
            string codec = string.Empty;
            if (vindex.ExtendedData.ContainsKey("codec"))
            {
                codec = vindex.ExtendedData["codec"];
            }

            bool success = GetFrame(_ffmpeg_exe, _player.FrameIndextableSourceFile, codec, 10, e.Frame.Position,
                out image_data);

            SearchImage searchImage = new SearchImage();
            if (success)
            {
                searchImage.State = ImageState.OK;
                searchImage.Data = image_data;
                searchImage.Time = e.Frame.Time;
                _last_image_data = searchImage;
                SearchFrameInformationArgs args = new SearchFrameInformationArgs(searchImage);
                args.CameraNumber = _current_camera_id;
                args.DataFilename = _player.FrameIndextableSourceFile;
                args.CurrentFramePosition = e.Frame.Position;

                // GotFrame is raised only when a handler is attached.
                if (GotFrame != null) GotFrame(this, args);
            }
            else
            {
                searchImage.State = ImageState.NoData;
                _last_image_data = searchImage;
                if (GotFrame != null) GotFrame(this, new SearchFrameInformationArgs(searchImage));
            }

            _last_image_data = searchImage;
        }

        public bool IsPlaying()
        {
            return(_player.IsPlaying());
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        /// <summary>
        /// Ignored until GetStartImage has set a camera. Any direction other than Stop clears the
        /// last image, so LastImage reports NoData until a new frame arrives.
        /// </summary>
        public void Play(FramePlayer.PlayDirection direction)
        {
            if (_current_camera_id != -1)
            {
                if (direction != FramePlayer.PlayDirection.Stop)
                {
                    _last_image_data = null;
                }
                _player.Play(_current_camera_id, direction);
            }
        }

        /// <summary>
        /// Unlike Play, sends Stop even before a camera has been set.
        /// </summary>
        public void Stop()
        {
            _player.Play(_current_camera_id, FramePlayer.PlayDirection.Stop);
        }

        /// <summary>
        /// Never returns null: when no result exists yet it returns a new NoData image.
        /// </summary>
        public SearchImage LastImage()
        {
            SearchImage image_info = _last_image_data;
            if (image_info == null)
            {
                image_info = new SearchImage();
                image_info.State = ImageState.NoData;
            }
            return (image_info);
        }

        /// <summary>
        /// Under _sync, loads the current data file and positions the player at the frame at or
        /// after selected_date. On success only the camera id is recorded here and no image is
        /// produced. On failure a NoData image is stored and raised through GotFrame.
        /// </summary>
        public void GetStartImage(int camera_id, DateTime selected_date)
        {
            SearchImage image_info = new SearchImage();

            lock (_sync)
            {
                if (_GetDatafile(_datafilename, camera_id, selected_date))
                {
                    _current_camera_id = camera_id;
                }
                else
                {
                    image_info.State = ImageState.NoData;
                    _last_image_data = image_info;
                    if (GotFrame != null) GotFrame(this, new SearchFrameInformationArgs(image_info));
                }
            }
        }

        /// <summary>
        /// Loads the index lazily if none is held, then looks up the first position at or after
        /// time and falls back to 0 if the lookup fails. It hands the file and index to the player
        /// and requests that frame. Returns false only when no index could be loaded.
        /// </summary>
        bool _GetDatafile(string datafile_name, int camera_id, DateTime time)
        {
            bool success = false;

            VideoFileFrameIndexTable vindex = null;
            if (_vindex == null)
            {
                if(_LoadIndex(datafile_name, out vindex))
                {
                    _vindex = vindex;
                }
            }

            if (_vindex != null)
            {
                success = true;
                // find the requested time within the data file (the first pts after 
                // or equal to our requested time)
                int position = 0;
                if (!_vindex.GetEqualOrGreaterThanPosition(time, out position))
                {
                    // if we didnt' find an equal or greater position then just use the first
                    position = 0;
                }

                // setup our frame extractor
                _player.FrameIndextableSourceFile = datafile_name;
                _player.FrameIndextable = _vindex;

                // read first frame in file
                _player.GetFrame(position);
            }

            return (success);
        }

        /// <summary>
        /// Returns null when no index is loaded. The bookmark gets the player's current frame
        /// information but no camera id or description.
        /// </summary>
        public InFileBookmark GetBookmarkForCurrentPosition()
        {
            InFileBookmark bookmark = null;
            if (_vindex != null)
            {
                int position = _player.GetCurrentPosition();
                var finfo = _player.GetFrameInformation(position);
                bookmark = new InFileBookmark();
                bookmark.FrameInformation = finfo;
            }

            return (bookmark);
        }

        /// <summary>
        /// Skips empty strings and any string FromString rejects, so malformed stored bookmarks are
        /// left out of the list.
        /// </summary>
        public List<InFileBookmark> GetBookmarks()
        {
            List<InFileBookmark> all_bookmarks = new List<InFileBookmark>();
            if (_vindex != null)
            {
                string [] bookmarks = _vindex.GetBookmarks();
                for (int ix = 0; ix < bookmarks.Length; ++ix)
                {
                    if (!string.IsNullOrEmpty(bookmarks[ix]))
                    {
                        InFileBookmark bm = new InFileBookmark();
                        if (bm.FromString(bookmarks[ix]))
                        {
                            all_bookmarks.Add(bm);
                        }
                    }
                }
            }

            return (all_bookmarks);
        }

        /// <summary>
        /// Adds the bookmarks to the in-memory index, then rewrites the index for the data file; a
        /// null list still causes the rewrite. Returns false without writing when no index is
        /// loaded.
        /// </summary>
        public bool SaveBookmarks(List<InFileBookmark> bookmarks)
        {
            if (_vindex != null)
            {
                if (bookmarks != null)
                {
                    _vindex.AddBookmarks(bookmarks);
                }

                return (new VideoFileIndexer().UpdateIndex(_datafilename, _vindex));
            }

            return (false);
        }

        /// <summary>
        /// Sets or overwrites one extended-data entry and writes the index back. A blank key or a
        /// missing index returns false without writing.
        /// </summary>
        public bool UpdateExtendedData(string key, string data)
        {
            if (_vindex != null && !string.IsNullOrWhiteSpace(key))
            {
                _vindex.ExtendedData[key] = data;
                return (new VideoFileIndexer().UpdateIndex(_datafilename, _vindex));
            }

            return (false);
        }
    }
}
