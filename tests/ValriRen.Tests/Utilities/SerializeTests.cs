using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xunit;
using BinarySerialize = ValriRen.Utilities.XML.Binary.Serialize;
using XmlSerialize = ValriRen.Utilities.XML.Serialize;

namespace ValriRen.Tests.Utilities
{
    public class SerializeTests
    {
        public class Item
        {
            public string Name { get; set; }

            public List<int> Numbers { get; set; }
        }

        [Fact]
        public void BinaryCloneIsAnIndependentDeepCopy()
        {
            // The list sits inside the Hashtable, so a shallow copy would share it. Adding to the
            // copy's list must leave the original's at two items.
            Hashtable original = new Hashtable { { "list", new List<int> { 1, 2 } } };
            BinarySerialize serializer = new BinarySerialize();

            Hashtable copy = (Hashtable)serializer.CloneObject(original);
            ((List<int>)copy["list"]).Add(3);

            Assert.Equal(new[] { 1, 2 }, (List<int>)original["list"]);
            Assert.Equal(new[] { 1, 2, 3 }, (List<int>)copy["list"]);
            // ErrorMessage is expected to stay empty after a clone that succeeds.
            Assert.Equal(string.Empty, serializer.ErrorMessage);
        }

        [Fact]
        public void BinaryReadsOfBadBytesAndMissingFilesGiveNullWithAMessage()
        {
            BinarySerialize serializer = new BinarySerialize();

            // Three bytes are not a serialized stream. FromArray is expected to return null and
            // set ErrorMessage instead of throwing. Null input also gives null.
            Assert.Null(serializer.FromArray(new byte[] { 1, 2, 3 }));
            Assert.NotEqual(string.Empty, serializer.ErrorMessage);
            Assert.Null(serializer.FromArray(null));
            // A random name in the temp folder names no existing file.
            Assert.Null(serializer.FromDisk(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
            Assert.NotEqual(string.Empty, serializer.ErrorMessage);
        }

        [Fact]
        public void XmlRoundTripsThroughDiskAndText()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            List<Item> items = new List<Item> { new Item { Name = "a", Numbers = new List<int> { 1 } }, new Item { Name = "b", Numbers = new List<int>() } };
            XmlSerialize serializer = new XmlSerialize();
            try
            {
                Assert.True(serializer.ToDisk(path, items));
                List<Item> read = serializer.FromDisk<List<Item>>(path);
                Assert.Equal(new[] { "a", "b" }, read.ConvertAll(i => i.Name));
                Assert.Equal(new[] { 1 }, read[0].Numbers);

                string xml;
                Assert.True(serializer.ToString(out xml, items[0]));
                Assert.Equal("a", serializer.FromString<Item>(xml).Name);
            }
            finally
            {
                File.Delete(path);
            }
            // Runs after the finally has deleted the file, so this read is of a missing path and
            // must give null.
            Assert.Null(serializer.FromDisk<List<Item>>(path));
        }

        [Fact]
        public void XmlCloneIsIndependent()
        {
            Item original = new Item { Name = "a", Numbers = new List<int> { 1 } };

            Item copy = new XmlSerialize().CloneObject(original);
            // The XML round trip must give the copy its own list, so this Add cannot reach the
            // original.
            copy.Numbers.Add(2);

            Assert.Equal("a", copy.Name);
            Assert.Equal(new[] { 1 }, original.Numbers);
        }
    }
}
