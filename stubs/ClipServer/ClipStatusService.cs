// Stand-in for the DVR's video clip server: the IClipStatus service over an in-memory set of bookmarks, a
// files folder with a "debug" subfolder of logs, a debug flag, and the VNC port and version it is given.
// The machine has no cameras: no video loss; it records when a file of the files folder was written lately.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

using ValriRen.Utilities.XML.Binary;
using VideoClipBuilder.Common;

namespace ClipServer
{
    /// <summary>
    /// The clip server's state and its answers; bookmarks are added through AddBookmark.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ClipStatusService : IClipStatus
    {
        #region Fields

        private readonly object _sync = new object();
        private readonly Dictionary<string, BookmarkDetails> _bookmarks = new Dictionary<string, BookmarkDetails>();
        private readonly Dictionary<string, ProgressDetails> _progress = new Dictionary<string, ProgressDetails>();
        private readonly string _files_folder;
        private readonly int _vnc_port;
        private readonly int _version_major;
        private readonly int _version_minor;
        private readonly string _serial_number;
        private bool _debug;

        #endregion

        #region Constructor

        public ClipStatusService(string files_folder, int vnc_port, int version_major, int version_minor, string serial_number)
        {
            _files_folder = files_folder;
            _vnc_port = vnc_port;
            _version_major = version_major;
            _version_minor = version_minor;
            _serial_number = serial_number;
            Directory.CreateDirectory(DebugFolder);
        }

        #endregion

        #region Properties

        private string DebugFolder
        {
            get { return Path.Combine(_files_folder, "debug"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Holds a bookmark with the progress of its clip.
        /// </summary>
        public void AddBookmark(BookmarkDetails bookmark, bool completed)
        {
            lock (_sync)
            {
                _bookmarks[bookmark.ID] = bookmark;
                _progress[bookmark.ID] = new ProgressDetails { ID = bookmark.ID, Completed = completed };
            }
        }

        public void Ping()
        {
            Console.WriteLine("Ping");
        }

        public string[] GetStatusList()
        {
            lock (_sync)
            {
                return _progress.Keys.ToArray();
            }
        }

        public ProgressDetails GetStatus(string id)
        {
            lock (_sync)
            {
                return (id != null && _progress.ContainsKey(id)) ? _progress[id] : null;
            }
        }

        public BookmarkDetails GetBookmark(string id)
        {
            lock (_sync)
            {
                return (id != null && _bookmarks.ContainsKey(id)) ? _bookmarks[id] : null;
            }
        }

        public void DeleteBookmark(string id)
        {
            lock (_sync)
            {
                _bookmarks.Remove(id);
                _progress.Remove(id);
            }
        }

        public string[] GetFiles()
        {
            return Directory.GetFiles(_files_folder).Select(Path.GetFileName).ToArray();
        }

        public bool DeleteFile(string filename)
        {
            string path = Path.Combine(_files_folder, Path.GetFileName(filename));
            bool exists = File.Exists(path);
            if (exists)
            {
                File.Delete(path);
            }
            return exists;
        }

        /// <summary>
        /// Copies the logs of the debug folder into the files folder, where GetFiles lists them.
        /// </summary>
        public bool CopyDebugLogs()
        {
            foreach (string log in Directory.GetFiles(DebugFolder))
            {
                File.Copy(log, Path.Combine(_files_folder, Path.GetFileName(log)), true);
            }
            return true;
        }

        public bool DeleteDebugLogs()
        {
            foreach (string log in Directory.GetFiles(DebugFolder))
            {
                File.Delete(log);
            }
            return true;
        }

        public bool GetServerDebugStatus()
        {
            return _debug;
        }

        public void ToggleServerDebugStatus()
        {
            lock (_sync)
            {
                _debug = !_debug;
            }
        }

        public int GetVNCPort()
        {
            return _vnc_port;
        }

        public int GetServerVersion()
        {
            return _version_major;
        }

        public int GetServerVersionMinor()
        {
            return _version_minor;
        }

        /// <summary>
        /// This machine's facts, the version and the serial number given, as a binary Hashtable of texts.
        /// </summary>
        public byte[] GetSystemInformation()
        {
            Hashtable information = new Hashtable();
            information["ValriRen Clip Server Version"] = double.Parse(_version_major + "." + _version_minor, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(_serial_number))
            {
                information["Serial Number"] = _serial_number;
            }
            information["Machine Name"] = Environment.MachineName;
            information["Operating System"] = Environment.OSVersion.ToString();
            information["Processors"] = Environment.ProcessorCount.ToString();
            information["Runtime"] = Environment.Version.ToString();
            information["Up Time"] = TimeSpan.FromMilliseconds(Environment.TickCount & int.MaxValue).ToString();
            return new Serialize().ToArray(information);
        }

        public int[] CamerasWithVideoLoss()
        {
            return new int[0];
        }

        public int[] CamerasWithVideoLossEx(int hours)
        {
            return new int[0];
        }

        /// <summary>
        /// True when a file of the files folder was written within the last hour_offset hours.
        /// </summary>
        public bool RecordingExistsFromOffset(int hour_offset)
        {
            return Directory.GetFiles(_files_folder).Any(file => File.GetLastWriteTime(file) >= DateTime.Now.AddHours(-hour_offset));
        }

        #endregion
    }
}
