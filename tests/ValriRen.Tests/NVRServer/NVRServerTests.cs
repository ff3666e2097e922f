using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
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
    }
}
