/*
 * Manages per-day index files named Daytable_<id>_<yyyyMMdd>.idx in one folder, and converts an
 * older single-file index into them. File names are built from and parsed back into an id and a
 * date by paired helpers, so the name layout is defined in one place and read in several.
 * LoadDayTableCollection scans the folder, deletes small empty tables, gives duplicate ids fresh
 * ones and merges tables that share a date, leaving one id per date. Reading, writing and deleting
 * file contents go through the IDayTableReadWrite instance, while this class handles naming,
 * listing, renaming and date parsing.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ValriRen.NVR.VideoDatabase
{
  public class DayTableFileManager : LoggingBase, IDaytableFilemanager  {

    private IDayTableReadWrite _dt_readerwriter = null;
    private LegacyDayTableAccess _legacy_daytable_access = null;

    private string FILEFORMAT_DAYTABLE_PLACEHOLDER_ID = "#ID#";
    private string FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE = "#DATE#";
    private string FILEFORMAT_DAYTABLE_EXTENSION = ".idx";
    private string FILEFORMAT_DAYTABLE_PREFIX = "Daytable";
    private string FILEFORMAT_DAYTABLE_DELIMITER = "_";
    /// <summary>
    /// Filled in by the constructor as "Daytable_#ID#_#DATE#.idx"; the placeholders are swapped for
    /// real values when a name or mask is built.
    /// </summary>
    private string FILEFORMAT_DAYTABLE = "";
 
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="folder">path to store daytables</param>
    public DayTableFileManager( string folder ) {
      _dt_readerwriter = new DayTableReaderWriter();
      _dt_readerwriter.SetRootFolder( folder );
      _legacy_daytable_access = new LegacyDayTableAccess( folder );
      FILEFORMAT_DAYTABLE = FILEFORMAT_DAYTABLE_PREFIX +
        FILEFORMAT_DAYTABLE_DELIMITER +
        FILEFORMAT_DAYTABLE_PLACEHOLDER_ID +
        FILEFORMAT_DAYTABLE_DELIMITER +
        FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE +
        FILEFORMAT_DAYTABLE_EXTENSION;
      // Folder creation can fail for fixed paths such as a drive root, so the error is ignored and
      // the existing folder is used.
      try {
        System.IO.Directory.CreateDirectory( _dt_readerwriter.GetFolderName() );
      }catch (Exception) { //static folders like "C:\"
      }
    }

    /// <summary>
    /// Returns a separate manager for another folder; this instance and its folder are untouched.
    /// </summary>
    public IDaytableFilemanager CreateInstance( string folder ) {
      DayTableFileManager t = new DayTableFileManager(folder);
      return t;
    }

    public bool LegacyExists() {
      return _legacy_daytable_access.Exists();
    }

    /// <summary>
    /// Convert from legacy
    /// </summary>
    /// <returns>true if at least 1 date/daytable found and converted, false otherwise</returns>
    public bool ConvertFromLegacy( Window owner ) {
      bool converted = false;
      // The work runs inside a progress dialog, and async_cb updates its message text; converted
      // holds whatever ShowDialog returns.
      converted = AsyncProgressDialog.ShowDialog( owner, ( state, async_cb ) => {
        bool c = false;
        async_cb("Loading legacy daytable index...");
        _legacy_daytable_access.Load();
        DayTableCollection daytable_collection = new DayTableCollection();
        int i = 0;
        foreach (DayTable d in _legacy_daytable_access.Daytables) {
          i++;
          async_cb("Converting daytable " + i.ToString() + " of " + _legacy_daytable_access.Daytables.Count.ToString() + "\r\n" + d.ToString());
          // Each legacy table is handed to DayTableCache with true as its second argument.
          DayTableCache.SetDayTable( d, true );
          daytable_collection.Add( d.DataID.Value, d );
          // Set once any legacy table is seen, so an empty legacy index converts nothing and
          // reports false.
          c = true;
        }
        return c;
      }, null
      );
      return converted;
    }

    public void RetireLegacy() {
      _legacy_daytable_access.Remove();
    }

    public bool LoadDayTableCollection( out DayTableCollection daytable_collection ) {
      bool loaded = false;
      daytable_collection = new DayTableCollection();

      List<GetFilesInterhop.BasicFileInfo> daytable_files_basics = GetAllDayTableFilesBasic();
      List<string> daytable_filenames = daytable_files_basics.Select(d => d.Name).ToList();
      foreach (GetFilesInterhop.BasicFileInfo dt_file in daytable_files_basics) {
        bool delete = false;
        DayTable dt = null;
        // Only files whose Size is 5000 or less are opened here; a table that cannot be read or
        // holds no data for its day is deleted, and larger files are kept without being read.
        if (dt_file.Size <= 5000 ) {
          dt = _dt_readerwriter.LoadDayTable(dt_file.Name);
          if (dt != null)
            delete = !dt.DayHasData();
          else
            delete = true;
        }

        if (delete)
          _dt_readerwriter.DeleteDayTable(dt_file.Name);

        if (!delete) {
          // The id parser returns 0 rather than null when the name does not parse, so id always
          // has a value and only date can rule a file out here.
          DateTime? date = GetDateFromDayTableFile(dt_file.Name);
          long? id = GetIDFromDayTableFile(dt_file.Name);

          // An id already in the collection is moved to the lowest unused id from 1 to 60000; for
          // example, if files carry ids 1, 2 and 4, the file is renamed to id 3.
          if (id.HasValue && date.HasValue && daytable_collection.Exists(id.Value)) {
            List<long> filenames_ids = GetIDFromFilenames(GetAllDayTableFiles());
            List<int> filenames_ids_ints = filenames_ids.ConvertAll(i => Convert.ToInt32(i));
            long new_filename_id = ( from i in Enumerable.Range(1, 60000).Except(filenames_ids_ints) select i ).First();
            string newfilename = RenameFileID(id.Value, date.Value, new_filename_id);
            if (!string.IsNullOrEmpty(newfilename)) {
              id = new_filename_id;
              dt_file.Name = newfilename;
            } else
              id = null;
          }

          // The first file for a date becomes that date's entry, keyed by its id; only the date is
          // set on it and its contents are not loaded.
          if (date.HasValue && id.HasValue) {
            if (!daytable_collection.Exists(date.Value)) {
              dt = new DayTable();
              dt.Date = date;
              daytable_collection.Add(id.Value, dt);
              loaded = true;
            }
            else {
              // A later file for an already-seen date is merged into the first one: the master's
              // contents gain the slave's, are saved under the master's file name, and the slave
              // file is deleted whether or not the merge produced a table.
              long master_id = daytable_collection.GetDayTableID(date.Value)[0];
              DayTable dt_new = MergeDayTables( master_id, id.Value );
              if (dt_new != null) { //save as master now (re-name id and save combined daytable)
                dt_new.DataID = master_id;
                _dt_readerwriter.SaveDayTable(CreateDayTableFilename(dt_new), dt_new);
              }
              _dt_readerwriter.DeleteDayTable( dt_file.Name ); //delete "new", slave daytable
            }
          }
        }
      }
      // True only if at least one date entry was added to the collection.
      return loaded;
    }
    
    /// <summary>
    /// Returns the master table with the slave's contents added; if the slave cannot be loaded the
    /// master comes back unchanged, and if the master cannot be loaded the result is null.
    /// </summary>
    private DayTable MergeDayTables( long id_master, long id_slave ) {
      DayTable daytable_master = _dt_readerwriter.LoadDayTable(GetDayTableFile(id_master));
      DayTable daytable_slave = _dt_readerwriter.LoadDayTable(GetDayTableFile(id_slave));
      if (daytable_master != null && daytable_slave != null) {
        daytable_master.Add(daytable_slave);
      }
      return daytable_master;
    }

    /// <summary>
    /// Builds the old and new names from the same date so only the id part changes, then moves the
    /// file; any exception yields an empty string, which callers treat as failure.
    /// </summary>
    private string RenameFileID( long id, DateTime date, long new_id ) {
      DayTable dt = new DayTable();
      dt.DataID = id;
      dt.Date = date;
      string current_name = CreateDayTableFilename(dt);
      DayTable dtnew = new DayTable();
      dtnew.DataID = new_id;
      dtnew.Date = date;
      string new_name = CreateDayTableFilename(dtnew);
      try {
        System.IO.File.Move(
          System.IO.Path.Combine( _dt_readerwriter.GetFolderName(), current_name ),
          System.IO.Path.Combine( _dt_readerwriter.GetFolderName(), new_name ) );
        _dt_readerwriter.DeleteDayTable( current_name );
      } catch (Exception) {
        new_name = string.Empty;
      }
      return new_name;
    }

    //returns parsed ids from a filenames array
    private List<long> GetIDFromFilenames(string[] filenames) {
      List<long> ids = new List<long>();
      foreach (string filename in filenames) {
        // Splits on '_' and needs at least three parts, so "Daytable_7_yyyyMMdd.idx" gives 7;
        // names whose second part is not a number are skipped.
        string[] filename_elements = filename.Split( new char[1] { '_' } );
        if (filename_elements.Length >= 3) {
          if (long.TryParse(filename_elements[1], out long id)) {
            ids.Add(id);
          }
        }
      }
      return ids;
    }

    public bool LoadDayTable( long id, out DayTable daytable ) {
      daytable = null;
      bool loaded = false;
      if (!loaded) {
        string file = GetDayTableFile( id );
        // When no file matches the id, an empty name is passed to the reader, and the result
        // depends on how it handles that.
        daytable = _dt_readerwriter.LoadDayTable( file );
        loaded = daytable != null;
      }
      return loaded;
    }
    
    public void SaveDayTable(List<DayTable> dt) {
      foreach( DayTable t in dt) {
        // Tables lacking an id or a date get an empty name and are not saved.
        string filename = CreateDayTableFilename( t );
        if (!string.IsNullOrEmpty( filename )) {
          bool rtn = _dt_readerwriter.SaveDayTable( filename, t );
        }
      }
    }

    public void DeleteDayTable( long? id ) {
      if (id.HasValue) {
        string file = GetDayTableFile( id.Value );
        if (!string.IsNullOrEmpty(file)) {
          _dt_readerwriter.DeleteDayTable( file );
        }
      }
    }

    public List<DateTime> GetDayTableDates(string[] dtfiles) {
      List<DateTime> rtn = new List<DateTime>();
      foreach(string dt in dtfiles) {
        // Only the file name part is parsed, so full paths are accepted.
        DateTime? dd = GetDateFromDayTableFile( System.IO.Path.GetFileName( dt ) );
        if (dd.HasValue)
          rtn.Add(dd.Value);
      }
      return rtn;
    }

    public List<GetFilesInterhop.BasicFileInfo> GetAllDayTableFilesBasic() {
      // Matches every "Daytable_*.idx" file, including ones whose remaining parts do not parse as
      // an id and a date.
      List<GetFilesInterhop.BasicFileInfo> dt_files_basics = GetFilesInterhop.GetFilesInterhop.GetFiles( _dt_readerwriter.GetFolderName(), FILEFORMAT_DAYTABLE_PREFIX + "_*" + FILEFORMAT_DAYTABLE_EXTENSION );
      return dt_files_basics;
    }

    public string[] GetAllDayTableFiles() {
      List<GetFilesInterhop.BasicFileInfo> dt_files_basics = GetAllDayTableFilesBasic();
      string[] dt_files = dt_files_basics.Select(f => f.Name).ToArray();
      return dt_files;
    }

    public string GetDayTableFile( long id ) {
      string file = string.Empty;
      try {
        // The delimiter after the id keeps id 1 from matching "Daytable_12_…"; the first match is
        // returned as a full path, and an empty string comes back when nothing matches or the
        // search throws.
        string[] files = System.IO.Directory.GetFiles( _dt_readerwriter.GetFolderName(), FILEFORMAT_DAYTABLE_PREFIX + FILEFORMAT_DAYTABLE_DELIMITER + id.ToString() + FILEFORMAT_DAYTABLE_DELIMITER + "*" + FILEFORMAT_DAYTABLE_EXTENSION );
        if (files.Length > 0)
          file = files[0];
      } catch (Exception) {  }
      return file;
    }

    private long GetIDFromDayTableFile(string filename) {
      long id = 0;
      // Exactly three parts are required, so a name with an extra underscore yields id 0.
      string[] parts = filename.Split( new string[] { FILEFORMAT_DAYTABLE_DELIMITER }, StringSplitOptions.None );
      if (parts.Length == 3) {
        long.TryParse( parts[1], out id );
      }
      return id;
    }

    private DateTime? GetDateFromDayTableFile(string filename) {
      DateTime? date = null;
      string[] parts = filename.Split( new string[] { FILEFORMAT_DAYTABLE_DELIMITER }, StringSplitOptions.None );
      if (parts.Length == 3) {
        // The extension is stripped after lower-casing, so ".IDX" is removed too; the remaining
        // part must be eight characters for _ParseDate.
        date = _ParseDate( parts[2].ToLower().Replace( FILEFORMAT_DAYTABLE_EXTENSION, string.Empty ) );
      }
      return date;
    }

    private string CreateDayTableFilename(DayTable daytable) {
      string filename = string.Empty;
      if (daytable.DataID.HasValue && daytable.Date.HasValue) {
        // The date is written as four-digit year, then month and day padded to two digits, giving
        // names such as "Daytable_7_yyyyMMdd.idx".
        filename = FILEFORMAT_DAYTABLE
          .Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_ID, daytable.DataID.Value.ToString())
          .Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE,
            daytable.Date.Value.Year.ToString() +
            daytable.Date.Value.Month.ToString().PadLeft(2, '0') +
            daytable.Date.Value.Day.ToString().PadLeft(2, '0') );
      }
      return filename;
    }

    private string CreateDayTableFilenameMask(long id) {
      string mask = string.Empty;
      // For id 7 this gives "Daytable_7_*.*": the date placeholder is dropped and the extension
      // becomes a wildcard.
      mask = FILEFORMAT_DAYTABLE
        .Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_ID, id.ToString())
        .Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE, string.Empty)
        .Replace(FILEFORMAT_DAYTABLE_EXTENSION, "*.*");
      return mask;
    }

    private DateTime? _ParseDate( string date ) {
      DateTime? d = null;
      date = date.Trim();
      // Expects yyyyMMdd; digits that parse but form no real date, such as month 13, make the
      // DateTime constructor throw rather than return null.
      if (date.Length == 8) {
        string year = date.Substring( 0, 4 );
        string month = date.Substring( 4, 2 );
        string day = date.Substring( 6, 2 );
        int year_int = 0;
        if (int.TryParse( year, out year_int )) {
          int month_int = 0;
          if (int.TryParse( month, out month_int )) {
            int day_int = 0;
            if (int.TryParse( day, out day_int ))
              d = new DateTime( year_int, month_int, day_int );
          }
        }
      }
      return d;
    }

    public string GetDayTableFolder() {
      return _dt_readerwriter.GetFolderName();
    }

    /// <summary>
    /// Legacy daytable storage
    /// </summary>
    private class LegacyDayTableAccess : LoggingBase {
      /// <summary>
      /// Keys in the legacy store that hold bookkeeping values; Load treats every other key as a
      /// stored day table.
      /// </summary>
      private string STORAGE_KEY_DATESCOLLECTIONID = "datescollection_id";
      private string STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS = "camera_assigments";
      private string STORAGE_KEY_TABLECOUNT = "table_count";

      public List<DayTable> Daytables { get; set; }
      public Dictionary<int, int> CameraAssigments { get; set; }

      private string _folder = string.Empty;
      public LegacyDayTableAccess(string folder) {
        _folder = folder;
      }

      public void Load () {
        // Load, Remove and Exists each set up the storage with the same application name, file
        // name and folder; changing one without the others would make them address different
        // files.
        ConfigurationStorage storage = new ConfigurationStorage();
        storage.AllUsers = true;
        storage.ApplicationName = "DAYTABLES";
        storage.Filename = "main.idx";
        storage.AutoSave = true;
        storage.BackupOnSave = true;
        storage.SetFolderName( _folder );
        storage.ErrorMessageLoggingCallBack = new ConfigurationStorage.ErrorMessageLoggingDelegate( WriteToDebugLog );
        CameraAssigments = storage.GetPrivate<Dictionary<int,int>>(STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS, new Dictionary<int, int>() );
        Daytables = new List<DayTable>();
        string[] keys = storage.GetKeys();
        foreach (string k in keys) {
          if (k != STORAGE_KEY_DATESCOLLECTIONID && k != STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS && k != STORAGE_KEY_TABLECOUNT) {
            // Entries that do not come back as a DayTable are read as null and skipped.
            DayTable dt = storage.GetPrivate<DayTable>(k, null);
            if (dt != null) {
              Daytables.Add(dt);
            }
          }
        }
      }

      public void Remove() {
        ConfigurationStorage storage = new ConfigurationStorage();
        storage.AllUsers = true;
        storage.ApplicationName = "DAYTABLES";
        storage.Filename = "main.idx";
        storage.AutoSave = true;
        storage.BackupOnSave = true;
        storage.SetFolderName( _folder );
        storage.ErrorMessageLoggingCallBack = new ConfigurationStorage.ErrorMessageLoggingDelegate( WriteToDebugLog );
        try {
          // Retiring renames main.idx to "[LEGACY]main.idx" in the same folder, so Exists reports
          // false afterwards; a failed move is ignored.
          System.IO.File.Move( System.IO.Path.Combine( storage.GetFolderName(), storage.Filename ), System.IO.Path.Combine( storage.GetFolderName(), "[LEGACY]" + storage.Filename ) ); //rename so retired
        }catch (Exception ) {
        }
      }

      public bool Exists() {
        bool exists = false;
        ConfigurationStorage storage = new ConfigurationStorage();
        storage.AllUsers = true;
        storage.ApplicationName = "DAYTABLES";
        storage.Filename = "main.idx";
        storage.AutoSave = true;
        storage.BackupOnSave = true;
        storage.SetFolderName( _folder );
        storage.ErrorMessageLoggingCallBack = new ConfigurationStorage.ErrorMessageLoggingDelegate( WriteToDebugLog );
        try {
          // Checks only that the file is present; its contents are not read.
          exists = System.IO.File.Exists( System.IO.Path.Combine( storage.GetFolderName(), storage.Filename ) );
        } catch (Exception) {
        }
        return exists;
      }
    }
  }
}
