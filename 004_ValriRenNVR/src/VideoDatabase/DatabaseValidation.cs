/*
 * Finds, checks and repairs the on-disk datapaths of a video database, and rewrites the database
 * ID stored in their system tables. The public entry points run private worker methods inside a
 * modal progress dialog and pass them a string-keyed state dictionary; results come back through
 * the dialog's return value or through that same dictionary. The repair flow works in stages. It
 * first registers orphaned datapaths, then reconciles each datapath's index with the files on disk
 * and rewrites its system table. Last, it adds that datapath's files to the day tables, and only
 * after every datapath has been handled does it prune day-table entries for IDs that did not
 * survive. Every stage reports progress through the supplied callback and writes its outcome to
 * the log.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Has no state of its own beyond one constants instance; each worker creates its own handlers,
    /// readers and writers from the IORequestGroup it is given, so calls do not share cached
    /// objects.
    /// </summary>
    public class DatabaseValidation : LoggingBase
    {
        private Constants _constants = new Constants();

        /// <summary>
        /// Reads the ServerGeneralSettings stored under "ApplicationGeneral", falling back to a
        /// fresh settings object when none is stored. It returns a one-element list holding that
        /// object's SerialNumber.
        /// </summary>
        public List<string> GetDatabaseID()
       {
           ApplicationConfigurationStorage<string> storage = new ApplicationConfigurationStorage<string>();
           ServerGeneralSettings general_settings = storage.Get<ServerGeneralSettings>("ApplicationGeneral", new ServerGeneralSettings());
           string database_id = general_settings.SerialNumber;
           return (new List<string>() { database_id});
       }
       /// <summary>
       /// Runs _AsyncBasicValidation inside a modal progress dialog that cannot be cancelled and
       /// shows no success, failure or cancellation message. The dialog's boolean result is
       /// returned unchanged, so the caller must report the outcome itself.
       /// </summary>
       public bool BasicValidation(Window owner, IORequestGroup iogroup)
       {
           Dictionary<string, object> state = new Dictionary<string, object>();
           state["iogroup"] = iogroup;
           bool ok = AsyncProgressDialog.ShowDialog(new ProgressDialogInitArgs() { State = state,
               BottomMessage = "Please Wait...", TopMessage ="Validating Database : " + iogroup.DatabaseID,
               Callback = _AsyncBasicValidation, DisplayCancellationMessage = false, DisplayFailureMessage = false, DisplaySuccessMessage = false, Owner = owner, SupportsCancellation = false});
           return ok;   
       }
       /// <summary>
       /// Runs the full repair in _AsyncFixDatapath under the same silent, non-cancellable dialog
       /// as BasicValidation, centred on the owner window, and returns the dialog's result.
       /// </summary>
       public bool FixErrors(Window owner, IORequestGroup iogroup)
       {
           Dictionary<string, object> state = new Dictionary<string, object>();
           state["iogroup"] = iogroup;
           bool ok = AsyncProgressDialog.ShowDialog(new ProgressDialogInitArgs() { BottomMessage = "Please Wait...", 
               Callback = _AsyncFixDatapath, DisplayCancellationMessage = false, DisplayFailureMessage = false, DisplaySuccessMessage = false, Owner = owner, StartupLocation = WindowStartupLocation.CenterOwner, State = state,
               TopMessage = "Validating Database : " + iogroup.DatabaseID, SupportsCancellation = false});
           return ok;   
       }
       /// <summary>
       /// The dialog's own return value is ignored. The result is read back from the "systemtables"
       /// key that _FindOrphanedDatapathsAsync writes into the shared state, so this works only if
       /// that callback actually ran to the point of storing it; otherwise the dictionary indexer
       /// throws KeyNotFoundException.
       /// </summary>
       public Dictionary<string, IndexIO.SystemTable> FindOrphanedDatapathsAsync(Window owner, IORequestGroup iogroup, bool auto_add_missing, bool include_unknown_paths)
       {
           Dictionary<string, object> state = new Dictionary<string, object>();
           state["iogroup"] = iogroup;
           state["autoadd"] = auto_add_missing;
           state["includeunknown"] = include_unknown_paths;
           AsyncProgressDialog.ShowDialog(owner, _FindOrphanedDatapathsAsync, state);
           return (Dictionary<string, IndexIO.SystemTable>)state["systemtables"];
       }
       /// <summary>
       /// Unpacks the three settings placed in the state by FindOrphanedDatapathsAsync, runs the
       /// search, and stores the found tables back under "systemtables" for the caller. It returns
       /// true whatever the search found.
       /// </summary>
       private bool _FindOrphanedDatapathsAsync(object state, ProgressUIUpdateCallbackDelegate async_cb)
       {
           Dictionary<string, object> state_dictionary= (Dictionary<string, object>)state;
           IORequestGroup iogroup = (IORequestGroup)state_dictionary["iogroup"];
           bool auto_add_missing = (bool)state_dictionary["autoadd"];
           bool include_unknown_paths = (bool)state_dictionary["includeunknown"];
               Dictionary<string,IndexIO.SystemTable> system_Tables =_FindOrphanedDataPaths(async_cb,iogroup,auto_add_missing, include_unknown_paths);
           state_dictionary["systemtables"] = system_Tables;
          
          
           return true;   
       }
       /// <summary>
       /// Read-only check. It fails as soon as any datapath carrying this database ID is found on a
       /// drive root but is not registered in the database; nothing is added because auto-add is
       /// off. It then needs at least one registered datapath, a passing per-datapath validation
       /// for every one, and finally a successful day-table load.
       /// </summary>
       private bool _AsyncBasicValidation(object state, ProgressUIUpdateCallbackDelegate async_cb)
       {  
           Dictionary<string, object> state_dictionary= (Dictionary<string, object>)state;
           IORequestGroup iogroup = (IORequestGroup)state_dictionary["iogroup"];
           IOResult ior = new IOResult();
           ior.Set(_FindOrphanedDataPaths(async_cb,iogroup, false, false).Count == 0);
           if (ior.IsSuccess)
           {
               SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
             
               // Reached only when no orphaned datapath was found, so the datapath list below
               // reflects everything that belongs to this database.
               async_cb("Finding datapaths...");
               List<DatapathInformation> dps;
               ior = dbh.GetDatapaths(out dps);
               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", "Found Datapath Count : " + dps.Count.ToString());
               // An empty datapath list counts as failure, so a database with no datapaths never
               // passes basic validation.
               ior.Set(dps.Count>0);
              if (ior.IsSuccess)
              {
                  foreach (DatapathInformation dp in dps)
                  {
                      async_cb("Checking " + dp.DatapathName+"...");
                      dbh.RequestTimeout = 60000;
                           IOResult validation_result = dbh.BasicDataPathValidation(dp.DatapathName);
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", "Datapath Found : " + dp.DatapathName);
                         _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", dp.DatapathName + ", validation result : " + validation_result.IsSuccess.ToString());
                      
                      // A failing datapath marks the overall result as failed but the loop
                      // continues, so every datapath is still checked and logged.
                      if (validation_result.IsSuccess == false)
                           {
                               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", dp.DatapathName + ", Error : " + validation_result.Message);
                               ior.Set(false);
                           }
                  }
              }
                  // The day tables are loaded only when every datapath passed. The load's result
                  // becomes the final answer, and the lists of problem IDs it returns are not
                  // examined here.
                  if (ior.IsSuccess)
                  {
                      VideoDatabaseDayTableRebuilder vd = new VideoDatabaseDayTableRebuilder();
                      List<long> error_dataids = null;
                      Dictionary<long, List<long>> error_emptyqueues = null;
                      ior.Set(vd.LoadDayTablesFromDisk(iogroup, out error_dataids, out error_emptyqueues, true));
                      _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", "Daytable Validation result : " + ior.IsSuccess.ToString());
                  }
                  _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncBasicValidation", "Basic Validation passed : " + ior.IsSuccess.ToString());
               
           }

            return ior.IsSuccess;
       }
       /// <summary>
       /// Repair pass that changes both the index and the files on disk. Orphaned datapaths are
       /// registered first, so the GetDatapaths call below already includes them. Datapaths whose
       /// folder is absent or unreadable are dropped for this run only. Each remaining one then has
       /// its index reconciled with its folder, its system table rebuilt, and its files added to
       /// the day tables, and after the loop the day tables are pruned. It returns false when the
       /// datapath list cannot be read or when no datapath is left after the disk check.
       /// </summary>
       private bool _AsyncFixDatapath(object state, ProgressUIUpdateCallbackDelegate async_cb)
       {
           Dictionary<string, object> state_dictionary= (Dictionary<string, object>)state;
           IORequestGroup iogroup = (IORequestGroup)state_dictionary["iogroup"];
           // Called with auto-add enabled and unknown paths excluded. Its returned dictionary is
           // not used; only the side effect of registering missing datapaths matters here.
           _FindOrphanedDataPaths(async_cb, iogroup, true, false);
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           dbh.RequestTimeout = 60000;
           DataPathWriter dpw = new DataPathWriter(iogroup.DatapathIndexRequestHandler);
           async_cb("Finding datapaths...");
           List<DatapathInformation> dps;
           IOResult ior = dbh.GetDatapaths(out dps);
           DatapathIndexInformation dpi = null;
               if (ior.IsSuccess)
               {
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Found Datapath Count : " + dps.Count.ToString());
                   // Despite its name, this list gathers the datapaths that are missing from disk
                   // or whose existence check threw. These are removed from dps below, so the
                   // repair touches only folders that actually exist.
                   List<DatapathInformation> found_ondisk = new List<ValriRen.NVR.Database.LowLevel.DatapathInformation>();
                   foreach(DatapathInformation dp in dps)
                   {
                       DatapathInformation _dp = dp;
                       _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Datapath Found : " + _dp.DatapathName);
                       try
                       {
                           if (System.IO.Directory.Exists(_dp.DatapathName))
                           {
                               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Datapath Exists On Disk : " + _dp.DatapathName);

                           }
                           else
                           {
                               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Datapath Not Found On Disk : " + _dp.DatapathName);
                               found_ondisk.Add(_dp);
                           }
                          
                       }
                       catch (Exception exp)
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Error Finding On Disk : " + _dp.DatapathName + " , Error : " + exp.Message);
                           found_ondisk.Add(_dp);
                       }
                   }

                   // The removal runs after the scan instead of inside it because the scan loop
                   // enumerates dps, and modifying a List while enumerating it throws.
                   foreach (DatapathInformation a in found_ondisk)
                   {
                       DatapathInformation _dp = a;
                       dps.Remove(_dp);
                   }

                   // Collects the data IDs of every datapath that is fully repaired in this run;
                   // the final pruning step uses this list to decide which day-table entries to
                   // keep.
                   List<long> valid_userdatafile_ids = new List<long>();
                   foreach(DatapathInformation dp in dps)
                   {
                       DatapathInformation _dp = dp;
                       // dpi is replaced on every call; _GetDatapathIndexInformation always sets
                       // it to a new object, so later steps in this iteration see only the current
                       // datapath's index.
                       ior = _GetDatapathIndexInformation(iogroup,async_cb,_dp,out dpi);
                       if (ior.IsSuccess)
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", "_GetDatapathIndexInformation contents : " + dpi.ToString());
                           List<string> physical = null;
                           ior = _GetPhysicalFileInformation(iogroup, async_cb, _dp.DatapathName, out physical);
                           // If the physical listing is not attached, PhysicalFileNames stays as
                           // the empty list from the constructor.
                           if (ior.IsSuccess) dpi.PhysicalFileNames = physical;
                       }
                       else _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", "1st call to _GetDatapathIndexInformation failed");

                       if (ior.IsSuccess)
                       {
                           // Compares the index names against the disk names. For example, with
                           // user files {a,b}, placeholders {p} and disk files {a,p,x}, file b is
                           // missing from disk and x is missing from the index.
                           DatapathIndexInformation.MissingFilenameInformation mfi = dpi.GetMissingFilenameInformation(async_cb,_dp.DatapathName);
                           _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", "MissingFilenameInformation contents : " + mfi.ToString());
                           async_cb("Removing files from index\r\n" +  _dp.DatapathName + " \r\nthat are not on disk...");
                           // Deletes the index records of files missing from disk. Both user files
                           // and placeholders are matched by name, and dpi.UserDatafilesDataIDs is
                           // passed in so the IDs of deleted records are removed from it directly.
                           ior = _RemoveFilesFromIndexThatAreNotOnDisk(iogroup, _dp.DatapathName, _dp.ID, mfi.AllFilenamesMissingFromDisk,dpi.GetMergedDatafileInformation(),dpi.UserDatafilesDataIDs);
                           if (ior.IsSuccess)
                           {
                              _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", mfi.PhysicalFilenamesMissingFromIndex.Count.ToString() + ", Files found that are missing from the index of " + _dp.DatapathName);
                              if (mfi.PhysicalFilenamesMissingFromIndex.Count > 0)
                              {
                                  
                                  // Each file on disk that the index does not know about is either
                                  // added to the index (placeholders, and videos whose frame index
                                  // can be read) or deleted from disk.
                                  async_cb("Removing files from disk\r\nthan are not in index\r\r" + _dp.DatapathName);
                                  long freespace_added=0;
                                  // The returned result and freespace_added are not used for the
                                  // outcome; ior is replaced by the re-read just below.
                                  ior = _AttemptAddFilesFromDiskNotInIndex(iogroup,async_cb,_dp.DatapathName,mfi.PhysicalFilenamesMissingFromIndex, out freespace_added);
                              }

                              // The index information is read again because the removals and
                              // additions above changed the index, and the system table is rebuilt
                              // from the new user and placeholder totals.
                              ior = _GetDatapathIndexInformation(iogroup, async_cb, _dp, out dpi);
                              if(ior.IsSuccess)
                              {
                              _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", "_GetDatapathIndexInformation contents : " + dpi.ToString());

                          
                                  _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath",_dp.DatapathName + ", Writing a new system table");
                                  IndexIO dp_index = new IndexIO();
                                  // Writes the rebuilt system table straight to the datapath's
                                  // index file, then asks the DataPathWriter to reload it so its
                                  // cached copy matches the new values. A failed reload is only
                                  // logged.
                                  ior.Set(dp_index.Add(_dp.DatapathName, dpi.SystemTable));
                                  if (ior.IsSuccess)
                                  {
                                      _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath",_dp.DatapathName + ", Updated System table : " + dpi.SystemTable.ToString());
                                          _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", _dp.DatapathName + ", System table update success : " + ior.IsSuccess.ToString());
                                          if (dpw.ForceReloadSystemTable(_dp.DatapathName).IsSuccess)
                                              _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", _dp.DatapathName + ", Updated cached systemtable ok");
                                          else
                                              _WriteToLog(LoggingBase.LogActivityType.Error, "AsyncFixdatapath", _dp.DatapathName + ", Failed to update cached systemtable");
                                  }
                                  else _WriteToLog(LoggingBase.LogActivityType.Error, "AsyncFixdatapath", _dp.DatapathName + ", Failed to commit the system table to disk");
                              }
                              else
                              {
                                  _WriteToLog(LoggingBase.LogActivityType.Error, "AsyncFixdatapath", "2nd call to _GetDatapathIndexInformation failed");
                              }
                           }
                           else  _WriteToLog(LoggingBase.LogActivityType.Error, "AsyncFixdatapath", "_RemoveFilesFromIndexThatAreNotOnDisk failed");

                       }

                       // Only a datapath whose steps all succeeded contributes its data IDs. Any
                       // IDs missing from valid_userdatafile_ids are what the pruning step after
                       // the loop receives as not valid.
                       if (ior.IsSuccess)
                       {
                           valid_userdatafile_ids.AddRange(dpi.UserDatafilesDataIDs);
                           ior = _AddDataFileInformationToDayTables(iogroup,async_cb,_dp.ID,dpi.UserDatafiles, dpi.UserDatafilesDataIDs);
                           // The day-table result is discarded and the iteration is treated as
                           // successful, so a problem adding entries does not stop the remaining
                           // datapaths.
                           ior.Set(true);
                       }

                     
                   }

                   // Must run after the loop, once every datapath has added its IDs; pruning
                   // earlier would remove entries that belong to datapaths not yet processed. Its
                   // result becomes the method's result.
                   ior = _RemoveInvalidDayTableDataIDs(iogroup, async_cb, valid_userdatafile_ids);

                   // Covers the case where every registered datapath was dropped by the disk
                   // check, and forces failure even if pruning succeeded.
                   if (dps.Count == 0)
                   {
                       ior.Set(false);
                       _WriteToLog(LoggingBase.LogActivityType.Information, "AsyncFixdatapath", "No valid Datapaths found");
                   }
                  }
            return ior.IsSuccess;
       }

       /// <summary>
       /// Searches the root of every drive for datapath folders and reads each folder's system
       /// table. Readable tables are keyed by path; unreadable folders are given placeholder tables
       /// only when include_unknown_paths is set. With no request group it returns everything
       /// found. With a group it returns only folders whose table's database ID matches the group's
       /// and that the database does not already list, and it registers each of them when
       /// auto_add_missing is set. It returns an empty dictionary when the search or the database
       /// lookup fails.
       /// </summary>
       public Dictionary<string,IndexIO.SystemTable> _FindOrphanedDataPaths(ProgressUIUpdateCallbackDelegate async_cb, IORequestGroup iorequest_group, bool auto_add_missing, bool include_unknown_paths)
       {
           if (async_cb != null) async_cb("Searching For Orphaned Datapaths");
           if (iorequest_group!=null) _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Searching for orphaned datapaths that belong to : " + iorequest_group.DatabaseID);
           Dictionary<string, IndexIO.SystemTable> paths = new Dictionary<string, IndexIO.SystemTable>();
           
           
           // Built without a request handler because it is used here only to search drives, not to
           // talk to a running datapath index.
           DataPathReader dbi = new DataPathReader(null);
           _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Searching drives, root only");
           // The log line above describes this search as covering drive roots only.
           IOResult ior = dbi.SearchForDataPaths(System.IO.DriveInfo.GetDrives(), true);
           if (ior.IsSuccess)
           {
               _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Found datapaths, checking for matching database id");
               List<string> datapd = new List<string>();
               datapd = ior.GetDataProperty<List<string>>( datapd);

               IndexIO dpio = new IndexIO();
               if (async_cb != null) async_cb("Reading Index information...");
                   List<string> others = new List<string>();
                   List<int> check_id = new List<int>();
               foreach (string  path in datapd)
               {
                   IndexIO.SystemTable st = null;
                   if(dpio.GetDataPathSystemTable(path, out st))
                   {
                     paths[path]=st;
                       // The IDs of readable tables are recorded so that the placeholder entries
                       // below avoid reusing them.
                       check_id.Add(st.DatapathID);
                   }
                   else
                   {
                       others.Add(path);
                   }
               }

               if(include_unknown_paths)
               {
                   MasterIndexIO.MasterIndex mi = new MasterIndexIO.MasterIndex();
                   // Each unreadable folder gets a new datapath ID from MasterIndex, regenerated
                   // until it differs from every ID read from a real table. Its database ID is
                   // "UNKNOWN_" plus its position in the list, for example "UNKNOWN_0" and
                   // "UNKNOWN_1" for two such folders.
                   for(int a=0;a<others.Count;a++)
                   {
                       int id = 0;
                       do
                       {
                          id = mi.CreateDataPathID();
                       }
                       while(check_id.Contains(id));
                       IndexIO.SystemTable st = new IndexIO.SystemTable();
                       st.DatabaseID = "UNKNOWN_" + a.ToString();
                       st.DatapathID = id;
                       paths[others[a]]=st;
                   }
               }
   
               if (iorequest_group != null)
               {
                   Dictionary<string, IndexIO.SystemTable> matching_ids = new Dictionary<string, IndexIO.SystemTable>();
                   foreach (KeyValuePair<string, IndexIO.SystemTable> kvp in paths)
                   {
                       // The comparison ignores case, so a table holding "abc" matches a group ID
                       // of "ABC". Placeholder entries named "UNKNOWN_n" match only if the group's
                       // ID is exactly that text.
                       if (string.Compare(kvp.Value.DatabaseID, iorequest_group.DatabaseID, true) == 0)
                       {
                           matching_ids[kvp.Key] = kvp.Value;
                       }
                   }
                   if (async_cb != null) async_cb("Found " + matching_ids.Count + " that match id, syncing...");
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Found " + matching_ids.Count + " that match id");
                   SynchronousDatabaseHandler sdh = new SynchronousDatabaseHandler(iorequest_group);
                   List<DatapathInformation> existing_datapaths;
                   ior = sdh.GetDatapaths(out existing_datapaths);
                   if(ior.IsSuccess)
                   {
                       // From here paths holds only the matching folders that the database does
                       // not already list. For example, with three folders found, two matching the
                       // ID and one of those registered, one entry is returned.
                       paths.Clear();
                       foreach(KeyValuePair<string,IndexIO.SystemTable> kvp in matching_ids)
                       {
                           bool matches = false;
                           foreach(DatapathInformation dp in existing_datapaths)
                           {
                               // Registration is checked by comparing folder paths without regard
                               // to case.
                               matches = string.Compare(dp.DatapathName, kvp.Key, true) == 0;
                               if (matches) break;
                           }
                           if(matches == false)
                           {
                               paths[kvp.Key] = kvp.Value;
                               if (auto_add_missing)
                               {
                                   // Each AddNewDataPath result overwrites ior and is not checked;
                                   // the dictionary returned does not depend on whether
                                   // registration worked.
                                   ior = sdh.AddNewDataPath(kvp.Key);                            
                               }
                           }
                           
                       }
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Found " + paths.Count + " missing datapaths");
                   }
                   else
                   {
                       _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "Failed to get existing datapaths from db");
                       paths.Clear();
                   }
               }
           }
           else _WriteToLog(LoggingBase.LogActivityType.Information, "_FindOrphanedDataPaths", "No Datapaths found (at all)");

           return paths;
       }
       /// <summary>
       /// Adds entries to the day tables for user data files of one datapath that the day tables
       /// lack, then commits to disk only if at least one save succeeded. A data ID is built from
       /// the datapath ID and a file's DBRecordID, so the same conversion must be used here as when
       /// the ID lists were built.
       /// </summary>
       private IOResult _AddDataFileInformationToDayTables(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb, int datapath_id, IndexIO.DatafileInfo[] dfi, List<long> userdatafile_ids)
       {
           IOResult ior = new IOResult(IOResult.DatabaseResult.Success,string.Empty);
           _WriteToLog(LoggingBase.LogActivityType.Information, "_AddDataFileInformationToDayTables", "Begin validation of daytables");
           _WriteToLog(LoggingBase.LogActivityType.Information, "_AddDataFileInformationToDayTables", "Loading daytable collection, getting all data ids");
           
           async_cb("Validating Dates\r\nGetting Data IDs");
           VideoDatabaseDayTableRebuilder vd = new VideoDatabaseDayTableRebuilder();
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           List<long> error_dataids = null;
           Dictionary<long, List<long>> error_emptyqueues = null;
           // The third argument is false here, whereas basic validation passes true. If the load
           // fails, the returned ID list is replaced with an empty one, so every ID in
           // userdatafile_ids is then treated as missing.
           if(vd.LoadDayTablesFromDisk(iogroup, out error_dataids, out error_emptyqueues, false)==false) error_dataids = new List<long>();
           // Missing means present in userdatafile_ids but not in the list the load returned.
           // Except also removes duplicates from the result.
           List<long> missing = userdatafile_ids.Except(error_dataids).ToList();

           _WriteToLog(LoggingBase.LogActivityType.Information, "_AddDataFileInformationToDayTables", "Total DatafileInfo passed : " + dfi.Length.ToString());
               if (missing.Count > 0)
               {
                   Dictionary<long, IndexIO.DatafileInfo> filenames = new Dictionary<long, IndexIO.DatafileInfo>();
                   for (int a = 0; a < dfi.Length; a++)
                   {                   
                       // Maps each data ID back to its DatafileInfo. If two records convert to the
                       // same ID, the later one overwrites the earlier.
                       filenames[dbh.ConvertToDataID(datapath_id, dfi[a].DBRecordID)] = dfi[a];
                   }

                   bool some_added = false;
                   for (int a = 0; a < missing.Count; a++)
                   {
                       if (filenames.ContainsKey(missing[a]))
                       {
                           try
                           {
                               async_cb("DFI's : " + dfi.Length.ToString() + ", Updating DayTable\r\nAdding " + a + " of " + dfi.Length + ", id : " + missing[a]);
                               ior.Set(vd.SaveDataFileinfoToDayTable(missing[a], filenames[missing[a]]));
                               if (ior.IsSuccess == false)
                                   _WriteToLog(LoggingBase.LogActivityType.Error, "_AddDataFileInformationToDayTables", "Failed to add data id : " + missing[a]);
                               // Becomes true at the first successful save and never returns to
                               // false, so a single success is enough to trigger the commit.
                               some_added = some_added == false ? ior.IsSuccess : some_added;
                           }
                           catch (Exception exp)
                           {
                               _WriteToLog(LoggingBase.LogActivityType.Error, "_AddDataFileInformationToDayTables", "Failed to add data id : " + missing[a]);
                               _WriteToLog(LoggingBase.LogActivityType.Error, "_AddDataFileInformationToDayTables", "Exception : " + exp.Message);
                               ior.Set(false);
                           }
                       }
                       else
                       {
                           // The counters in this message and the one above pair the index into
                           // the missing list with the total number of DatafileInfo entries, so
                           // the two numbers do not count the same set.
                           async_cb("DFI's : " + dfi.Length.ToString() + ", Updating DayTable, \r\nAlert " + a + " of " + dfi.Length + ", id : " + missing[a] + " not part of current datapath.");
                           _WriteToLog(LoggingBase.LogActivityType.Error, "_AddDataFileInformationToDayTables", "Failed to add data id : " + missing[a]);
                           _WriteToLog(LoggingBase.LogActivityType.Error, "_AddDataFileInformationToDayTables", "id : " + missing[a] + " not part of datapath id : " + datapath_id.ToString());
                       }
                   }
                   // After the commit, success is reported even if some saves failed. When nothing
                   // was added, ior holds the result of the last save attempted.
                   if(some_added)
                   {
                       vd.CommitToDisk(iogroup);
                       ior.Set(true);
                   }
               }
           

           return ior;
       }
       /// <summary>
       /// Loads the day tables, removes entries whose data IDs are not in valid_userdatafile_ids,
       /// and commits. The empty-queue information from the load is passed to the removal. If the
       /// load fails, nothing is changed and failure is returned.
       /// </summary>
       private IOResult _RemoveInvalidDayTableDataIDs(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb,List<long> valid_userdatafile_ids)
       {
           IOResult ior = new IOResult(IOResult.DatabaseResult.Success, string.Empty);
           VideoDatabaseDayTableRebuilder vd = new VideoDatabaseDayTableRebuilder();
           List<long> error_dataids = null;
           Dictionary<long, List<long>> error_emptyqueues = null;
           ior.Set(vd.LoadDayTablesFromDisk(iogroup, out error_dataids, out error_emptyqueues, false));
           if (ior.IsSuccess)
           {
               List<long> removed = vd.RemoveAnyNotInList(iogroup, valid_userdatafile_ids, error_emptyqueues);
               ior.Set(vd.CommitToDisk(iogroup));
               if (ior.IsSuccess == false) _WriteToLog(LoggingBase.LogActivityType.Error, "_RemoveInvalidDayTableDataIDs", "_video_database.CommitToDisk Failed");
           }
           else _WriteToLog(LoggingBase.LogActivityType.Error, "_RemoveInvalidDayTableDataIDs", "_video_database.LoadDayTablesFromDisk Failed");
           return ior;
       }
       /// <summary>
       /// Works through each file name found on disk but missing from the index, which are paths
       /// relative to datapath. Placeholder files are indexed with a fixed dummy time span; other
       /// files are indexed as video only if a frame index with at least one timestamp can be
       /// extracted. Any file that could not be added is deleted from disk. freespace_added totals
       /// the sizes of placeholders that were indexed successfully.
       /// </summary>
       private IOResult _AttemptAddFilesFromDiskNotInIndex(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb, string datapath, List<string> physical_missing_from_index, out long freespace_added)
       {
           Constants _constants = new Constants();
           IOResult ior = new IOResult(IOResult.DatabaseResult.Success, string.Empty);
           FileSystemIO fsio = new FileSystemIO();
           DataPathWriter dpw = new DataPathWriter(iogroup.DatapathIndexRequestHandler);
           freespace_added = 0;
           IndexIO iio = new IndexIO();
           // An index database is created first when the folder has none. If creating it fails, no
           // file is touched.
           if (iio.DataPathIndexDBFileExists(datapath) == false)
           {
               ior.Set(iio.CreateNew(datapath));
           }
           if(ior.IsSuccess)
           {
           int count = 0;
           foreach (string s in physical_missing_from_index)
           {
               bool added = false;
               count++;
               async_cb(count.ToString() + " of " + physical_missing_from_index.Count.ToString() + "\r\nUpdating index for \r\n" + s + " in " +Environment.NewLine + datapath);
               string path = System.IO.Path.Combine(datapath, s);
               System.IO.FileInfo fi = new System.IO.FileInfo(path);
               if (fsio.IsDataFilePlaceHolder(path))
               {
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_AttemptAddFilesFromDiskNotInIndex", "In " + datapath + " , adding placeholder found on disk to index : " + datapath);
                   ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo di = new ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo();
                   di.FileType = DatafileTypes.Placeholder;
                   di.Codec = 0;
                   di.Datafilename = s;
                   // Placeholders carry no recording time. They get a one-millisecond span
                   // starting one second after midnight on 1 January 1900, which keeps the end
                   // time later than the start time.
                   di.StartTime = new DateTime(1900, 1, 1, 0, 0, 1);
                   di.FileSize = fi.Length;
                   di.FrameSize = "NA";
                   di.TotalFrames = 0;
                   di.EndTime = new DateTime(1900, 1, 1, 0, 0, 1).AddMilliseconds(1);
                   ior = dpw.AddDataFileUnchecked(datapath, di);
                   if (ior.IsSuccess)
                       freespace_added += di.FileSize;

                   // A placeholder whose index write fails is left not-added, so it is deleted
                   // below.
                   added = ior.IsSuccess;
               }
               else
               {
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_AttemptAddFilesFromDiskNotInIndex", "In " + datapath + " , adding userfile found on disk to index : " + datapath);
                   ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer vfi = new ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer();
                   VideoFileFrameIndexTable file_index ;
                   added =  vfi.ExtractIndex(path, out file_index);
                   // A video whose extracted index has no timestamps counts as not added and is
                   // deleted below, because its start and end times could not be read.
                   if(added ) added = file_index.TimeIndex.Count>0;
                   if (added)
                   {
                       ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo di = new ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo();
                       di.CameraNumber = file_index.CameraID;
                       di.FileType = DatafileTypes.Video;
                       di.Codec = 0;
                       di.Datafilename = s;
                       
                       // The first and last timestamps give the time range, and the number of
                       // timestamps is used as the frame count. For example, three timestamps give
                       // a StartTime of the first, an EndTime of the third and TotalFrames of 3.
                       di.StartTime = file_index.TimeIndex[0];
                       di.FileSize = fi.Length;
                       di.FrameSize = file_index.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.RESOLUTION];
                       di.TotalFrames = file_index.TimeIndex.Count;
                       di.EndTime = file_index.TimeIndex[file_index.TimeIndex.Count - 1];
                       ior = dpw.AddDataFileUnchecked(datapath, di);
                       // The file was indexed, so a failed index write leaves it on disk.
                       added = true;
                   }
               }
               if (added == false)
               {
                   _WriteToLog(LoggingBase.LogActivityType.Information, "_AttemptAddFilesFromDiskNotInIndex", "In " + datapath + " ,deleting file not in index : " + fi.Name);
                   async_cb("Deleteing file not in index " +Environment.NewLine +fi.Name);
                   try
                   {
                       fi.Delete();
                   }
                   catch (Exception exp)
                   {
                       _WriteToLog(LoggingBase.LogActivityType.Error, "_AttemptAddFilesFromDiskNotInIndex", "In " + datapath + " ,failed to delete file : " + datapath + ", error : " + exp.Message);
                       // A failed delete marks the result as failed but the loop continues.
                       // Because later adds assign ior again, the returned result reflects the
                       // most recent add or delete failure.
                       ior.Set( false);
                   }
               }
           }
           }
           return ior;
       }
       /// <summary>
       /// Resets Freespace to zero, then reads the datapath's system table and the free-space
       /// figure reported by the placeholder search for datapath_id. When the system table cannot
       /// be read, Freespace stays at zero and the read error is returned.
       /// </summary>
       private IOResult _RefreshSystemTable(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb, string datapath,int datapath_id, DatapathIndexInformation dpii)
       {
           dpii.Freespace = 0;
           IOResult ior;
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           dbh.RequestTimeout = 60000;
           DataPathReader dpr = new DataPathReader(iogroup.DatapathIndexRequestHandler);
           ior = dpr.GetSystemTable(datapath);
           if (ior.IsSuccess)
           {
               dpii.SystemTable = ior.GetDataProperty<IndexIO.SystemTable>(null);
               _WriteToLog(LoggingBase.LogActivityType.Information, "_RefreshSystemTable", "System Table Found : " + dpii.SystemTable.ToString());
               _WriteToLog(LoggingBase.LogActivityType.Information, "_RefreshSystemTable", "Getting Placeholder Files for : " + datapath);
               async_cb("Refresh SystemTable\r\nLoading placeholders for " +Environment.NewLine + datapath);
               ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo[] phs;
               ior = dbh.FindPlaceholders(datapath_id, out phs);
               // The free space comes from the result properties, defaulting to 0 when absent. The
               // returned result is the placeholder search's, not the system-table read's.
               dpii.Freespace = ior.Properties.Get<long>("freespace", 0);
               

           }
           else
           {
               _WriteToLog(LoggingBase.LogActivityType.Error, "_RefreshSystemTable", "Error Getting System Table for : " + datapath + ", Error : " + ior.Message);
           }
           return ior;
       }
       
       /// <summary>
       /// Deletes from the index every record, user or placeholder, whose file name appears in
       /// files_missing_from_disk; names are compared case-sensitively. The result is always
       /// success, because delete failures are logged and then reset to success.
       /// </summary>
       private IOResult _RemoveFilesFromIndexThatAreNotOnDisk(IORequestGroup iogroup,string datapath, int? datapath_id,List<string> files_missing_from_disk, List<IndexIO.DatafileInfo> datafileinfo, List<long> datafileinfo_data_ids)
       {
           
           IOResult ior = new IOResult(IOResult.DatabaseResult.Success, string.Empty);
             SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
             DataPathWriter dpw = new DataPathWriter(iogroup.DatapathIndexRequestHandler);
              

               if (files_missing_from_disk.Count > 0)
               {
                   for (int x = 0; x < datafileinfo.Count; x++)
                   {
                       if (files_missing_from_disk.Contains(datafileinfo[x].Datafilename))
                       {

                           ior = dpw.DeleteDataFile(datapath, datafileinfo[x].DBRecordID,true);
                           if (ior.IsSuccess == false)
                           {
                               _WriteToLog(LoggingBase.LogActivityType.Error, "_RemoveFilesFromIndexThatAreNotOnDisk", "Failed to delete " + datafileinfo[x].Datafilename);
                               // possibile errors here, failed to delete because it didnt exist, so lets allow them
                               _WriteToLog(LoggingBase.LogActivityType.Information, "_RemoveFilesFromIndexThatAreNotOnDisk", "Failed to delete -> ignored for now - **why**todo**");
                               ior.Set(true);
                           }
                           if (ior.IsSuccess)
                           {
                               // Keeps the caller's ID list in step with the index by removing the
                               // deleted record's data ID from that list object itself.
                               // Placeholder IDs are usually absent from it, and then List.Remove
                               // just returns false.
                               if (datafileinfo_data_ids != null && datapath_id.HasValue) datafileinfo_data_ids.Remove(dbh.ConvertToDataID(datapath_id.Value, datafileinfo[x].DBRecordID));
                           }
                       }
                   }
               }
          
           return ior;
       }

       /// <summary>
       /// Always returns success. The file list comes from the database handler's physical scan of
       /// the datapath folder.
       /// </summary>
       private IOResult _GetPhysicalFileInformation(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb, string datapath, out List<string> physical_files)
       {
           IOResult ior = new IOResult();
           ior.Set( true);
           physical_files = new List<string>();
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           dbh.RequestTimeout = 60000;
         
               async_cb("Loading physical files for " + Environment.NewLine + datapath);
               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Searching for physical files in " + datapath);
               physical_files = dbh.GetPhysicalDataFileList(datapath);
               _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Physical files found on disk : " + physical_files.Count.ToString());
               
           return ior;
       }
       /// <summary>
       /// Builds the folder's index summary. A missing system table is tolerated, but a failed read
       /// of user files or placeholders is reported as failure. Missing parts are left empty or zero.
       /// </summary>
       private IOResult _GetDatapathIndexInformation(IORequestGroup iogroup, ProgressUIUpdateCallbackDelegate async_cb, DatapathInformation datapath, out DatapathIndexInformation index_info)
       {
           // Requests made through dbh use the same timeout as the other repair steps.
           IOResult ior = new IOResult();
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           dbh.RequestTimeout= 60000;
          
            index_info = new DatapathIndexInformation();

                   _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Getting System Table for : " + datapath.DatapathName);

                   async_cb("Getting System table For " + Environment.NewLine +  datapath.DatapathName);
                   DataPathReader dbi = new DataPathReader(iogroup.DatapathIndexRequestHandler);
                  ior= dbi.GetSystemTable(datapath.DatapathName);
                   if (ior.IsSuccess)
                       {
                           index_info.SystemTable = ior.GetDataProperty<IndexIO.SystemTable>(null);               
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "System Table Found : " + index_info.SystemTable.ToString());
                       }
                       else
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Error Getting System table, " + ior.Message);
                         index_info.SystemTable = null;
                         // A missing system table is reported as success so the user file and
                         // placeholder lookups still run; a new table is built further down.
                         ior.Set(true);
                       }
                       _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Getting User Datafiles for : " + datapath.DatapathName);
                       async_cb("Loading user datafiles for " + Environment.NewLine +  datapath.DatapathName);
                       ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo[] dfi;
                      ior= dbh.FindData(datapath.ID, out dfi);
                       if (ior.IsSuccess) index_info.UserDatafiles = dfi;
                       // Used space and the file name list are read from the result properties
                       // even when the lookup failed; the failure branch below then resets them.
                       index_info.Usedspace =ior.Properties.Get<long>("usedspace", 0);
                       index_info.UserDatafilenameList = ior.Properties.Get<List<string>>("filenames", null);
                       if (ior.IsSuccess == false)
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Error User Datafiles  for : " + datapath.DatapathName+ ", Error : " + ior.Message);
                           index_info.UserDatafiles = new IndexIO.DatafileInfo[0];
                           index_info.Usedspace = 0;
                           index_info.UserDatafilenameList = new List<string>();
                           index_info.UserDatafilesDataIDs = new List<long>();
                           index_info.PlaceholderDatafilenameList = new List<string>();
                           // A failed user-file lookup ends the build here; the placeholder step
                           // below is skipped and the ID list stays empty.
                           ior.Set(false);
                       }
                       else
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "User datafiles found : " + index_info.UserDatafiles.Length.ToString());
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Calculated used space : " + index_info.Usedspace.ToString());
                           async_cb("Cataloging UserDatafile Data ID's for " + Environment.NewLine + datapath.DatapathName);
                           index_info.UserDatafilesDataIDs = new List<long>();
                           for (int a = 0; a < index_info.UserDatafiles.Length; a++)
                           {
                               // Data IDs are derived from the datapath ID and each record's
                               // DBRecordID. The same conversion is used when removing IDs and
                               // when adding day-table entries.
                               index_info.UserDatafilesDataIDs.Add(dbh.ConvertToDataID(datapath.ID, index_info.UserDatafiles[a].DBRecordID));
                           }
                       }

                   if(ior.IsSuccess)
                   {
                       _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Getting Placeholder Files for : " + datapath.DatapathName);
                       async_cb("Building Index\r\nLoading placeholders for " + Environment.NewLine + datapath.DatapathName);
                       ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo[] dfi_ph;              
                        ior = dbh.FindPlaceholders(datapath.ID, out dfi_ph);
                       if (ior.IsSuccess) index_info.PlaceholderDatafiles = dfi_ph;
                       index_info.Freespace = ior.Properties.Get<long>("freespace", 0);
                       index_info.PlaceholderDatafilenameList = ior.Properties.Get<List<string>>("filenames", null);            
                       if (ior.IsSuccess == false)
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Error finding Placeholder for : " + datapath.DatapathName+ ", Error : " + ior.Message);
                           // Even when the placeholder lookup fails, a zeroed system table marked
                           // "complete" is built, but failure is returned, so the repair loop does
                           // not write it to disk.
                           if (index_info.SystemTable == null) index_info.SystemTable = new IndexIO.SystemTable();
                               index_info.SystemTable.DatabaseID = iogroup.DatabaseID;
                               index_info.SystemTable.DatapathID = datapath.ID;
                               index_info.SystemTable.PlaceHoldersExist = 0;
                               index_info.SystemTable.UsedSpace = 0;
                               index_info.SystemTable.MaximumSize = 0;
                               index_info.Freespace = 0;
                           index_info.PlaceholderDatafilenameList = new List<string>();
                        
                           index_info.SystemTable.Properties.Set("buildstate", "complete");
                           ior.Set( false);
                       }
                       else
                       {
                           if (index_info.SystemTable == null) index_info.SystemTable = new IndexIO.SystemTable();
                           index_info.SystemTable.DatabaseID = iogroup.DatabaseID;
                           index_info.SystemTable.DatapathID = datapath.ID;
                           // The total size is used space plus free space. For example, 40 units
                           // of user data and 60 units of placeholders give a MaximumSize of 100,
                           // and PlaceHoldersExist is set to the same free-space figure of 60.
                           index_info.SystemTable.PlaceHoldersExist = index_info.Freespace;
                           index_info.SystemTable.UsedSpace = index_info.Usedspace;
                           index_info.SystemTable.MaximumSize = index_info.Usedspace + index_info.Freespace;
                           index_info.SystemTable.Properties.Set("buildstate", "complete");
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Placeholder files found : " + index_info.PlaceholderDatafiles.Length.ToString());
                           _WriteToLog(LoggingBase.LogActivityType.Information, "_AsyncFixDatapath", "Calculated free space : " + index_info.Freespace.ToString());
                          
                       }
                   }

               return ior;

       }
       /// <summary>
       /// Converts a count into a whole-number percentage capped at 100; it returns 0 when total is
       /// zero or negative. Math.Round rounds halves to the even neighbour, so 3 of 8 (37.5) gives
       /// 38 and 1 of 8 (12.5) gives 12.
       /// </summary>
       private int _CalcPercentage(double count, double total)
       {
           double current = 0;
           if (total > 0)
           {
               current = (count / total) * 100;
               if (current > 100) current = 100;
           }
           int current_pc = Convert.ToInt32(Math.Round(current));
           return current_pc;
       }
       /// <summary>
       /// Gets the registered datapaths, reads each one's system table, writes the table back with
       /// new_id, and asks the writer to reload its cached copy. The first table that cannot be
       /// read stops the loop. A failed write is only logged, and the next datapath is still
       /// processed. The result is that of the last operation performed.
       /// </summary>
       public bool ChangeDatabaseID(IORequestGroup iogroup, string new_id, ProgressUIUpdateCallbackDelegate async_cb)
        {
         
         
           SynchronousDatabaseHandler dbh = new SynchronousDatabaseHandler(iogroup);
           dbh.RequestTimeout = 60000;
           DataPathWriter dpw = new DataPathWriter(iogroup.DatapathIndexRequestHandler);
       
               if (async_cb != null) async_cb("Finding datapaths...");
               List<DatapathInformation> dps;
               IOResult ior = dbh.GetDatapaths(out dps);
               DataPathReader dbi;
               IndexIO.SystemTable st;
               IndexIO iio;
               foreach (DatapathInformation dp in dps)
               {
                   // The message uses the DatapathInformation object's own string form rather than
                   // its DatapathName.
                   if (async_cb != null) async_cb("Changing " + dp);
                   dbi = new DataPathReader(iogroup.DatapathIndexRequestHandler);
                   ior = dbi.GetSystemTable(dp.DatapathName);
                   if (ior.IsSuccess)
                   {
                       st = ior.GetDataProperty<IndexIO.SystemTable>(null);
                       _WriteToLog(LoggingBase.LogActivityType.Information, "ChangeDatabaseID", "System Table Found : " + st.ToString());
                       st.DatabaseID = new_id;
                       iio = new IndexIO();
                       ior.Set(iio.Add(dp.DatapathName, st));
                       if (ior.IsSuccess)
                       {
                           _WriteToLog(LoggingBase.LogActivityType.Information, "ChangeDatabaseID", dp.DatapathName + ", Updated System table : " + st.ToString());
                           _WriteToLog(LoggingBase.LogActivityType.Information, "ChangeDatabaseID", dp.DatapathName + ", System table update success : " + ior.IsSuccess.ToString());
                           if (dpw.ForceReloadSystemTable(dp.DatapathName).IsSuccess)
                               _WriteToLog(LoggingBase.LogActivityType.Information, "ChangeDatabaseID", dp.DatapathName + ", Updated cached systemtable ok");
                           else
                               _WriteToLog(LoggingBase.LogActivityType.Error, "ChangeDatabaseID", dp.DatapathName + ", Failed to update cached systemtable");

                       }
                       else _WriteToLog(LoggingBase.LogActivityType.Error, "ChangeDatabaseID", dp.DatapathName + ", Failed to commit the system table to disk");
                   }
                   else
                   {
                       _WriteToLog(LoggingBase.LogActivityType.Information, "ChangeDatabaseID", "Error Getting System table, " + ior.Message);
                       break;
                   }
               }
           
               return ior.IsSuccess;
      
       }
       /// <summary>
       /// Runs the dictionary overload of ChangeDatabaseID in a progress dialog, passing the tables
       /// and the new ID through the state dictionary, and returns the dialog's result.
       /// </summary>
       public bool ChangeDatabaseIDAsync(Window owner, Dictionary<string, IndexIO.SystemTable> system_tables,string new_id)
       {
           Dictionary<string, object> state = new Dictionary<string, object>();
           state["systemtables"] = system_tables;
           state["newid"] = new_id;
           return AsyncProgressDialog.ShowDialog(owner,_ChangeDatabaseIDAsync, state);
       }
       /// <summary>
       /// Unpacks the state written by ChangeDatabaseIDAsync; the key names must match the ones
       /// used there.
       /// </summary>
       private bool _ChangeDatabaseIDAsync(object state, ProgressUIUpdateCallbackDelegate async_cb)
       {
           Dictionary<string, object> state_dictionary= (Dictionary<string, object>)state;
           return ChangeDatabaseID((Dictionary<string,IndexIO.SystemTable>)state_dictionary["systemtables"], (string)state_dictionary["newid"], async_cb);
       }
       /// <summary>
       /// Sets new_id on every table object in the dictionary, so the caller's objects are changed,
       /// and writes each table to the folder named by its key. It stops at the first failed write,
       /// leaving later folders unchanged, and returns false for an empty dictionary because
       /// nothing sets ok.
       /// </summary>
       public bool ChangeDatabaseID(Dictionary<string, IndexIO.SystemTable> system_tables, string new_id, ProgressUIUpdateCallbackDelegate async_cb)
       {
           bool ok=false;
           foreach (KeyValuePair<string, IndexIO.SystemTable> kvp in system_tables)
           {
               if(async_cb!= null)async_cb("Changing " + kvp.Key);
               kvp.Value.DatabaseID = new_id;
               IndexIO iio = new IndexIO();
               ok = iio.Add(kvp.Key, kvp.Value);
               if(ok==false)
               {
                   break;
               }
           }
           return ok;

       }
            /// <summary>
            /// Snapshot of one datapath's index: its system table, its user and placeholder records
            /// with their name lists and data IDs, used and free space, and the file names found on
            /// disk. Every collection starts empty rather than null; SystemTable alone starts null.
            /// </summary>
            private class DatapathIndexInformation
            {
                public IndexIO.SystemTable SystemTable {get;set;}
                public IndexIO.DatafileInfo[] UserDatafiles {get;set;}
                public IndexIO.DatafileInfo[] PlaceholderDatafiles {get;set;}
                public List<string> UserDatafilenameList {get;set;}
                public List<string> PlaceholderDatafilenameList {get;set;}
                public long Usedspace {get;set;}
                public long Freespace{get;set;}
                public List<long> UserDatafilesDataIDs{get;set;}
                public List<string> PhysicalFileNames{get;set;}
                public DatapathIndexInformation()
                {
                    UserDatafiles = new  IndexIO.DatafileInfo[0];
                    PlaceholderDatafiles = new IndexIO.DatafileInfo[0];
                    UserDatafilenameList = new List<string>();
                    PlaceholderDatafilenameList = new List<string>();
                    UserDatafilesDataIDs = new List<long>();
                    PhysicalFileNames = new List<string>();
                    Usedspace = 0;
                    Freespace = 0;
                }
                /// <summary>
                /// Returns a new list with the user records first, then the placeholders; later
                /// changes to it do not affect the arrays.
                /// </summary>
                public List<IndexIO.DatafileInfo> GetMergedDatafileInformation()
                {
                    List<IndexIO.DatafileInfo> merged = new List<IndexIO.DatafileInfo>(UserDatafiles);
                    merged.AddRange(PlaceholderDatafiles);
                    return merged;
                }
                /// <summary>
                /// Summarises the snapshot as counts, for logging.
                /// </summary>
                public override string ToString()
                {
                    return "SystemTable(usedspace/freespace values updated):" + (SystemTable == null ? "null" : SystemTable.ToString()) + ", UserDatafiles:" + UserDatafiles.Length.ToString() + ", PlaceholderDatafiles:" + PlaceholderDatafiles.Length.ToString() + ", UserDatafilenameList:" + UserDatafilenameList.Count.ToString() + ", PlaceholderDatafilenameList:" + PlaceholderDatafilenameList.Count.ToString() + ", Usedspace:" + Usedspace.ToString() + ", Freespace:" + Freespace.ToString() + ", UserDatafilesDataIDs:" + UserDatafilesDataIDs.Count.ToString() + ", PhysicalFileNames:" + PhysicalFileNames.Count.ToString();
                }
                /// <summary>
                /// Works out three set differences with Except, which removes duplicates and
                /// compares case-sensitively. The differences are index names absent from disk
                /// (user and placeholder separately, then combined) and disk names absent from both
                /// index lists. With user {a,b}, placeholders {p} and disk {a,p,x}, the results are
                /// {b}, {}, {x} and {b}.
                /// </summary>
                public MissingFilenameInformation GetMissingFilenameInformation(ProgressUIUpdateCallbackDelegate async_cb, string datapath)
                {
                    MissingFilenameInformation mfi = new MissingFilenameInformation();
                    async_cb("Scanning userfiles for " + Environment.NewLine + datapath);
                    mfi.UserFilenamesMissingfFromDisk = UserDatafilenameList.Except(PhysicalFileNames).ToList();
                    async_cb("Scanning placeholders for " + Environment.NewLine + datapath);
                    mfi.PlaceholderFilenamesMissingfFromDisk = PlaceholderDatafilenameList.Except(PhysicalFileNames).ToList();
                    List<string> merged = new List<string>(UserDatafilenameList);
                    merged.AddRange(PlaceholderDatafilenameList);
                    async_cb("Scanning physicalfiles for " + Environment.NewLine + datapath);
                    mfi.PhysicalFilenamesMissingFromIndex = PhysicalFileNames.Except(merged).ToList();
                    mfi.AllFilenamesMissingFromDisk = new List<string>(mfi.UserFilenamesMissingfFromDisk);
                    mfi.AllFilenamesMissingFromDisk.AddRange(mfi.PlaceholderFilenamesMissingfFromDisk);
                    return mfi;
                }
                /// <summary>
                /// Result of the comparison between the index and the disk.
                /// AllFilenamesMissingFromDisk lists the user names first, then the placeholder
                /// names.
                /// </summary>
                public class MissingFilenameInformation
                {
                    public List<string> UserFilenamesMissingfFromDisk {get;set;}
                    public List<string> PlaceholderFilenamesMissingfFromDisk {get;set;}
                    public List<string> PhysicalFilenamesMissingFromIndex {get;set;}
                    public List<string> AllFilenamesMissingFromDisk {get;set;}
                   public MissingFilenameInformation()
                    {
                        UserFilenamesMissingfFromDisk = new List<string>();
                        PlaceholderFilenamesMissingfFromDisk = new List<string>();
                        PhysicalFilenamesMissingFromIndex = new List<string>();
                        AllFilenamesMissingFromDisk = new List<string>();
                    }
                   /// <summary>
                   /// Reports only the size of each list, for logging.
                   /// </summary>
                   public override string ToString()
                   {
                       return "UserFilenamesMissingfFromDisk:" + UserFilenamesMissingfFromDisk.Count.ToString() + ", PlaceholderFilenamesMissingfFromDisk:" + PlaceholderFilenamesMissingfFromDisk.Count.ToString() + ", PhysicalFilenamesMissingFromIndex:" + PhysicalFilenamesMissingFromIndex.Count.ToString() + ", AllFilenamesMissingFromDisk:" + AllFilenamesMissingFromDisk.Count.ToString();
                   }
                }
            }
    }
}
