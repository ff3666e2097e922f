// Stand-in for the NVR server's search over its video database (the datapath setting): the calendar from the day
// tables, playback sessions stepping through the recorded frames (the library's datafile lens, frame player and
// ffmpeg frame extractor, as 009's LocalDatabaseFolderPlayer does; FrameEncoder for the *Encode variants), and area
// search, which compares consecutive recorded frames inside the chosen grid cells with the library's motion sensor.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using ValriRen.NVR.VideoDatabase.FrameExtraction;
using FFMPEGFrames = ValriRen.NVR.FFMPEG.FrameExtractor;
using FrameEncoder = ValriRen.NVR.FFMPEG.FrameEncoder;
using PlayDirection = ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection;

namespace NVRServer
{
    public class SearchHandlers
    {
        #region Nested Types
        /// <summary>
        /// One playback, kept per connection id.
        /// </summary>
        private class Playback
        {
            public int ID;
            public int CameraID;
            public DatafileLens Lens;
            public FramePlayer Player = new FramePlayer { ServingToRemote = true };
            public SearchImage Image;
            public AutoResetEvent Shown = new AutoResetEvent(false);
            public Size ViewSize = Size.Empty;
            public string NativeResolution = string.Empty;
            public FrameEncoder Encoder = new FrameEncoder();
        }

        /// <summary>
        /// One area search, kept per session id: its sensor, the frame it shows and the motion hits not yet sent.
        /// </summary>
        private class AreaSearch
        {
            public MotionSensingCompartment.MotionSensor Sensor = new MotionSensingCompartment.MotionSensor(new Size(32, 32));
            public DatafileLens Lens;
            public byte[] Image = new byte[0];
            public DateTime Time;
            public int PacketID;
            public List<DateTime> Hits = new List<DateTime>();
            public bool Stop;
        }
        #endregion

        #region Private Fields
        private const int FRAME_TIMEOUT_MS = 60000;
        private const int INDEX_FPS = 10;
        private NVRServerHost _host;
        private IFrameExtractor _extractor = new FrameExtractor();
        private string _ffmpeg;
        private Dictionary<int, Playback> _playbacks = new Dictionary<int, Playback>();
        private Dictionary<string, AreaSearch> _area_searches = new Dictionary<string, AreaSearch>();
        private int _last_connection_id = 0;
        private object _sync = new object();
        #endregion

        #region Constructor
        public SearchHandlers(NVRServerHost host)
        {
            _host = host;
            new ValriRen.NVR.FFMPEG.FFMPEGResource().ExtractFFMPEG(out _ffmpeg);
            DataRequest r = host.Request;
            r.GetDatesEvent += username => host.Database.GetDates();
            r.GetDaysEvent += (username, date) => host.VideoDatabase.DayTableCollection.GetDays(date.Year, date.Month);
            r.GetHoursEvent += _GetHours;
            r.GetMinutesEvent += (username, camera_id, date) => _DayTable(date)?.GetMinutes(camera_id, date.Hour) ?? new bool[60];
            r.GetAllCameraIDsFromDatabaseEvent += username => host.VideoDatabase.GetAllCameraIDs();
            r.GetSearchDevicesEvent += _GetSearchDevices;
            r.IsRecordingEvent += _IsRecording;

            r.GetStartImageEvent += _GetStartImage;
            r.PlaySingleForwardEvent += (connection_id, speed) => _Step(connection_id, speed, PlayDirection.SingleForward);
            r.PlaySingleReverseEvent += (connection_id, speed) => _Step(connection_id, speed, PlayDirection.SingleReverse);
            r.GetStartImageEncodeEvent += (connection_id, camera_id, date, last_packetid) => _Encode(_GetStartImage(connection_id, camera_id, date), last_packetid);
            r.PlaySingleForwardEncodeEvent += (connection_id, speed, last_packetid) => _Encode(_Step(connection_id, speed, PlayDirection.SingleForward), last_packetid);
            r.PlaySingleReverseEncodeEvent += (connection_id, speed, last_packetid) => _Encode(_Step(connection_id, speed, PlayDirection.SingleReverse), last_packetid);
            r.GetLastSearchImageResolutionEvent += connection_id => _Existing(connection_id).NativeResolution;
            r.SetRemoteViewingResolutionEvent += (connection_id, resolution) => _SetViewingResolution(_Existing(connection_id), resolution);

            r.AreaSearchSetStartImageEvent += (session_id, camera_id, start) => _ForEachRecordedFrame(_Area(session_id).Lens, camera_id, start, 1, 1, (time, jpeg) => { _ShowArea(_Area(session_id), time, jpeg); return false; });
            r.AreaSearchStartEvent += _AreaSearchStart;
            r.AreaSearchStopEvent += session_id => { lock (_Area(session_id)) _Area(session_id).Stop = true; };
            r.AreaSearchUpdateMotionTriggerPointsEvent += (session_id, points, amount) => _Area(session_id).Sensor.UpdateMotionTriggerPoints(points, amount);
            r.AreaSearchGetImageEvent += _AreaSearchGetImage;
        }
        #endregion

        #region Calendar
        private DayTable _DayTable(DateTime date)
        {
            List<long> ids = _host.VideoDatabase.DayTableCollection.GetDayTableID(date.Date);
            DayTable table;
            return ids.Count > 0 && _host.VideoDatabase.LoadDayTable(ids[0], out table) ? table : null;
        }

        private Dictionary<int, bool[]> _GetHours(string username, int camera_id, DateTime date)
        {
            DayTable table = _DayTable(date);
            if (table == null)
                return new Dictionary<int, bool[]>();
            return camera_id > -1 ? new Dictionary<int, bool[]> { { camera_id, table.GetHours(camera_id) } } : table.GetHours();
        }

        /// <summary>
        /// Whether the day tables hold data in any minute of the last offset_hours.
        /// </summary>
        private bool _IsRecording(double offset_hours)
        {
            DateTime now = DateTime.Now;
            Dictionary<DateTime, DayTable> tables = new Dictionary<DateTime, DayTable>();
            for (DateTime time = now; time >= now.AddHours(-offset_hours); time = time.AddMinutes(-1))
            {
                if (!tables.ContainsKey(time.Date))
                    tables[time.Date] = _DayTable(time);
                if (tables[time.Date] != null && tables[time.Date].MinuteHasData(time.Hour, time.Minute))
                    return true;
            }
            return false;
        }

        private List<SearchDeviceInformation> _GetSearchDevices(string username)
        {
            UserInformation user = _host.Server.GetUser(username);
            ValriRen.NVR.Constants.VideoCapture.DeviceProperties properties = _host.Constants.VIDEOCAPTURE.DEVICE.PROPERTIES;
            return _host.Cameras.GetDevices().Where(d => user == null || user.GetCameraAccess(_host.Cameras.CameraNumber(d))).Select(d => new SearchDeviceInformation
            {
                ID = d.ID,
                CameraNumber = _host.Cameras.CameraNumber(d),
                CameraName = _host.Cameras.CameraName(d),
                Active = d.Properties.Get(properties.ACTIVE, false),
                Hidden = d.Properties.Get(properties.HIDE_DISPLAY, false)
            }).ToList();
        }
        #endregion

        #region Playback
        /// <summary>
        /// The session of the connection id; a new one (with a new id) for -1 or an id this server does not know.
        /// </summary>
        private Playback _Session(int connection_id)
        {
            lock (_sync)
            {
                if (_playbacks.ContainsKey(connection_id))
                    return _playbacks[connection_id];
                Playback playback = new Playback { ID = ++_last_connection_id, Lens = new DatafileLens(_host.IOGroup) };
                playback.Player.GotFrame += (sender, e) => _GotFrame(playback, e);
                playback.Player.AttemptToReadPast += (sender, e) => _ReadPast(playback, e);
                return _playbacks[playback.ID] = playback;
            }
        }

        private Playback _Existing(int connection_id)
        {
            lock (_sync)
            {
                if (!_playbacks.ContainsKey(connection_id))
                    throw new ArgumentException("No search session " + connection_id);
                return _playbacks[connection_id];
            }
        }

        private SearchImage _GetStartImage(int connection_id, int camera_id, DateTime selected_date)
        {
            Playback playback = _Session(connection_id);
            long data_id;
            string datafile;
            DatafileInfo info;
            VideoFileFrameIndexTable index;
            int position;
            if (!playback.Lens.GetDatafile("search", camera_id, selected_date, out data_id, out datafile, out info, out index, out position))
                return new SearchImage { State = ImageState.NOIMAGE, Time = selected_date, ConnectionID = playback.ID };
            playback.CameraID = camera_id;
            _Load(playback, datafile, info, index);
            return _Show(playback, () => playback.Player.GetFrame(position));
        }

        private SearchImage _Step(int connection_id, int speed, PlayDirection direction)
        {
            Playback playback = _Existing(connection_id);
            if (playback.Player.FrameIndextable == null)
                return new SearchImage { State = ImageState.NOIMAGE, ConnectionID = playback.ID };
            playback.Player.SetPlaySpeed(speed);
            return _Show(playback, () => playback.Player.Play(playback.CameraID, direction));
        }

        private void _Load(Playback playback, string datafile, DatafileInfo info, VideoFileFrameIndexTable index)
        {
            string resolution;
            playback.Player.FrameIndextableSourceFile = datafile;
            playback.Player.DatafileInformation = info;
            playback.Player.FrameIndextable = index;
            playback.NativeResolution = index.ExtendedData.TryGetValue(_host.Constants.PLAYER.EXTENDEDDATAKEYS.RESOLUTION, out resolution) ? resolution : info.FrameSize;
        }

        /// <summary>
        /// Starts the player and waits for the image its events leave.
        /// </summary>
        private SearchImage _Show(Playback playback, Action start)
        {
            playback.Shown.Reset();
            start();
            SearchImage image = playback.Shown.WaitOne(FRAME_TIMEOUT_MS) ? playback.Image : new SearchImage { State = ImageState.ImageRequestTimeout };
            image.ConnectionID = playback.ID;
            return image;
        }

        private void _GotFrame(Playback playback, FramePlayer.FrameInformationEventArgs e)
        {
            byte[] data;
            string message;
            bool extracted = _extractor.GetFrame("search" + playback.ID, playback.CameraID, _ffmpeg, playback.Player.FrameIndextableSourceFile, playback.Player.FrameIndextable, e.Direction, INDEX_FPS,
                                                 _Codec(playback.Player.FrameIndextable), e.Frame.Position, playback.ViewSize.Width, playback.ViewSize.Height, out data, out message);
            if (!extracted)
                _host.Record("Search", "No frame " + e.Frame.Position + " from " + playback.Player.FrameIndextableSourceFile + ": " + message);
            playback.Image = new SearchImage { State = extracted ? ImageState.VALID : ImageState.NOIMAGE, Data = extracted ? data : new byte[0], Time = e.Frame.Time };
            playback.Shown.Set();
        }

        /// <summary>
        /// Past the end of a datafile: the next (or previous) datafile's first (or last) frame; past the end of the
        /// recording, AttemptToReadPastEndOfSearch, staying at the frame shown last.
        /// </summary>
        private void _ReadPast(Playback playback, FramePlayer.FrameInformationEventArgs e)
        {
            VideoFileFrameIndexTable index;
            long data_id;
            string datafile;
            DatafileInfo info;
            bool past_end;
            e.Cancel = true;
            if (playback.Lens.GetNextDatafile("search", playback.CameraID, e.Frame.Time, e.Direction, out index, out data_id, out datafile, out info, out past_end))
            {
                _Load(playback, datafile, info, index);
                playback.Player.GetFrame(e.Direction == PlayDirection.SingleReverse ? index.TimeIndex.Count - 1 : 0);
            }
            else
            {
                playback.Player.SetCurrentPosition(e.Direction == PlayDirection.SingleReverse ? 0 : playback.Player.FrameIndextable.TimeIndex.Count - 1);
                playback.Image = new SearchImage { State = ImageState.AttemptToReadPastEndOfSearch, Time = e.Frame.Time };
                playback.Shown.Set();
            }
        }

        private void _SetViewingResolution(Playback playback, string resolution)
        {
            Size size;
            playback.ViewSize = General.TryParseResolution(resolution, out size) ? size : Size.Empty;
        }

        /// <summary>
        /// The image as the next MPEG-4 video object plane of the session's encoder (GOP header for packet -2, last I
        /// frame for -1).
        /// </summary>
        private SearchImage _Encode(SearchImage image, int last_packetid)
        {
            if (image.State == ImageState.VALID && image.Data.Length > 0)
            {
                Size size;
                using (MemoryStream ms = new MemoryStream(image.Data))
                using (Image decoded = Image.FromStream(ms))
                    size = decoded.Size;
                image.PacketID = last_packetid;
                _Existing(image.ConnectionID).Encoder.Encode(image, size);
            }
            return image;
        }

        private string _Codec(VideoFileFrameIndexTable index)
        {
            string codec;
            return index.ExtendedData.TryGetValue(_host.Constants.PLAYER.EXTENDEDDATAKEYS.CODEC, out codec) ? codec : string.Empty;
        }
        #endregion

        #region Area Search
        private AreaSearch _Area(string session_id)
        {
            lock (_sync)
            {
                if (!_area_searches.ContainsKey(session_id))
                    _area_searches[session_id] = new AreaSearch { Lens = new DatafileLens(_host.IOGroup) };
                return _area_searches[session_id];
            }
        }

        /// <summary>
        /// Hands every step-th recorded frame of the camera from start on, across its datafiles, to frame until it
        /// answers false; at most limit frames a datafile are extracted.
        /// </summary>
        private void _ForEachRecordedFrame(DatafileLens lens, int camera_id, DateTime start, int step, int limit, Func<DateTime, byte[], bool> frame)
        {
            long data_id;
            string datafile;
            DatafileInfo info;
            VideoFileFrameIndexTable index;
            int position;
            bool past_end;
            int count = 0;
            bool found = lens.GetDatafile("area", camera_id, start, out data_id, out datafile, out info, out index, out position);
            while (found)
            {
                byte[] data;
                string message;
                int frames = Math.Min(index.TimeIndex.Count - position, limit);
                if (frames > 0 && FFMPEGFrames.ExtractFrames(_ffmpeg, datafile, _Codec(index), FFMPEGFrames.ConvertPositionToSeconds(INDEX_FPS, position), 0, 0, frames, out data, out message))
                {
                    List<byte[]> images = FFMPEGFrames.ParseFrames(data);
                    for (int i = 0; i < images.Count && position + i < index.TimeIndex.Count; i++)
                        if (count++ % step == 0 && !frame(index.TimeIndex[position + i], images[i]))
                            return;
                }
                found = index.TimeIndex.Count > 0 && lens.GetNextDatafile("area", camera_id, index.TimeIndex.Last(), PlayDirection.Forward, out index, out data_id, out datafile, out info, out past_end);
                position = 0;
            }
        }

        private void _ShowArea(AreaSearch area, DateTime time, byte[] jpeg)
        {
            lock (area)
            {
                area.Image = jpeg;
                area.Time = time;
                area.PacketID++;
            }
        }

        /// <summary>
        /// Steps through the recorded frames from start over the duration (skipping skip_frames after each) on a
        /// thread of its own, recording a hit where the sensor sees motion, at most one in each delay interval.
        /// </summary>
        private void _AreaSearchStart(string session_id, int camera_id, DateTime start, TimeSpan duration, int skip_frames, int motion_delay_interval_seconds)
        {
            AreaSearch area = _Area(session_id);
            lock (area)
            {
                area.Stop = false;
                area.Hits.Clear();
            }
            area.Sensor.MotionDetector.Reset();
            DateTime last_hit = DateTime.MinValue;
            _host.Record("AreaSearchStart", "Session " + session_id + ", camera " + camera_id + " from " + start + " for " + duration);
            new Thread(() =>
            {
                _ForEachRecordedFrame(area.Lens, camera_id, start, skip_frames + 1, int.MaxValue, (time, jpeg) =>
                {
                    lock (area)
                        if (area.Stop || time > start + duration)
                            return false;
                    bool motion = _Motion(area.Sensor, jpeg);
                    lock (area)
                    {
                        if (motion && (time - last_hit).TotalSeconds >= motion_delay_interval_seconds)
                        {
                            area.Hits.Add(time);
                            last_hit = time;
                        }
                    }
                    _ShowArea(area, time, jpeg);
                    return true;
                });
                _host.Record("AreaSearchStart", "Session " + session_id + " ended");
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// What MotionSensingCompartment decides for a frame: motion in a trigger cell, or anywhere when none is set.
        /// </summary>
        private static bool _Motion(MotionSensingCompartment.MotionSensor sensor, byte[] jpeg)
        {
            Size size;
            using (MemoryStream ms = new MemoryStream(General.ResizeImage(jpeg, new Size(320, int.MaxValue), true, out size, false)))
            using (Bitmap bitmap = new Bitmap(ms))
            {
                sensor.MotionDetector.ProcessFrame(bitmap);
                return sensor.IsMotionTriggerPointsSet() ? sensor.GridContainsTriggerPoints(sensor.MotionArea.MotionGrid) : sensor.GridHasMotion(sensor.MotionArea.MotionGrid);
            }
        }

        /// <summary>
        /// The frame the search shows, when it changed or hits wait: MetaData "current time;hit time;...".
        /// </summary>
        private FrameData _AreaSearchGetImage(string session_id, int last_image_requestid, int last_motiontime_requestid, int resolution)
        {
            AreaSearch area = _Area(session_id);
            lock (area)
            {
                if (area.Image.Length == 0 || (area.PacketID == last_image_requestid && area.Hits.Count == 0))
                    return new FrameData();
                FrameData frame = CameraHandlers.Frame(area.Image, resolution, area.PacketID);
                frame.MetaData = string.Join(";", new[] { area.Time }.Concat(area.Hits).Select(t => t.ToString("o")));
                area.Hits.Clear();
                return frame;
            }
        }
        #endregion
    }
}
