using System.Collections.Generic;
using System.IO;
using ValriRen.Utilities;
using Xunit;

namespace ValriRen.Tests.Utilities
{
    public class BasicINIFileTests
    {
        [Fact]
        public void WriteThenReadGivesTheEntriesBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            try
            {
                string error;
                Assert.True(BasicINIFile.Write(path, new Dictionary<string, string> { { "host", "a=b" }, { "port", "8080" } }, out error));
                Dictionary<string, string> read = BasicINIFile.Read(path, out error);
                Assert.Equal("a=b", read["host"]);
                Assert.Equal("8080", read["port"]);
                Assert.Equal(string.Empty, error);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadSkipsCommentsAndLowercasesAndTrimsKeys()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            try
            {
                File.WriteAllLines(path, new[] { "[main]", "; a=1", "/b=2", "'c=3", " Host = x=y ", "=nokey", "empty=" });
                string error;
                Dictionary<string, string> read = BasicINIFile.Read(path, out error);
                Assert.Equal(new[] { "host" }, read.Keys);
                Assert.Equal("x=y", read["host"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadOfAMissingFileIsEmptyWithAMessage()
        {
            string error;
            Assert.Empty(BasicINIFile.Read(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), out error));
            Assert.StartsWith("INI File Not Found", error);
        }
    }
}
