/*
 * Tests the two local jobs. A number written to the "logging" table log is expected in
 * LocalCameraStatisticsUIHelper's statistics under its entry name. An activity written through an
 * added SQLite writer is expected to be found by LocalLogSQLiteReaderUIHelper in a range holding
 * its exact time, and not in ranges ending one tick before or starting one tick after it.
 * GUID-based names keep entries from earlier runs from matching.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AlraNia;
using CysaDex;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Logging;
using Xunit;

namespace ValriRen.Tests.CysaDexClient
{
    /// <summary>
    /// The configuration menu's local jobs of CysaDex: "Local Channel Stats" and "View Client Debug Logs".
    /// </summary>
    [Collection("Shared state")]
    public class LocalStatsAndLogsTests
    {
        [Fact]
        public void LocalChannelStatsShowTheLoggingTable()
        {
            TestStorage.Init();
            string entry = "E" + Guid.NewGuid().ToString("N");
            Log.WriteToTableLog("logging", entry, 42);

            // The 42 written as a number is expected back as the text "42".
            Assert.Equal("42", new LocalCameraStatisticsUIHelper().GetChannelStatistics("logging")[entry]);
        }

        /// <summary>
        /// Runs the reader's search between start and end with the given activity key as the only
        /// filter value, taking at most 10 entries from offset 0.
        /// </summary>
        private static List<LoggingBase.LogDataModel> _Find(DateTime start, DateTime end, string key)
        {
            var filter = new Dictionary<bool, List<string>> { { true, new List<string> { key } } };
            return new LocalLogSQLiteReaderUIHelper().Find(start, end, "ASC", "ActivityKey", filter, string.Empty, 0, 10);
        }

        [Fact]
        public void ClientDebugLogsFindAnEntryOfTheLogWriterWithinItsTimeRangeOnly()
        {
            TestStorage.Init();
            Log.AddWriter(new SQLiteLoggingDataAccess());
            string key = "K" + Guid.NewGuid().ToString("N");
            DateTime time = DateTime.Now;
            Log.WriteToLog(new LoggingBase.LogActivity("MainWindow", time, "Error", key, "lost camera 3"));

            List<LoggingBase.LogDataModel> found = new List<LoggingBase.LogDataModel>();
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 50 ms for up to 20 seconds, so the test does not depend on the entry
            // being stored by the time WriteToLog returns.
            while (found.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
                found = _Find(time, time, key);
            }

            // The range from time to time itself finds the entry, so both bounds are expected to
            // be inclusive.
            Assert.Equal("lost camera 3", Assert.Single(found).ActivityMessage);
            Assert.Empty(_Find(time.AddTicks(1), time.AddMinutes(1), key));
            Assert.Empty(_Find(time.AddMinutes(-1), time.AddTicks(-1), key));
        }
    }
}
