using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.FFMPEG;
using ValriRen.Utilities.XML.Binary;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoDatabase.FrameExtraction;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace GarvoDor
{
    public class LocalDatabaseFolderPlayer
    {
        private string              _folder                 = string.Empty;
        private int                 _current_camera_id      = -1;
        private string              _ffmpeg_exe             = string.Empty;
        private SearchImage  _last_image_data;
        FramePlayer                 _player                 = new FramePlayer();
        private string              _last_datafile          = string.Empty;

        IDatafileLens               _datafilelens;
        IFrameExtractor             _frame_extractor;
        private BasicPropertyBag    _extended_data          = new BasicPropertyBag();

        public Dictionary<int, string> CameraNames { get; set; }
        
        public BasicPropertyBag ExtendedData 
        { 
            get 
            { 
                var d = new BasicPropertyBag(_extended_data);
                d.Remove(new Constants().PLAYER.EXTENDEDDATAKEYS.CAMERANAMES);
                if (!String.IsNullOrEmpty(_last_datafile))
                {
                    d.Set("datafile", _last_datafile);
                }
                return d;
            } 
        }

        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }

        IDaytableFilemanager        _filemanager;
        DayTableCollection          _dtc;

        public LocalDatabaseFolderPlayer(string folder)
        {
            _folder = folder;
            CameraNames = new Dictionary<int, string>();

            FFMPEGResource f = new FFMPEGResource();
            f.ExtractFFMPEG(out _ffmpeg_exe);

            _datafilelens = new DatabaseFolderDatafileLens(folder);
            _frame_extractor = new ValriRen.NVR.VideoDatabase.FrameExtraction.FrameExtractor();

            _player.ServingToRemote = false;
            _player.SetPlaySpeed(0);
            _player.GotFrame += _player_GotFrame;
            _player.AttemptToReadPast += _player_AttemptToReadPast;

            _filemanager = new DayTableFileManager(folder);

            var system_table = SystemTableCache.GetSystemTableReaderWriter().Read(folder);
            string disk_serial = "N/A";
            if (system_table != null)
            {
                disk_serial = system_table.DatabaseID;
            }

            _extended_data = _LoadExtendedData(folder);
            _extended_data.Set("Folder", folder);

            CameraNames = _extended_data.Get(new Constants().PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>());

            if (!_extended_data.Exists("serial number"))
            {
                _extended_data.Set("Serial Number", disk_serial);
            }
        }

        public event EventHandler<SearchFrameInformationArgs> GotFrame;
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;


        public LocalSearchFilePlayer.InFileBookmark GetBookmarkForCurrentPosition()
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = null;
            if (_player.FrameIndextable != null)
            {
                int position                            = _player.GetCurrentPosition();
                FramePlayer.FrameInformation fi         = _player.GetFrameInformation(position);
              
                bookmark                                = new LocalSearchFilePlayer.InFileBookmark();
                bookmark.FrameInformation               = fi;
                bookmark.CameraID                       = _current_camera_id;
            }

            return bookmark;
        }

        private BasicPropertyBag _LoadExtendedData(string folder)
        {
            var ed = (BasicPropertyBag)new Serialize().FromDisk(Path.Combine(folder, new Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX));

            if (ed == null)
            {
                ed = new BasicPropertyBag();
            }
            return ed;
        }

        private void _SaveExtendedData(string folder, BasicPropertyBag extended_data)
        {
            new Serialize().ToDisk(Path.Combine(folder, new Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX), extended_data, true);
        }

        public void UpdateExtendedData(string key, string data)
        {
            _extended_data.Set(key, data);
            _SaveExtendedData(_folder, _extended_data);
        }

        public DayTableCollection GetDayTableCollection()
        {
            if (_dtc == null)
            {
                if (!_filemanager.LoadDayTableCollection(out _dtc))
                {
                    _dtc = new DayTableCollection();
                }
            }

            return _dtc.Clone();
        }

        public bool GetDayTable(DateTime date, out DayTable daytable)
        {
            bool ret = false;

            daytable = new DayTable();

            var dtc = GetDayTableCollection();
            if (dtc.Exists(date.Date))
            {
                var ids = dtc.GetDayTableID(date);
                DayTable dt;
                if (ids.Count > 0)
                {
                    if (_filemanager.LoadDayTable(ids[0], out dt))
                    {
                        daytable.Add(dt);
                        ret = true;
                    }
                }
            }

            return  ret;
        }

        void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            VideoFileFrameIndexTable index      = null;
            string datafile_name                = string.Empty;

            ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo info;
            long timebase;
            bool readonly_;

            bool ret                            = _datafilelens.GetNextDatafile("internal_datalens",
                                                                                _player.FrameIndextable.CameraID, 
                                                                                e.Frame.Time, 
                                                                                e.Direction, 
                                                                                out index, 
                                                                                out timebase, 
                                                                                out datafile_name, 
                                                                                out info,
                                                                                out readonly_);

            _last_datafile                      = ret ? datafile_name : string.Empty;
            if (ret)
            {
                _player.FrameIndextableSourceFile       = datafile_name;
                _player.DatafileInformation             = info;
                _player.FrameIndextable                 = index;

                if (e.Direction == FramePlayer.PlayDirection.Forward ||
                    e.Direction == FramePlayer.PlayDirection.SingleForward)
                {
                    _player.SetCurrentPosition(-1);
                }

                if (e.Direction == FramePlayer.PlayDirection.Reverse ||
                    e.Direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    _player.SetCurrentPosition(index.TimeIndex.Count);
                }

                if (e.Direction == FramePlayer.PlayDirection.SingleForward ||
                    e.Direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    e.Cancel = true;
                    _player.GetFrame(e.Direction == FramePlayer.PlayDirection.SingleForward ? 0 : index.TimeIndex.Count - 1);
                }
            }
            else
            {
                var img                     = new SearchImage();
                img.State                   = ImageState.NODATAFOUND;
                _last_image_data            = img;

                var args = new SearchFrameInformationArgs(img);
                args.CameraNumber           = _current_camera_id;
                args.DataFilename           = datafile_name;
                if (GotFrame != null) GotFrame(this, args);

                e.Cancel = true;
            }
        }

        void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        { 
            var data                        = new byte[0];

#if DEBUG
            Stopwatch sw                    = new Stopwatch();
            sw.Start();
#endif

            var index                       = ((FramePlayer)sender).FrameIndextable;
            var article                     = string.Empty;
            if (index.ExtendedData.ContainsKey("codec"))
            {
                article                     = index.ExtendedData["codec"];
            }

            string cmdline                  = string.Empty;
            bool ret                        = _frame_extractor.GetFrame("internal_frameextractor",
                                                                        _current_camera_id,
                                                                        _ffmpeg_exe, 
                                                                        _player.FrameIndextableSourceFile, 
                                                                        index, 
                                                                        _player.LastPlayDirection(),
                                                                        10, 
                                                                        article,
                                                                        e.Frame.Position, 
                                                                        0, 
                                                                        0, 
                                                                        out data, 
                                                                        out cmdline);

#if DEBUG
            sw.Stop();
#endif
            var img                         = new SearchImage();
            if (ret)
            {
                img.State                   = ImageState.VALID;
                img.Data                    = data;
                img.Time                    = e.Frame.Time;

                _last_image_data            = img;

                var args = new SearchFrameInformationArgs(img);
                args.CameraNumber           = _current_camera_id;
                args.DataFilename           = _player.FrameIndextableSourceFile;

                if (GotFrame != null) GotFrame(this, args);
            }
            else
            {
                img.State                   = ImageState.NOIMAGE;
                _last_image_data            = img;

                var args = new SearchFrameInformationArgs(img);
                if (GotFrame != null) GotFrame(this, args);
            }
             
            _last_image_data     = img;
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
                if (direction != FramePlayer.PlayDirection.Stop)
                {
                    _last_image_data = null;
                }
                _player.Play(_current_camera_id, direction);
            }
        }

        public void Stop()
        {
            _player.Play(_current_camera_id, FramePlayer.PlayDirection.Stop);
        }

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

        object _sync_last_res = new object();
        object _sync = new object();
        public void GetStartImage(int camera_id, DateTime selected_date)
        {
            var img = new SearchImage();
            lock (_sync)
            {
                long time_base_ms;
                string datafile;
                ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo dfi;
                VideoFileFrameIndexTable index;
                int frame_position;

                bool ret = _datafilelens.GetDatafile("internal_datalens", camera_id, selected_date, out time_base_ms, out datafile, out dfi, out index, out frame_position);
                if (ret)
                {
                    _player.FrameIndextableSourceFile               = datafile;
                    _player.DatafileInformation                     = dfi;
                    _player.FrameIndextable                         = index;
                    _player.GetFrame(frame_position);

                    _current_camera_id = camera_id;
                    _last_datafile = datafile;
                }
                else
                {
                    img.State                       = ImageState.NOIMAGE;
                    _last_image_data                = img;

                    _last_datafile = string.Empty;
                    if (GotFrame != null) GotFrame(this, new SearchFrameInformationArgs(img));
                }
            }
        }
    }
}
