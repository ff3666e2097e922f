/*
 * Holds one process-wide ConfigurationStorage for application.cfg, loaded lazily on first use,
 * with every access to it guarded by a single lock object. Writes only change memory and set a
 * dirty flag. A one-second timer saves the file when the flag is set, and Commit runs the same
 * check at once. The backup methods copy the settings file into a "Backups" subfolder under
 * timestamped names, list copies by the file's extension, delete the oldest beyond a count by last
 * write time, and restore a copy by copying it over the settings file and reloading memory from
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR
{
    public static class SystemStorage
    {
        private static ConfigurationStorage _storage = new ConfigurationStorage();
        private static bool _initialized = false;
        private static object _sync = new object();
        private static System.Threading.Timer _t = null;
        private static bool _isdirty = false;


        /// <summary>
        /// Public members call this first, so the first access configures and loads the storage and
        /// starts the save timer.
        /// </summary>
        public static void Initialize()
        {
            if (!_initialized)
            {
                lock (_sync)
                {
                    Constants k = new Constants();
                    // With AutoSave off, writes reach disk only through the timer callback, which
                    // is what the dirty flag tracks.
                    _storage.AutoSave                   = false;
                    _storage.AllUsers                   = true;
                    _storage.Filename                    = "application.cfg";
                    _storage.ApplicationName              = "ApplicationConfiguration";
                    _storage.BackupOnSave               = true;
                    _storage.SetFolderName(k.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER);
                    _storage.Load();

                    // The timer is built without a schedule and then started by Change: its first
                    // tick comes after 1000 ms and it repeats every 1000 ms.
                    _t = new System.Threading.Timer(_t_cb);
                    _t.Change(1000, 1000);

                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// The flag is read without the lock, but the save and the reset both happen inside it. A
        /// SetPrivate that arrives during a save waits for the lock and sets the flag again
        /// afterwards, so its change is written on the next tick.
        /// </summary>
        private static void _t_cb(object state)
        {
            if (_isdirty)
            {
                lock (_sync)
                {
                    _storage.Save();
                    _isdirty = false;
                }
            }
        }

        /// <summary>
        /// Commit data to storage medium. Exposes a public call to internal 
        /// commit for extra security/integrity factors.
        /// </summary>
        public static void Commit()
        {
            // Runs the timer check at once: it saves only if something changed since the last
            // save, and does nothing otherwise.
            _t_cb(null);
        }

        public static void SetPrivate(string setting_name, object setting_value)
        {
            Initialize();
            lock (_sync)
            {
                _storage.SetPrivate(setting_name, setting_value);
                // Marking dirty here means the change reaches disk within about one timer period,
                // or sooner through Commit.
                _isdirty = true;
            }
        }

        public static U GetPrivate<U>(string section, U default_value)
        {
            Initialize();
            U val = default_value;
            lock (_sync)
            {
                val = _storage.GetPrivate<U>(section, default_value);
            }
            return val;
        }

        public static bool Exists(string setting_name)
        {
            Initialize();
            bool exists = false;
            lock (_sync)
            {
                exists = _storage.Exists(setting_name);
            }
            return exists;
        }

        public static string GetFolderName()
        {
            Initialize();
            return _storage.GetFolderName();
        }

        /// <summary>
        /// Moves the storage to another folder; later loads and saves use it.
        /// </summary>
        public static void SetFolderName(string folder)
        {
            Initialize();
            lock (_sync)
            {
                _storage.SetFolderName(folder);
            }
        }

        public static string Filename
        {
            get
            {
                Initialize();
                return _storage.Filename;
            }
            set
            {
                Initialize();
                lock (_sync)
                {
                    _storage.Filename = value;
                }
            }
        }


        /// <summary>
        /// An empty path means the "Backups" subfolder of the settings folder, which is created
        /// first. Any other path must already be an existing folder; otherwise ok stays false and
        /// nothing is copied.
        /// </summary>
        public static bool CopyTo(string path = "")
        {
            Initialize();
            Constants k = new Constants();

            bool ok = false;
            FileSystemIO fsio = new FileSystemIO();

            if (string.IsNullOrWhiteSpace(path))
            {
                path = System.IO.Path.Combine(GetFolderName(), "Backups");
                ok = fsio.CreateFolder(path);
            }

            if (ValriRen.Utilities.Folder.IsFolder(path))
            {
                // The copy's name is the current date and time, formatted with the two file-safe
                // strings joined by " - ", then " - " and the settings file name. It keeps the
                // settings file's extension, which GetCopies matches on.
                path = System.IO.Path.Combine(path, System.DateTime.Now.ToString(k.APPLICATION.DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING + " - " +
                                                                                   k.APPLICATION.DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING) +
                                                               " - " + _storage.Filename
                                                               );
                ok = true;
            }

            lock (_sync)
            {
                // Copying under the lock keeps the timer from saving over the source file
                // mid-copy; an existing target is overwritten.
                if (ok)
                    ok = fsio.CopyFile(System.IO.Path.Combine(GetFolderName(), _storage.Filename), path, true);
            }

            return ok;
        }


        /// <summary>
        /// Copies to the exact file path given, overwriting it. Any exception is caught and turned
        /// into false.
        /// </summary>
        public static bool MakeCopy(string targetpathname)
        {
            bool ok = false;

            lock (_sync)
            {
                try
                {
                    File.Copy(Path.Combine(_storage.GetFolderName(), _storage.Filename), targetpathname, true);
                    ok = true;
                }
                catch (Exception)
                {
                }
            }

            return ok;
        }


        /// <summary>
        /// Get all the filepaths of the copies of the storage
        /// file in the registered backups folder
        /// </summary>
        public static List<string> GetCopies(string path = "")
        {
            Initialize();
            List<string> paths = new List<string>();
            if (string.IsNullOrWhiteSpace(path))
            {
                path = System.IO.Path.Combine(GetFolderName(), "Backups");
            }

            if (ValriRen.Utilities.Folder.IsFolder(path))
            {
                try
                {
                    // With a settings file named application.cfg the pattern is "*.cfg". A missing
                    // folder or a listing error gives an empty list.
                    string[] files = Directory.GetFiles(path, "*" + System.IO.Path.GetExtension(_storage.Filename));
                    paths = new List<string>(files);
                }
                catch (Exception)
                { }
            }
            return paths;
        }

        public static void DeleteCopies(int keep = 10)
        {
            Initialize();
            List<string> paths = GetCopies("");
            try
            {
                // Nothing is deleted unless there are more copies than keep, for example 13 copies
                // with keep 10.
                if (paths.Count > keep)
                {
                    Dictionary<DateTime, string> mapping = new Dictionary<DateTime, string>();
                    List<DateTime> keys = new List<DateTime>();
                    FileInfo fi = null;
                    foreach (var path in paths)
                    {
                        fi = new FileInfo(path);
                        mapping[fi.LastWriteTime] = path;
                        keys.Add(fi.LastWriteTime);
                    }
                    keys = _SortDescending(keys);
                    var fsysio = new FileSystemIO();

                    // After the newest-first sort, indices 0 to keep-1 survive. In the 13-copy
                    // example, indices 10, 11 and 12, the three oldest, are deleted. Errors stop
                    // the loop silently through the outer catch.
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (i >= keep)
                        {
                            fsysio.DeleteFile(mapping[keys[i]]);
                        }
                    }
                }
            }
            catch (Exception)
            { }

        }

        /// <summary>
        /// Takes the latest copy of the storage file from the
        /// registered backups folder and places it into the 
        /// application's current storage.
        /// </summary>
        /// <param name="path">
        /// Optional. If path given, this path is used to 
        /// retrieve the file.
        /// </param>
        public static bool CopyToCurrent(string path = "")
        {
            // With no path, the newest copy in the default Backups folder, by last write time, is
            // restored. Otherwise the given file is copied over the settings file. If no copy
            // exists or the copy fails, the result is false and memory is left unchanged.
            Initialize();
            bool ok = false;
            FileSystemIO fsio = new FileSystemIO();

            if (string.IsNullOrWhiteSpace(path))
            {
                var paths = GetCopies("");
                // get the latest write time 
                // sort the write times in descending order
                if (paths.Count > 0)
                {
                    Dictionary<DateTime, string> mapping = new Dictionary<DateTime, string>();
                    List<DateTime> keys = new List<DateTime>();
                    FileInfo fi = null;
                    foreach (var p in paths)
                    {
                        fi = new FileInfo(p);
                        mapping[fi.LastWriteTime] = p;
                        keys.Add(fi.LastWriteTime);
                    }
                    keys = _SortDescending(keys);
                    // Index 0 is the newest write time because the list was sorted in descending
                    // order.
                    var file_we_want = mapping[keys[0]];
                    lock (_sync)
                    {
                        // The file on disk is replaced and the settings in memory are reloaded
                        // from it, so a later timer save keeps the restored values.
                        ok = fsio.CopyFile(file_we_want, Path.Combine(GetFolderName(), _storage.Filename), true);
                        if (ok)
                        {
                            _storage.Load();
                            _isdirty = false;
                        }
                    }

                }
            }
            else
            {
                lock (_sync)
                {
                    // The same replace-and-reload as the newest-copy branch, but with the caller's
                    // file. Clearing the flag drops any pending unsaved change rather than saving
                    // it over the restored file.
                    ok = fsio.CopyFile(path, Path.Combine(GetFolderName(), _storage.Filename), true);
                    if (ok)
                    {
                        _storage.Load();
                        _isdirty = false;
                    }
                }
            }
            return ok;
        }

        static List<DateTime> _SortAscending(List<DateTime> list)
        {
            list.Sort((a, b) => a.CompareTo(b));
            return list;
        }

        static List<DateTime> _SortDescending(List<DateTime> list)
        {
            // Swapping the arguments of CompareTo gives newest first. The list is sorted in place
            // and the same instance is returned.
            list.Sort((a, b) => b.CompareTo(a));
            return list;
        }



    } // class

} // namespace
