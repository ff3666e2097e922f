using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OnvifCamera;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.ONVIF;
using Xunit;

namespace ValriRen.Tests.DeviceDiscovery
{
    public class OnvifTests
    {
        [Fact]
        public void IdentityCapabilitiesAndStreamsComeFromTheCamera()
        {
            TestStorage.Init();
            Camera camera = new Camera { Manufacturer = "Acme", Model = "Cam1", SerialNumber = "SN42", FirmwareVersion = "2.1", HardwareId = "HW7" };
            camera.Start();
            try
            {
                CaptureDevice device = new CaptureDevice { DeviceURI = new Uri("http://127.0.0.1:" + camera.Port + "/") };
                device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, camera.DeviceServiceUri);
                ONVIFTools tools = new ONVIFTools();

                Assert.True(tools.GetDeviceInformation(device));
                Assert.Equal(new[] { "Acme", "Cam1", "2.1", "SN42", "HW7" },
                    new[] { "manufacturer", "model", "firmware", "serialnumber", "hardwareid" }.Select(key => device.Properties.Get<string>(key, null)));

                Assert.True(tools.GetDeviceCapabilities(device));
                Assert.Subset(new HashSet<string>(device.Properties.Get<List<string>>("services", null)), new HashSet<string> { "media", "ptz" });

                Assert.True(tools.GetDeviceMediaStreams(device));
                Assert.Equal(new[] { DeviceScheme.SNAPSHOT, DeviceScheme.RTSP, DeviceScheme.HTTP }, device.MediaStreams.Select(s => s.Scheme).ToArray());
                Assert.Equal(new[] { "http://127.0.0.1:" + camera.Port + "/snapshot/Profile_1.jpg", "rtsp://127.0.0.1/Profile_1", "http://127.0.0.1:" + camera.Port + "/stream/Profile_1" },
                    device.MediaStreams.Select(s => s.MediaStream.ToString()).ToArray());
                Assert.All(device.MediaStreams, s => Assert.Equal("H264", s.Encoding));
                Assert.All(device.MediaStreams, s => Assert.Equal(new Size(1280, 720), s.Resolution));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void AnUnreachableCameraLeavesTheDeviceAsItWas()
        {
            TestStorage.Init();
            CaptureDevice device = new CaptureDevice { DeviceURI = new Uri("http://127.0.0.1/") };
            device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, "http://127.0.0.1:" + ValriRen.Tests.WCF.WCFHelperTests.FreePort() + "/onvif/device_service");
            ONVIFTools tools = new ONVIFTools();

            Assert.False(tools.GetDeviceInformation(device));
            Assert.Null(device.Properties.Get<string>("manufacturer", null));
            Assert.False(tools.GetDeviceCapabilities(device));
            Assert.Equal(new[] { "media" }, device.Properties.Get<List<string>>("services", null));
            Assert.False(tools.GetDeviceMediaStreams(device));
            Assert.Empty(device.MediaStreams);
        }
    }
}
