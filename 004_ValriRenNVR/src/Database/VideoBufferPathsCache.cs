using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.Database
{
    public static class VideoBufferPathsCache
    {
        /// <summary>
        /// The folders that have ever received buffered files. This list is loaded from and saved
        /// to the index files below, and is guarded by _sync.
        /// </summary>
        private static List<string> _paths = new List<string>();
        private static object _sync = new object();
        private static bool _isdirty = false;
        private static Timer _t;
        private static int _is_busy = 0;
        private static string _index_folder = string.Empty;
        private static List<string> _last_filefind = new List<string>();

        #region Constructors

        /// <summary>
        /// static constructor so that it's called once before any instance of the class to initiliaze shared resources
        /// </summary>
        static VideoBufferPathsCache()
        {
            _index_folder = new Constants().DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER;

            // Loading from a main and a backup file lets a damaged main file fall back to the
            // backup. If both fail, the list starts empty.
            string index_file = _GetIndexFilenames().Item1;
            string backup_index_file = _GetIndexFilenames().Item2;

            if (!FileSystemIO.RedundantSerialize.LoadData(index_file, backup_index_file, out _paths))
                _paths = new List<string>();
            
            //every 2 seconds commit db files if needed (to be more 'real-time')...
            _t = new Timer(new TimerCallback(_t_cb), null, 2000, 2000);
        }

        #endregion

        #region Public methods

        public static void Commit()
        {
            _t_cb(null);
        }

        private static void _t_cb(object state)
        {
            // The busy flag keeps the timer and Commit from saving at the same time. A call made
            // while a save runs returns without saving.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                if (_isdirty)
                {
                    // Saves a copy taken under the lock, so the file write happens outside it.
                    _Save(GetPaths());
                    _isdirty = false;
                }

                _is_busy = 0;
            }
        }

        private static Tuple<string, string> _GetIndexFilenames()
        {
            string VERSION_PREFIX = "VideoBufferingLocations";
            string vidBufFileName = VERSION_PREFIX + ".idx";

            string indexFile = Path.Combine(_index_folder, vidBufFileName);
            string backupFile = Path.Combine(_index_folder, System.IO.Path.GetFileNameWithoutExtension(vidBufFileName) + "." + "Backup");

            return new Tuple<string, string>(indexFile, backupFile);
        }

        public static List<string> GetPaths()
        {
            List<string> result = new List<string>();
            lock (_sync)
            {
                result = new List<string>(_paths);
            }
            return result;
        }

        public static void AddPath(string path)
        {
            lock (_sync)
            {
                if (!_paths.Contains(path))
                {
                    _paths.Add(path);
                    _isdirty = true;
                }
            }
        }

        private static void _Save(List<string> paths)
        {
            string index_file = _GetIndexFilenames().Item1;
            string backup_index_file = _GetIndexFilenames().Item2;

            FileSystemIO.RedundantSerialize.SaveData(index_file, backup_index_file, paths);
        }

        /// <summary>
        /// Returns the filenames (without paths) of last file(s) within video buffering table.
        /// This is needed to ensure that if current position in the database table is invalid (after purging the table),
        /// Find next will know which was the last file that was played before purging (so database maintenance won't break).
        /// </summary>
        /// <returns></returns>
        public static List<string> GetLastFind()
        {
            List<string> result = new List<string>();
            lock (_sync)
            {
                result = new List<string>(_last_filefind);
            }
            return result;
        }

        /// <summary>
        /// Keeps only the five most recent names. FindNext skips these, and Purge will not delete
        /// them.
        /// </summary>
        public static void SetLastFind(string filename)
        {
            lock (_sync)
            {
                _last_filefind.Add(filename);
                if (_last_filefind.Count > 5)
                    _last_filefind.RemoveAt(0);
            }
        }

        #endregion
    }
}
