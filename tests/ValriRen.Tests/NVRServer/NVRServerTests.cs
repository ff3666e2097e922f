using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.LogReader;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Networking.FileTransfer;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using ValriRen.RemoteAccess;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.NVRServer
{
    /// <summary>
    /// The remote clients' jobs against the NVR server stand-in, through the project's client-side classes.
    /// </summary>
    [Collection("Shared state")]
    public class NVRServerTests : IClassFixture<NVRServerFixture>
    {
        private NVRServerFixture _server;

        public NVRServerTests(NVRServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void TheConfiguredAdministratorLogsInWithASessionAndOthersDoNot()
        {
            ConnectionInformation connection = _server.Connection(NVRServerFixture.ADMIN, NVRServerFixture.PASSWORD);
            connection.SiteName = "login";
            WCFClientHelper<IDataRequest> client = ClientBuilder.Build(connection);
            client.ServiceType = WCFServiceType.NetTcp;

            Assert.Equal(ServiceResultType.Positive, client.ServiceMessageSecurityExceptionCallBack(client).Result);
            UserInformation user = client.CallProcedure(s => s.GetUser(NVRServerFixture.ADMIN)).ResultData;
            Assert.Equal(NVRServerFixture.PASSWORD, user.Password);
            Assert.True(user.IsAuthorized(UserAuthority.RemoteAccess));
            Assert.False(string.IsNullOrEmpty(user.SessionID));
            Assert.Equal(user.SessionID, connection.User.SessionID);

            WCFClientHelper<IDataRequest> wrong = ClientBuilder.Build(_server.Connection(NVRServerFixture.ADMIN, "guess"));
            wrong.ServiceType = WCFServiceType.NetTcp;
            Assert.Equal(ServiceResultType.Unverified, wrong.ServiceMessageSecurityExceptionCallBack(wrong).Result);
            ServiceResult<UserInformation> unknown = client.CallProcedure(s => s.GetUser("stranger"));
            Assert.True(unknown.IsSuccess, unknown.ExtendedMessage);
            Assert.Null(unknown.ResultData);
        }

        [Fact]
        public void AnAddedAdministratorCountsAsAnotherAdminUntilRemoved()
        {
            WCFClientHelper<IDataRequest> client = _server.Client();
            UserInformation deputy = new UserInformation { Username = "deputy", Password = "pw7", AuthorityLevel = UserLevel.Administrator, Authorization = UserAuthority.All };

            Assert.False(client.CallProcedure(s => s.IsAnyAdminUserLeft(NVRServerFixture.ADMIN)).ResultData);
            Assert.True(client.CallProcedure(s => s.AddUser(deputy)).ResultData);
            Assert.False(client.CallProcedure(s => s.AddUser(deputy)).ResultData);
            Assert.Contains("deputy", client.CallProcedure(s => s.GetUsers()).ResultData.Select(u => u.Username));
            Assert.True(client.CallProcedure(s => s.IsAnyAdminUserLeft(NVRServerFixture.ADMIN)).ResultData);

            Assert.True(client.CallProcedure(s => s.RemoveUser("deputy")).IsSuccess);
            Assert.DoesNotContain("deputy", client.CallProcedure(s => s.GetUsers()).ResultData.Select(u => u.Username));
            Assert.False(client.CallProcedure(s => s.IsAnyAdminUserLeft(NVRServerFixture.ADMIN)).ResultData);
        }

        [Fact]
        public void TheSearchCalendarShowsTheClipsDayHourAndMinuteButNotTheirNeighbours()
        {
            WCFClientHelper<IDataRequest> client = _server.Client();
            DateTime time = NVRServerFixture.CLIP_TIME;
            int camera = NVRServerFixture.CLIP_CAMERA;

            Assert.Contains(time.Date, client.CallProcedure(s => s.GetDates(NVRServerFixture.ADMIN)).ResultData);
            bool[] days = client.CallProcedure(s => s.GetDays(NVRServerFixture.ADMIN, time)).ResultData;
            Assert.Equal(new[] { false, true, false }, days.Skip(time.Day - 2).Take(3));
            bool[] hours = client.CallProcedure(s => s.GetHours(NVRServerFixture.ADMIN, camera, time)).ResultData[camera];
            Assert.Equal(new[] { false, true, false }, hours.Skip(time.Hour - 1).Take(3));
            bool[] minutes = client.CallProcedure(s => s.GetMinutes(NVRServerFixture.ADMIN, camera, time)).ResultData;
            Assert.Equal(new[] { false, true, false }, minutes.Skip(time.Minute - 1).Take(3));
        }

        [Fact]
        public void ADownloadEqualsTheServerFileAndAMissingFileFailsWithoutALocalCopy()
        {
            string remote = Path.Combine(_server.Files, "download.bin");
            byte[] content = new byte[10500];
            new Random(5).NextBytes(content);
            File.WriteAllBytes(remote, content);
            string local = Path.Combine(TestStorage.Root, "download.bin");

            TransferCompleteEventArgs done = _Download(remote, local);
            Assert.True(done.Success, done.ErrorMessage);
            Assert.Equal(content, File.ReadAllBytes(local));

            TransferCompleteEventArgs missing = _Download(remote + ".missing", local + ".missing");
            Assert.False(missing.Success);
            Assert.False(File.Exists(local + ".missing"));
        }

        private TransferCompleteEventArgs _Download(string remote, string local)
        {
            ConnectionInformation connection = _server.Connection(NVRServerFixture.ADMIN, NVRServerFixture.PASSWORD);
            connection.Client = _server.Client();
            FileDownload download = new FileDownload();
            TransferCompleteEventArgs result = null;
            ManualResetEvent completed = new ManualResetEvent(false);
            download.TransferComplete += (sender, e) => { result = e; completed.Set(); };
            download.Start(new FileTransferDetails { Connection = connection, ID = Guid.NewGuid().ToString("N").Substring(0, 8), RemoteFilename = remote, LocalFilename = local }, 1000, true);
            Assert.True(completed.WaitOne(60000), "the download ends");
            return result;
        }

        [Fact]
        public void LiveViewShowsTheCamerasFirstJpegAndVideoLossForACameraWithoutFrames()
        {
            // The grabber keeps only its latest frame: under load the test may read a later one of the camera's loop.
            Assert.Contains(_FirstLiveImage(new ImageGrabber(), 0, null), _server.CameraFrames[0].Select(File.ReadAllBytes));
            Assert.Equal(General.CreateVideoLossImage(), _FirstLiveImage(new ImageGrabber(), 1, null));
            ImageGrabFilter filter = new ImageGrabFilter();
            Assert.Contains(_FirstLiveImage(new ImageGrabberNotifier { ImageGrabFilterLoopback = filter }, 2, filter), _server.CameraFrames[2].Select(File.ReadAllBytes));
        }

        /// <summary>
        /// The first image (not a connection message) a grabber gets of the stand-in's camera. With a filter, the
        /// grabber is a notifier, and its grab signals go to the filter as the pipeline passes them.
        /// </summary>
        private byte[] _FirstLiveImage(ImageCaptureBase grabber, int camera_id, ImageGrabFilter filter)
        {
            WCFClientHelper<IDataRequest> client = ClientBuilder.Build(_server.Connection(NVRServerFixture.ADMIN, NVRServerFixture.PASSWORD));
            client.ServiceType = WCFServiceType.NetTcp;
            List<CaptureDevice> devices = (List<CaptureDevice>)new Serialize().FromArray(client.CallProcedure(s => s.LoadDevices()).ResultData);
            grabber.Device = devices.Single(d => d.ID == camera_id);
            grabber.InitialReconnectTimeoutSeconds = grabber.ReconnectTimeoutSeconds = 60;
            if (filter == null)
            {
                ((ImageGrabber)grabber).Client = client;
                ((ImageGrabber)grabber).RemoteDeviceID = camera_id;
            }
            else
            {
                ((ImageGrabberNotifier)grabber).Client = client;
                ((ImageGrabberNotifier)grabber).RemoteDeviceID = camera_id;
                filter.ActiveDeviceIDs[client.IPAddress + client.Port] = new List<int> { camera_id };
            }
            grabber.Start();
            try
            {
                for (int i = 0; i < 600; i++)
                {
                    ImageData image = grabber.GetImageThreadSafe();
                    if (image != null && image.Properties.Exists("signalimagegrab"))
                        filter.Process(image);
                    else if (image != null && image.Data != null)
                        return ((MemoryStream)image.Data).ToArray();
                    else
                        Thread.Sleep(50);
                }
                return null;
            }
            finally
            {
                grabber.Stop();
            }
        }

        [Fact]
        public void NVRDiscoveryFindsTheStandInOnLoopback()
        {
            NVRDiscovery discovery = new NVRDiscovery { TimeOut = TimeSpan.FromSeconds(30) };
            CaptureDevice found = null;
            ManualResetEvent discovered = new ManualResetEvent(false);
            discovery.DeviceDiscovered += (sender, e) =>
            {
                if (e.Device.DeviceURI.Port == _server.Port)
                {
                    found = e.Device;
                    discovered.Set();
                }
            };
            Assert.True(discovery.Start());
            try
            {
                Assert.True(discovered.WaitOne(20000), "the stand-in answers the discovery signal");
                Assert.Equal(_server.Host.SerialNumber, found.Properties.Get("serialnumber", string.Empty));
            }
            finally
            {
                discovery.Stop();
            }
        }

        [Fact]
        public void ALineTheServerLogsIsListedInAMinuteFileAndParsesBack()
        {
            WCFClientHelper<IDataRequest> client = _server.Client();
            DateTime before = DateTime.Now;
            Assert.True(client.CallProcedure(s => s.RestartMachine()).IsSuccess);

            LoggingBase.LogActivity logged = null;
            for (int i = 0; i < 100 && logged == null; i++)
            {
                Thread.Sleep(100);
                List<FolderInfo> years = client.CallProcedure(s => s.GetDebugLogFolderInfo()).ResultData;
                foreach (FileItem file in _MinuteFiles(years, before).Concat(_MinuteFiles(years, DateTime.Now)))
                {
                    logged = logged ?? client.CallProcedure(s => s.ReadParseLogFile(file.FullPath)).ResultData
                                             .FirstOrDefault(a => a.ClassName == "NVRServer" && a.ActivityKey == "RestartMachine" && a.ActivityTime >= before.AddSeconds(-1));
                }
            }
            Assert.True(logged != null, string.Join(Environment.NewLine, client.CallProcedure(s => s.GetDebugLogFolderInfo()).ResultData.Select(y => y.ToString())));
            Assert.Equal("Machine restart requested; nothing restarts.", logged.ActivityMessage);
        }

        private static IEnumerable<FileItem> _MinuteFiles(List<FolderInfo> years, DateTime time)
        {
            return years.Where(y => y.DateTimeNumber == time.Year).SelectMany(y => y.GetFolders()).Where(m => m.DateTimeNumber == time.Month)
                        .SelectMany(m => m.GetFolders()).Where(d => d.DateTimeNumber == time.Day).SelectMany(d => d.GetFolders())
                        .Where(h => h.DateTimeNumber == time.Hour).SelectMany(h => h.GetFiles()).Where(f => f.DateTimeNumber >= time.Minute);
        }
    }
}
