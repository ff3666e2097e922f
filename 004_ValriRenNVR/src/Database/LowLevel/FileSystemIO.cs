/*
 * Provides the database's disk operations. These include preallocating data files and recognising
 * untouched placeholders, generating unique data file and folder names, and finding data-path
 * folders by wildcard match. They also include estimating how many data files fit in a share of
 * free space, and copying, deleting and creating files and folders. Most methods report failure
 * through false, an empty string, 0 or an empty list and log the exception through _WriteToLog
 * rather than throwing. The nested RedundantSerialize keeps a main and a backup copy of serialized
 * objects using the same folder and copy helpers. CreateEmptyDataFile writes zero-filled files of
 * DATA_FILESIZE, and IsDataFilePlaceHolder tests for exactly that size and a zero header.
 */
namespace ValriRen.NVR.Database.LowLevel {
using System;
using System.Collections.Generic;

using ValriRen.Utilities.XML.Binary;
using ValriRen.Utilities;

using System.IO;
    using System.Globalization;


public class FileSystemIO : LoggingBase {

    private Constants _constants = new Constants();
    /// <summary>
    /// Two-digit counter appended to generated data file names. It is static, so every instance
    /// shares it. GetNextDataFileName increments it before each use, cycling 11 through 99 and then
    /// back to 10.
    /// </summary>
    private static int _file_increment = 10; // to guarantee random file names within the same DBA
    #region Redundant Serialization
    /// <summary>
    /// Keeps two copies of a serialized object, a main file and a backup, so that one copy can
    /// restore the other when a write or read fails.
    /// </summary>
    public class RedundantSerialize
    {
        /// <summary>
        /// Writes serializable_object to filename with Serialize.ToDisk and keeps backup_filename
        /// in step with it. Returns true only when the main write succeeded.
        /// </summary>
        public static bool SaveData(string filename, string backup_filename, object serializable_object)
        {
            bool successful = false;

            string main_folder = System.IO.Path.GetDirectoryName(filename);
            string backup_folder = System.IO.Path.GetDirectoryName(backup_filename);

            // Create folders
            FileSystemIO iosupport = new FileSystemIO();
            // Nothing is written if the main folder can't be created. A failure to create a
            // separate backup folder is not checked and shows up only as failed copies.
            if (iosupport.CreateFolder(main_folder))
            {
                if (backup_folder != main_folder)
                    iosupport.CreateFolder(backup_folder);


                // Before serializing, the existing main file is copied to the backup, so a failed
                // ToDisk still leaves the last good version there. After a successful write the
                // new file is copied over the backup so both match. On a first save the pre-copy
                // finds no source and only logs.
                ValriRen.Utilities.XML.Binary.Serialize ser = new Serialize();

                // Save Backup Copy
                iosupport.CopyFile(filename, backup_filename, true);

                // Serialize
                successful = ser.ToDisk(filename, serializable_object, true);

                // Save Backup Copy
                if (successful)
                    iosupport.CopyFile(filename, backup_filename, true);
            }

            return successful;
        }

        /// <summary>
        /// Reads an object of type T from filename, falling back to backup_filename. Returns
        /// whether deserialized_object ended up non-null.
        /// </summary>
        public static bool LoadData<T>(string filename, string backup_filename, out T deserialized_object)
        {
            deserialized_object = default(T);

            object deserialized = null;
            
            if( File.Exists( filename ) )
            {
                Serialize ser = new Serialize();
                deserialized = ser.FromDisk(filename);

                if (deserialized != null)
                {
                    // The runtime type must equal T exactly, so an object of a derived type leaves
                    // the output at its default.
                    if (deserialized.GetType() == typeof(T))
                        deserialized_object = (T)deserialized;
                }
            }

            // The backup is read only when the main file is missing or reads back as null.
            if (deserialized == null)
            {
                if (File.Exists(backup_filename))
                {
                    Serialize ser = new Serialize();
                    deserialized = ser.FromDisk(backup_filename);

                    if (deserialized != null)
                    {
                        if (deserialized.GetType() == typeof(T))
                            deserialized_object = (T)deserialized;

                        if (deserialized != null)
                        {
                            // Save Winning file to both locations
                            FileSystemIO iosupport = new FileSystemIO();
                            // A readable backup is copied over the main file so the next load
                            // finds it in the primary location.
                            iosupport.CopyFile(backup_filename, filename, true);
                        }

                    }
                }
            }


            return(deserialized_object != null);
        }

        
    }
    #endregion

    public FileSystemIO() {
    }

    /// <summary>
    /// Treats a file as an untouched placeholder when its length is exactly DATA_FILESIZE and its
    /// first 40 bytes are all zero.
    /// </summary>
    public bool IsDataFilePlaceHolder(string file_name)
    {
        bool is_placeholder = false;
        try
        {
            FileInfo fi = new FileInfo(file_name);
            // Size is tested first; a file of any other length is rejected without being opened.
            is_placeholder = fi.Length == this._constants.DATABASE.DATA_FILESIZE;

            if (is_placeholder)
            {
                // Datafile is correct size, Now check for 40 bytes of 0 at the very beg of the file
                using (BinaryReader reader = new BinaryReader(fi.OpenRead()))
                {
                    byte[] header_data = new byte[40];
                    header_data = reader.ReadBytes(40);

                    byte zeros = 0;
                    for (int i = 0; i < header_data.Length; i++)
                    {
                        // OR-ing every byte leaves 0 only if all of them are 0. ReadBytes returns
                        // fewer bytes for a shorter file, and the test then uses only those bytes.
                        zeros |= header_data[i];
                    }

                    is_placeholder = zeros == 0;
                    reader.Close();
                }
            }
        }
        catch (Exception ex)
        {
            // A missing or unreadable file lands here, and the result keeps whatever the size test
            // had already set.
            _WriteToLog(LogActivityType.Error, "IsDataFilePlaceHolder, " + ex.Message);
        }


        return is_placeholder;
    }

    #region File IO
    /// <summary>
    /// Creates a zero-filled file of the standard data file size, the form that
    /// IsDataFilePlaceHolder recognises.
    /// </summary>
    public bool CreateEmptyDataFile(string file_name)
    {
        bool suc = CreateEmptyFile(file_name, _constants.DATABASE.DATA_FILESIZE);

        if(!suc)
            _WriteToLog(LogActivityType.Error, "CreateEmptyFile, " + "Failed to create empty datafile.");

        return suc;
    }

    public bool CreateEmptyFile( string file_name, int file_size)
        {
            bool success = false;
            FileStream fs = null;

            try {
                // FileMode.Create truncates any existing file, and SetLength then extends it. The
                // extended range reads back as zeros, which the placeholder header check relies
                // on.
                fs = File.Open(file_name, FileMode.Create);
                fs.SetLength(file_size);
                fs.Close();

                success = true;
            }
            catch (SystemException ex) {
                _WriteToLog(LogActivityType.Error, "CreateEmptyFile, " + ex.Message);
                success = false;
            }
            finally {
                if(fs != null)
                    fs.Close();
            }

            return success;
        }

        /// <summary>
        /// Asks Networking.GetUNCFreeSpace for the path's space figures and returns the FreeSpace
        /// value rather than AvailableFreeSpace. Any exception gives 0, the same as a full disk.
        /// </summary>
        public long GetFreeSpace(string path) {
            long free_bytes = 0;

            try {
                Networking native = new Networking();
                long FreeSpace = 0;
                long TotalSpace = 0;
                long AvailableFreeSpace = 0;
                bool result = native.GetUNCFreeSpace(path, ref FreeSpace, ref TotalSpace, ref AvailableFreeSpace);
                free_bytes = FreeSpace;
            }
            catch (Exception ex) {
                _WriteToLog(LogActivityType.Error, "GetFreeSpace, " + ex.Message + ", " + path);
            }

            return free_bytes;
        }

        /// <summary>
        /// Runs the same query as GetFreeSpace but returns the TotalSpace figure, or 0 after an
        /// exception.
        /// </summary>
        public long GetTotalSpace( string path)
        {
            long list_of_drives = 0;

            try
            {
                Networking native = new Networking();
                long FreeSpace = 0;
                long TotalSpace = 0;
                long AvailableFreeSpace = 0;
                bool result = native.GetUNCFreeSpace(path, ref FreeSpace, ref TotalSpace, ref AvailableFreeSpace);
                list_of_drives = TotalSpace;
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "GetTotalSpace, " + ex.Message + ", " + path);
            }

            return list_of_drives;
        }




        /// <summary>
        /// Applies percentage to the free space of path. Because GetFreeSpace returns 0 on error,
        /// an unreachable path yields 0 here.
        /// </summary>
        public long CalculateSpaceToUse(string path, int percentage) {
            long space_to_use = 0;

            Networking native = new Networking();
            long available_free_space = GetFreeSpace(path);

            space_to_use = CalculateSpaceToUse(available_free_space, percentage);

            return space_to_use;
        }

        /// <summary>
        /// Takes percentage of available_free_space, rounded down: 1,000,000 bytes at 25 percent
        /// gives 250,000. Zero or negative free space gives 0, and a negative result from a
        /// negative percentage is clamped to 0.
        /// </summary>
        public long CalculateSpaceToUse(long available_free_space, int percentage) {
            long space_to_use = 0;
            if (available_free_space > 0) {
                space_to_use = (long)Math.Floor((float)(available_free_space * (float)(percentage / 100f)));

                if (space_to_use < 0)
                    space_to_use = 0;
            }
            return space_to_use;
        }

        /// <summary>
        /// Divides and rounds to the nearest whole file via Convert.ToInt32. So 1,060 bytes of
        /// space with 100-byte files gives 11, not 10. Any non-positive input gives 0.
        /// </summary>
        public int CalculateTotalDatafiles(long space_to_use, int datafile_size) {
            int total_datafiles = 0;
            if (space_to_use > 0 && datafile_size > 0)
                total_datafiles = System.Convert.ToInt32((float)((float)space_to_use / (float)datafile_size));

            return total_datafiles;
        }

        /// <summary>
        /// Recursively deletes path and everything in it. A folder that doesn't exist counts as
        /// success; only an exception returns false.
        /// </summary>
        public bool DeleteFolder(string path)
        {
            bool success = false;
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                    success = true;
                }
                else
                    success = true;
            }
            catch (Exception ex)
            {
                this._WriteToLog(LogActivityType.Error, "DeleteDataPath, " + ex.Message + ", " + path);
            }

            return success;
        }

        /// <summary>
        /// Without a DatafileInfo, builds a time-based name that is unused in datapath. With one,
        /// builds the name from the entry after assigning it a new record ID.
        /// </summary>
        public string GetNextDataFileName(string datapath, IndexIO.DatafileInfo dfi = null)
        {
            string filename = string.Empty;

            if (dfi == null)
            {
                _file_increment++;
                if (_file_increment > 99)
                    _file_increment = 10;

                for (int i = 0; i < 1000; i++)
                {
                    // Each candidate fills the mask's '*' with the current UTC file time, the
                    // attempt number padded to three digits, and the two-digit counter. Attempt 7
                    // with counter 12 appends "00712" to the time. The first name not already in
                    // datapath wins; if all 1000 candidates exist, the last one is returned as is.
                    filename = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", DateTime.Now.ToFileTimeUtc().ToString() + i.ToString().PadLeft(3, Convert.ToChar("0")) + _file_increment.ToString());

                    if (!File.Exists(Path.Combine(datapath, filename)))
                    {
                        break;
                    }
                        
                }

            }
            else
            {
                V2DataFileFormat db = new V2DataFileFormat();
                int id = 0;

                // The next record ID for this data path comes from RecordIDCache and is written
                // into dfi before the name is built, so the caller's object is modified.
                RecordIDCache.GetNextRecordID(datapath, out id);

                dfi.DBRecordID = id;

                filename = db.CreateDatafilename(dfi);

            }

            return filename;
        }

        /// <summary>
        /// Deletes a single file. A file that doesn't exist counts as success; only an exception
        /// returns false.
        /// </summary>
        public bool DeleteFile(string filename) {

            bool success = false;
            try {
                if (File.Exists(filename)) {
                    File.Delete(filename);
                    success = true;
                }
                else
                    success = true;
            }
            catch (Exception ex) {
                this._WriteToLog(LogActivityType.Error, "DeleteFile" + ex.Message + ", " + filename);
            }

            return success;
        }

        /// <summary>
        /// Copies only when the source exists. A missing source or any exception from File.Copy is
        /// logged and returns false.
        /// </summary>
        public bool CopyFile(string source, string destination, bool overwrite)
        {
            bool success = false;

            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, destination, overwrite);
                    success = true;
                }
                else
                {
                    _WriteToLog(LogActivityType.Error, "CopyFile failed, source not found, " + source);
                }
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "CopyFile failed , Error : " + ex.Message);
                _WriteToLog(LogActivityType.Error, "Source : " + source);
                _WriteToLog(LogActivityType.Error, "Destination : " + destination);
            }

            return success;
        }

        /// <summary>
        /// Copies a file in 1 MB blocks and returns a code: 0 for success, 1 when the source can't
        /// be opened or read, 2 when the destination can't be created, sized or written.
        /// error_message holds the text of the last exception caught. After any failure, a
        /// destination that was opened is deleted.
        /// </summary>
        public int CopyWithSourceError(string source_fullpath, string destination_fullpath, bool overwrite, out string error_message)
        {
            int return_val = 0; // Success

            int default_buffer_size = 1048576; // 1MB

            error_message = string.Empty;

            FileStream outFile = null;
            FileStream inFile = null;
            // Without overwrite, CreateNew makes an existing destination throw, which gives code
            // 2.
            FileMode overwrite_bit = FileMode.Create;
            if (!overwrite)
                overwrite_bit = FileMode.CreateNew;

            try
            {
                // Open Destination
                outFile = new FileStream(destination_fullpath, overwrite_bit, FileAccess.Write, FileShare.Write);
            }
            catch (Exception ex)
            {
                return_val = 2; // Error
                error_message = ex.Message;
            }

            // The source is opened even when the destination failed. A source failure then
            // replaces code 2 with 1, because it is assigned later.
            try
            {
                // Open Source

                inFile = new FileStream(source_fullpath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception ex)
            {
                return_val = 1; // File in Use - Read Only Mode!
                error_message = ex.Message;
            }

            if (return_val == 0)
            {
                try
                {
                    // Sizing the destination to the full source length up front makes a shortage
                    // of space fail here, before any data is copied.
                    outFile.SetLength(inFile.Length);
                }
                catch (Exception ex)
                {
                    return_val = 2; // Insufficient space to support this request
                    error_message = ex.Message;
                }
            }

            if (return_val == 0)
            {
                int read_bytes = -1;
                byte[] bytes = new byte[default_buffer_size];
                // Loops until Read returns 0 at end of file or a code has been set. Only the bytes
                // actually read are written.
                do
                {
                    try
                    {
                        read_bytes = inFile.Read(bytes, 0, default_buffer_size);
                    }
                    catch (Exception ex)
                    {
                        return_val = 1; // File in Use - Read Only Mode!
                        error_message = ex.Message;
                    }


                    if (read_bytes > 0 && return_val == 0)
                    {
                        try
                        {
                            outFile.Write(bytes, 0, read_bytes);
                        }
                        catch (Exception ex)
                        {
                            return_val = 2; // Insufficient space to support this request
                            error_message = ex.Message;
                        }
                    }

                } while (read_bytes > 0 && return_val == 0);
            }

            // Both streams are closed before a partial destination is deleted, since it can't be
            // removed while open. Exceptions during this cleanup are discarded so the copy's code
            // is what gets returned.
            try
            {
                if (outFile != null)
                    outFile.Close();
                if (inFile != null)
                    inFile.Close();

                if (return_val != 0 && outFile != null)
                    File.Delete(destination_fullpath);
            }
            catch (Exception ex)
            {
            }

            return return_val;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and succeeds when the
        /// folder already exists, so false means an exception was thrown.
        /// </summary>
        public bool CreateFolder(string path) {
            bool success = false;

            try {
                Directory.CreateDirectory(path);
                success = true;
            }
            catch (Exception ex) {
                _WriteToLog(LogActivityType.Error, "Error creating folder, " + path + " , " + ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Creates a new, uniquely named data folder under path and returns its full path, trying
        /// one name per count up to MAXIMUMDATAFOLDERCOUNT. An empty string means the path was
        /// missing, every name was taken, or an exception occurred; each case is logged.
        /// </summary>
        public string GetNextDataPathName( string path) {
            string foldername = string.Empty;

            try {
                DirectoryInfo di = new DirectoryInfo(path);

                if (di.Exists) {
                    path = di.FullName;
                    for (int i = 0; i < _constants.DATABASE.MAXIMUMDATAFOLDERCOUNT; i++) {
                        // Each try differs by the appended count as well as by the clock, so names
                        // generated within one millisecond still differ.
                        string temp_foldername = System.IO.Path.Combine(path, this._CreateDataFolderName(i));
                        if (!Directory.Exists(temp_foldername)) {
                            Directory.CreateDirectory(temp_foldername);
                            foldername = temp_foldername;
                            break;
                        }

                    }

                    if (string.IsNullOrEmpty(foldername)) {
                        _WriteToLog(LogActivityType.Error, "GetNextDataPathName, Error, Surpassed maximum data path count for this path.");
                    }
                }
                else
                    _WriteToLog(LogActivityType.Error, "GetNextDataPathName, Path not found");
            }
            catch (Exception ex) {
                this._WriteToLog(LogActivityType.Error, "GetNextDataPathName, " + ex.Message);
            }

            return foldername;
        }

        /// <summary>
        /// Builds the folder name from the local time to the millisecond, with hh as the 12-hour
        /// hour, followed by count. The result is left-padded with zeros to
        /// DATAFILENAMEPADDINGCOUNT and put in place of the mask's '*'. For count 0 the text is the
        /// 17 time digits plus "0".
        /// </summary>
        private string _CreateDataFolderName(int count) {
            string datetime = DateTime.Now.ToString("yyyyMMddhhmmssfff") + count.ToString();

            return this._constants.DATABASE.FILENAMES.DATAFOLDERMASK.Replace("*", datetime.PadLeft(this._constants.DATABASE.FILENAMES.DATAFILENAMEPADDINGCOUNT, Convert.ToChar("0")));
        }

        /// <summary>
        /// Searches the whole tree under path, including path itself. Returns the full paths of
        /// folders whose names start with the data-path prefix and that contain the data-path
        /// system file.
        /// </summary>
        public List<string> FindDataPaths(string path)
        {
            List<string> datapath_info = _GetFolders(path, _constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX + "*", new string[] { _constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME }, false);
            return datapath_info;
        }

        // Searches only the top level of the given path (recursive search is slower)
        public List<string> FindDataPathsInRootOnly(string path)
        {
            List<string> datapath_info = _GetFoldersFromRootOnly(path, _constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX + "*", new string[] { _constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME }, false);
            return datapath_info;
        }

        /// <summary>
        /// Checks only the immediate subfolders of path, not path itself. GetDirectories is outside
        /// the try, so a missing or unreadable root throws to the caller, while a failure on one
        /// subfolder is logged and skipped.
        /// </summary>
        private List<string> _GetFoldersFromRootOnly(string path, string search_pattern, string[] must_contain_file, bool return_name_only)
        {
            List<string> complete_list = new List<string>();

            string[] directories = Directory.GetDirectories(path);

            foreach (string dir in directories)
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(dir);

                    if (this._StrictMatchPattern(search_pattern, di.Name))
                    {
                        // Need to find to the exact number of files included
                        int count = 0;
                        // A folder qualifies only if every listed file exists in it; an empty list
                        // accepts any folder whose name matches.
                        for (int i = 0; i < must_contain_file.Length; i++)
                        {
                            if (File.Exists(Path.Combine(di.FullName, must_contain_file[i])))
                                count++;
                        }

                        if (count == must_contain_file.Length)
                        {
                            if (return_name_only)
                                complete_list.Add(di.Name);
                            else
                                complete_list.Add(di.FullName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _WriteToLog(LogActivityType.Error, "_GetFoldersFromRootOnly[FindDataPaths], " + ex.Message);
                }
            }



            return complete_list;
        }

        /// <summary>
        /// Depth-first walk that uses an explicit stack instead of recursion, so deep trees cannot
        /// overflow the call stack. The starting folder is itself tested against the pattern, and a
        /// missing path returns an empty list.
        /// </summary>
        private List<string> _GetFolders(string path, string search_pattern, string[] must_contain_file, bool return_name_only)
        {
            List<string> complete_list = new List<string>();

            Stack<string> folders = new Stack<string>(20);

            if (Directory.Exists(path))
            {
                folders.Push(path);

                while (folders.Count > 0)
                {
                    string current = folders.Pop();
                    string[] directories = null;

                    try
                    {
                        // Children are listed before the match test. A folder whose children can't
                        // be listed is therefore neither reported nor descended into, because the
                        // catch moves on to the next stack entry.
                        directories = Directory.GetDirectories(current);

                        DirectoryInfo di = new DirectoryInfo(current);

                        if (this._StrictMatchPattern(search_pattern, di.Name))
                        {
                            // Need to find to the exact number of files included
                            int count = 0;
                            for (int i = 0; i < must_contain_file.Length; i++)
                            {
                                if (File.Exists(Path.Combine(di.FullName, must_contain_file[i])))
                                    count++;
                            }

                            if (count == must_contain_file.Length)
                            {
                                if (return_name_only)
                                    complete_list.Add(di.Name);
                                else
                                    complete_list.Add(di.FullName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _WriteToLog(LogActivityType.Error, "_GetFolders[FindDataPaths], " + ex.Message);
                        continue;
                    }


                    foreach (string d in directories)
                    {
                        folders.Push(d);
                    }
                }
            }

            return complete_list;
        }


        /// <summary>
        /// Matches name against expression, ignoring case. '*' matches any run of characters and
        /// '?' matches exactly one; '&lt;', '&gt;' and '"' have the special rules below. Null or
        /// empty inputs give false, and "*" or "*.*" match any non-empty name.
        /// </summary>
        private bool _StrictMatchPattern(string expression, string name)
        {
            int i;
            char name_char = '\0';
            char expression_char = '\0';
            int[] source = new int[0x10];
            int[] next_states = new int[0x10];
            bool name_ended = false;
            if (((name != null) && (name.Length != 0)) && ((expression != null) && (expression.Length != 0)))
            {
                if (expression.Equals("*") || expression.Equals("*.*"))
                {
                    return true;
                }
                name = name.ToUpper(CultureInfo.InvariantCulture);
                expression = expression.ToUpper(CultureInfo.InvariantCulture);
                // A single leading '*' is a suffix test: "*.DAT" against "CLIP.DAT" compares
                // ".DAT" with the last 4 characters and returns at once. When the suffix differs,
                // the general matcher below still runs.
                if ((expression[0] == '*') && (expression.IndexOf('*', 1) == -1))
                {
                    int suffix_length = expression.Length - 1;
                    if (((name.Length >= suffix_length) && (string.Compare(expression, 1, name, name.Length - suffix_length, suffix_length, StringComparison.OrdinalIgnoreCase) == 0)))
                        return true;
                }
                source[0] = 0;
                int index = 1;
                int name_offset = 0;
                // State s resumes at expression position (s+1)/2. A literal or '?' moves from 2k
                // to 2k+2 by consuming a character, '*' adds both 2k (stay on the star) and 2k+1
                // (move past it), and expression.Length*2 accepts. For "A*" against "AB" the
                // accepting state is 4: 'A' takes 0 to 2, and 'B' at the star yields 2, 3 and 4.
                int final_state = expression.Length * 2;
                while (!name_ended)
                {
                    int char_length;
                    if (name_offset < name.Length)
                    {
                        name_char = name[name_offset];
                        char_length = 1;
                        name_offset++;
                    }
                    else
                    {
                        name_ended = true;
                        // At the end of the name, an accepting last state ends the loop at once.
                        // Otherwise one more pass lets trailing '*' reach the accepting state, as
                        // with "A*" against "A".
                        if (source[index - 1] == final_state)
                        {
                            break;
                        }
                    }
                    int source_index = 0;
                    int next_count = 0;
                    int checked_count = 0;
                    while (source_index < index)
                    {
                        int expression_offset = (source[source_index++] + 1)/2;

                        char_length = 0;
                        while (true)
                        {
                            if (expression_offset != expression.Length)
                            {
                                for (expression_offset += char_length; expression_offset < expression.Length; expression_offset++)
                                {
                                    break;
                                }

                                i = expression_offset * 2;
                                if (expression_offset == expression.Length)
                                {
                                    next_states[next_count++] = final_state;
                                }
                                else
                                {
                                    expression_char = expression[expression_offset];
                                    char_length = 1;
                                    // Both arrays double when nearly full, so the two states a
                                    // wildcard adds still fit. Source is grown as well so the swap
                                    // below exchanges arrays of equal size.
                                    if (next_count >= 14)
                                    {
                                        int new_length = next_states.Length * 2;
                                        int[] destinationArray = new int[new_length];
                                        Array.Copy(next_states, destinationArray, next_states.Length);
                                        next_states = destinationArray;
                                        destinationArray = new int[new_length];
                                        Array.Copy(source, destinationArray, source.Length);
                                        source = destinationArray;
                                    }
                                    if (expression_char == '*')
                                    {
                                        next_states[next_count++] = i;
                                        next_states[next_count++] = i + 1;
                                        continue;
                                    }
                                    // '>' is handled like '*' unless the current character is the
                                    // name's last '.', in which case only the state past '>' is
                                    // added.
                                    if (expression_char == '>')
                                    {
                                        bool dot_follows = false;
                                        if (!name_ended && (name_char == '.'))
                                        {
                                            int name_length = name.Length;
                                            for (int j = name_offset; j < name_length; j++)
                                            {
                                                char later_char = name[j];
                                                char_length = 1;
                                                if (later_char == '.')
                                                {
                                                    dot_follows = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if ((name_ended || (name_char != '.')) || dot_follows)
                                        {
                                            next_states[next_count++] = i;
                                            next_states[next_count++] = i + 1;
                                            continue;
                                        }
                                        next_states[next_count++] = i + 1;
                                        continue;
                                    }
                                    i += char_length * 2;
                                    switch (expression_char)
                                    {
                                        // '<' consumes one character other than '.' and advances.
                                        // At a '.' or at the end of the name it is skipped without
                                        // consuming anything.
                                        case '<':
                                            if (name_ended || (name_char == '.'))
                                            {
                                                continue;
                                            }
                                            next_states[next_count++] = i;
                                            break;

                                        // '"' consumes a '.' or a literal '"', and at the end of
                                        // the name it is skipped without consuming anything.
                                        case '"':
                                            if (name_ended)
                                            {
                                                continue;
                                            }
                                            if (name_char == '.')
                                            {
                                                next_states[next_count++] = i;
                                            }
                                            else if (expression_char == '?')
                                            {
                                                next_states[next_count++] = i;
                                            }
                                            else if (expression_char == name_char)
                                            {
                                                next_states[next_count++] = i;
                                            }
                                            break;

                                        // '?' consumes any one character, and any other character
                                        // must equal the name's character, both already
                                        // upper-cased. Nothing is consumed once the name has
                                        // ended.
                                        default:
                                            if (!name_ended)
                                            {
                                                if (expression_char == '?')
                                                {
                                                    next_states[next_count++] = i;
                                                }
                                                else if (expression_char == name_char)
                                                {
                                                    next_states[next_count++] = i;
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                            if ((source_index < index) && (checked_count < next_count))
                            {
                                while (checked_count < next_count)
                                {
                                    int source_length = source.Length;
                                    while (source_index < source_length)
                                    {
                                        if (source[source_index] >= next_states[checked_count])
                                            break;
                                        
                                        source_index++;
                                    }
                                    checked_count++;
                                }
                            }
                            break;
                        }
                    }
                    // With no surviving state the pattern cannot continue, so the name is rejected
                    // without reading further.
                    if (next_count == 0)
                    {
                        return false;
                    }
                    int[] swap = source;
                    source = next_states;
                    next_states = swap;
                    index = next_count;
                }
                // The last state left in source decides the match.
                i = source[index - 1];
                return (i == final_state);
            }
            return false;
        }

        /// <summary>
        /// Lists files directly in datapath, not in subfolders, whose names fit the data file mask,
        /// and returns bare names without the folder. A missing or empty datapath, or a failed
        /// search, gives an empty list and a logged error.
        /// </summary>
        public List<string> GetPhysicalDataFileList(string datapath)
        {
            _WriteToLog(LogActivityType.Information, "GetPhysicalDataFileList Starting.");
            List<string> files = new List<string>();

            // The first else below belongs to the Directory.Exists test and the second to this
            // null-or-empty test.
            if( ! string.IsNullOrEmpty( datapath ) )
                if (Directory.Exists(datapath))
            {
                string[] filenames = new string[0];

                try
                {
                    // Search datapath for all files
                    filenames = Directory.GetFiles(datapath, _constants.DATABASE.FILENAMES.DATAFILENAMEMASK);
                }
                catch (Exception ex)
                {
                    filenames = new string[0];
                    _WriteToLog(LogActivityType.Error, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.Message);
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        _WriteToLog(LogActivityType.Error, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.InnerException.Message);
                    }
                }


                foreach (string filename in filenames)
                {
                    files.Add(Path.GetFileName(filename));
                }
            }
            else
                _WriteToLog(LogActivityType.Error, System.Reflection.MethodInfo.GetCurrentMethod().Name + ",Datapath Not Found, " + datapath);
            else
                _WriteToLog(LogActivityType.Error, System.Reflection.MethodInfo.GetCurrentMethod().Name + ", Required parameter Missing. no Datapath name.");

            return files;
        }

        /// <summary>
        /// Returns the index file name, not a full path, when that file exists in datapath, and an
        /// empty string otherwise.
        /// </summary>
        public string GetDataPathIndexFileName(string datapath)
        {
            string filename = string.Empty;

            // Check for the ONLY supported filename first
            if (File.Exists(Path.Combine(datapath, _constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME)))
            {
                filename = _constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME;
            }
            

            return filename;
        }

        /// <summary>
        /// Accepts a folder that exists, whose name starts with the data-path prefix ignoring case,
        /// and whose length equals that of a name _CreateDataFolderName builds with count 0. The
        /// name's characters are not otherwise checked.
        /// </summary>
        public bool ValidateDatapathName(string datapath)
        {
            bool is_datapath = false;
            if (Directory.Exists(datapath))
            {
                DirectoryInfo di = new DirectoryInfo(datapath);
                string datapath_foldername = di.Name;

                if (!string.IsNullOrEmpty(datapath_foldername))
                {
                    if (datapath_foldername.StartsWith(_constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX, StringComparison.CurrentCultureIgnoreCase))
                    {
                        is_datapath = _CreateDataFolderName(0).Length == datapath_foldername.Length;
                    }
                }
            }

            return is_datapath;
        }


        #region Static File Size Retrieval
        /// <summary>
        /// Returns 0 for a missing or unreadable file, the same value as for an empty file.
        /// </summary>
        public long GetFileSize(string filename)
        {
            long filesize = 0;

            try
            {
                FileInfo fi = new FileInfo(filename);

                filesize = fi.Length;
            }
            catch (Exception)
            {
            }

            return filesize;
        }
        #endregion
    #endregion
}
}
