/*
 * Turns a data file's record ID, start and end time, camera, file type, codec, frame size and
 * frame count into a fixed-width file name and parses such names back into a DatafileInfo, so a
 * folder listing can act as the index. CreateDatafilename and ParseDataFilename share one layout
 * of 58 characters that replaces the "*" in DATAFILENAMEMASK: ID 10, start 15, end 15, camera 3,
 * type 1, codec 1, frame size 8, frame count 5. The search methods build wildcard masks from that
 * same layout, with '?' at every position except the one being matched (ID, type digit or start
 * date). They list the matches through GetFilesInterhop or Directory.EnumerateFiles and parse the
 * names they find. The legacy methods detect names of the older length, measured from
 * FileSystemIO.GetNextDataFileName.
 */
using GetFilesInterhop;
using System;
using System.Collections.Generic; 
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Database.LowLevel;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Instances hold no state besides the date format and a Constants object, so each caller can
    /// create its own instance per call.
    /// </summary>
    public class V2DataFileFormat
    {
        #region Private members

        /// <summary>
        /// Fifteen characters (yy, MM, dd, HH, mm, ss at two each plus fff), so each time field is
        /// fixed-width and keeps milliseconds.
        /// </summary>
        private string DATE_FORMAT = "yyMMddHHmmssfff";
        /// <summary>
        /// DATAFILENAMEMASK from this object supplies the prefix and extension around "*"; every
        /// name and search mask below is built by replacing that "*".
        /// </summary>
        private Constants _constants = new Constants();

        #endregion
        #region Public methods

        /// <summary>
        /// Creat a datafile name for this DataFileInfo.
        /// </summary>
        /// <param name="dfi"></param>
        /// <returns></returns>
        public string CreateDatafilename(DatafileInfo dfi)
        {
            // Each side is capped at 9999 so that it fits the four digits it gets below;
            // Convert.ToInt32 turns the double Width and Height into whole numbers.
            Size s = General.ParseResolution(dfi.FrameSize, "0000x0000");
            if (s.Width > 9999) s.Width = 9999;
            if (s.Height > 9999) s.Height = 9999;
            // For example, 640x480 becomes "0640" + "0480" = "06400480", the 8-character frame
            // size field.
            string framesize = Convert.ToInt32(s.Width).ToString().PadLeft(4, '0') + Convert.ToInt32(s.Height).ToString().PadLeft(4, '0');

            // A camera number that is negative or above 999 is written as 999, so the field stays
            // three digits.
            int camera = dfi.CameraNumber;
            if (camera > 999 || camera < 0) camera = 999;

            // Codec and file type are bytes and cannot be negative, so only the upper bound is
            // clamped, giving one digit each.
            byte codec = dfi.Codec;
            if (codec > 9) codec = 9;

            byte videotype = (byte)dfi.FileType;
            if (videotype > 9) videotype = 9;

            // Frame counts above 99999 are written as 99999, the most that five digits hold.
            int framecount = dfi.TotalFrames;
            if (framecount > 99999) framecount = 99999;

            // Field order must match the offsets in ParseDataFilename. For example, ID 42, camera
            // 7, a video file (1), codec 0, 640x480 and 100 frames give "0000000042", the two
            // 15-character times, "007", "1", "0", "06400480", "00100".
            string filename = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*",
                                                                dfi.DBRecordID.ToString().PadLeft(10, '0') +
                                                                dfi.StartTime.ToString(DATE_FORMAT) +
                                                                dfi.EndTime.ToString(DATE_FORMAT) +
                                                                camera.ToString().PadLeft(3, '0') +
                                                                ((byte)videotype).ToString() +
                                                                ((byte)codec).ToString() +
                                                                framesize +
                                                                framecount.ToString().PadLeft(5, '0'));
            return filename;
        }

        /// <summary>
        /// Parse a datafile name for it's components.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="dfi"></param>
        /// <returns>bool</returns>
        public bool ParseDataFilename(string filename, out DatafileInfo dfi, bool daytable_info_only = false)
        {
            // dfi is always created, so callers get a non-null object even when this returns
            // false; it then holds only the fields parsed before the first failure.
            dfi = new DatafileInfo();
            bool result = false;
            // Datafilename keeps the argument as passed, with any folder and extension, while the
            // slicing below works on the bare name.
            dfi.Datafilename = filename;
            filename = Path.GetFileNameWithoutExtension(filename);

            string idstr = String.Empty;
            string starttimestr = String.Empty;
            string endtimestr = String.Empty;
            string camerastr = String.Empty;
            string videotypestr = String.Empty;
            string codecstr = String.Empty;
            string resolutionstr = String.Empty;
            string totalframesstr = string.Empty;

            // The fields end at character 60 (prefix 2 + 58), the name without its extension.
            if (filename.Length >= 60)
            {
                // The offsets start at 2 and follow the widths written by CreateDatafilename:
                // 2+10=12, 12+15=27, 27+15=42, then 45, 46, 47 and 47+8=55.
                idstr = filename.Substring(2, 10);
                starttimestr = filename.Substring(12, 15);
                endtimestr = filename.Substring(27, 15);
                camerastr = filename.Substring(42, 3);
                videotypestr = filename.Substring(45, 1);
                codecstr = filename.Substring(46, 1);
                resolutionstr = filename.Substring(47, 8);
                totalframesstr = filename.Substring(55, 5);

                // Each field is parsed only after the previous one succeeds, so the first bad
                // field stops parsing and the result stays false.
                int id = 0;
                if (Int32.TryParse(idstr, out id))
                {
                    dfi.DBRecordID = id;

                    DateTime startdatetime;
                    CultureInfo enUS = new CultureInfo("en-US");
                    // Setting TwoDigitYearMax to 2099 makes "yy" read as 2000 to 2099, so a name
                    // with year digits "05" parses to 2005 and not to a year in the 1900s.
                    enUS.Calendar.TwoDigitYearMax = 2099;
                    if (DateTime.TryParseExact(starttimestr, DATE_FORMAT, enUS, DateTimeStyles.None, out startdatetime))
                    {
                        dfi.StartTime = startdatetime;

                        DateTime enddatetime;
                        if (DateTime.TryParseExact(endtimestr, DATE_FORMAT, enUS, DateTimeStyles.None, out enddatetime))
                        {
                            dfi.EndTime = enddatetime;

                            int camera;
                            if (Int32.TryParse(camerastr, out camera))
                            {
                                dfi.CameraNumber = camera;

                                // With daytable_info_only set, parsing stops after ID, times and
                                // camera; type, codec, frame size and frame count keep their
                                // defaults, and the name counts as valid without them.
                                if (daytable_info_only)
                                {
                                    result = true;
                                }
                                else
                                {
                                    // Only the digit "1" gives Video; any other digit in that
                                    // position gives Placeholder.
                                    dfi.FileType = (videotypestr == "1") ? DatafileTypes.Video : DatafileTypes.Placeholder;

                                    byte codec;
                                    if (byte.TryParse(codecstr, out codec))
                                    {
                                        dfi.Codec = codec;

                                        int framesize;
                                        if (Int32.TryParse(resolutionstr, out framesize))
                                        {
                                            dfi.FrameSize = General.GetSupportedResolution(framesize);

                                            int totalframes;
                                            if (Int32.TryParse(totalframesstr, out totalframes))
                                            {
                                                dfi.TotalFrames = totalframes;

                                                // Leading zeros are trimmed from each half, so
                                                // "06400480" yields "640x480", the same text form
                                                // that CreateDatafilename reads back through
                                                // General.ParseResolution.
                                                string framewidth = resolutionstr.Substring(0, 4).TrimStart(new char[] { '0' });
                                                string frameheight = resolutionstr.Substring(4, 4).TrimStart(new char[] { '0' });
                                                dfi.FrameSize = framewidth + "x" + frameheight;

                                                result = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lets other code parse or format times in the same 15-character form used inside the
        /// names.
        /// </summary>
        public string DataFileDateFormat()
        {
            return DATE_FORMAT;
        }

        /// <summary>
        /// Parse a datafile name only for ID.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public int ParseID(string filename)
        {
            // Returns -1 when the bare name is shorter than 49 characters or its 10 ID characters
            // are not an integer; otherwise the ID at offset 2.
            filename = Path.GetFileNameWithoutExtension(filename);
            int id = -1;

            if (filename.Length >= 49)
            {
                string idstr = filename.Substring(2, 10);
                if (!Int32.TryParse(idstr, out id)) id = -1;
            }

            return id;
        }

        /// <summary>
        /// Parse a datafile name only for database record Id and start time (used for newly created datafiles).
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public KeyValuePair<int,DateTime> ParseIDStartDate(string filename)
        {
            // Stays (-1, default DateTime) unless both the ID and the start time parse.
            KeyValuePair<int,DateTime> result = new KeyValuePair<int,DateTime>(-1, new DateTime());
            filename = Path.GetFileNameWithoutExtension(filename);
            int id = -1;

            if (filename.Length >= 49)
            {
                string idstr = filename.Substring(2, 10);
                if (!Int32.TryParse(idstr, out id)) id = -1;

                // The start time is read only after a valid ID, and it is taken from the same
                // offset 12 that ParseDataFilename uses.
                if (id != -1)
                {
                    string starttimestr = filename.Substring(12, 15);

                    DateTime startdatetime;
                    CultureInfo enUS = new CultureInfo("en-US");
                    enUS.Calendar.TwoDigitYearMax = 2099;
                    if (DateTime.TryParseExact(starttimestr, DATE_FORMAT, enUS, DateTimeStyles.None, out startdatetime))
                        result = new KeyValuePair<int, DateTime>(id, startdatetime);
                }
            }

            return result;
        }

        /// <summary>
        /// Return the length of the string-only aspect of DataFile name.
        /// </summary>
        /// <param name="include_ext"></param>
        /// <returns></returns>
        public int DataFileLength(bool include_ext)
        {
            // Every field is padded or clamped to a fixed width, so any in-range sample values
            // give the same length as a real name; the values here only need to be valid.
            DatafileInfo dfi = new DatafileInfo();
            dfi.CameraNumber = 1;
            dfi.Codec = 0;
            dfi.DBRecordID = 1;
            dfi.EndTime = DateTime.Now;
            dfi.FileType = DatafileTypes.Video;
            dfi.FrameSize = "640x480";
            dfi.StartTime = DateTime.Now;
            dfi.TotalFrames = 100;
            string str = CreateDatafilename(dfi);

            // Without the extension the length is the bare name only, the form used by ParseID and
            // ParseDataFilename.
            if (!include_ext)
                str = Path.GetFileNameWithoutExtension(str);

            return str.Length;
        }

        /// <summary>
        /// Checks only if the filename could be a V2DataFile (filename length), not if it actually exists.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsV2DataFile(string filename)
        {
            int id = -1;
            return IsV2DataFile(filename, out id);
        }

        /// <summary>
        /// Checks only if the filename could be a V2DataFile (filename length), not if it actually exists.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool IsV2DataFile(string filename, out int id)
        {
            // A null or empty name returns false with id at -1.
            bool result = false;
            id = -1;

            if (!String.IsNullOrEmpty(filename))
            {
                // Only the file-name part is measured, with its extension, so a long folder path
                // cannot make a short name pass.
                result = Path.GetFileName(filename).Length >= DataFileLength(true);
                if (result)
                {
                    // A name of the right length still fails when its ID characters do not parse,
                    // and the parsed ID is returned through id for the caller.
                    id = ParseID(filename);
                    result = (id != -1);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the datafile filename for the specified record id.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_id"></param>
        /// <returns></returns>
        public string FindDataFile(string datapath, int datafile_id)
        {
            string result = string.Empty;

            // The padded ID followed by "*" matches every file whose name starts with that record
            // ID, whatever the remaining fields hold.
            string search = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", datafile_id.ToString().PadLeft(10, '0') + "*");
            List<BasicFileInfo> files = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, search);
            if (files.Count > 0)
            {
                // When several files match, the first entry GetFiles returns is used; an empty
                // string means no match, which DataFileExists relies on.
                result = files[0].Name;
            }

            return result;
        }

        public bool DataFileExists(string datapath, int datafile_id)
        {
            return (FindDataFile(datapath, datafile_id) != string.Empty);
        }

        /// <summary>
        /// Returns the datafile filename for the specified record id.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_id"></param>
        /// <returns></returns>
        public BasicFileInfo FindDataFileBFI(string datapath, int datafile_id)
        {
            BasicFileInfo result = null;

            // Same ID mask as FindDataFile, but the whole BasicFileInfo is returned so callers
            // also get the size; null means no match.
            string search = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", datafile_id.ToString().PadLeft(10, '0') + "*");
            List<BasicFileInfo> files = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, search);
            if (files.Count > 0)
            {
                result = files[0];
            }

            return result;
        }

        /// <summary>
        /// Returns the datafile filenames for all V2DataFiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<BasicFileInfo> FindDataFileBFI(string datapath)
        {
            // Fifty-eight '?' wildcards cover the full field layout, so only names shaped like
            // current data files are listed.
            string search = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 58));
            List<BasicFileInfo> allfiles = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, search);

            // Names shorter than 65 characters, mask and extension included, are dropped from the
            // listing.
            return allfiles.Where(f => f.Name.Length >= 65).ToList();
        }

        /// <summary>
        /// Returns the datafile filenames for all V2DataFiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<BasicFileInfo> FindDataFileBFI(string datapath, DatafileTypes datafileytpe)
        {
            List<BasicFileInfo> result = new List<BasicFileInfo>();
            // An empty mask yields an empty list without touching the disk.
            string dfMask = _GetMaskForDatafileType(datafileytpe);
            if (!string.IsNullOrEmpty(dfMask))
                result = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, dfMask);
            return result;
        }

        private string _GetMaskForDatafileType(DatafileTypes datafileytpe)
        {
            //DatafileTypes.Placeholder == 0
            //DatafileTypes.Video == 1
            string result = string.Empty;
            if ((byte)datafileytpe >= 0 && (byte)datafileytpe <= 9)
            {
                // The 43 wildcards cover ID, start, end and camera (10+15+15+3); the type digit
                // follows, then 14 wildcards for codec, frame size and frame count (1+8+5).
                result = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 43) + ((byte)datafileytpe).ToString() + new string('?', 14));
            }
            return result;
        }

        private string _GetMaskForDatafileStartDate(DateTime date)
        {
            string result = string.Empty;
            // The 10 wildcards skip the ID, "yyMMdd" fixes the date part of the start time, and 42
            // wildcards cover the rest (9 of the start time plus 15+3+1+1+8+5).
            result = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 10) + date.ToString("yyMMdd") + new string('?', 42));
            return result;
        }

        /// <summary>
        /// Returns true if any datafiles of the specified date exist.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool DateExists(string datapath, DateTime date)
        {
            bool result = false;
            // Matches on start date only, so a file that ends on the given date but started
            // earlier is not counted.
            string dfMask = _GetMaskForDatafileStartDate(date);
            IEnumerable<string> srcfiles = new List<string>();
            try
            {
                // Any exception while the listing is opened, such as a missing folder, is
                // swallowed and the method returns false.
                srcfiles = Directory.EnumerateFiles(datapath, dfMask);
            }
            catch (Exception ex) { }
            foreach (string srcfile in srcfiles)
            {
                // Only a name with exactly the current data-file length counts, so longer names
                // that still fit the mask do not make the date exist.
                if (Path.GetFileName(srcfile).Length == DataFileLength(true))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Returns the datafile filenames for all V2DataFiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public string[] FindDataFile(string datapath)
        {
            string[] filenames = new string[0];
            // Uses the same listing and 65-character filter as FindDataFileBFI, keeping names
            // only.
            List<BasicFileInfo> files = FindDataFileBFI(datapath);
            filenames = files.Select(f => f.Name).ToArray();
            return filenames;
        }

        /// <summary>
        /// Returns the database record Id for all V2DataFiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<int> FindDataFileID(string datapath)
        {
            List<int> ids = new List<int>();
            List<BasicFileInfo> files = FindDataFileBFI(datapath);
            // A name whose ID does not parse contributes -1 to the list instead of being skipped.
            ids = files.Select((s, i) => ParseID(s.Name)).ToList();
            return ids;
        }

        /// <summary>
        /// Returns the database record Id and start time for all V2DataFiles (used for newly created datafiles).
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<KeyValuePair<int,DateTime>> FindDataFileIDStartDate(string datapath)
        {
            List<KeyValuePair<int, DateTime>> ids = new List<KeyValuePair<int, DateTime>>();
            List<BasicFileInfo> files = FindDataFileBFI(datapath);
            ids = files.Select((s, i) => ParseIDStartDate(s.Name)).ToList();
            return ids;
        }

        /// <summary>
        /// Returns the datafile filenames for the specified datafile type.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafileytpe"></param>
        /// <returns></returns>
        public List<int> FindDataFileID(string datapath, DatafileTypes[] datafileytpe)
        {
            List<int> ids = new List<int>();
            // Results for each type are appended in the order given; listing the same type twice
            // lists its IDs twice.
            foreach (DatafileTypes ftype in datafileytpe)
            {
                List<BasicFileInfo> files = FindDataFileBFI(datapath, ftype);
                List<int> temp_ids = files.Select((s, i) => ParseID(s.Name)).ToList();
                ids.AddRange(temp_ids);
            }
            return ids;
        }
       
        /// <summary>
        /// Returns the datafile filenames for the specified datafile type.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafileytpe"></param>
        /// <returns></returns>
        public string[] FindDataFile(string datapath, DatafileTypes datafileytpe)
        {
            string[] filenames = new string[0];
            List<BasicFileInfo> files = FindDataFileBFI(datapath, datafileytpe);
            // No matches give an empty array, never null.
            if (files.Count > 0)
                filenames = files.Select(f => f.Name).ToArray();
            return filenames;
        }

        /// <summary>
        /// Returns the DatafileInfo for the specified record id.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_id"></param>
        /// <returns></returns>
        public bool FindDataFile(string datapath, int datafile_id, out DatafileInfo dfi)
        {

            // dfi stays null only when no file has the ID; if a file is found but its name fails
            // to parse, dfi is the partly filled object and the result is false.
            dfi = null;

            BasicFileInfo file = FindDataFileBFI(datapath, datafile_id);
            bool result = (file != null);
            if (result)
            {
                result = false;

                if (ParseDataFilename(file.Name, out dfi))
                {
                    dfi.FileSize = file.Size;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the datafile filenames for the specified datafiletype.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafileytpe"></param>
        /// <returns></returns>
        public void FindDataFile(string datapath, DatafileTypes[] datafileytpe, out DatafileInfo[] dfi)
        {
            // The bag gathers results from the parallel loop below without a lock, so the order of
            // the returned array does not follow the listing order.
            ConcurrentBag<DatafileInfo> dfi_bag = new ConcurrentBag<DatafileInfo>();

            foreach (DatafileTypes ftype in datafileytpe)
            {
                List<BasicFileInfo> files = FindDataFileBFI(datapath, ftype);
                Parallel.ForEach(files, new Action<BasicFileInfo>((file) =>
                {
                    DatafileInfo dfi_ = null;
                    // The parse result is not checked: every listed file is added, and a name that
                    // fails to parse adds an object with only its leading fields set.
                    ParseDataFilename(file.Name, out dfi_);
                    dfi_.FileSize = file.Size;
                    dfi_bag.Add(dfi_);
                }));
            }
            // Entries from all requested types go into one array; duplicate types give duplicate
            // entries.
            dfi = dfi_bag.ToArray();
        }

        /// <summary>
        /// Checks for the existence of legacy V1 datafiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public bool LegacyDataFileExists(string datapath)
        {
            bool result = false;

            // LEGACY...
            // BECAUSE WE JUST WANT TO KNOW IF THE OLD FORMAT EXISTS (IF YES, WE NEED TO REBUILD THE DAY TABLE), WE CAN USE EnumerateFiles method (GetFiles ISN'T NEEDED BECAUSE WE DON'T NEED THE FILE INFO)...
            FileSystemIO fsio = new FileSystemIO();
            // The older format's name length is taken from the name
            // FileSystemIO.GetNextDataFileName gives for this folder, without its extension.
            int legacy_filename_length = Path.GetFileNameWithoutExtension(fsio.GetNextDataFileName(datapath, null)).Length;
            // The mask gets two fewer wildcards than that length, and the exact-length check below
            // confirms each hit.
            string lsearch = new string('?', legacy_filename_length - 2);
            string filesearch = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", lsearch);

            IEnumerable<string> legacyfiles = new List<string>();
            try
            {
                legacyfiles = Directory.EnumerateFiles(datapath, filesearch);
            }
            catch (Exception ex) { }
            foreach (string legacyfile in legacyfiles)
            {
                // Stops at the first name of exactly the legacy length, so only existence is
                // checked and no file details are read.
                if (Path.GetFileNameWithoutExtension(legacyfile).Length == legacy_filename_length)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the datafile filenames for all legacyV1 files.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<BasicFileInfo> FindLegacyFilesBFI(string datapath)
        {
            List<BasicFileInfo> legacyfiles = new List<BasicFileInfo>();
            // The full listing runs only after the cheaper existence check finds a legacy name;
            // otherwise the list stays empty.
            if (LegacyDataFileExists(datapath))
            {
                FileSystemIO fsio = new FileSystemIO();
                int legacy_filename_length = Path.GetFileNameWithoutExtension(fsio.GetNextDataFileName(datapath, null)).Length;
                string lsearch = new string('?', legacy_filename_length - 2);
                string filesearch = _constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", lsearch);
                // This listing uses the same wildcard mask and is not filtered again by exact
                // length.
                legacyfiles = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, filesearch);
            }
            return legacyfiles;
        }

        /// <summary>
        /// Returns the datafile filenames for all legacyV1 files.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public string[] FindLegacyFiles(string datapath)
        {
            string[] legacyfiles = new string[0];
            List<BasicFileInfo> files = FindLegacyFilesBFI(datapath);
            if (files.Count > 0)
                legacyfiles = files.Select(n => n.Name).ToArray();

            return legacyfiles;
        }

        /// <summary>
        /// Returns the first placeholder datafile in the path.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_info"></param>
        /// <returns></returns>
        public bool GetFirstPlaceholderDataFile(string datapath, out DatafileInfo datafile_info)
        {
            bool result = false;
            datafile_info = null;

            // Same as GetFirstDataFile for Placeholder files with no skip list.
            result = GetFirstDataFile(datapath, DatafileTypes.Placeholder, out datafile_info);

            return result;
        }
        
        /// <summary>
        /// Returns the first datafile of the specified type in the path ignoring any files already in the skip list.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="datafile_info"></param>
        /// <returns></returns>
        public bool GetFirstDataFile(string datapath, DatafileTypes datafile_type, out DatafileInfo datafile_info, List<string> skip = null)
        {
            bool result = false;
            datafile_info = null;

            // The type mask limits the listing to names whose type digit matches, so parsing below
            // only sees that type.
            string search = _GetMaskForDatafileType(datafile_type);
            IEnumerable<string> files = new List<string>();
            try
            {
                files = Directory.EnumerateFiles(datapath, search);
            }
            catch (Exception ex) { }
            foreach (string file in files)
            {
                string file_ = Path.GetFileName(file);
                // Skip entries are compared with bare file names, ignoring case, so a caller can
                // pass names without folders.
                if (skip == null || !skip.Contains(file_, StringComparer.CurrentCultureIgnoreCase))
                {
                    // A full parse is needed; a name that fails is passed over and the next file
                    // is tried.
                    if (ParseDataFilename(file_, out datafile_info, false))
                    {
                        // The file is listed again by its exact name to read its size; if it is
                        // gone by now, the loop moves on to the next candidate.
                        List<BasicFileInfo> fs = GetFilesInterhop.GetFilesInterhop.GetFiles(datapath, file_);
                        if (fs.Count > 0)
                        {
                            datafile_info.FileSize = fs[0].Size;
                            result = true;
                            break;
                        }
                    }
                }
            }

            // On false, datafile_info is null only if no name was parsed; otherwise it holds the
            // last name tried.
            return result;
        }

        /// <summary>
        /// Returns a list of distinct dates for which there are existing datafiles.
        /// </summary>
        /// <param name="datapath"></param>
        /// <param name="dates"></param>
        /// <returns>true if success, false if error</returns>
        public bool GetDistinctDates(string datapath, out List<DateTime> dates)
        {
            bool result = false;
            dates = new List<DateTime>();

            ConcurrentBag<DateTime> dates_bag = new ConcurrentBag<DateTime>();
            // Only Video files are read, so dates that have only Placeholder files are not
            // returned.
            List<BasicFileInfo> files = FindDataFileBFI(datapath, DatafileTypes.Video);
            if (files != null)
            {
                Parallel.ForEach(files, new Action<BasicFileInfo>((file) =>
                {
                    DatafileInfo dfi_tmp = null;
                    // The short parse is enough here, since only the start time is needed.
                    if (ParseDataFilename(file.Name, out dfi_tmp, true))
                    {
                        dates_bag.Add(dfi_tmp.StartTime.Date);
                    }
                }));
                // True means the listing was read, even when it held no parsable names and dates
                // is empty.
                result = true;
                if (dates_bag.Count > 0)
                {
                    // Distinct removes repeats of the same day; the list keeps no particular
                    // order, since the bag was filled in parallel.
                    dates = dates_bag.Distinct().ToList();
                }
            }
            return result;
        }

        #endregion
    }
}
