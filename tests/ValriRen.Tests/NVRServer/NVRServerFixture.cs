using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using NVRServer;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Tests.WCF;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.NVRServer
{
    /// <summary>
    /// One NVR server stand-in for the tests of the collection, started in-process: NetTcp on 127.0.0.1 at a free port,
    /// storage under the run's root, a datapath holding one clip written by the library's writers, the frames of three
    /// cameras (cam0 and cam2 three JPEGs each, cam1 none) and a file area.
    /// </summary>
    public class NVRServerFixture : IDisposable
    {
        public static readonly DateTime CLIP_TIME = new DateTime(2003, 5, 17, 13, 41, 20);
        public const int CLIP_CAMERA = 7;
        public const string ADMIN = "chief";
        public const string PASSWORD = "pw42";

        public NVRServerHost Host { get; private set; }
        public int Port { get; private set; }
        public string Files { get; private set; }
        /// <summary>
        /// The JPEG files of each camera by device id (cam0, cam1 without any, cam2).
        /// </summary>
        public List<List<string>> CameraFrames { get; private set; }
        private string _datapath_location;
        private IORequestGroup _group;
        private string _clips;

        public NVRServerFixture()
        {
            TestStorage.Init();
            string folder = Path.Combine(TestStorage.Root, "NVRServer");
            string frames = Path.Combine(folder, "frames");
            Directory.CreateDirectory(Path.Combine(frames, "cam1"));
            CameraFrames = new List<List<string>>();
            foreach (string camera in new[] { "cam0", "cam1", "cam2" })
            {
                Directory.CreateDirectory(Path.Combine(frames, camera));
                CameraFrames.Add(new List<string>());
                for (int i = 0; camera != "cam1" && i < 3; i++)
                {
                    CameraFrames.Last().Add(Path.Combine(frames, camera, "f" + i + ".jpg"));
                    File.WriteAllBytes(CameraFrames.Last()[i], Jpeg(Color.FromArgb(camera == "cam0" ? 0 : 150, 80 * i, 200)));
                }
            }
            Files = Path.Combine(folder, "files");
            Directory.CreateDirectory(Files);
            Port = WCFHelperTests.FreePort();
            Host = new NVRServerHost();
            Assert.True(Host.Start(new Dictionary<string, string>
            {
                { "binding", "NetTcp" }, { "port", Port.ToString() }, { "storageroot", TestStorage.Root }, { "datapath", _WriteDatapath(folder) },
                { "frames", frames }, { "files", Files }, { "adminuser", ADMIN }, { "adminpassword", PASSWORD }
            }), Host.ErrorMessage);
        }

        public static byte[] Jpeg(Color colour)
        {
            using (Bitmap bitmap = new Bitmap(64, 48))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (MemoryStream ms = new MemoryStream())
            {
                graphics.Clear(colour);
                bitmap.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public WCFClientHelper<IDataRequest> Client()
        {
            return new WCFClientHelper<IDataRequest> { ServiceType = WCFServiceType.NetTcp, IPAddress = "127.0.0.1", Port = Port, ServiceName = "FRAMEGRAB", MaximumMessageSize = int.MaxValue, ConnectionRetries = 0 };
        }

        public ConnectionInformation Connection(string username, string password)
        {
            ConnectionInformation connection = new ConnectionInformation { Host = "127.0.0.1", Port = Port };
            connection.User.Username = username;
            connection.User.Password = password;
            return connection;
        }

        /// <summary>
        /// A datapath with one clip of CLIP_CAMERA at CLIP_TIME, as a recorder writes it. The video database keeps
        /// datapath names upper-cased, so on a case-sensitive file system the datapath lives in an upper-case folder
        /// relative to the working directory.
        /// </summary>
        private string _WriteDatapath(string folder)
        {
            _datapath_location = "NVRSERVERTEST" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            Directory.CreateDirectory(_datapath_location);
            _group = new IORequestGroup("NVRSERVERTESTWRITER");
            string datapath;
            Assert.True(new SynchronousDatabaseHandler(_group).CreateDataPath(_datapath_location, 2000000000L, out datapath).IsSuccess);

            _clips = Path.Combine(folder, "clips");
            Directory.CreateDirectory(_clips);
            WriteClip(CLIP_TIME);
            return datapath;
        }

        /// <summary>
        /// Records a clip of CLIP_CAMERA at the time (five frames in 400 ms) into the datapath. The day tables are
        /// process-wide and keep the clips of every earlier fixture's datapath, so a test that exports a clip records
        /// one at a time of its own.
        /// </summary>
        public void WriteClip(DateTime time)
        {
            VideoBuilderAndIndexer builder = new VideoBuilderAndIndexer();
            Assert.True(builder.Start(CLIP_CAMERA, new System.Windows.Size(64, 48), false, _clips));
            int frame_count;
            for (int i = 0; i < 5; i++)
                Assert.True(builder.AddFrameToVideoBuild(Jpeg(Color.FromArgb(40 * i, 0, 0)), time.AddMilliseconds(100 * i), out frame_count));
            Assert.True(builder.EndVideoBuild());
            string clip = builder.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile;

            Constants.Database.VideoBuffering keys = new Constants().DATABASE.VIDEO_BUFFERING;
            BasicPropertyBag properties = new BasicPropertyBag();
            properties.Set(keys.OUTPUT_FILENAME, clip);
            properties.Set(keys.STARTTIME, time);
            properties.Set(keys.ENDTIME, time.AddMilliseconds(400));
            properties.Set(keys.TOTAL_FRAMES, 5);
            properties.Set(keys.RESOLUTION, "64x48");
            properties.Set(keys.CAMERAID, CLIP_CAMERA);
            properties.Set(keys.CODEC, "MPEG4");
            properties.Set(keys.FILESIZE, new FileInfo(clip).Length);
            Assert.True(new VideoDatabaseHandler(_group).AddToDatabase(properties).IsSuccess);
            for (int i = 0; i < 200 && !new SynchronousDatabaseHandler(_group).GetDates().Contains(time.Date); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            Host.Stop();
            Directory.Delete(_datapath_location, true);
        }
    }

    /// <summary>
    /// The classes that use process-wide state run one after the other: a video database (one a process, its caches
    /// are static), the fixed discovery ports, the system settings file, the log hub. Each class that needs the stand-in starts
    /// its own (IClassFixture).
    /// </summary>
    [CollectionDefinition("Shared state")]
    public class NVRServerCollection
    {
    }
}
