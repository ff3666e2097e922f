/*
 * Maintains a video store spread over folders on local drives. It finds storage folders on the
 * drives and checks and repairs the master index that lists them. It also renames legacy data
 * files to the newer naming scheme and brings the daytables in line with the data IDs actually
 * found on disk. Progress text goes to MessageCallback, and the upgrade and daytable loops treat a
 * true return from it as a request to stop. Those two jobs keep resumable state in dictionaries
 * the caller passes in, so a stopped run can be called again with the same dictionaries. The
 * daytable check first runs the master index check and does nothing further if that check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// ClassName set in the constructor is the source name written with the debug log entry in
    /// SearchDrivesForDataPaths.
    /// </summary>
    public class VideoDatabaseDirectAccess :LoggingBase
    {
        /// <summary>
        /// Drives are matched on the first character of each entry only, compared in upper case, so
        /// "d", "D:" and "D:\" all skip drive D.
        /// </summary>
        public List<String> IgnoreDrives { get; set;}

        /// <summary>
        /// Receives each progress line; returning true asks the running loop to stop, and a null
        /// callback means no output and no stop requests.
        /// </summary>
        public Func<string, bool> MessageCallback { get; set; }

        /// <summary>
        /// The daytable cache is wired up only when a file manager is given, with _GetDatapaths as
        /// its source of storage folders; overwrite_existing_filemanager is passed straight
        /// through.
        /// </summary>
        public VideoDatabaseDirectAccess(IDaytableFilemanager fileManager , bool overwrite_existing_filemanager= false)
        {
            ClassName = "VideoDatabaseDirectAccess";
            IgnoreDrives = new List<string>();
            // DiscreteDatapathDayTableManager is created fresh here, so each instance built with a
            // file manager hands a new manager to the shared DayTableCache.
            if(fileManager!= null) DayTableCache.SetCallbacks(new DiscreteDatapathDayTableManager(), _GetDatapaths, fileManager , overwrite_existing_filemanager);
        }

        /// <summary>
        /// Callback for DayTableCache: the database ID comes from the application settings, and the
        /// folder list comes from the master index for that ID.
        /// </summary>
        private List<DatapathInformation> _GetDatapaths()
        {
            List<DatapathInformation> datapaths = new List<DatapathInformation>();

            string DatabaseID = GetDatabaseID();
            List<DatapathInformationEx> paths_from_index = LoadDataPathsFromMasterIndex(DatabaseID);

            // Converts the extended entries back to the base type the cache callback expects; the
            // database ID they carry is not part of that base type.
            datapaths = paths_from_index.Select(d => d.Copy()).ToList();
            return datapaths;
        }

        /// <summary>
        /// Returns the callback's answer as a stop request, or false when no callback is set, so
        /// callers can assign it directly to their cancel flag.
        /// </summary>
        private bool _message(string message)
        {
          bool cancel = false;
          if (MessageCallback != null) cancel = MessageCallback.Invoke(message);
          return cancel;
        }

        //check the master index against the datapaths found on the drives
        public bool IsMasterindexOK(string databaseid)
        {
            // The drive scan runs before the index is read; each drive folder whose system table
            // carries this database ID must appear in the index.
            List<DatapathInformationEx> paths_from_drives = this.SearchDrivesForDataPaths(databaseid, true);

          _message("Checking master index...");
          List<DatapathInformationEx> paths_from_index = LoadDataPathsFromMasterIndex(databaseid);
          _message("Storage paths found in master index : " + paths_from_index.Count.ToString());

          // Only drive folders absent from the index count here; index entries with no folder on
          // any drive do not make the check fail.
          List<DatapathInformationEx> missing_from_index = CompareMasterIndexes(paths_from_index, paths_from_drives);
          // An empty index fails even when no drive folders were found, so a fresh or unreadable
          // index always reports not OK.
          bool ok = missing_from_index.Count == 0 && paths_from_index.Count > 0;
          if (ok)
          {
            //check for duplicate id
            ok = (paths_from_index.Select(d=>d.ID).ToList().Distinct().Count() == paths_from_index.Count);
          }

          // Each index entry must also pass the file system name check; the first invalid name
          // ends the loop with ok false.
          if (ok)
          {
            FileSystemIO fsio = new FileSystemIO();

            //every datapath name in the index must be valid
            foreach (DatapathInformationEx key in paths_from_index)
            {
              // One invalid name is enough, which is why the loop breaks rather than counting.
              ok = fsio.ValidateDatapathName(key.DatapathName);
              if(!ok)
              {
                break;
              }
            }
          }
          _message("master index ok : " + ok.ToString());
          return ok;
        }

        //compare datapaths in the master index with the datapaths found on the drives
        public List<DatapathInformationEx> CompareMasterIndexes(List<DatapathInformationEx> datapaths_from_index, List<DatapathInformationEx> datapaths_from_drives)
        {
           // Returns the drive entries that have no index entry; the comparison runs one way only,
           // so extra index entries never show up in the result.
           List<DatapathInformationEx> missing_from_index = new List<DatapathInformationEx>();

           foreach (DatapathInformationEx key in datapaths_from_drives)
           {
             // Folder names match without regard to case, while database IDs must match exactly;
             // both lists normally carry the same ID string passed in by the caller.
             DatapathInformationEx found = datapaths_from_index.FirstOrDefault(d => d.DatapathName.ToLower() == key.DatapathName.ToLower() && d.DatabaseID == key.DatabaseID);
             if (found == null) missing_from_index.Add(key);
           }
           return missing_from_index;
        }

        //find all datapaths from all drives
        public List<DatapathInformationEx> SearchDrivesForDataPaths(string database_id, bool search_root_only = true)
        {
           FileSystemIO fsio = new FileSystemIO();

          // Without a database ID every folder found is returned, tagged with whatever its system
          // table says; with an ID only folders owned by that database are returned.
          _message("Searching for storage locations...");
          DriveInfo[] dr = DriveInfo.GetDrives();
          List<string> folders = new List<string>();

          // Ignored drives are logged once per search, before any drive is touched.
          if (IgnoreDrives.Count > 0) ValriRen.NVR.Logging.Log.WriteToDebugLog(ClassName, "SearchDrivesForDataPaths", "Ignoring drives : " + string.Join(",", IgnoreDrives));
          // An exception anywhere in the drive loop ends it silently, keeping folders from drives
          // already searched, so later drives are skipped rather than failing the whole search.
          try
          {
              for (int i = 0; i < dr.Length; i++)
              {
                  // An empty string in IgnoreDrives has no first character, so indexing it throws
                  // and ends the drive loop through the catch below.
                  if (IgnoreDrives.FindIndex(d=>d.ToUpper()[0] == dr[i].Name.ToUpper()[0]) < 0)
                  {
                    _message("Searching " + dr[i] + ", for storage locations...");
                    //do not process unnecessary stuff 
                    if (dr[i].DriveType != DriveType.NoRootDirectory
                        && dr[i].DriveType != DriveType.Unknown
                        && dr[i].DriveType != DriveType.CDRom)
                    {
                        // Drives that are not ready, such as removable drives with no media, are
                        // skipped because reading their root would throw.
                        if (dr[i].IsReady)
                        {
                            // search_root_only limits the search to folders directly under the
                            // drive root; otherwise the whole tree of the drive is searched.
                            if (search_root_only) folders.AddRange(fsio.FindDataPathsInRootOnly(dr[i].RootDirectory.FullName));
                            else folders.AddRange(fsio.FindDataPaths(dr[i].RootDirectory.FullName));
                        }
                    }
                }
              }
          }
          catch (Exception)
          { 
          }

          List<DatapathInformationEx> paths = new List<DatapathInformationEx>();

          // Empty folder strings from the search are dropped before any system table is read.
          foreach (string s in folders)
          {
              if (!String.IsNullOrEmpty(s))
              {
                  int datapath_id = -1;
                  IndexIO.SystemTable st = null;
                  if (!String.IsNullOrEmpty(database_id))
                  {
                      // A folder without a readable system table, or with a blank DatabaseID in
                      // it, is left out when an ID was requested.
                      LoadSystemtable(s, out st);
                      if (st != null && !String.IsNullOrEmpty(st.DatabaseID))
                      {
                          // The ID comparison trims and upper-cases both sides, so " abc " matches
                          // "ABC", and the returned entry carries the caller's form of the ID.
                          if (st.DatabaseID.Trim().ToUpper() == database_id.Trim().ToUpper())
                          {
                              datapath_id = st.DatapathID;
                              paths.Add(new DatapathInformationEx(database_id, datapath_id, s));
                              _message("Storage path found : " + s);
                          }
                      }
                  }
                  else
                  {
                      // When no ID was requested the entry takes its ID values from the system
                      // table; if the table cannot be read the entry gets "UNKNOWN" and datapath
                      // ID 0.
                      string dbid = string.Empty;
                      int dpid = 0;
                      LoadSystemtable(s, out st);
                      if (st != null)
                      {
                          dbid = st.DatabaseID;
                          dpid = st.DatapathID;
                      }
                      else dbid = "UNKNOWN";
                      // A system table whose DatabaseID is null leaves dbid null here rather than
                      // "UNKNOWN".
                      paths.Add(new DatapathInformationEx(dbid, dpid, s));
                  }
              }
          }

          return paths;
        }

        //read data from the system table
        public bool LoadSystemtable(string datapath, out IndexIO.SystemTable st)
        {
            // Reads through the reader/writer handed out by SystemTableCache; true means a table
            // object was returned for the folder.
            ISystemTableReadWrite stb = SystemTableCache.GetSystemTableReaderWriter();
            st = stb.Read(datapath);
            return st != null;
        }

        //load master index datapaths for the specified database_id
        public List<DatapathInformationEx> LoadDataPathsFromMasterIndex(string database_id)
        {
            List<DatapathInformationEx> paths = new List<DatapathInformationEx>();
            // Reads the index for one database ID; a failed read yields an empty list, which
            // IsMasterindexOK treats as not OK.
            MasterIndexReader mir = new MasterIndexReader(database_id);
            bool success;
            List<DatapathInformation> datapaths;
            success = mir.GetDatapaths(out datapaths).IsSuccess;
            if (success)
            {
                foreach (DatapathInformation dp in datapaths)
                {
                    // Each entry is tagged with the requested database ID, because the index read
                    // returns only folder name and ID.
                    paths.Add(new DatapathInformationEx(database_id, dp.ID, dp.DatapathName));
                }
            }
            return paths;    
        }

        /// <summary>
        /// Repairs the index in two committed passes: first it drops entries with invalid folder
        /// names, then it adds drive folders the index lacks. datapaths always receives the index
        /// as reloaded at the end. Both branches return true.
        /// </summary>
        public bool CheckAndRepairMasterIndex(string databaseid, out List<DatapathInformationEx> datapaths)
        {
          bool cancel = false;
          datapaths = new List<DatapathInformationEx>(); 

          // When the check passes, the index is returned unchanged without scanning the drives a
          // second time.
          if (!IsMasterindexOK(databaseid))
          {
              // The drives are scanned again here because IsMasterindexOK keeps its scan result to
              // itself.
              List<DatapathInformationEx> paths_from_drives = this.SearchDrivesForDataPaths(databaseid, true);
              List<DatapathInformationEx> paths_from_index = LoadDataPathsFromMasterIndex(databaseid);

              FileSystemIO fsio = new FileSystemIO();
              // One writer serves both passes; each pass is finished by the static Commit call.
              MasterIndexWriter miw = new MasterIndexWriter(databaseid);
              //remove invalid datapaths from global index
              foreach (DatapathInformationEx dp in paths_from_index)
              {
                  if (!fsio.ValidateDatapathName(dp.DatapathName))
                    miw.RemoveDataPath(dp.Copy());
              }
              // The removals must be committed before the reload below, so the missing-folder
              // comparison sees the index after removal.
              MasterIndexWriter.Commit();

              // A drive folder whose index entry was just dropped for an invalid name shows up as
              // missing in this comparison and is added again below.
              paths_from_index = LoadDataPathsFromMasterIndex(databaseid);
              List<DatapathInformationEx> missing_from_index = CompareMasterIndexes(paths_from_index, paths_from_drives);
              //add missing datapaths
              foreach (DatapathInformationEx dp in missing_from_index)
              {
                // The result of each add is not checked; the reload at the end shows what was
                // actually stored.
                IOResult result = miw.AddExistingDataPath(dp.Get());
              }
              MasterIndexWriter.Commit();

              datapaths = LoadDataPathsFromMasterIndex(databaseid);
              // The flag is set to true on this branch and on the other one, so the caller cannot
              // tell from it whether a repair happened.
              cancel = true;
          }
          else
          {
            cancel = true;
            datapaths.AddRange(LoadDataPathsFromMasterIndex(databaseid));
          }

          return cancel;
        }

        //get database id
        public string GetDatabaseID()
        {
            // The return value of this call is not used; the database ID comes from the settings
            // store read below.
            Utilities.General.GetApplicationWideStorageFolder();
            ApplicationConfigurationStorage<string> settingsFromServer = new ApplicationConfigurationStorage<string>();

            // The database ID is the SerialNumber in the "ApplicationGeneral" settings, with
            // default settings supplied when none are stored.
            ServerGeneralSettings serverGeneral = settingsFromServer.Get("ApplicationGeneral", new ServerGeneralSettings());
            return serverGeneral.SerialNumber;
        }

        //legacy datapaths
        public bool IsLegacyDatapathIndexOkIfNeeded(string datapath)
        {
            // Folders with no legacy data file pass without any index read.
            bool ok = true;
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            //check the index of a legacy format and check if is ok
            if (datafileformat.LegacyDataFileExists(datapath))
            {
                IndexIO iohelper = new IndexIO();
                IndexIO.DatafileInfo dfile;
                // The folder counts as OK when the first placeholder entry can be read from its
                // legacy index; the entry itself is discarded.
                ok = iohelper.GetFromLegacyFirstPlaceholderDataFile(datapath, out dfile);

            }
            return ok;
        }

        /// <summary>
        /// Reads the legacy index entries of a single file type; on failure datafiles stays empty
        /// and an error line goes to the callback.
        /// </summary>
        public bool ReadLegacyDatapathIndex(string datapath, DatafileTypes filetype, out List<IndexIO.DatafileInfo> datafiles)
        {
            datafiles = new List<IndexIO.DatafileInfo>();
            IndexIO iohelper = new IndexIO();
            IOResult result = iohelper.GetDataFileInfoFromLegacyIndex(datapath, new DatafileTypes[] { filetype });

            if(!result.IsSuccess) _message("Index Read Error");
            else
            { 
              // The entries sit in the result's property bag under the shared result-data key,
              // with an empty array if the key is absent.
              IndexIO.DatafileInfo[] dts = result.Properties.Get<IndexIO.DatafileInfo[]>(new Constants().DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, new IndexIO.DatafileInfo[0]);
              datafiles.AddRange(dts);
            }
            return result.IsSuccess;
        }

        /// <summary>
        /// Deletes legacy placeholder files in parallel and returns a summary text of the form
        /// "folder, Total:n, errors:m".
        /// </summary>
        public string FindAndDeletePlaceholders(string datapath)
        {
          V2DataFileFormat datafileformat = new V2DataFileFormat();
          //get placeholder files from the disk
          List<GetFilesInterhop.BasicFileInfo> disk_files = datafileformat.FindLegacyFilesBFI(datapath);
          Constants constants = new Constants();
          // A placeholder is recognised only by size: any legacy file exactly DATA_FILESIZE bytes
          // long is deleted.
          long file_size = constants.DATABASE.DATA_FILESIZE;

          //placeholders are the files of the full data file size
          List<string> placeholders = disk_files.Where(f => f.Size == file_size).Select(f=>f.Name).ToList(); 
          // errors is updated with Interlocked.Increment because the deletions run on several
          // threads at once.
          int errors = 0;

          int count = 1;
          Parallel.ForEach(placeholders, file =>
          {
              // A progress line goes out when the counter reaches a multiple of 100, and the
              // callback's stop request is not acted on inside this loop.
              if (count % 100 == 0)
              {
                  _message(datapath + ", Deleting Placeholder " + count + " of " + placeholders.Count() + ", errors:" + errors.ToString());
              }

              try
              {
                  System.IO.File.Delete(System.IO.Path.Combine(datapath, file));
              }
              catch (Exception)
              {
                  // A failed delete is only counted; the file stays in place and the loop goes on.
                  Interlocked.Increment(ref errors);
              }
              count++;
          });

          return datapath + ", Total:" + placeholders.Count + ", errors:" + errors;
        }

        /// <summary>
        /// Upgrades every folder the database reports, one folder at a time. It returns whether all
        /// folders finished, plus their summaries joined with "; ". dfi_cache keeps each folder's
        /// index entries across calls, so a stopped run can be resumed.
        /// </summary>
        public Tuple<bool,string> UpgradeLegacyFileNames(IORequestGroup iogroup, Dictionary<string, IndexIO.DatafileInfo[]> dfi_cache)
        {
            List<bool> cancelled = new List<bool>();
            List<string> datapaths  = new List<string>();
            SynchronousDatabaseHandler shandler = new SynchronousDatabaseHandler(iogroup);
            List<DatapathInformation> datapaths_from_db = new List<DatapathInformation>();
            // If the folder query fails or returns nothing, the loop below does not run and the
            // summary is "no datapaths to upgrade".
            IOResult result = shandler.GetDatapaths(out datapaths_from_db);
            if (result.IsSuccess && datapaths_from_db.Count > 0)
            {
                datapaths = datapaths_from_db.Select(d => d.DatapathName).ToList();
            }

            _message("UpgradeLegacyFileNames, Datapaths Found : " + datapaths.Count.ToString());

            string r = "";

            if (datapaths.Count == 0) r = "no datapaths to upgrade";

            foreach (string datapath in datapaths)
            {
              // Summaries after the first are separated by "; ", so r reads "D:\a, total:...,
              // cancelled:False; E:\b, total:...".
              if (!String.IsNullOrEmpty(r)) r += "; ";

              IndexIO.DatafileInfo[] dlist = new IndexIO.DatafileInfo[0];
              // A cached entry list from an earlier stopped run is passed in so the legacy index
              // is not read again for that folder.
              if (dfi_cache.ContainsKey(datapath)) dlist= dfi_cache[datapath];
              string upgrade_result = _UpgradeLegacyFileNames(iogroup, datapath, ref dlist);
              // Written back after every folder: a folder that finished gets an empty array, and a
              // stopped folder keeps its entries for the next call.
              dfi_cache[datapath] = dlist;
              r += upgrade_result;
              // Despite its name, the list collects each folder's "completed" flag.
              cancelled.Add(ParseBooleanFromResult(upgrade_result, "completed"));
              //cancel if user requests
              if (ParseBooleanFromResult(upgrade_result, "cancelled") ) 
              {
                  // Folders after a stopped one are not processed and add no flag, so the result
                  // can still be true when every processed folder finished.
                  break;
              }
            }

            // True when no folder reported completed:False; with no folders at all the list is
            // empty and the result is true.
            bool completed = cancelled.Where(c => c == false).Count() == 0;

            _message(String.Format("upgrade ended at {0}", DateTime.Now));
            return new Tuple<bool,string> ( completed, r);
        }

        /// <summary>
        /// Reads a "name:value" flag from a comma-separated summary, returning false when the name
        /// is missing or its value is not a boolean.
        /// </summary>
        public bool ParseBooleanFromResult(string result, string name )
        {
            bool cancelled = false;
            if (!String.IsNullOrEmpty(result))
            {
                // Given "D:\v, total:5, completed:True, cancelled:False" and name "cancelled", the
                // element " cancelled:False" is found and parsed to false.
                string[] elements = result.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                foreach (string element in elements)
                {
                    // The match ignores case and needs the colon, so "cancelled" is not found
                    // inside another field such as "completed:True".
                    if (element.ToLower().Contains(name.ToLower() + ":"))
                    {
                        string[] nameandvalue = element.Split(':');
                        if (nameandvalue.Length >= 2)
                        {
                            // Boolean.TryParse trims surrounding white space, so the leading space
                            // after each comma does not matter.
                            if (!Boolean.TryParse(nameandvalue[1], out cancelled)) cancelled = false;
                            break;
                        }
                    }
                }
            }
            return cancelled;
        }

        /// <summary>
        /// Renames every legacy file in one folder, using the index entry when there is one and the
        /// file's own frame index otherwise. Files that fail both are marked bad. It returns a
        /// summary holding completed and cancelled flags that ParseBooleanFromResult reads. dfi is
        /// emptied only when the run is not stopped.
        /// </summary>
        private string _UpgradeLegacyFileNames(IORequestGroup iogroup, string datapath, ref IndexIO.DatafileInfo[] dfi)
        {
            bool cancel = false;
            _message("Searching datapath for legacy files..." + datapath);
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            string[] files = datafileformat.FindLegacyFiles(datapath);


            if (files.Length == 0) _message("no legacy files to upgrade in " + datapath);
            else
            {
                // Disk names and index names are both lower-cased so the equality match below
                // ignores case.
                files = files.Select(f => f.ToLower()).ToArray();
                _message("legacy files found, reading legacy index..." + datapath);
                // The index is read only when no cached entries were passed in; a resumed run
                // reuses the entries from the stopped one.
                if (dfi.Length == 0)
                {
                    // Reads from a copy of the index file rather than the live one; the copy is
                    // made once and reused on later runs.
                    string db_copy = MakeCopyOfDBIndex(datapath);
                    ReadLegacyUserFilesFromIndex(datapath,db_copy, out dfi);
                    dfi = dfi.Select(d => { d.Datafilename = d.Datafilename.ToLower(); return d; }).ToArray();
                }
            }

            int count = 0;
            int success = 0;
            int fail = 0;
            int regenerated = 0;
            int ignored = 0;
            int bad = 0;
            int notexist = 0;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            foreach (string file in files)
            {  
                bool dealt_with = false;
                // A listed file that no longer exists counts as "not exist" and needs no further
                // handling.
                if (File.Exists(Path.Combine(datapath, file)))
                {
                    // When several index entries share a file name, the first one is used.
                    IndexIO.DatafileInfo[] matches = dfi.Where(d => d.Datafilename == file).ToArray();

                    if (matches.Length > 0)
                    {
                        // An index match is renamed keeping its record ID; a failed rename, like a
                        // file with no match, is counted as fail and falls through to extraction.
                        if (CopyLegacyDataFileToNewFormat(datapath, matches[0], true))
                        {
                            success++;
                            dealt_with = true;
                        }
                        else
                        {
                            fail++;
                            dealt_with = false;
                        }
                    }
                    else fail++;
                }
                else 
                {
                    // Counted as handled so the extraction fallback below is skipped.
                    notexist++;
                    dealt_with = true;
                }

                // Fallback: the file's own frame index is read and the file renamed under the next
                // free name, counted as "extract"; a failed rename here adds to no counter.
                if (!dealt_with)
                {
                    IndexIO.DatafileInfo dfileinfo;
                    // A file whose frame index cannot be read is renamed with a .bad1 extension
                    // and counted as bad.
                    if (GetFileIndexInfo(datapath, file, out dfileinfo))
                    {
                        if (CopyLegacyDataFileToNewFormat(datapath, dfileinfo, false))
                        {
                            regenerated++;
                        }
                    }
                    else
                    {
                      //violation, move file out the way
                      MarkAsBad(datapath, file);
                      bad++;
                    }
                
                }

                count++;

                string total= "00:00:00";
                // The rate is files per minute and stays 0 during the first minute, so no
                // remaining time is estimated that early.
                int perminute = sw.Elapsed.TotalMinutes>=1 ? Convert.ToInt32(count / sw.Elapsed.TotalMinutes) : 0;

                if (perminute > 0)
                {
                  // For example, 300 files done in 2 minutes gives 150 a minute; with 1200 files
                  // left that is 8 minutes, shown as 00:08:00.
                  double minutes = (double)(files.Length - count) / perminute;
                  total = TimeSpan.FromMinutes(minutes).ToString();
                }

                // The progress line doubles as the stop check, so a stop request is seen after
                // each file.
                cancel =_message(String.Format("{0} of {1}, success: {2}, fail: {3}, extract: {4}, not exist: {5}, bad: {6}, minute rate: {7}, time remaining: {8}", count, files.Length, success, fail, regenerated, notexist, bad, perminute, total  ));
                if (cancel)
                {
                   break;
                }
            }//next 

            // Finished means every file ended as success, extract, bad or not exist; with 10
            // files, 7 successes, 2 extracts and 1 bad, 10 <= 10 is true.
            bool completed = (files.Length - ignored) <= (success + regenerated+bad+notexist);

            // Clearing dfi on a full run makes the caller store an empty array, so the next call
            // reads the index copy afresh.
            if (!cancel) dfi = new IndexIO.DatafileInfo[0];

            // The field names here are the ones ParseBooleanFromResult looks up, "completed" and
            // "cancelled"; changing them breaks the caller's parsing.
            return datapath + ", total:" + files.Length+ ", ignored: "+  ignored + ", success: " + success +", fail: " + fail + ", extract: " + regenerated+ ", not exist:" +  notexist  + ", bad:"+bad + ", completed:"+completed.ToString() + ", cancelled:"+cancel.ToString();
        }

        /// <summary>
        /// Returns an empty list when the folder has no legacy data file.
        /// </summary>
        public List<Int32> GetLegacyDataFileID(string datapath)
        {
            List<Int32> id = new List<Int32>();
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            //read the record id's from the index of a legacy format
            if (datafileformat.LegacyDataFileExists(datapath))
            {
                IndexIO iohelper = new IndexIO();
                // Record IDs of both placeholder and video entries are returned.
                int[] ids = iohelper.GetDataFileRecordIDFromLegacyIndex(datapath, new DatafileTypes[] { DatafileTypes.Placeholder, DatafileTypes.Video });
                if (ids.Length > 0) id = new List<int>(ids);
            }
            return id;
        }

        /// <summary>
        /// Renames the file inside the same folder, which counts as the whole conversion; any
        /// exception, such as an existing target or a missing source, gives false.
        /// </summary>
        public bool CopyLegacyDataFileToNewFormat(string datapath, IndexIO.DatafileInfo dfileinfo, bool keep_recordid = false)
        {
            bool isok = false;
            string new_filename = string.Empty;

            // Keeping the record ID builds the new name from the index entry; otherwise the file
            // system helper picks the next free name in the folder.
            if (keep_recordid)
            {
                V2DataFileFormat datafileformat = new V2DataFileFormat();
                new_filename = datafileformat.CreateDatafilename(dfileinfo);
            }
            else
            {
                FileSystemIO fsio = new FileSystemIO();
                new_filename = fsio.GetNextDataFileName(datapath, dfileinfo);
            }
            //just move the file for now
   
            try
            {
                // File.Move throws when the target name already exists, so a file never replaces
                // an existing one here.
                File.Move(Path.Combine(datapath, dfileinfo.Datafilename), Path.Combine(datapath, new_filename));
                isok = true;
            }
            catch (Exception)
            {
            }

            return isok;
        }

        /// <summary>
        /// Builds an index entry from the file itself rather than from the legacy index; false with
        /// dfileinfo null if either read fails.
        /// </summary>
        public bool GetFileIndexInfo(string datapath, string datafile, out IndexIO.DatafileInfo dfileinfo)
        {
            bool success = false;
            dfileinfo = null;
            VideoCapture.VideoIndexing.VideoFileIndexer indexer = new VideoCapture.VideoIndexing.VideoFileIndexer();
            VideoCapture.VideoIndexing.VideoFileFrameIndexTable datatable;
            // Extraction must succeed and yield at least one time entry, since the start and end
            // times below come from that list.
            success = indexer.ExtractIndex(Path.Combine(datapath, datafile), out datatable);
            if (success) success = datatable.TimeIndex.Count > 0;

            if(success)
            {
                long filesize = 0;
                try
                {
                    FileInfo f = new FileInfo(Path.Combine(datapath, datafile));
                    filesize = f.Length;
                }
                catch (Exception)
                {
                }
                // A file whose size cannot be read, or is zero, is rejected even when its frames
                // were indexed.
                success = filesize > 0;
                if (success)
                {
                    dfileinfo = new IndexIO.DatafileInfo();
                    dfileinfo.CameraNumber = datatable.CameraID;
                    dfileinfo.FileType = DatafileTypes.Video;
                    dfileinfo.Codec = 0; 
                    dfileinfo.Datafilename = datafile;
                    // Start and end are the first and last time index entries, and TotalFrames is
                    // their count; with 250 entries, EndTime is entry 249.
                    dfileinfo.StartTime = datatable.TimeIndex[0];
                    dfileinfo.FileSize = filesize;
                    dfileinfo.FrameSize = datatable.ExtendedData[new Constants().PLAYER.EXTENDEDDATAKEYS.RESOLUTION];
                    dfileinfo.TotalFrames = datatable.TimeIndex.Count;
                    dfileinfo.EndTime = datatable.TimeIndex[datatable.TimeIndex.Count - 1];
                }
            }

            return success;
        }

        /// <summary>
        /// Renames a file to the same name with a .bad1 extension, for example x.dat to x.bad1;
        /// failures are ignored and the file stays as it was.
        /// </summary>
        public void MarkAsBad(string datapath,string data_filename)
        {
            try
            {
                string no_ext = Path.GetFileNameWithoutExtension(data_filename);
                File.Move(Path.Combine(datapath, data_filename), Path.Combine(datapath, no_ext + ".bad1"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the data IDs of one folder's files that no daytable holds. Both dictionaries are
        /// filled on first use and reused. The folder cache lasts across calls of
        /// CheckAndFixDayTables, and the daytable cache lasts for one call across all its folders.
        /// </summary>
        public List<Int64> GetDataIDMissingFromDayTables(IORequestGroup iogroup, DatapathInformation dpi, ref Dictionary<long, List<long>>  daytable_dataid_cache, ref Dictionary<string, List<long>> datapath_dataid_cache)
        {
            _message("Searching for ID that exist in the database, but are missing from the Daytables");
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            _message("Getting all record id's in : " + dpi.DatapathName);
            List<Int64> all_data_id = new List<Int64>();
            // The disk is scanned only when the folder has no cached ID list; later calls work on
            // a copy so the cached list keeps every ID.
            if (!datapath_dataid_cache.ContainsKey(dpi.DatapathName))
            {
              List<int> record_id_from_disk = datafileformat.FindDataFileID(dpi.DatapathName);
                _message("Converting record id's to data id's for : " + dpi.DatapathName);
              // Record numbers on disk are combined with the folder's ID into data IDs, the form
              // the daytables hold.
              all_data_id = record_id_from_disk.Select(i => General.ConvertToDataID(dpi.ID, i)).ToList();
              datapath_dataid_cache[dpi.DatapathName] = new List<Int64>(all_data_id);
            }
            else
            {
              all_data_id = new List<long>(datapath_dataid_cache[dpi.DatapathName]);
            }

            _message("Loading daytable collection");
            DayTableCollection dtc;
            // If the daytable collection cannot be loaded, every ID found on disk is returned as
            // missing.
            if (DayTableCache.GetDayTableCollection(out dtc))
            {
                int count = 1;
                List<long> daytable_id = dtc.GetAllDayTableID();
                foreach (long id in daytable_id)
                {
                    _message("Checking daytable : " + count + " of " + daytable_id.Count + " for : " + dpi.DatapathName);
                    List<long> dataids = new List<long>();

                    // Only daytables that load are cached; one that fails is left out and its IDs
                    // are not subtracted.
                    if (!daytable_dataid_cache.ContainsKey(id))
                    {
                        DayTable dt;
                        if (DayTableCache.GetDayTable(id, out dt))
                        {
                            dataids = dt.GetDataIDs();
                            daytable_dataid_cache[id] = dataids;
                        }
                    }

                    if (daytable_dataid_cache.ContainsKey(id))
                    {
                       // Except removes every ID the daytable holds and also drops duplicates from
                       // the remaining list.
                       all_data_id = all_data_id.Except(daytable_dataid_cache[id]).ToList();
                    }

                    count++;
                }
            }

            _message(all_data_id.Count + " not in daytables , from : " + dpi.DatapathName);
            return all_data_id;
        }

        /// <summary>
        /// Returns IDs that a daytable holds but no cached folder list contains. Only folders
        /// already in datapath_dataid_cache are considered, so the disk scan must run first.
        /// </summary>
        private List<Int64> GetDataIDInvalidInDayTables(Dictionary<Int64, List<Int64>> daytable_dataid_cache, Dictionary<string, List<Int64>> datapath_dataid_cache)
        {
          int count = 1;
          List<Int64> all_data_id = new List<Int64>();
          foreach (Int64 daytable_id in daytable_dataid_cache.Keys)
          {
            _message("Checking DayTable " + count + " of " + daytable_dataid_cache.Keys.Count + " for invalid data");
            // For example, a daytable with {1,2,3} and folder lists {1} and {3} leaves {2} as
            // invalid.
            List<Int64> invalid_id = new List<long>(daytable_dataid_cache[daytable_id]);
            foreach (string datapath in datapath_dataid_cache.Keys)
            {
              invalid_id = invalid_id.Except(datapath_dataid_cache[datapath]).ToList();
            }

            all_data_id.AddRange(invalid_id);
            count++;
          }
          _message(all_data_id.Count + " invalid data id's found in DayTables");
          return all_data_id;
        }

        /// <summary>
        /// Drops the daytable of each collection date the database no longer reports.
        /// </summary>
        private void RemoveInvalidDaytableDates(IORequestGroup iogroup)
        {
          _message("Loading daytable collection");
          DayTableCollection dtc;
          if (DayTableCache.GetDayTableCollection(out dtc))
          {
            SynchronousDatabaseHandler shandler = new SynchronousDatabaseHandler(iogroup);

            DateTime[] dates = dtc.GetDates();
            foreach (DateTime date in dates)
            {
              _message(String.Format("Checking if date exists in db : {0}", date.Date));
              // The check uses the date part only, so a stored time of day does not affect the
              // lookup.
              if (!shandler.DateExists(date.Date).IsSuccess)
              {
                _message("Removing date not found in db , " + date.Date.ToString());
                List<long> dt_invalid_date = dtc.GetDayTableID(date.Date);

                // Only the first daytable found for a date is removed.
                if(dt_invalid_date.Count>0) DayTableCache.RemoveDayTable(dt_invalid_date[0]);
              }
            }
          }
        }

        /// <summary>
        /// Groups the batch of invalid IDs by daytable and removes each group in one call. The
        /// ID-to-daytable mapping comes from the cache built during the scan, so IDs not found in
        /// it are skipped.
        /// </summary>
        private void RemoveInvalidIDFromDayTables(IORequestGroup iogroup, List<Int64> invaid_id, Dictionary<long, List<long>> daytable_dataid_cache, int batch_amount, int iteration, int total_invalid_id)
        {
          _message("Removing invalid id's from Daytables");

          Dictionary<long, List<long>> invalid_daytable_id = new Dictionary<long, List<long>>();
          foreach (long id in invaid_id)
          {
            //find daytable id using cached data
            List<long> dt_id = daytable_dataid_cache.Where(d => d.Value.Contains(id)).Select(d => d.Key).ToList();
            if (dt_id.Count > 0)
            {
              // An ID held by more than one daytable is removed only from the first one found in
              // the cache.
              if (!invalid_daytable_id.ContainsKey(dt_id[0])) invalid_daytable_id[dt_id[0]] = new List<long>();
              invalid_daytable_id[dt_id[0]].Add(id);
            }
          }

          int count = 1; 
          foreach(KeyValuePair<long,List<long>> idx in invalid_daytable_id)
          {
            DayTable dt;
            if (DayTableCache.GetDayTable(idx.Key, out dt))
            {
              // Continues the numbering across batches: iteration 2 with batch size 100 at count 3
              // shows 203.
              int current_iteration = iteration * batch_amount + count;
              _message(String.Format("Removing invalid id's from daytable {0} of {1} , {2}", current_iteration, total_invalid_id, dt.Date.Value.ToLongDateString()));
              // Removal goes through the cache using the daytable's own DataID, not the dictionary
              // key.
              DayTableCache.RemoveDataID(dt.DataID.Value, idx.Value);
            }
            count++;
          }
        }

        /// <summary>
        /// Looks up each missing ID in the database and adds its file information to the daytables.
        /// IDs the lookup cannot find are skipped.
        /// </summary>
        private void AddMissingIDToDayTables(IORequestGroup iogroup, List<Int64> missing_from_dt, int batch_amount, int iteration, int total_missing_id, Stopwatch sw)
        {
          SynchronousDatabaseHandler shandler = new SynchronousDatabaseHandler(iogroup);

          // The stopwatch belongs to the caller and is started only once, so the rate covers the
          // whole check and not only this batch.
          if (!sw.IsRunning) sw.Start();
          int count = 1;
          foreach (long id in missing_from_dt)
          {
            IndexIO.DatafileInfo dfi;
            // The lookup reports the file's folder in its result properties under "datapath"; an
            // empty string is passed when that property is absent.
            IOResult result = shandler.FindData(id, out dfi);

            if (result.IsSuccess)
            {
              int current_iteration = iteration * batch_amount + count;
              //add to daytable
              string total = "00:00:00";
              // The rate uses the position across batches, so with 500 IDs handled in 5 minutes it
              // is 100 a minute.
              int perminute = sw.Elapsed.TotalMinutes >= 1 ? Convert.ToInt32(current_iteration / sw.Elapsed.TotalMinutes):0;

              if (perminute > 0)
              {
                 double minutes = (double)(total_missing_id - current_iteration) / perminute;
                 total = TimeSpan.FromMinutes(minutes).ToString();
              }

              _message(String.Format("Adding id {0} of {1} to DayTable, {2}, minute rate : {3}, time remaning : {4}", current_iteration, total_missing_id, dfi.StartTime.ToLongDateString(), perminute, total));
              if(!DayTableCache.AddDataFileInfo(id, dfi, result.Properties.Get<string>("datapath", String.Empty), true)) 
              {
              }
            }

            count++;
          }
        }

        /// <summary>
        /// Works in batches of process_amount: the first pass scans all folders for missing IDs and
        /// then finds invalid ones. Each pass removes up to that many invalid IDs and adds up to
        /// that many missing ones, until both lists are empty or a stop is requested.
        /// datapath_dataid_cache is kept for the next call unless everything finished.
        /// </summary>
        public string CheckAndFixDayTables(IORequestGroup iogroup, ref Dictionary<string, List<long>> datapath_dataid_cache, int process_amount)
        {
          string result = string.Empty;
          List<Int64> missing_from_daytable = new List<Int64>();
          List<Int64> invalid_in_db = new List<Int64>();
          bool more_to_do = true;

          // A failed master index check skips all daytable work, and more_to_do keeps its initial
          // true.
          bool masterindex_ok = IsMasterindexOK(iogroup.DatabaseID);

          int iterations = 0;
          int total_missing = 0;
          int total_invalid = 0;
          bool cancel = false;

          // Rebuilt on every call, so the daytables are read again each time while the folder scan
          // results may be reused.
          Dictionary<long, List<long>> daytable_dataid_cache = new Dictionary<Int64, List<long>>();

          if (masterindex_ok)
          {
            _message("DayTable check, Master index ok");
            SynchronousDatabaseHandler shandler = new SynchronousDatabaseHandler(iogroup);
            List<DatapathInformation> datapaths;
            shandler.GetDatapaths(out datapaths);

            cancel = _message("DayTable check, found : " + datapaths.Count + " datapaths");
            if (!cancel)
            {
              Stopwatch sw = new Stopwatch();

              bool scancomplete = false;
              bool invalidscancomplete = false;
                
              // For example, with process_amount 100, 250 invalid and 30 missing IDs, passes
              // handle 100, 100 and 50 invalid IDs and all 30 missing in the first, ending after 3
              // iterations.
              do
              {
                // Both scans run only in the first pass; a stop during the scan leaves the missing
                // list partly filled.
                if(!scancomplete)
                { 
                  foreach(DatapathInformation datapath in datapaths)
                  {
                    cancel = _message("DayTable check, scanning " + datapath.DatapathName);
                    if (!cancel)
                    {
                      missing_from_daytable.AddRange(GetDataIDMissingFromDayTables(iogroup, datapath, ref daytable_dataid_cache, ref datapath_dataid_cache));
                      cancel = _message("DayTable check, finished scanning " + datapath.DatapathName);
                    }
                    if (cancel)
                    {
                      break; 
                    }
                  }
                  // Totals are fixed after the scans and used as the denominators in progress
                  // lines for all later batches.
                  total_missing = missing_from_daytable.Count;
                  scancomplete = true;
                }

                if (!cancel)
                {
                  // The invalid scan uses the daytable cache filled during the missing-ID scan, so
                  // it must come after it.
                  if (!invalidscancomplete)
                  {
                   invalid_in_db = GetDataIDInvalidInDayTables(daytable_dataid_cache, datapath_dataid_cache);
                   total_invalid = invalid_in_db.Count;
                   invalidscancomplete = true;
                  }

                  cancel = _message("DayTable check, removing invalid data id's");
                  if (!cancel)
                  {
                    // Take returns at most process_amount IDs; a zero or negative amount takes
                    // none, so the lists never shrink and the loop ends only on a stop request.
                    List<Int64> job_not_exist = invalid_in_db.Take(process_amount).ToList();
                    RemoveInvalidIDFromDayTables(iogroup,job_not_exist, daytable_dataid_cache, process_amount, iterations, total_invalid);
                    // Removes every copy of the batch's IDs from the pending list, so the next
                    // pass starts at the following IDs.
                    invalid_in_db.RemoveAll(j => job_not_exist.Contains(j)); 

                    cancel = _message("DayTable check, adding missing data id's");
                    if (!cancel)
                    {
                      List<Int64> job_missing_from_dt = missing_from_daytable.Take(process_amount).ToList();
                      AddMissingIDToDayTables(iogroup,job_missing_from_dt, process_amount, iterations, total_missing, sw);
                      missing_from_daytable.RemoveAll(j => job_missing_from_dt.Contains(j));
                    }
                  }
                }

                // A stop forces more_to_do to true, so the summary shows unfinished work and the
                // folder cache is kept for the next call.
                if (!cancel) more_to_do = (invalid_in_db.Count > 0 || missing_from_daytable.Count > 0); else more_to_do = true;
                iterations++;
              } while (more_to_do && !cancel);
            }
          }
          else _message("DayTable check, Master Index not ok, stopping.");

          // Once everything is done, the caller's folder cache is replaced with an empty one, so
          // the next call scans the disks again.
          if (!more_to_do)
          {
            datapath_dataid_cache = new Dictionary<string, List<Int64>>();
          }
          
          // The summary uses "name:value" fields separated by commas, the same form
          // ParseBooleanFromResult reads.
          string r = "iterations:" + iterations + ", process amount:" + process_amount + ", more to do:" + more_to_do.ToString() + ", missing from daytables:" + total_missing + ", invalid:" + total_invalid + ", masterindex ok:" + masterindex_ok.ToString() + ", cancelled:" + cancel.ToString();
          return r;
        }

        /// <summary>
        /// Returns only the copy's file name, which ReadLegacyUserFilesFromIndex uses as the index
        /// file name inside the same folder.
        /// </summary>
        public string MakeCopyOfDBIndex(string datapath)
        {
            IndexIO iohelper = new IndexIO();
            string full_dbfilename = iohelper.GetDatapathIndexDBFileNamePath(datapath);
            FileSystemIO fsio = new FileSystemIO();
            string copy_dbfilename = "index_upgradecopy.mdb";

            // An existing copy is kept as it is, so every later upgrade run reads the same
            // snapshot of the index.
            if (!File.Exists(Path.Combine(datapath, copy_dbfilename)))
            {
                
              fsio.CopyFile(full_dbfilename, Path.Combine(datapath, copy_dbfilename),false);
            }

            return copy_dbfilename;
        }

        /// <summary>
        /// Reads only video entries, from the index file named by index_filename instead of the
        /// default one; datafiles is empty on failure.
        /// </summary>
        public bool ReadLegacyUserFilesFromIndex(string datapath, string index_filename, out IndexIO.DatafileInfo[] datafiles)
        {
            datafiles = new IndexIO.DatafileInfo[0];
            IndexIO iohelper = new IndexIO();
            // Points the helper at the copy made by MakeCopyOfDBIndex before the read.
            iohelper.CustomDBIndexFilename = index_filename;
            IOResult result = iohelper.GetDataFileInfoFromLegacyIndex(datapath, new DatafileTypes[] { DatafileTypes.Video});
            if (result.IsSuccess)
            {
                datafiles = result.Properties.Get<IndexIO.DatafileInfo[]>(new Constants().DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, new IndexIO.DatafileInfo[0]);
            }

            return result.IsSuccess;
        }

        #region "DatapathInformationEx"
        /// <summary>
        /// Adds the owning database ID to a folder entry, so drive scans and index reads can be
        /// compared per database.
        /// </summary>
        public class DatapathInformationEx : DatapathInformation
        {
            public DatapathInformationEx(string folder) : 
                base(folder)
            {
            }

            /// <summary>
            /// Sets the database ID and datapath ID along with the folder name passed to the base
            /// type.
            /// </summary>
            public DatapathInformationEx(string database_id, int datapath_id, string folder) :
                base(folder)
            {
                DatabaseID = database_id;
                ID = datapath_id;
            }

            /// <summary>
            /// Builds a plain entry with only folder name and ID; the database ID is dropped, which
            /// is the form the index writer receives.
            /// </summary>
            public DatapathInformation Get()
            {
                DatapathInformation dp = new DatapathInformation(this.DatapathName);
                dp.ID = this.ID;
                return dp;
            }

            /// <summary>
            /// Compared exactly by CompareMasterIndexes and checked for duplicates only through ID.
            /// </summary>
            public string DatabaseID { get; set; }
        }
        #endregion
    }
}
