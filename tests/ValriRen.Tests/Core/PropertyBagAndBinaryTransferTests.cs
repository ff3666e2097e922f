/*
 * Exercises BasicPropertyBag's typed lookups, its private copies and binary round trip, and its
 * text form when a value is null. It also drives BinaryFileTransfer through a chunked write and a
 * chunked read of a temporary file. The write session runs WriteFirst, WriteNext, IsWriteComplete
 * and CloseWrite in that order, all keyed by the FindID that WriteFirst returns. The read session
 * then opens the same file and uses its own FindID in the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using Xunit;

namespace ValriRen.Tests.Core
{
    public class PropertyBagAndBinaryTransferTests
    {
        [Fact]
        public void BagGivesTheDefaultForMissingOrMistypedValuesAndPrivateCopies()
        {
            BasicPropertyBag bag = new BasicPropertyBag();
            // The value is stored under "Port" and read back as "port" below, so lookups are
            // expected to ignore the case of the key.
            bag.Set("Port", 1000);
            List<string> list = new List<string> { "a" };
            // Adding to the list after SetPrivate must not reach the bag, because the bag is
            // expected to hold its own copy; only "a" is read back.
            bag.SetPrivate("list", list);
            list.Add("b");

            Assert.Equal(1000, bag.Get("port", 0));
            // The stored value is an int, so asking for a string gives the supplied default "none"
            // instead of a conversion.
            Assert.Equal("none", bag.Get("port", "none"));
            Assert.Equal(7, bag.Get("missing", 7));
            List<string> read = bag.GetPrivate<List<string>>("list", null);
            Assert.Equal(new[] { "a" }, read);
            // Changing the returned list must not change the stored one either, so a second read
            // still gives only "a".
            read.Add("c");
            Assert.Equal(new[] { "a" }, bag.GetPrivate<List<string>>("list", null));

            // The ToBinary and FromBinary round trip keeps both the plain entry and the private
            // one.
            BasicPropertyBag loaded = BasicPropertyBag.FromBinary(bag.ToBinary());
            Assert.Equal(1000, loaded.Get("port", 0));
            Assert.Equal(new[] { "a" }, loaded.GetPrivate<List<string>>("list", null));
        }

        [Fact]
        public void BagWithANullValueTurnsIntoText()
        {
            BasicPropertyBag bag = new BasicPropertyBag();
            bag.Set("Name", (object)null);
            bag.Set("Port", 1000);

            // The expected text shows lower-cased keys, nothing after "=" for the null value, and
            // pairs joined by ";" with no trailing separator.
            Assert.Equal("name=;port=1000", bag.ToString("=", ";"));
        }

        [Fact]
        public void AFileWrittenInChunksReadsBackInChunks()
        {
            // The 5000 bytes follow a repeating pattern, so a chunk in the wrong place would fail
            // the final comparison.
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            BinaryFileTransfer transfer = new BinaryFileTransfer();
            try
            {
                // The first write carries 2000 bytes plus the total length of 5000; the returned
                // FindID names the session for the calls that follow.
                FindFirstInformation write = transfer.WriteFirst(file, content.Take(2000).ToArray(), false, string.Empty, content.Length);
                Assert.True(write.Success, write.ErrorMessage);
                Assert.True(transfer.WriteNext(write.FindID, content.Skip(2000).ToArray()).Success);
                Assert.True(transfer.IsWriteComplete(write.FindID, content.Length));
                transfer.CloseWrite(write.FindID);

                FindFirstInformation read = transfer.ReadFirst(file);
                Assert.True(read.Success, read.ErrorMessage);
                // ReadFirst reports the chunk count and already holds the first chunk's data, so
                // the loop below only appends the chunks that follow.
                Assert.Equal(3, read.Chunks);
                List<byte> bytes = new List<byte>(read.FileData);
                // ReadNext is called until it returns empty FileData, which marks the end of the
                // file.
                for (FindNextInformation next = transfer.ReadNext(read.FindID); next.FileData.Length > 0; next = transfer.ReadNext(read.FindID))
                    bytes.AddRange(next.FileData);
                Assert.True(transfer.IsReadComplete(read.FindID, content.Length));
                transfer.CloseRead(read.FindID);
                Assert.Equal(content, bytes.ToArray());
                // After CloseRead the FindID no longer names an open session, so ReadNext fails.
                Assert.False(transfer.ReadNext(read.FindID).Success);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
