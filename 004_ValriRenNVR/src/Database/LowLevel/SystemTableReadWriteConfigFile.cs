using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using GetFilesInterhop;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    public class SystemTableReadWriteConfigFile : LoggingBase, ISystemTableReadWrite
    {
        private string STORAGE_KEY_SYSTEM_TABLE = "System";
        private ConfigurationStorage _system_table_storage = new ConfigurationStorage();
        private Func<int> _getnextdatapathid_cb;
        private Func<string> _getdatabaseid_cb;

        // constructor
        public SystemTableReadWriteConfigFile()
        {
            // AutoSave and BackupOnSave are both on, so each SetPrivate is written to disk
            // straight away; the folder is set before every access because one instance serves
            // many datapaths.
            _system_table_storage.AllUsers = true;
            _system_table_storage.ApplicationName = "DATAPATH_SYSTEM_TABLE";
            _system_table_storage.Filename = new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME;
            _system_table_storage.AutoSave = true;
            _system_table_storage.BackupOnSave = true;
            _system_table_storage.UseApplicationNameAsSubFolder = false;
            _system_table_storage.ErrorMessageLoggingCallBack = this.WriteToDebugLog;
        }

        // methods
        public SystemTable Read(string datapath)
        {
            SystemTable st = null;
            if (Directory.Exists(datapath))
            {
                // try first to read st
                try
                {
                    _system_table_storage.SetFolderName(datapath);
                    st = _system_table_storage.GetPrivate<SystemTable>(STORAGE_KEY_SYSTEM_TABLE, (SystemTable)null);
                    if (st != null)
                    {
                        _ValidateOnLoad(datapath, st);
                    }
                }
                catch (Exception ex)
                {
                    _WriteToLog(LogActivityType.Error, "SystemTable Read, Datapath : " + datapath + ", error : " + ex.Message);
                }

                // if st not there, then perhaps its got lost, try to load the backup
                if (st == null)
                {
                    // The folder copy is missing or unreadable, so fall back to the central
                    // backup, which is keyed by the upper-cased, trimmed datapath.
                    st = _LoadBackupST(datapath);
                    if (st == null)
                    {
                        // if no st, and not backed up ... create a new one !
                        string database_id = _getdatabaseid_cb?.Invoke() ?? string.Empty;
                        int datapath_id = _getnextdatapathid_cb?.Invoke() ?? 0;

                        // A new table is built only when both callbacks are set and give a
                        // non-empty database id and a datapath id above zero; otherwise Read
                        // returns null.
                        if (!string.IsNullOrEmpty(database_id) && datapath_id > 0)
                        {
                            SystemTable stableid;
                            if (TakeExisting(datapath, database_id, datapath_id, out stableid))
                                st = stableid;
                        }

                        if (st == null)
                            WriteToDebugErrorLog("Read", string.Format("Failed to create new system table, database id : {0}, datapath id : {1}", string.IsNullOrEmpty(database_id) ? "null" : database_id, datapath_id));
                    }
                    else
                    {
                        // calc the used space used in the datapath
                        st.UsedSpace = _GetFolderSize(datapath);
                        // now validate and deal with invalid st's etc.
                        _ValidateOnLoad(datapath, st);
                        // delete the file from disk if there
                        FileSystemIO fsio = new FileSystemIO();
                        // The stale folder file is deleted before the restored table is written
                        // back, so the folder copy is rebuilt from the backup record.
                        fsio.DeleteFile(Path.Combine(datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME));
                        // save it again
                        Write(datapath, st);
                    }
                }
                else
                {
                    // Only a table read straight from the folder that is missing from the central
                    // backup gets its used space recounted and is rewritten; Write then adds it to
                    // the backup, so later reads skip this recount.
                    if (!_IsBackedUp(datapath))
                    {
                        // calc the used space used in the datapath
                        st.UsedSpace = _GetFolderSize(datapath);
                        // now check the maximum size, for to never be smaller than used (if it is increase it, so it never become less)
                        st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);
                        // save it again
                        Write(datapath, st);
                    }
                }
            }

            return st;
        }

        private void _ValidateOnLoad(string datapath, SystemTable st)
        {            
            FileSystemIO fsio = new FileSystemIO();

            // is the used space greater than the total available ??, if so, re-calc
            if (st.UsedSpace + fsio.GetFreeSpace(datapath) > fsio.GetTotalSpace(datapath))
            {
                // calc the used space used in the datapath
                st.UsedSpace = _GetFolderSize(datapath);
                // save it again
                Write(datapath, st);
            }

            // is the used space negative
            if (st.UsedSpace < 0)
            {
                // calc the used space used in the datapath
                st.UsedSpace = _GetFolderSize(datapath);
                // save it again
                Write(datapath, st);
            }

            // now validate the maximum size
            st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);
        }

        /// <summary>
        /// Used space is the sum of the sizes of the data files and legacy files found in the
        /// folder, not the size of everything in it.
        /// </summary>
        private long _GetFolderSize(string datapath)
        {
            V2DataFileFormat format = new V2DataFileFormat();
            List<BasicFileInfo> sizes = format.FindDataFileBFI(datapath);
            sizes.AddRange(format.FindLegacyFilesBFI(datapath));
            return sizes.Sum(s => s.Size);            
        }

        /// <summary>
        /// Item1 is the normalised datapath key, so paths that differ only in case or surrounding
        /// spaces map to the same backup entry. Item2 and Item3 are the same for every datapath, so
        /// one backup file holds the tables of all datapaths.
        /// </summary>
        private Tuple<string, string, string> _GetBackupFilenames(string datapath)
        {
            // get filenames
            Constants constants = new Constants();
            datapath = datapath.ToUpper().Trim();
            string datapath_system_table_folder = Path.Combine(constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME);
            string datapath_system_backup_file_name = Path.Combine(constants.DATABASE.FILENAMES.MASTERRECORD_FOLDER, (Path.GetFileNameWithoutExtension(constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME) + ".Backup"));
            // return
            return new Tuple<string, string, string>(datapath, datapath_system_table_folder, datapath_system_backup_file_name);
        }

        private bool _IsBackedUp(string datapath)
        {
            bool result = false;

            // get filenames
            datapath = _GetBackupFilenames(datapath).Item1;
            string datapath_system_table_folder = _GetBackupFilenames(datapath).Item2;
            string datapath_system_backup_file_name = _GetBackupFilenames(datapath).Item3;

            // load existing (if there)
            Dictionary<string, SystemTable> storage;
            // A missing or unreadable backup file counts as not backed up, which makes Write save
            // a new backup.
            if (FileSystemIO.RedundantSerialize.LoadData<Dictionary<string, SystemTable>>(datapath_system_table_folder, datapath_system_backup_file_name, out storage))
            {
                result = storage.ContainsKey(datapath);
            }

            // return result
            return result;
        }

        private void _SaveBackupST(string datapath, SystemTable st)
        {
            // get filenames
            datapath = _GetBackupFilenames(datapath).Item1;
            string datapath_system_table_folder = _GetBackupFilenames(datapath).Item2;
            string datapath_system_backup_file_name = _GetBackupFilenames(datapath).Item3;

            // load existing (if there)
            Dictionary<string, SystemTable> storage;
            // If the backup file cannot be loaded, a new dictionary is started and saved with only
            // this entry, so any entries for other datapaths that could not be read are lost.
            if (!FileSystemIO.RedundantSerialize.LoadData<Dictionary<string, SystemTable>>(datapath_system_table_folder, datapath_system_backup_file_name, out storage))
                storage = new Dictionary<String, SystemTable>();

            // store this specific st
            storage[datapath] = st;

            // save all back
            FileSystemIO.RedundantSerialize.SaveData(datapath_system_table_folder, datapath_system_backup_file_name, storage);
        }

        private SystemTable _LoadBackupST(string datapath)
        {
            SystemTable result = null;

            // get filenames
            datapath = _GetBackupFilenames(datapath).Item1;
            string datapath_system_table_folder = _GetBackupFilenames(datapath).Item2;
            string datapath_system_backup_file_name = _GetBackupFilenames(datapath).Item3;

            // load existing (if there)
            Dictionary<string, SystemTable> storage;
            if (FileSystemIO.RedundantSerialize.LoadData<Dictionary<string, SystemTable>>(datapath_system_table_folder, datapath_system_backup_file_name, out storage))
            {
                // grab specific st
                if (storage.ContainsKey(datapath))
                {
                    result = storage[datapath];
                }
            }

            // return result
            return result;
        }

        /// <summary>
        /// The central backup is rewritten only when the maximum size, database id or datapath id
        /// differ from the values last copied into Properties, or when the datapath has no backup
        /// entry. Changes to used space alone only reach the folder copy.
        /// </summary>
        public bool Write(string datapath, SystemTable st)
        {
            bool result = false;
            if (Directory.Exists(datapath))
            {
                string maximumsize = "maximumsize";
                string databaseid = "databaseid";
                string datapathid = "datapathid";

                // check others stuff too
                long savedmaximumsize = st.Properties.Get<long>(maximumsize, 0);
                string saveddatabaseid = st.Properties.Get<string>(databaseid, string.Empty);
                int saveddatapathid = st.Properties.Get<int>(datapathid, 0);

                // if any values changed, back it up
                if ( (savedmaximumsize != st.MaximumSize) || (saveddatabaseid != st.DatabaseID) || (saveddatapathid != st.DatapathID) || !_IsBackedUp(datapath))
                {
                    // back up changes
                    st.Properties.Set(maximumsize, st.MaximumSize);
                    st.Properties.Set(databaseid, st.DatabaseID);
                    st.Properties.Set(datapathid, st.DatapathID);

                    // backup it up
                    _SaveBackupST(datapath, st);
                }

                // save the st for normal speedy loading
                try
                {
                    _system_table_storage.SetFolderName(datapath);
                    _system_table_storage.SetPrivate(STORAGE_KEY_SYSTEM_TABLE, st);
                    result = true;
                }
                catch (Exception ex)
                {
                    _WriteToLog(LogActivityType.Error, "SystemTable Write, Datapath : " + datapath + ", error : " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// The steps run in a fixed order: a zero or negative size and a size below used space are
        /// both raised to used space, a small size is raised to the minimum if the disk has room,
        /// and the drive cap is applied last. Because the cap comes last, the result can end up
        /// below used space on a nearly full drive.
        /// </summary>
        private long _ValidateMaximumSize(string datapath, long maximum_size, long used_space)
        {
            FileSystemIO fsio = new FileSystemIO();
            Constants constants = new Constants();

            // first if the amx size is 0, then it belongs to a NON-backup footage database (for LIVE its legacy)
            if (maximum_size <= 0)
                maximum_size = used_space;

            // are we handling "illegally" small maximum size...
            if (maximum_size < used_space)
                maximum_size = used_space;

            // looks like we sort of sometimes clean out system tables on low disk space
            // so this means that any small datapath gets very small maximum size (still bigger than used) and therefore everything it installed...
            // so if the system table has such a small size we should try to over-write it with minimum size if the free space is over that size
            if (maximum_size < constants.DATABASE.DATAPATH_MINIMUM_SIZE)
            {
                // The size is raised to the minimum only when free space is strictly greater than
                // the minimum, so a full disk keeps its small size.
                long available = fsio.GetFreeSpace(datapath);
                // now how much disk do we have left on the disk (if we have more than minimum, then get on with it by upping the maximum size of small ones)
                if (available > constants.DATABASE.DATAPATH_MINIMUM_SIZE)
                    maximum_size = constants.DATABASE.DATAPATH_MINIMUM_SIZE;
            }


            // now finally, it must be no bigger than total space (less a bit) (luckily if this it can always store at least minimum we can do it)
            long drive_size = fsio.GetTotalSpace(datapath);
            // A drive total of zero or less skips the cap, so a failed disk query never reduces
            // the size. Otherwise the cap leaves the minimum free space on the drive: for example,
            // a drive of 1000 with a minimum free space of 50 caps the size at 950.
            if ( (drive_size > 0) && (maximum_size > drive_size - constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE))
            {
                maximum_size = drive_size - constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
            }

            return maximum_size;

        }

        /// <summary>
        /// Builds a new table from what is on disk and overwrites any existing record. It returns
        /// false if the folder does not exist or the folder save fails, but the table is still
        /// filled in through the out parameter.
        /// </summary>
        public bool TakeExisting(string datapath, string database_id, int datapath_id, out SystemTable st)
        {
            bool result = false;

            // create st
            st = new SystemTable();

            // fill it in
            st.DatabaseID = database_id;
            st.DatapathID = datapath_id;

            // calc the used space used in the datapath
            st.UsedSpace = _GetFolderSize(datapath);
            // set the maximum size to used space for non-backup systems
            st.MaximumSize = st.UsedSpace;

            // now check the maximum size (but its current size, in case ran out of disk space)
            st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);

            // build state is complete
            st.Properties.Set("buildstate", "complete");

            // attempt to clean the datapath
            FileSystemIO fsio = new FileSystemIO();
            // The old folder file is removed first, so the newly built table replaces it rather
            // than any stale contents.
            fsio.DeleteFile(Path.Combine(datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME));

            // write it out
            result = Write(datapath, st);

            // return result
            return result;
        }

        /// <summary>
        /// Only the folder copy is removed; the entry in the central backup stays, so a later Read
        /// can restore this table.
        /// </summary>
        public bool Delete(string datapath)
        {
            bool result = false;
            try
            {
                _system_table_storage.SetFolderName(datapath);
                _system_table_storage.Delete(STORAGE_KEY_SYSTEM_TABLE);
                result = true;
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "SystemTable Delete, Datapath : " + datapath + ", error : " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// The new instance shares the callbacks but has its own storage object, because Read,
        /// Write and Delete change the storage's folder before each access.
        /// </summary>
        public ISystemTableReadWrite CreateInstance()
        {
            SystemTableReadWriteConfigFile newoj = new SystemTableReadWriteConfigFile();
            newoj.SetGetDatabaseIDCallback(_getdatabaseid_cb);
            newoj.SetGetNextDatapathIDCallback(_getnextdatapathid_cb);
            return newoj;
        }

        public void SetGetNextDatapathIDCallback(Func<int> cb)
        {
            _getnextdatapathid_cb = cb;
        }
        public void SetGetDatabaseIDCallback(Func<string> cb)
        {
            _getdatabaseid_cb = cb;
        }
    }
}
