/*
 * Tests ConcurrentWork's per-site scheduling, including adding, removing and stopping items during
 * a run. It also tests the DVR checks of RemoteMachineInformation, once against a
 * ClipStatusService opened through Program.Open and once against a bare TCP listener. A last test
 * covers RPC's serial number look-up. The scheduler tests poll through _WaitFor, because items run
 * on other threads and OneWorkItemDone is the only signal that one has finished.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using ClipServer;
using SiteManager;
using SiteManager.Legacy;
using SiteManager.Utility;
using ValriRen.Remoting.Legacy;
using ValriRen.Tests.WCF;
using Xunit;

namespace ValriRen.Tests.SiteManager
{
    /// <summary>
    /// The periodic site checks: the scheduler, the DVR check against the clip-server stand-in, and the serial
    /// number look-up.
    /// </summary>
    public class SiteCheckTests
    {
        private static bool _WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms for up to 30 s and returns false on timeout, so the caller's
            // Assert.True reports the failure instead of the test hanging.
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void ChecksRunOncePerSiteAnAddedSiteRunsAtOnceAndARemovedOneNoMore()
        {
            ConcurrentDictionary<string, int> runs = new ConcurrentDictionary<string, int>();
            int done = 0;
            // A 3 s interval is long enough that the changes made just after the first round land
            // before the second round.
            ConcurrentWork<string> work = new ConcurrentWork<string> { WorkRunInterval = TimeSpan.FromSeconds(3) };
            work.OneWorkItemDone += (sender, e) => Interlocked.Increment(ref done);
            work.Start(new List<string> { "a", "b" }, site => runs.AddOrUpdate(site, 1, (key, count) => count + 1));
            try
            {
                // Two finished items means each starting site ran once.
                Assert.True(_WaitFor(() => Volatile.Read(ref done) == 2));
                Assert.Equal(1, runs["a"]);
                Assert.Equal(1, runs["b"]);

                // The true argument is expected to run "c" at once instead of waiting for the next
                // interval.
                work.Add("c", true);
                work.Remove("a");
                Assert.True(_WaitFor(() => runs.ContainsKey("c")));
                // "b" has not run again yet, because its interval has not passed.
                Assert.Equal(1, runs["b"]);

                // Five items in all: "a" and "b" first, "c" at once, then "b" and "c" on the next
                // interval; "a" stays at 1 because it was removed.
                Assert.True(_WaitFor(() => Volatile.Read(ref done) == 5));
                Assert.Equal(1, runs["a"]);
                Assert.Equal(2, runs["b"]);
                Assert.Equal(2, runs["c"]);
            }
            finally
            {
                work.Stop();
            }
        }

        [Fact]
        public void StopDuringARunEndsTheChecks()
        {
            ConcurrentDictionary<string, int> runs = new ConcurrentDictionary<string, int>();
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent release = new ManualResetEvent(false);
            ConcurrentWork<string> work = new ConcurrentWork<string> { WorkRunInterval = TimeSpan.FromSeconds(1) };
            // The item signals that it has started and then blocks until released, so Stop is
            // called while a run is still in progress.
            work.Start(new List<string> { "a" }, site => { runs.AddOrUpdate(site, 1, (key, count) => count + 1); started.Set(); release.WaitOne(); });
            try
            {
                Assert.True(started.WaitOne(30000));
                work.Stop();
                release.Set();

                // 3 s spans three 1 s intervals, so any run after Stop would have raised the count
                // above 1.
                Thread.Sleep(3000);
                Assert.Equal(1, runs["a"]);
            }
            finally
            {
                // Released again in finally, so a failed assertion does not leave the worker
                // thread blocked on the event.
                release.Set();
                work.Stop();
            }
        }

        [Fact]
        public void DvrCheckReadsVersionSerialAndVideoLossFromTheClipServer()
        {
            TestStorage.Init();
            int port = WCFHelperTests.FreePort();
            // The details asserted below expect this service to report version 3.0, no cameras in
            // video loss and serial SG4711.
            ClipStatusService service = new ClipStatusService(Path.Combine(TestStorage.Root, "clips-" + port), 5900, 3, 0, "SG4711");
            ServiceHost host = Program.Open(service, port, false);
            try
            {
                // Only Port2 is set, which is the port the DVR check uses to reach the service.
                UniversalConnectionInformation connection = new UniversalConnectionInformation { Host = "127.0.0.1", Port2 = port };
                RemoteMachineInformation rmi = new RemoteMachineInformation();

                Assert.True(rmi.IsDVR(connection));
                RemoteMachineInformation.RemoteMachineDetails details = rmi.GetDVRDetails(connection);

                Assert.Equal(3.0, details.Version);
                // The serial comes back wrapped in a leading space and parentheses, not as the
                // bare "SG4711".
                Assert.Equal(" (SG4711)", details.DetectedSerialNumber);
                Assert.Equal(0, details.CamerasInVideoLoss);
                Assert.False(details.IsRecording);
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void DvrIsDegradedWhileItsViewPortAcceptsConnections()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            UniversalConnectionInformation connection = new UniversalConnectionInformation { Host = "127.0.0.1", Port1 = port };
            try
            {
                // Under a loaded Mono a loopback connect can miss the 5 s window: a second try is allowed.
                Assert.True(new RemoteMachineInformation().IsDVRDegraded(connection) || new RemoteMachineInformation().IsDVRDegraded(connection));
            }
            finally
            {
                listener.Stop();
            }
            // After Stop the port refuses connections, so the DVR no longer counts as degraded.
            Assert.False(new RemoteMachineInformation().IsDVRDegraded(connection));
        }

        [Fact]
        public void SerialNumberLookUpGivesAddressAndPortsAndAnUnknownSerialNothing()
        {
            // App.config's SerialTable names SerialTable.txt: SG1234;remote ip=127.0.0.1;dvrports=3000,3001
            Hashtable information;
            // The table line lists ports 3000 and 3001, which become generalport and toolsport;
            // vcsport is expected at 3010 even though that line does not list it.
            Assert.True(RPC.GetIPAddress(0, "SG1234", out information));
            Assert.Equal("127.0.0.1", information["remoteip"]);
            Assert.Equal(3000, information["generalport"]);
            Assert.Equal(3010, information["vcsport"]);
            Assert.Equal(3001, information["toolsport"]);

            Assert.False(RPC.GetIPAddress(0, "SG9999", out information));
            // An unknown serial returns false and leaves the table empty but not null.
            Assert.Empty(information);
        }
    }
}
