/*
 * Checks the logging layer end to end. Entries written through the static Log must reach the
 * registered writers and read back through LogFolderStructureReader. Writers added or disabled
 * around a blocked background write must get the right entries, and TableLog must keep its per-row
 * values. Log is process-wide, so the class belongs to the "Shared state" collection, whose tests
 * xUnit runs one at a time. Each test also tags its entries with a fresh GUID key so that older
 * entries never match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.Logging;
using ValriRen.NVR.LogReader;
using ValriRen.NVR.Utilities;
using Xunit;

namespace ValriRen.Tests.Core
{
    [Collection("Shared state")]
    public class LoggingTests
    {
        /// <summary>
        /// Flattens a folder tree depth first: the files of each folder come before the files of
        /// its subfolders, at any depth.
        /// </summary>
        private static IEnumerable<FileItem> _Files(IEnumerable<FolderInfo> folders)
        {
            return folders.SelectMany(f => f.GetFiles().Concat(_Files(f.GetFolders())));
        }

        /// <summary>
        /// Waits for the entry with the key to reach a file of the tree, as the log viewer reads it.
        /// </summary>
        private static LoggingBase.LogActivity _WaitForEntry(Func<List<FolderInfo>> tree, LogFolderStructureReader reader, string key)
        {
            // Polls every 50 ms for up to 20 seconds, because the entry is written in the
            // background. tree is called on each pass, so folders and files created after the
            // write are found. Returns null on timeout, which the callers' assertions then report.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                LoggingBase.LogActivity found = reader.ReadParseLogFile(_Files(tree()).ToList()).FirstOrDefault(a => a.ActivityKey == key);
                if (found != null)
                    return found;
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void EntriesReachTheMinuteFilesAndReadBackThroughTheFolderReader()
        {
            TestStorage.Init();
            Log.AddWriter(new LogFolderStructureWriter());
            LogFolderStructureReader reader = new LogFolderStructureReader();
            string debug_key = "K" + Guid.NewGuid().ToString("N");
            Log.EnableLog(LoggingBase.LogActivityType.DebugData, true);

            // The message holds a '|', and the assertions below expect it back whole.
            Log.WriteToDebugLog("C", debug_key, "a|b");

            LoggingBase.LogActivity debug = _WaitForEntry(reader.GetDebugLogFolderInfo, reader, debug_key);
            Assert.NotNull(debug);
            Assert.Equal("DebugData", debug.ActivityType);
            Assert.Equal("C", debug.ClassName);
            Assert.Equal("a|b", debug.ActivityMessage);
            // Every top-level folder of the debug tree is expected to be a year folder.
            Assert.All(reader.GetDebugLogFolderInfo(), f => Assert.Equal(DatePart.Year, f.DateTimePart));

            string app_key = "K" + Guid.NewGuid().ToString("N");
            // All logging is switched off here, yet the application entry written next is still
            // expected to arrive.
            Log.EnableLog(false);
            Log.WriteToApplicationLog("C", app_key, "started");
            Assert.Equal("started", _WaitForEntry(reader.GetApplicationLogFolderInfo, reader, app_key)?.ActivityMessage);
        }

        /// <summary>
        /// Holds the first Write until released, and counts the entries with the key.
        /// </summary>
        private class HeldWriter : ILogWriter
        {
            public string Name = "W" + Guid.NewGuid().ToString("N"), Key;
            /// <summary>
            /// Release starts set, so a writer never blocks unless a test resets it. Inside tells
            /// the test that Write has been entered.
            /// </summary>
            public ManualResetEventSlim Inside = new ManualResetEventSlim(), Release = new ManualResetEventSlim(true);
            public int Found;
            public string GetName() { return Name; }
            public void Delete(string folder, TimeSpan older_than, out string error) { error = string.Empty; }
            public void Write(string folder, Queue<LoggingBase.LogActivity> activity)
            {
                Inside.Set();
                Release.Wait();
                // Uses Interlocked because Write runs on the writer thread while the test reads
                // Found.
                Interlocked.Add(ref Found, activity.Count(a => a.ActivityKey == Key));
            }
        }

        [Fact]
        public void AWriterAddedWhileTheTimerWritesGetsTheNextEntries()
        {
            TestStorage.Init();
            string key = "K" + Guid.NewGuid().ToString("N");
            HeldWriter held = new HeldWriter { Key = key }, added = new HeldWriter { Key = key };
            // Only the first writer blocks, which holds the background write open while the second
            // writer is added.
            held.Release.Reset();
            Log.AddWriter(held);
            Log.WriteToApplicationLog("C", key, "first");
            Assert.True(held.Inside.Wait(5000));

            Log.AddWriter(added);
            held.Release.Set();
            Log.WriteToApplicationLog("C", key, "second");

            Stopwatch watch = Stopwatch.StartNew();
            while (added.Found == 0 && watch.Elapsed < TimeSpan.FromSeconds(5))
                Thread.Sleep(20);
            Assert.True(added.Found > 0);

            // A disabled writer gets nothing more, while the writer after it still does.
            Log.EnableWriter(held.Name, false);
            Log.WriteToApplicationLog("C", key, "third");
            while (added.Found < 4 && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(20);
            Assert.Equal(4, added.Found);
            Assert.Equal(4, held.Found);
        }

        [Fact]
        public void TableLogCountsRemovesAndFindsTheFirstEntryOfTheAskedType()
        {
            TableLog table_log = new TableLog();
            table_log.Add("channel 1", "fps", "25");
            table_log.Add("channel 2", "fps", 12);
            table_log.Increment("channel 1", "frames");
            table_log.Increment("channel 1", "frames");
            table_log.Add("channel 1", "gone", 1);
            table_log.Remove("channel 1", "gone");

            Dictionary<string, object> channel = table_log.GetAsDictionary("channel 1");
            Assert.Equal(new[] { "fps", "frames" }, channel.Keys.OrderBy(k => k));
            Assert.Equal(2ul, channel["frames"]);

            int fps;
            // "channel 1" holds fps as the string "25" and "channel 2" holds it as the int 12.
            // Asking for an int skips the string and yields 12, and a key that no row holds gives
            // false.
            Assert.True(table_log.GetFirst("fps", out fps));
            Assert.Equal(12, fps);
            Assert.False(table_log.GetFirst("missing", out fps));
        }
    }
}
