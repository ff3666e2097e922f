/*
 * Runs a UDPBroadcastServer and an NVRDiscovery together on this machine. The server serializes a
 * CaptureDevice into each broadcast through its GetMessageToBroadcast event, and the tests watch
 * DeviceDiscovered to see what discovery makes of it. The server is started before discovery, and
 * both are stopped in finally blocks because they hold fixed ports. The last two tests check that
 * a Ping and a DeviceDiscoveryCollection can be started again once a run has completed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using ValriRen.NVR.DeviceDiscovery;
using Xunit;
using BinarySerialize = ValriRen.Utilities.XML.Binary.Serialize;

namespace ValriRen.Tests.DeviceDiscovery
{
    // NVRDiscovery uses fixed UDP ports.
    [Collection("Shared state")]
    public class NVRDiscoveryTests
    {
        /// <summary>
        /// Uses the default signal and announce ports (51555/51556) and the loopback broadcast address of App.config.
        /// </summary>
        [Fact]
        public void AnNVRAnswersTheSignalWithItsDeviceAtTheSendersAddress()
        {
            TestStorage.Init();
            CaptureDevice nvr = new CaptureDevice { DeviceURI = new Uri("http://192.0.2.10:8081/"), FriendlyName = "NVR 1" };
            nvr.Properties.Set("serialnumber", "SG1234");
            UDPBroadcastServer server = new UDPBroadcastServer { BroadcastInterval = 200 };
            // e.Message is filled anew on each broadcast with the binary form of the device.
            server.GetMessageToBroadcast += (sender, e) => e.Message = new BinarySerialize().ToArray(nvr);
            NVRDiscovery discovery = new NVRDiscovery { TimeOut = TimeSpan.FromSeconds(30) };
            TaskCompletionSource<CaptureDevice> found = new TaskCompletionSource<CaptureDevice>();
            // Uses TrySetResult because the event repeats with each broadcast, and a second
            // SetResult would throw.
            discovery.DeviceDiscovered += (sender, e) =>
            {
                // Another NVR of this machine may answer too: this test waits for its own.
                if (e.Device.Properties.Get<string>("serialnumber", null) == "SG1234")
                    found.TrySetResult(e.Device);
            };
            Assert.True(server.Start());
            try
            {
                Assert.True(discovery.Start());
                Assert.True(found.Task.Wait(TimeSpan.FromSeconds(20)));
                CaptureDevice device = found.Task.Result;
                // The host of the announced URI is expected to become the loopback address the
                // packet came from, while the port and the friendly name are kept.
                Assert.Equal("http://127.0.0.1:8081/", device.DeviceURI.ToString());
                Assert.Equal("NVR 1", device.FriendlyName);
            }
            finally
            {
                discovery.Stop();
                server.Stop();
            }
        }

        [Serializable]
        private class ForeignType : ISerializable
        {
            /// <summary>
            /// Counts deserializations. The protected constructor is the serialization constructor
            /// a formatter calls to rebuild an ISerializable, so any read of a foreign announcement
            /// raises this count.
            /// </summary>
            public static int Read;
            public ForeignType() { }
            protected ForeignType(SerializationInfo info, StreamingContext context) { Interlocked.Increment(ref Read); }
            public void GetObjectData(SerializationInfo info, StreamingContext context) { }
        }

        [Fact]
        public void AnAnnouncementHoldingAForeignTypeIsNotRead()
        {
            TestStorage.Init();
            CaptureDevice nvr = new CaptureDevice { DeviceURI = new Uri("http://192.0.2.10:8081/") };
            CaptureDevice foreign = new CaptureDevice { DeviceURI = new Uri("http://192.0.2.10:8081/") };
            foreign.Properties.Set("foreign", new ForeignType());
            int sent = 0;
            UDPBroadcastServer server = new UDPBroadcastServer { BroadcastInterval = 100 };
            // Interlocked.Increment returns the new count. Broadcasts 1, 3, 5 … send the foreign
            // device and 2, 4, 6 … send nvr, so discovery is reached through the even ones.
            server.GetMessageToBroadcast += (sender, e) => e.Message = new BinarySerialize().ToArray(Interlocked.Increment(ref sent) % 2 == 0 ? nvr : foreign);
            NVRDiscovery discovery = new NVRDiscovery { TimeOut = TimeSpan.FromSeconds(30) };
            ManualResetEventSlim found = new ManualResetEventSlim();
            discovery.DeviceDiscovered += (sender, e) => found.Set();
            Assert.True(server.Start());
            try
            {
                Assert.True(discovery.Start());
                Assert.True(found.Wait(TimeSpan.FromSeconds(20)));
                int sent_when_found = sent;
                // Four more broadcasts after the first discovery include at least two foreign
                // ones. The sleep lets any still in flight be received before the count is
                // checked.
                Assert.True(SpinWait.SpinUntil(() => sent >= sent_when_found + 4, TimeSpan.FromSeconds(10)));
                Thread.Sleep(300);
                Assert.Equal(0, ForeignType.Read);
            }
            finally
            {
                discovery.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void APingRunThatFinishedCanBeStartedAgain()
        {
            TestStorage.Init();
            Ping ping = new Ping { IPAddresses = new List<IPAddress> { IPAddress.Loopback }, CheckForWebserver = false };
            // AutoResetEvent clears after each WaitOne, so the second wait needs a second
            // completion.
            AutoResetEvent completed = new AutoResetEvent(false);
            ping.DeviceDiscoveryCompleted += (sender, e) => completed.Set();

            Assert.True(ping.Start());
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.True(ping.Start());
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void ACollectionRunThatFinishedCanBeStartedAgain()
        {
            TestStorage.Init();
            // CheckForWebserver is set on the collection here, not on the Ping added to it.
            DeviceDiscoveryCollection collection = new DeviceDiscoveryCollection { CheckForWebserver = false };
            collection.Add(new Ping { IPAddresses = new List<IPAddress> { IPAddress.Loopback } });
            AutoResetEvent completed = new AutoResetEvent(false);
            collection.DeviceDiscoveryCompleted += (sender, e) => completed.Set();

            Assert.True(collection.Start());
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(20)));
            Assert.True(collection.Start());
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(20)));
        }
    }
}
