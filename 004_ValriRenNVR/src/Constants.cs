/*
 * Builds a tree of configuration values for the recorder: storage folder paths, file names and
 * wildcard masks, database table and column names, size limits, date-time format strings, service
 * names, and string keys for device, frame, player and bookmark properties. Constructing Constants
 * creates one instance of each group class, and each group's constructor fills every field it
 * owns. Folder paths are resolved through the private ApplicationWide helper, which reads two
 * appSettings entries, the static ApplicationWideStorageFolderRoot and the common application data
 * folder at the moment it is created. The root must therefore be assigned before any Constants,
 * Database, Application or VideoCapture object is built; objects built earlier keep the paths they
 * computed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR
{
    /// <summary>
    /// Holds application-wide constants (storage folder names, database schema details, property keys)
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Each group property starts as a fresh instance made in the constructor below, so by
        /// default two Constants objects share no group objects, and changing a value on one leaves
        /// the other untouched.
        /// </summary>
        public Database DATABASE { get; set; }
        public VideoCapture VIDEOCAPTURE { get; set; }
        public Application APPLICATION { get; set; }
        public PanTiltZoom PTZ { get; set; }
        public Player PLAYER { get; set; }
        public Bookmarking BOOKMARKING { get; set; }

        /// <summary>
        /// The groups do not read each other, so their construction order carries no dependency;
        /// Database, Application and VideoCapture read the storage root while they are being
        /// constructed here.
        /// </summary>
        public Constants()
        {
            APPLICATION = new Application();
            DATABASE = new Database();
            VIDEOCAPTURE = new VideoCapture();
            PTZ = new PanTiltZoom();
            PLAYER = new Player();
            BOOKMARKING = new Bookmarking();
        }

        /// <summary>
        /// Shared by every instance and read by each new ApplicationWide; null, empty or whitespace
        /// means the common application data folder is used instead. For example, a root of
        /// D:\Video with no ConfigurationStorage setting yields a storage folder of
        /// D:\Video\ValriRen.NVR.
        /// </summary>
        public static string ApplicationWideStorageFolderRoot = string.Empty;

        /// <summary>
        /// Resolves the two top-level folders when instantiated. The group constructors create a
        /// new one for every path they need (eight in all: two in Database, five in Application,
        /// one in VideoCapture), so each of those paths re-reads the appSettings and the static
        /// root.
        /// </summary>
        private class ApplicationWide
        {
            public string APPLICATION_WIDE_STORAGE_FOLDER { get; set; }
            public string APPLICATION_WIDE_INITIALIZATION_FOLDER { get; set; }
            public ApplicationWide()
            {
                // AppSettings.Get returns null when the key is absent, which the whitespace checks
                // below treat the same as an empty value.
                string applicationWideStorageFolderName = System.Configuration.ConfigurationManager.AppSettings.Get("ConfigurationStorage");
                string applicationWideInitializationFolderName = System.Configuration.ConfigurationManager.AppSettings.Get("InitializationStorage");
                // A missing or blank setting falls back to a fixed folder name, so the folders
                // always have a non-empty last segment.
                if (string.IsNullOrWhiteSpace(applicationWideStorageFolderName))
                    applicationWideStorageFolderName = "ValriRen.NVR";
                if (string.IsNullOrWhiteSpace(applicationWideInitializationFolderName))
                    applicationWideInitializationFolderName = "ValriRen.Initialization";

                // Only the storage folder honours the root. Path.Combine returns its second
                // argument unchanged when that argument is rooted, so an absolute
                // ConfigurationStorage value overrides both the root and the common folder.
                if (string.IsNullOrWhiteSpace(Constants.ApplicationWideStorageFolderRoot))
                    APPLICATION_WIDE_STORAGE_FOLDER = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), applicationWideStorageFolderName);
                else
                    APPLICATION_WIDE_STORAGE_FOLDER = System.IO.Path.Combine(Constants.ApplicationWideStorageFolderRoot, applicationWideStorageFolderName);
                // The initialization folder ignores ApplicationWideStorageFolderRoot and is always
                // placed under the common application data folder, so moving the storage root
                // leaves it where it was.
                APPLICATION_WIDE_INITIALIZATION_FOLDER = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), applicationWideInitializationFolderName);
            }
        }

        //Project-wide configurations
        public class Database
        {
            /// <summary>
            /// Set once in the constructor; the two limits derived from it are computed there too,
            /// so assigning a new DATA_FILESIZE afterwards does not update them.
            /// </summary>
            public int DATA_FILESIZE { get; set; }
            public int DATAPATH_MINIMUM_FREE_SPACE { get; set; }
            public long DATAPATH_MINIMUM_SIZE { get; set; }
            /// <summary>
            /// Set to int.MaxValue, the largest int, so any count held in an int stays at or below
            /// it.
            /// </summary>
            public int MAXIMUMDATAFOLDERCOUNT { get; set; }
            public string ClassName { get; set; }

            /// <summary>
            /// All four groups are created and filled by the constructor below.
            /// </summary>
            public SystemFileNames FILENAMES { get; set; }
            public SGDataBaseSchemas DATABASESCHEMAS { get; set; }
            public AttachedBasicProperties BASIC_ATTACHED_PROPERTIES { get; set; }
            public VideoBuffering VIDEO_BUFFERING { get; set; }

            /// <summary>
            /// Fills sizes, file names, two folder paths, table schemas, attached-property keys and
            /// buffering keys in that order. Nested objects must exist before their fields are
            /// assigned, because most of these holder classes leave their members null.
            /// </summary>
            public Database()
            {
                DATA_FILESIZE = 128000000;
                // DATA_FILESIZE and the free space derived from it are int, so that product must
                // stay at or below int.MaxValue (2,147,483,647). Times 10 gives 1,280,000,000; the
                // minimum size, times 50, is 6,400,000,000 and is a long.
                DATAPATH_MINIMUM_FREE_SPACE = DATA_FILESIZE * 10;
                // The L suffix makes the multiplication itself 64-bit; DATA_FILESIZE * 50 done in
                // int arithmetic would wrap before being stored in the long.
                DATAPATH_MINIMUM_SIZE = DATA_FILESIZE * 50L;
                MAXIMUMDATAFOLDERCOUNT = int.MaxValue;
                ClassName = "SGDatabase";

                // System files and folder names is in this section
                FILENAMES = new SystemFileNames();
                FILENAMES.MASTERRECORD_FILENAME = "sgdbmaster.idx";
                FILENAMES.MASTERRECORD_SQL_FILENAME = "sgdbmaster.sqlite";
                FILENAMES.MASTERRECORD_BACKUPFILENAME = "sgdbmaster[backup].idx";
                FILENAMES.DATAFILE_INDEX_FILENAME = "sgindex.mdb";
                FILENAMES.DATAPATH_SYSTEM_FILENAME = "System.Table";
                FILENAMES.DATAFILE_INDEX_SQL_FILENAME = "sgindex.sqlite";
                FILENAMES.DATAFILE_INDEX_ACCESSDBLOCKFILEEXTENSION = ".lck";
                FILENAMES.DATAPATH_FOLDER_PREFIX = "SGDB";
                FILENAMES.DATAFILENAMEPREFIX = "SG";
                FILENAMES.DATAFILENAMEEXTENSION = ".data";
                // Stored as a plain number; nothing in this class reads it.
                FILENAMES.DATAFILENAMEPADDINGCOUNT = 20;
                // Built from the prefix and extension assigned just above, so those must be set
                // first. With the values here the mask is SG*.data; reassigning the prefix or
                // extension later does not rebuild it.
                FILENAMES.DATAFILENAMEMASK = FILENAMES.DATAFILENAMEPREFIX + "*" + FILENAMES.DATAFILENAMEEXTENSION;
                // With the prefix above this gives SGDB*, any name starting with the folder
                // prefix.
                FILENAMES.DATAFOLDERMASK = FILENAMES.DATAPATH_FOLDER_PREFIX + "*";

                // Both folders sit directly under the storage folder; with a root of D:\Video this
                // gives D:\Video\ValriRen.NVR\SG_DB_MASTER_IDX and
                // D:\Video\ValriRen.NVR\VIDEO_DATABASE.
                FILENAMES.MASTERRECORD_FOLDER = Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "SG_DB_MASTER_IDX");
                FILENAMES.VIDEO_DATABASE_FOLDER = Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "VIDEO_DATABASE");

                // Data schemas are here
                DATABASESCHEMAS = new SGDataBaseSchemas();
                // SGDataBaseSchemas creates both table objects in its own constructor, which is
                // what lets these assignments reach into TBL_DATAPATHSYSTEM and
                // TBL_DATAPATHFILEINFO directly.
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.NAME = "tblSystem";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_ID = "id";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_DATABASEID = "databaseid";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_DATAPATHID = "datapathid";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_PLACEHOLDEREXIST = "placeholdersexist";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_MAXIMUMSIZE = "maxsize";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_USEDSPACE = "usedspace";
                DATABASESCHEMAS.TBL_DATAPATHSYSTEM.FLD_PROPERTIES = "properties";

                // Both tables use the column name id for FLD_ID, but they are separate properties;
                // changing one leaves the other as it was.
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME = "tblMainIndex";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID = "id";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE = "filetype";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER = "camera";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME = "starttime";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME_MILLISECONDS = "starttimemilli";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME = "endtime";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME_MILLISECONDS = "endtimemilli";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_TOTALFRAMES = "totalframes";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CODEC = "codec";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_SECONDSTABLE = "secondstable";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FRAMESIZE = "framesize";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FILESIZE = "filesize";
                DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME = "filename";

                // Custom query results from Data files are defined here
                BASIC_ATTACHED_PROPERTIES = new AttachedBasicProperties();
                // AttachedBasicProperties does not create its children, so RESULT and SYSTEMTABLE
                // are instantiated here before their keys are set.
                BASIC_ATTACHED_PROPERTIES.RESULT = new AttachedBasicProperties.RESULT_PROPERTIES();
                BASIC_ATTACHED_PROPERTIES.RESULT.DATA = "data";
                // Holds the same text as the FLD_ID column names but is an independent value.
                BASIC_ATTACHED_PROPERTIES.RESULT.DATAPATH_ID = "id";
                BASIC_ATTACHED_PROPERTIES.SYSTEMTABLE = new AttachedBasicProperties.SYSTEMTABLE_PROPERTIES();
                BASIC_ATTACHED_PROPERTIES.SYSTEMTABLE.DATA = "data";

                // Every buffering key shares the vfile_ prefix; each value is a plain string key
                // with no link to the column names above.
                VIDEO_BUFFERING = new VideoBuffering();
                VIDEO_BUFFERING.OUTPUT_FILENAME = "vfile_outputname";
                VIDEO_BUFFERING.STARTTIME = "vfile_starttime";
                VIDEO_BUFFERING.ENDTIME = "vfile_endtime";
                VIDEO_BUFFERING.TOTAL_FRAMES = "vfile_frames";
                VIDEO_BUFFERING.RESOLUTION = "vfile_resolution";
                VIDEO_BUFFERING.CAMERAID = "vfile_cameraid";
                VIDEO_BUFFERING.CODEC = "vfile_codec";
                VIDEO_BUFFERING.BUFFER_DB_ID = "vfile_id";
                VIDEO_BUFFERING.FILESIZE = "vfile_size";
            }

            /// <summary>
            /// A plain holder; the derived masks and folders are computed in the Database
            /// constructor, not here, so setting one member does not refresh any other.
            /// </summary>
            public class SystemFileNames
            {
                public string DATAPATH_SYSTEM_FILENAME { get; set; }
                public string DATAFILE_INDEX_FILENAME { get; set; }
                public string DATAFILE_INDEX_SQL_FILENAME { get; set; }
                public string DATAPATH_FOLDER_PREFIX { get; set; }
                public string DATAFILENAMEPREFIX { get; set; }
                public string DATAFILE_INDEX_ACCESSDBLOCKFILEEXTENSION { get; set; }
                public string DATAFILENAMEEXTENSION { get; set; }
                public string DATAFILENAMEMASK { get; set; }
                public string DATAFOLDERMASK { get; set; }
                public int DATAFILENAMEPADDINGCOUNT { get; set; }

                public string MASTERRECORD_FOLDER { get; set; }
                public string MASTERRECORD_FILENAME { get; set; }
                public string MASTERRECORD_SQL_FILENAME { get; set; }
                public string MASTERRECORD_BACKUPFILENAME { get; set; }

                public string VIDEO_DATABASE_FOLDER { get; set; }
            }

            /// <summary>
            /// RESULT and SYSTEMTABLE stay null until a caller assigns them, as the Database
            /// constructor does.
            /// </summary>
            public class AttachedBasicProperties
            {
                public RESULT_PROPERTIES RESULT { get; set; }
                public SYSTEMTABLE_PROPERTIES SYSTEMTABLE { get; set; }

                public class RESULT_PROPERTIES
                {
                    public string DATA { get; set; }
                    public string DATAPATH_ID { get; set; }
                }

                public class SYSTEMTABLE_PROPERTIES
                {
                    public string DATA { get; set; }
                }
            }

            /// <summary>
            /// Creates both table holders up front, so their fields can be assigned right after
            /// construction.
            /// </summary>
            public class SGDataBaseSchemas
            {
                public SG_TBL_DATAPATHSYSTEM TBL_DATAPATHSYSTEM { get; set; }
                public SG_TBL_DATAPATHFILEINFO TBL_DATAPATHFILEINFO { get; set; }
                public SGDataBaseSchemas()
                {
                    TBL_DATAPATHSYSTEM = new SG_TBL_DATAPATHSYSTEM();
                    TBL_DATAPATHFILEINFO = new SG_TBL_DATAPATHFILEINFO();
                }

                /// <summary>
                /// Holds the table name and its column names; every value is set by the Database
                /// constructor.
                /// </summary>
                public class SG_TBL_DATAPATHSYSTEM
                {
                    public string NAME { get; set; }
                    public string FLD_ID { get; set; }
                    public string FLD_DATABASEID { get; set; }
                    public string FLD_DATAPATHID { get; set; }
                    public string FLD_PLACEHOLDEREXIST { get; set; }
                    public string FLD_MAXIMUMSIZE { get; set; }
                    public string FLD_USEDSPACE { get; set; }
                    public string FLD_PROPERTIES { get; set; }
                }

                /// <summary>
                /// Holds the table name and its column names for the per-file index table; every
                /// value is set by the Database constructor.
                /// </summary>
                public class SG_TBL_DATAPATHFILEINFO
                {
                    public string NAME { get; set; }
                    public string FLD_ID { get; set; }
                    public string FLD_DATAFILE_TYPE { get; set; }
                    public string FLD_CAMERANUMBER { get; set; }
                    public string FLD_STARTTIME { get; set; }
                    public string FLD_STARTTIME_MILLISECONDS { get; set; }
                    public string FLD_ENDTIME { get; set; }
                    public string FLD_ENDTIME_MILLISECONDS { get; set; }
                    public string FLD_TOTALFRAMES { get; set; }
                    public string FLD_CODEC { get; set; }
                    public string FLD_SECONDSTABLE { get; set; }
                    public string FLD_FRAMESIZE { get; set; }
                    public string FLD_FILESIZE { get; set; }
                    public string FLD_DATAFILENAME { get; set; }

                }


            }

            /// <summary>
            /// Holds string keys only; no values are stored here.
            /// </summary>
            public class VideoBuffering
            {
                public string BUFFER_DB_ID { get; set; }
                public string OUTPUT_FILENAME { get; set; }
                public string STARTTIME { get; set; }
                public string ENDTIME { get; set; }
                public string TOTAL_FRAMES { get; set; }
                public string RESOLUTION { get; set; }
                public string CAMERAID { get; set; }
                public string CODEC { get; set; }
                public string FILESIZE { get; set; }
            }

        }

        /// <summary>
        /// Groups folder paths, date-time format strings, file names and the two service
        /// descriptions, all set in its constructor.
        /// </summary>
        public class Application
        {
            public Filenames FILENAMES { get; set; }
            public Folders FOLDERS { get; set; }
            public DateTimeDisplayFormats DATETIMEDISPLAY { get; set; }
            public WCFService WCFSERVICE { get; set; }
            public WCFService WCFBOOKMARKMESSAGING_SERVICE { get; set; }

            /// <summary>
            /// Folders are set first, then formats, file names and services; the only ordering
            /// needs are within a group, where a derived value reads one assigned earlier.
            /// </summary>
            public Application()
            {
                FOLDERS = new Folders();
                // Each path line creates its own ApplicationWide, so all five read the root and
                // settings at this moment.
                FOLDERS.APPLICATION_ROOT_FOLDER = new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER;
                FOLDERS.APPLICATION_INIT_FOLDER = new Constants.ApplicationWide().APPLICATION_WIDE_INITIALIZATION_FOLDER;
                FOLDERS.SYSTEM_CONFIG_FOLDER = System.IO.Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "SYSTEM_CONFIG");
                FOLDERS.SYSTEM_LOGS_FOLDER = System.IO.Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "SYSTEM_LOGS");
                FOLDERS.APPLICATION_LOGS_FOLDER = System.IO.Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "APP_LOGS");
                // Copies the path string, so device templates live in the same folder as system
                // configuration; reassigning SYSTEM_CONFIG_FOLDER later does not move this one.
                FOLDERS.DEVICE_TEMPLATES_FOLDER = FOLDERS.SYSTEM_CONFIG_FOLDER;


                DATETIMEDISPLAY = new DateTimeDisplayFormats();
                // A .NET custom DateTime format: HH is the 24-hour hour and fff three digits of
                // milliseconds, so a time renders like 13:05:07.042.
                DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING = "HH:mm:ss.fff";
                DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING = "ddd, MMM dd, yyyy";
                // Uses the same pattern as the long form, so short and long dates render
                // identically.
                DATETIMEDISPLAY.DATE_SHORT_DISPLAYFORMATSTRING = "ddd, MMM dd, yyyy";
                DATETIMEDISPLAY.DATE_LONG_FILESAFE_FORMATSTRING = "ddd, MMM dd, yyyy";
                // Contains only spaces between the parts, so it needs no character replacement to
                // be used in a file name.
                DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING = "yyyy MM dd";
                // Derived from the display time format, which must be assigned first. In custom
                // formats ':' is the culture time separator; replacing it with '-' and '.' with
                // '_' gives HH-mm-ss_fff, so a time renders like 13-05-07_042.
                DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_FILESAFE_FORMATSTRING = DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING.Replace(':', '-').Replace('.', '_');
                DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING = "HH-mm-ss";
                // Long date, one space, then the millisecond time, giving ddd, MMM dd, yyyy
                // HH:mm:ss.fff; both parts must be set before this line.
                DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING = DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING + " " + DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING;

                FILENAMES = new Filenames();
                // Bare file names with no folder; combining them with a folder is left to the
                // callers.
                FILENAMES.ENCODER_TEMPLATES = "encoders.xml";
                FILENAMES.QUICKSETUP_ENCODER_CONFIG = "quicksetup_encoder.config";
                FILENAMES.QUICKSETUP_RTSPCAM_CONFIG = "quicksetup_rtspcam.config";
                FILENAMES.APPLICATION_INIT_FILENAME = "Initialize.txt";
                FILENAMES.MANUFACTURER_URLS = "manufacturers.xml";
                FILENAMES.SQLITE_LOGS_FILENAME = "logs.sqlite";

                // Describes one service by a name, a gateway suffix and a default port.
                WCFSERVICE = new WCFService();
                WCFSERVICE.Name = "FRAMEGRAB";
                WCFSERVICE.GATEWAY_SUFFIX = "@GATEWAY";

                WCFBOOKMARKMESSAGING_SERVICE = new WCFService();
                WCFBOOKMARKMESSAGING_SERVICE.Name = "BOOKMRKMSG";
                // Copies the suffix string from WCFSERVICE, so both services use @GATEWAY; later
                // changes to WCFSERVICE.GATEWAY_SUFFIX do not carry over.
                WCFBOOKMARKMESSAGING_SERVICE.GATEWAY_SUFFIX = WCFSERVICE.GATEWAY_SUFFIX;

                // Only WCFSERVICE is given a port here; the bookmark messaging service keeps the
                // int default of zero.
                WCFSERVICE.DEFAULT_NETWORK_PORT = 1000;

            }

            /// <summary>
            /// A plain holder; every field is filled by the Application constructor.
            /// </summary>
            public class WCFService
            {
                public string Name { get; set; }
                public int DEFAULT_NETWORK_PORT { get; set; }
                public string GATEWAY_SUFFIX { get; set; }
            }

            /// <summary>
            /// Holds absolute folder paths resolved at construction time.
            /// </summary>
            public class Folders
            {
                public string SYSTEM_CONFIG_FOLDER { get; set; }
                public string SYSTEM_LOGS_FOLDER { get; set; }
                public string APPLICATION_LOGS_FOLDER { get; set; }
                public string DEVICE_TEMPLATES_FOLDER { get; set; }
                public string APPLICATION_ROOT_FOLDER { get; set; }
                public string APPLICATION_INIT_FOLDER { get; set; }
            }
            /// <summary>
            /// Holds bare file names with no folder part.
            /// </summary>
            public class Filenames
            {
                public string ENCODER_TEMPLATES { get; set; }
                public string QUICKSETUP_ENCODER_CONFIG { get; set; }
                public string QUICKSETUP_RTSPCAM_CONFIG { get; set; }
                public string APPLICATION_INIT_FILENAME { get; set; }
                public string MANUFACTURER_URLS { get; set; }
                public string SQLITE_LOGS_FILENAME { get; set; }
            }
            /// <summary>
            /// Holds custom DateTime format strings; the file-safe variants avoid ':' and '.'
            /// except where noted by their values.
            /// </summary>
            public class DateTimeDisplayFormats
            {
                public string DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING { get; set; }
                public string TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING { get; set; }
                public string DATE_LONG_DISPLAYFORMATSTRING { get; set; }
                public string DATE_SHORT_DISPLAYFORMATSTRING { get; set; }
                public string TIME_WITH_MILLISECONDS_FILESAFE_FORMATSTRING { get; set; }
                public string TIME_WITH_SECONDS_FILESAFE_FORMATSTRING { get; set; }
                public string DATE_LONG_FILESAFE_FORMATSTRING { get; set; }
                public string DATE_SHORT_FILESAFE_FORMATSTRING { get; set; }
            }
        }

        /// <summary>
        /// Holds the bookmark file name, the extended-data key and two groups of keys, all set in
        /// its constructor.
        /// </summary>
        public class Player
        {
            public string BOOKMARKS_FILENAME { get; set; }
            public string KEY_EXTENDEDDATA { get; set; }

            public ExtendedDataKeys EXTENDEDDATAKEYS { get; set; }
            public FolderPlayer FOLDERPLAYER { get; set; }

            /// <summary>
            /// Creates each key group before filling it, since the property classes leave their
            /// members null.
            /// </summary>
            public Player()
            {
                BOOKMARKS_FILENAME = "bookmarks.list";
                // A single key; the individual extended-data entries use the names in
                // EXTENDEDDATAKEYS.
                KEY_EXTENDEDDATA = "exdata";

                // Keys are plain strings; each must match the stored text exactly, so renaming one
                // changes what is written and what is looked up.
                EXTENDEDDATAKEYS = new ExtendedDataKeys();
                EXTENDEDDATAKEYS.CAMERANAME = "cameraname";
                EXTENDEDDATAKEYS.CAMERANAMES = "cameranames";
                EXTENDEDDATAKEYS.CODEC = "codec";
                EXTENDEDDATAKEYS.CREATEDBYUSER = "user";
                EXTENDEDDATAKEYS.DATECREATED = "created";
                EXTENDEDDATAKEYS.ID = "id";
                EXTENDEDDATAKEYS.IPADDRESS = "ipaddress";
                EXTENDEDDATAKEYS.NOTES = "notes";
                EXTENDEDDATAKEYS.RESOLUTION = "resolution";
                EXTENDEDDATAKEYS.SERIALNUMBER = "serialnumber";
                EXTENDEDDATAKEYS.SITENAME = "sitename";
                EXTENDEDDATAKEYS.FRAME_METADATA = "frame_metadata";

                // Holds the index file name plus the keys used inside that index; all are set here
                // and nowhere else in this class.
                FOLDERPLAYER = new FolderPlayer();
                FOLDERPLAYER.FILENAME_INDEX = "player.index";
                FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE = "datafilereferences";
                FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS = "daytablerecords";
                FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION = "daytablecollection";
                FOLDERPLAYER.FOLDER_SIZE = "foldersize";
                FOLDERPLAYER.START_DATE = "startdate";
                // The stored key text differs in form from START_DATE's; readers and writers rely
                // on these exact strings.
                FOLDERPLAYER.END_DATE = "end_date";
                FOLDERPLAYER.FILE_COUNT = "filecount";
                FOLDERPLAYER.DATE_RANGE = "daterange";
                FOLDERPLAYER.DAY_COUNT = "daycount";
                FOLDERPLAYER.BACKUP_CAMERAID_LIST = "backup_cameraid_list";
            }

            public class ExtendedDataKeys
            {
                public string DATECREATED { get; set; }
                public string CAMERANAME { get; set; }
                public string SERIALNUMBER { get; set; }
                public string SITENAME { get; set; }
                public string IPADDRESS { get; set; }
                public string CREATEDBYUSER { get; set; }
                public string CODEC { get; set; }
                public string RESOLUTION { get; set; }
                public string NOTES { get; set; }
                public string ID { get; set; }
                public string CAMERANAMES { get; set; }
                public string FRAME_METADATA { get; set; }
            }

            public class FolderPlayer
            {
                public string FILENAME_INDEX { get; set; }
                public string BACKUP_CAMERAID_LIST { get; set; }
                public string INDEX_KEY_DAYTABLECOLLECTION { get; set; }
                public string INDEX_KEY_DAYTABELRECORDS { get; set; }
                public string INDEX_KEY_DATAFILEREFERENCE { get; set; }
                public string FOLDER_SIZE { get; set; }
                public string START_DATE { get; set; }
                public string END_DATE { get; set; }
                public string FILE_COUNT { get; set; }
                public string DATE_RANGE { get; set; }
                public string DAY_COUNT { get; set; }
            }

        }

        /// <summary>
        /// Holds the buffering folders, device property keys and image frame property keys, all
        /// filled in its constructor.
        /// </summary>
        public class VideoCapture
        {
            public VideoStorageFolders FOLDERS { get; set; }
            public Device DEVICE { get; set; }
            public ImageFrame IMAGEFRAME { get; set; }
            public VideoCapture()
            {
                FOLDERS = new VideoStorageFolders();
                // Placed directly under the storage folder, so it follows
                // ApplicationWideStorageFolderRoot like the database folders.
                FOLDERS.VIDEO_BUFFERING_FOLDER = Path.Combine(new Constants.ApplicationWide().APPLICATION_WIDE_STORAGE_FOLDER, "VIDEO_BUFFERING");
                // Unlike the buffering folder this is a bare folder name, not combined with any
                // root.
                FOLDERS.VIDEO_AUX_AV_RECORD_FOLDER = "Auxillary Recordings";

                // DEVICE is created, then its PROPERTIES object, before any key is assigned.
                DEVICE = new Device();
                DEVICE.PROPERTIES = new DeviceProperties();
                DEVICE.PROPERTIES.CAMERA_NAME = "camera_name";
                DEVICE.PROPERTIES.CAMERA_NUMBER = "cameranumber";
                DEVICE.PROPERTIES.HIDE_DISPLAY = "hidedisplay";
                DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO = "keepaspect";
                DEVICE.PROPERTIES.POSTRECORD = "postrecord";
                DEVICE.PROPERTIES.PRERECORD = "prerecord";
                DEVICE.PROPERTIES.RECORD_TYPE = "record_type";
                DEVICE.PROPERTIES.RESOLUTION_DISPLAY = "display_resolution";
                DEVICE.PROPERTIES.RESOLUTION_RECORD = "record_resolution";
                DEVICE.PROPERTIES.ROTATION = "rotation";
                DEVICE.PROPERTIES.STREAM_TYPE_TCPUDP = "stream_type";
                DEVICE.PROPERTIES.DECODE_MAINTAIN_ASPECT_RATIO = "decodekeepaspect";
                DEVICE.PROPERTIES.ENCODER = "encoder";
                DEVICE.PROPERTIES.ENCODER_CHANNEL = "encoder_channel";
                DEVICE.PROPERTIES.MAC_ADDRESS = "macaddress";
                DEVICE.PROPERTIES.ACTIVE = "active";
                DEVICE.PROPERTIES.PTZ = "ptz";
                DEVICE.PROPERTIES.PTZ_ADDRESS = "ptz_address";
                DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG = "ptz_protocol_configuration";
                DEVICE.PROPERTIES.PTZ_PRESETS = "ptz_presets";
                DEVICE.PROPERTIES.PTZ_SPEEDDEFAULT = "ptz_defaulspeed";
                DEVICE.PROPERTIES.NAME = "name";
                DEVICE.PROPERTIES.MANUFACTURER = "manufacturer";
                DEVICE.PROPERTIES.ONVIF_URI = "onvif_url";
                DEVICE.PROPERTIES.MASK_AREAS = "mask_areas";
                DEVICE.PROPERTIES.AUDIO_RECORDINGON = "audio_recording_on";
                DEVICE.PROPERTIES.SNAPSHOT = "camera_snapshot";

                // IMAGEFRAME and its PROPERTIES are created before their keys are assigned, for
                // the same reason as DEVICE.
                IMAGEFRAME = new ImageFrame();
                IMAGEFRAME.PROPERTIES = new ImageProperties();
                IMAGEFRAME.PROPERTIES.CONNECTED = "connected";
                IMAGEFRAME.PROPERTIES.DISONNECTED = "disconnected";
                IMAGEFRAME.PROPERTIES.IPADDRESS = "ipadress";
                IMAGEFRAME.PROPERTIES.ELAPSEDTIME = "elapsedtime";
                IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_ALL = "connectionattempts_all";
                IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_SINCELAST = "connectionattempts_sincelast";
                IMAGEFRAME.PROPERTIES.DB_LASTWRITETIME = "database_lastwrite";
                IMAGEFRAME.PROPERTIES.FRAMESIZE = "frame_size";
                IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG = "bitrate_ffmpeg";
                IMAGEFRAME.PROPERTIES.FPS = "fps";
                IMAGEFRAME.PROPERTIES.FPS_ALL = "fps_all";
                IMAGEFRAME.PROPERTIES.RESOLUTION_DECODED = "resolution_decoded";
                IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED = "resolution_virtualdecoded";
                IMAGEFRAME.PROPERTIES.VIRTUAL_CAMERA_RESTART = "virtual_restart";
                IMAGEFRAME.PROPERTIES.VIDEOLOSS = "videoloss";
                IMAGEFRAME.PROPERTIES.MOTION_DETECTED = "motion_zone";
                IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE = "pre_mask_image;";
                IMAGEFRAME.PROPERTIES.MOTION_CAMERASLIST = "motion_camerascurrent";
                IMAGEFRAME.PROPERTIES.MULTICAMERA_METADATA = "multicam_metadata";

            }

            public class ImageFrame
            {
                public ImageProperties PROPERTIES { get; set; }
            }

            public class ImageProperties
            {
                public string CONNECTED { get; set; }
                public string DISONNECTED { get; set; }
                public string IPADDRESS { get; set; }
                public string ELAPSEDTIME { get; set; }
                public string CONNECTIONATTEMPTS_ALL { get; set; }
                public string CONNECTIONATTEMPTS_SINCELAST { get; set; }
                public string DB_LASTWRITETIME { get; set; }
                public string FRAMESIZE { get; set; }
                public string BITRATE_FROMFFMPEG { get; set; }
                public string FPS { get; set; }
                public string FPS_ALL { get; set; }
                public string RESOLUTION_DECODED { get; set; }
                public string RESOLUTION_VIRTUAL_DECODED { get; set; }
                public string VIRTUAL_CAMERA_RESTART { get; set; }
                public string VIDEOLOSS { get; set; }
                public string MOTION_DETECTED { get; set; }
                public string MOTION_CAMERASLIST { get; set; }
                public string PRE_MASKED_IMAGE { get; set; }
                public string MULTICAMERA_METADATA { get; set; }
            }

            public class VideoStorageFolders
            {
                public string VIDEO_BUFFERING_FOLDER { get; set; }
                public string VIDEO_AUX_AV_RECORD_FOLDER { get; set; }
            }

            /// <summary>
            /// Holds the device property keys plus two fixed lists of choices for record timing.
            /// </summary>
            public class Device
            {
                public DeviceProperties PROPERTIES { get; set; }
                /// <summary>
                /// Each read builds a new list with the five values 0, 0.5, 1, 1.5 and 2, so a
                /// caller can modify the returned list without affecting later reads.
                /// </summary>
                public List<double> VALUES_PRERECORD_SECONDS
                {
                    get
                    {
                        return new List<double>() { 0, 0.5, 1, 1.5, 2 };
                    }
                    // The setter discards whatever is assigned, so the getter keeps returning the
                    // same five values.
                    set
                    {
                    }
                }
                /// <summary>
                /// Each read builds a new list, so callers get their own copy.
                /// </summary>
                public List<int> VALUES_POSTRECORD_SECONDS
                {
                    get
                    {
                        List<int> list = new List<int>();
                        // The loop runs while i < 30, so the list holds the 29 whole numbers from
                        // 1 to 29; 30 itself is not included.
                        for (int i = 1; i < 30; i++)
                        {
                            list.Add(i);
                        }
                        return list;
                    }
                    // The setter discards whatever is assigned, so the getter keeps returning the
                    // values 1 to 29.
                    set
                    {
                    }
                }
            }

            /// <summary>
            /// Holds the string keys under which device properties are stored; every value is set
            /// by the VideoCapture constructor.
            /// </summary>
            public class DeviceProperties
            {
                public string RESOLUTION_DISPLAY { get; set; }
                public string RESOLUTION_RECORD { get; set; }
                public string RECORD_TYPE { get; set; }
                public string PRERECORD { get; set; }
                public string POSTRECORD { get; set; }
                public string HIDE_DISPLAY { get; set; }
                public string CAMERA_NUMBER { get; set; }
                public string MAINTAIN_ASPECT_RATIO { get; set; }
                public string DECODE_MAINTAIN_ASPECT_RATIO { get; set; }
                public string CAMERA_NAME { get; set; }
                public string ROTATION { get; set; }
                public string STREAM_TYPE_TCPUDP { get; set; }
                public string ENCODER { get; set; }
                public string ENCODER_CHANNEL { get; set; }
                public string MAC_ADDRESS { get; set; }
                public string ACTIVE { get; set; }
                public string PTZ { get; set; }
                public string PTZ_ADDRESS { get; set; }
                public string PTZ_PROTOCOL_CONFIG { get; set; }
                public string PTZ_PRESETS { get; set; }
                public string PTZ_SPEEDDEFAULT { get; set; }
                public string NAME { get; set; }
                public string MANUFACTURER { get; set; }
                public string ONVIF_URI { get; set; }
                public string MASK_AREAS { get; set; }
                public string AUDIO_RECORDINGON { get; set; }
                public string SNAPSHOT { get; set; }
            }
        }

        /// <summary>
        /// Holds the protocol labels and one configuration file extension, set in its constructor.
        /// </summary>
        public class PanTiltZoom
        {
            public Protocols PROTOCOLS { get; set; }
            public ConfigFileExtensions CONFIGURATION_FILE_EXTENTIONS { get; set; }
            public PanTiltZoom()
            {
                // The values are plain text labels; changing one changes the string every reader
                // of PROTOCOLS sees.
                PROTOCOLS = new Protocols();
                PROTOCOLS.PTZ_PROTOCOL_NONE = "NONE";
                PROTOCOLS.PTZ_PROTOCOL_ONVIF = "ONVIF";
                PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD = "Pelco D RS-485";
                PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP = "Pelco P RS-485";
                PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP = "Pelco D RS-485 (Over IP)";
                PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP = "Pelco P RS-485 (Over IP)";
                PROTOCOLS.PTZ_PROTOCOL_ACTI_IP = "ACTi RTSP Control";
                PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC = "HTTP PTZ Commands";

                CONFIGURATION_FILE_EXTENTIONS = new ConfigFileExtensions();
                // Stored without a leading dot, unlike DATAFILENAMEEXTENSION, which includes one.
                CONFIGURATION_FILE_EXTENTIONS.HTTP_PTZ = "httpptz";
            }

            public class Protocols
            {
                public string PTZ_PROTOCOL_NONE { get; set; }
                public string PTZ_PROTOCOL_ONVIF { get; set; }
                public string PTZ_PROTOCOL_RS485PELCOD { get; set; }
                public string PTZ_PROTOCOL_RS485PELCOP { get; set; }
                public string PTZ_PROTOCOL_RS485PELCOD_IP { get; set; }
                public string PTZ_PROTOCOL_RS485PELCOP_IP { get; set; }
                public string PTZ_PROTOCOL_ACTI_IP { get; set; }
                public string PTZ_PROTOCOL_HTTP_GENERIC { get; set; }
            }
            public class ConfigFileExtensions
            {
                public string HTTP_PTZ { get; set; }
            }
        }

        /// <summary>
        /// Holds the bookmark keys and an interface group of display texts and flags, all set in
        /// its constructor.
        /// </summary>
        public class Bookmarking
        {
            public string HANDLER_TYPE { get; set; }
            public string ONCOMPLETED_HANDLER_TYPE { get; set; }
            public string COPY_TO_PATH { get; set; }
            public string DOWNLOAD_ONLY { get; set; }
            public string UPLOAD_ONLY { get; set; }
            public string CREATE_DELAY { get; set; }
            public string DOWNLOAD_DELAY { get; set; }
            public string OUTPUT_FILENAME { get; set; }
            public string LOCAL_PATH { get; set; }
            public string UPLOAD_LOCAL_FILE { get; set; }
            public string REMOTE_FILENAME { get; set; }
            public string VERSION2_BOOKMARK_XFER_IDENT_KEY { get; set; }
            public string VERSION2_BOOKMARK_XFER_IDENT_VALUE { get; set; }
            public string CONNECTION_INFO { get; set; }
            public BookmarkInterface INTERFACE { get; set; }


            /// <summary>
            /// Assigns the first three keys, then builds INTERFACE before filling it, then the
            /// remaining keys; only INTERFACE's creation must come before its own fields.
            /// </summary>
            public Bookmarking()
            {
                HANDLER_TYPE = "handlertype";
                ONCOMPLETED_HANDLER_TYPE = "oncompletedhandlertype";
                COPY_TO_PATH = "copytopath";
                INTERFACE = new BookmarkInterface();
                // The DISPLAYTEXT values are button captions, whereas the BUTTON_ACTION and ALLOW
                // keys below are lower-case identifiers.
                INTERFACE.DISPLAYTEXT_GETCLIP = "Get Clip";
                INTERFACE.DISPLAYTEXT_START = "Start";
                INTERFACE.DISPLAYTEXT_STOP = "Stop";
                INTERFACE.DISPLAYTEXT_CANCEL = "Cancel";
                INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE = "actionbutton_start";
                INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE = "actionbutton_cancel";

                INTERFACE.ALLOW_MULTIPLE_CAMERAS = "allowmultiplecameras";
                INTERFACE.ALLOW_VIEW_SGPLAYER = "allowviewsgplayer";
                INTERFACE.ALLOW_VIEW_DEFAULTPLAYER = "allowviewdefaultplayer";
                INTERFACE.ALLOW_VIEW_CONTAININGFOLDER = "allowviewcontainingfolder";
                INTERFACE.CAN_BE_DOWNLOADED = "canbedownloaded";
                INTERFACE.ALLOW_COPY_TO = "allowcopyto";
                INTERFACE.ALLOW_GOTO_INCIDENT = "allowgoto";

                DOWNLOAD_DELAY = "downloaddelay";
                DOWNLOAD_ONLY = "downloadonly";
                UPLOAD_ONLY = "uploadonly";
                CREATE_DELAY = "createdelay";
                OUTPUT_FILENAME = "outputfilename";
                LOCAL_PATH = "localpath";
                // Key and value form one pair: an entry stored under bookmark_version with the
                // value version2bookmark.
                VERSION2_BOOKMARK_XFER_IDENT_KEY = "bookmark_version";
                VERSION2_BOOKMARK_XFER_IDENT_VALUE = "version2bookmark";
                CONNECTION_INFO = "connection";
                UPLOAD_LOCAL_FILE = "uploadfilename";
                REMOTE_FILENAME = "remotefilename";
            }

            /// <summary>
            /// Mixes caption texts with key names; all are plain strings set by the Bookmarking
            /// constructor.
            /// </summary>
            public class BookmarkInterface
            {
                public string DISPLAYTEXT_STOP { get; set; }
                public string DISPLAYTEXT_GETCLIP { get; set; }
                public string DISPLAYTEXT_START { get; set; }
                public string DISPLAYTEXT_CANCEL { get; set; }
                public string BUTTON_ACTION_KEY_STARTMESSAGE { get; set; }
                public string BUTTON_ACTION_KEY_CANCELMESSAGE { get; set; }

                public string ALLOW_MULTIPLE_CAMERAS { get; set; }
                public string ALLOW_VIEW_SGPLAYER { get; set; }
                public string ALLOW_VIEW_DEFAULTPLAYER { get; set; }
                public string ALLOW_VIEW_CONTAININGFOLDER { get; set; }
                public string CAN_BE_DOWNLOADED { get; set; }
                public string ALLOW_COPY_TO { get; set; }
                public string ALLOW_GOTO_INCIDENT { get; set; }
            }

        }

    }
}
