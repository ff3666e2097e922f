/*
 * Checks ByteBuffer, which collects added strings or bytes and hands them to OnDataFlush from a
 * timer. It also checks BinaryFile.CopyFile, whose CopyProgress callback can stop a copy through
 * its ref cancel argument, or the handler can call Cancel. ByteBuffer handlers run on the flushing
 * thread, so results are shared with the test through an event or a lock. The copy tests work on
 * temporary files and delete both source and target in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ValriRen.Utilities;
using ValriRen.Utilities.File;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    public class ByteBufferAndBinaryFileTests
    {
        [Fact]
        public void ByteBufferFlushesWhatWasAddedAfterTheIdleTimeout()
        {
            // The minimum size is far above six bytes, so only the idle timeout can cause the
            // first flush.
            ByteBuffer buffer = new ByteBuffer { MinimumFlushSize = 1000, NoActivityFlushTimeOut = 200 };
            string flushed = null;
            byte[] flushed_bytes = null;
            Stopwatch idle = Stopwatch.StartNew();
            long flushed_after = -1;
            ManualResetEventSlim done = new ManualResetEventSlim();
            buffer.OnDataFlush += (data, chars) =>
            {
                // Later flushes are ignored so they cannot overwrite the captured values while the
                // test checks them.
                if (done.IsSet)
                    return;
                flushed_after = idle.ElapsedMilliseconds;
                flushed_bytes = data;
                flushed = chars;
                done.Set();
            };

            buffer.Add("abcdef");

            Assert.True(done.Wait(5000));
            // 190 rather than 200 leaves room for timer and stopwatch granularity.
            Assert.True(flushed_after >= 190, flushed_after.ToString());
            Assert.Equal("abcdef", flushed);
            Assert.Equal(new byte[] { 97, 98, 99, 100, 101, 102 }, flushed_bytes);

            // Bytes above 127 are flushed as they were added.
            done.Reset();
            buffer.Add(new byte[] { 1, 128, 255 });
            Assert.True(done.Wait(5000));
            Assert.Equal(new byte[] { 1, 128, 255 }, flushed_bytes);
        }

        [Fact]
        public void StringsAddedWhileTheTimerFlushesComeOutOnceAndInOrder()
        {
            ByteBuffer buffer = new ByteBuffer();
            StringBuilder sent = new StringBuilder(), flushed = new StringBuilder();
            buffer.OnDataFlush += (data, chars) => { lock (flushed) flushed.Append(chars); };

            for (Stopwatch adding = Stopwatch.StartNew(); adding.ElapsedMilliseconds < 300; )
            {
                // Cycles 0 to 9 by position: length 0 gives "0", 9 gives "9", 10 gives "0" again.
                // A lost, repeated or swapped character therefore breaks the prefix check below.
                string digit = (sent.Length % 10).ToString();
                sent.Append(digit);
                buffer.Add(digit);
            }
            Thread.Sleep(100);

            // Assert.StartsWith takes the prefix first, so what was flushed must be the start of
            // what was sent; the tail may not be flushed yet.
            lock (flushed)
                Assert.StartsWith(flushed.ToString(), sent.ToString());
        }

        [Fact]
        public void CopyFileCopiesAndReportsProgressUpToAHundred()
        {
            string source = Path.GetTempFileName();
            string target = source + ".copy";
            try
            {
                // Values cycle 0 to 250, so a chunk written at the wrong offset would change the
                // content.
                byte[] content = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251)).ToArray();
                File.WriteAllBytes(source, content);
                BinaryFile file = new BinaryFile();
                int last_percentage = -1;
                file.CopyProgress += (int percentage, long size, long bytes_copied, byte[] chunk, ref bool cancel) => last_percentage = percentage;

                Assert.True(file.CopyFile(source, target, true));

                Assert.Equal(content, File.ReadAllBytes(target));
                Assert.Equal(100, last_percentage);
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void CancelInCopyProgressStopsTheCopy()
        {
            string source = Path.GetTempFileName();
            string target = source + ".copy";
            try
            {
                File.WriteAllBytes(source, new byte[20000]);
                BinaryFile file = new BinaryFile();
                // Cancels on the first progress call, so the copy reports failure and the target
                // stays shorter than the source.
                file.CopyProgress += (int percentage, long size, long bytes_copied, byte[] chunk, ref bool cancel) => cancel = true;

                Assert.False(file.CopyFile(source, target, true));

                Assert.NotEqual(string.Empty, file.ErrorMessage);
                Assert.True(new FileInfo(target).Length < 20000);
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        [Fact]
        public void ACopyAfterACancelledCopyRunsToTheEnd()
        {
            string source = Path.GetTempFileName();
            string target = source + ".copy";
            try
            {
                File.WriteAllBytes(source, new byte[20000]);
                BinaryFile file = new BinaryFile();
                bool cancel_once = true;
                // Cancel is called only on the first progress call of the first copy. The second
                // copy must still run to the end, so the cancel does not carry over.
                file.CopyProgress += (int percentage, long size, long bytes_copied, byte[] chunk, ref bool cancel) => { if (cancel_once) file.Cancel(); cancel_once = false; };

                Assert.False(file.CopyFile(source, target, true));

                Assert.True(file.CopyFile(source, target, true));

                Assert.Equal(20000, new FileInfo(target).Length);
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }
    }
}
