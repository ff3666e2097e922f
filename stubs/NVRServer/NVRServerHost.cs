// Stand-in for the NVR recording server that CysaDex, GarleZa, SiteManager and the client classes of 004/005 talk
// to: hosts the project's own DataRequest (the WCF service FRAMEGRAB) and answers the operations the clients call
// from its own state, through the library's server-side classes. Program.Main and the tests start it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.WCF.Utilities;

namespace NVRServer
{
    /// <summary>
    /// One stand-in server: its settings, the state its handler groups share, the WCF host and the NVR announcement.
    /// </summary>
    public class NVRServerHost
    {
        #region Settings
        /// <summary>
        /// Every setting with its default; App.config and "/name value" on the command line override them.
        /// </summary>
        public static readonly Dictionary<string, string> DEFAULTS = new Dictionary<string, string>
        {
            { "binding", "REST" }, { "port", "1000" }, { "storageroot", "" }, { "datapath", "" }, { "frames", "" },
            { "files", "" }, { "adminuser", "admin" }, { "adminpassword", "admin" }, { "version", "10.20" },
            { "bookmarksversion", "2" }, { "vncport", "-1" }, { "maxcameras", "16" }
        };

        private const string SETTINGS_SECTION = "ApplicationGeneral";
        private const string PRESENTATION_CORE = "System.Windows.Media.ImageSource, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";
        private Dictionary<string, string> _settings = new Dictionary<string, string>(DEFAULTS);
        private WCFServerHelper<IDataRequest> _server;
        private DiscoveryHandlers _discovery;
        #endregion

        #region Properties
        public DataRequest Request { get; private set; }
        public Constants Constants { get; private set; }
        public WCFServiceType Binding { get; private set; }
        public string SerialNumber { get; private set; }
        public string ErrorMessage { get; private set; }
        public IORequestGroup IOGroup { get; private set; }
        public SynchronousDatabaseHandler Database { get; private set; }
        public VideoDatabaseHandler VideoDatabase { get; private set; }
        public ServerHandlers Server { get; private set; }
        public CameraHandlers Cameras { get; private set; }
        #endregion

        #region Public Methods
        public string Setting(string name)
        {
            return _settings[name];
        }

        public int IntSetting(string name)
        {
            return int.Parse(_settings[name]);
        }

        /// <summary>
        /// Sets the storage root before anything reads Constants, opens the video database of the datapath setting,
        /// attaches every handler group and opens the host. False (with ErrorMessage) when the host does not open.
        /// </summary>
        public bool Start(Dictionary<string, string> settings)
        {
            foreach (KeyValuePair<string, string> setting in settings)
                _settings[setting.Key] = setting.Value;
            if (!string.IsNullOrWhiteSpace(_settings["storageroot"]))
                Constants.ApplicationWideStorageFolderRoot = _settings["storageroot"];
            Constants = new Constants();
            Log.AddWriter(new LogFolderStructureWriter());
            Log.EnableLog(true);
            Binding = (WCFServiceType)Enum.Parse(typeof(WCFServiceType), _settings["binding"], true);
            if (string.IsNullOrWhiteSpace(_settings["files"]))
                _settings["files"] = Path.Combine(Path.GetTempPath(), "NVRServerFiles");
            Directory.CreateDirectory(_settings["files"]);

            ServerGeneralSettings general = GetServerSettings();
            if (string.IsNullOrWhiteSpace(general.SerialNumber))
                general.SerialNumber = "NVR" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            if (string.IsNullOrWhiteSpace(general.SiteName))
                general.SiteName = Environment.MachineName;
            general.Version = _settings["version"];
            SetServerSettings(general);
            SerialNumber = general.SerialNumber;

            IOGroup = new IORequestGroup(SerialNumber);
            Database = new SynchronousDatabaseHandler(IOGroup);
            if (!string.IsNullOrWhiteSpace(_settings["datapath"]))
            {
                IOResult added = Database.AddExistingDataPath(_settings["datapath"]);
                Record("Start", "Datapath " + _settings["datapath"] + (added.IsSuccess ? " added" : " not added: " + added.Message));
            }
            VideoDatabase = new VideoDatabaseHandler(IOGroup);

            Request = new DataRequest();
            Server = new ServerHandlers(this);
            Cameras = new CameraHandlers(this);
            _discovery = new DiscoveryHandlers(this);
            new SearchHandlers(this);
            new StorageHandlers(this);
            if (Type.GetType(PRESENTATION_CORE) != null)
                _AttachWindowsHandlers();
            else
                Record("Start", "WPF is missing: the bookmark, caption layout and schedule operations stay unanswered.");

            _server = new WCFServerHelper<IDataRequest>
            {
                ServiceName = Constants.APPLICATION.WCFSERVICE.Name,
                Port = IntSetting("port"),
                MaximumMessageSize = int.MaxValue,
                ServiceType = Binding
            };
            bool started = _server.Start(Request, typeof(IDataRequest));
            ErrorMessage = _server.ErrorMessage;
            Record("Start", "Serial " + SerialNumber + ", " + Binding + " on port " + _settings["port"] + (started ? " started" : " failed: " + ErrorMessage));
            if (started)
                _discovery.Start();
            return started;
        }

        public void Stop()
        {
            _discovery.Stop();
            _server.Stop();
            Record("Stop", "Stopped");
        }

        public ServerGeneralSettings GetServerSettings()
        {
            return new ApplicationConfigurationStorage<string>().Get(SETTINGS_SECTION, new ServerGeneralSettings());
        }

        public void SetServerSettings(ServerGeneralSettings settings)
        {
            ApplicationConfigurationStorage<string> storage = new ApplicationConfigurationStorage<string>();
            storage.Set(SETTINGS_SECTION, settings);
            storage.Commit();
        }

        /// <summary>
        /// Writes a line to the stand-in's log (SYSTEM_LOGS, APP_LOGS through the log folder writer).
        /// </summary>
        public void Record(string operation, string message)
        {
            Log.WriteToLog("NVRServer", LoggingBase.LogActivityType.Application, operation, message);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Kept apart so that the WPF-bound handler types load only where WPF exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _AttachWindowsHandlers()
        {
            new WindowsHandlers(this);
        }
        #endregion
    }
}
