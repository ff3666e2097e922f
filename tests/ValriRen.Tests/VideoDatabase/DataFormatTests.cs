/*
 * Tests the video database's storage formats and in-memory structures, each on its own data: data
 * file names, a frame index appended to a clip, day tables written to and read from disk, how day
 * tables split spans by date, the size check of the datapath system table, a buffered clip whose
 * rename fails, the catalog builder over in-memory day tables, and a frame table's first and last
 * days. Tests that touch the disk build paths under TestStorage.Root with GUID names, so separate
 * tests and repeated runs never meet on a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using Xunit;
using DatafileInfo = ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo;

namespace ValriRen.Tests.VideoDatabase
{
    public class DataFormatTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so TestStorage.Init runs before
        /// each of them.
        /// </summary>
        public DataFormatTests()
        {
            TestStorage.Init();
        }

        [Fact]
        public void DataFileNameCarriesEveryFieldOfTheInfo()
        {
            V2DataFileFormat format = new V2DataFileFormat();
            // Every field gets its own value, so any field dropped or swapped by the name format
            // makes the comparison on the next lines fail.
            DatafileInfo info = new DatafileInfo
            {
                DBRecordID = 42, StartTime = new DateTime(2021, 3, 5, 10, 20, 30, 123), EndTime = new DateTime(2021, 3, 5, 10, 21, 0, 456),
                CameraNumber = 7, FileType = DatafileTypes.Video, Codec = 1, FrameSize = "640x480", TotalFrames = 300
            };

            string name = format.CreateDatafilename(info);
            DatafileInfo parsed;

            // The name has a fixed width, which is 65 characters for this info.
            Assert.Equal(65, name.Length);
            Assert.Equal(42, format.ParseID(name));
            Assert.True(format.ParseDataFilename(name, out parsed));
            // All eight fields are compared as one object array; Codec is boxed as a byte, so the
            // expected value needs the (byte) cast or a boxed int would not equal it.
            Assert.Equal(new object[] { 42, info.StartTime, info.EndTime, 7, DatafileTypes.Video, (byte)1, "640x480", 300 },
                new object[] { parsed.DBRecordID, parsed.StartTime, parsed.EndTime, parsed.CameraNumber, parsed.FileType, parsed.Codec, parsed.FrameSize, parsed.TotalFrames });
            // The first 57 characters plus ".data" give a name three characters shorter than a
            // real one, and the parser must reject it.
            Assert.False(format.ParseDataFilename(name.Substring(0, 57) + ".data", out parsed));
            // A short name with a number but none of the other fields does not parse either.
            Assert.False(format.ParseDataFilename("SG0000000042.data", out parsed));

            // A camera number too large for its field is clamped, not wrapped: 1234 is written and
            // read back as 999.
            info.CameraNumber = 1234;
            Assert.True(format.ParseDataFilename(format.CreateDatafilename(info), out parsed));
            Assert.Equal(999, parsed.CameraNumber);
        }

        [Fact]
        public void FrameIndexIsAppendedBehindTheClipAndReadBack()
        {
            string file = Path.Combine(TestStorage.Root, Guid.NewGuid().ToString() + ".mp4");
            // The bytes run 0 to 255 and repeat, so the prefix check at the end notices any byte
            // the appended index overwrites.
            byte[] clip = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, clip);
            DateTime start = new DateTime(2021, 3, 5, 10, 0, 0);
            VideoFileFrameIndexTable index = new VideoFileFrameIndexTable { CameraID = 3, FPS = 10, TotalFrames = 20, DurationInSeconds = 2 };
            // Twenty timestamps 100 ms apart, matching FPS 10 and a duration of 2 seconds.
            index.TimeIndex.AddRange(Enumerable.Range(0, 20).Select(i => start.AddMilliseconds(100 * i)));
            index.ExtendedData["codec"] = "MPEG4";
            VideoFileIndexer indexer = new VideoFileIndexer();
            VideoFileFrameIndexTable read;

            // A clip with nothing appended has no index, so extraction fails until AppendIndex has
            // run.
            Assert.False(indexer.ExtractIndex(file, out read));
            Assert.True(indexer.AppendIndex(file, index));
            Assert.True(indexer.ExtractIndex(file, out read));

            Assert.Equal(index.TimeIndex, read.TimeIndex);
            // DurationInSeconds is a decimal, so the expected value is 2m; a boxed int 2 would not
            // compare equal.
            Assert.Equal(new object[] { 3, 10, 20, 2m }, new object[] { read.CameraID, read.FPS, read.TotalFrames, read.DurationInSeconds });
            Assert.Equal("MPEG4", read.ExtendedData["codec"]);
            // The first 5000 bytes still match the clip, so the index went behind it.
            Assert.Equal(clip, File.ReadAllBytes(file).Take(clip.Length));
        }

        [Fact]
        public void DayTablesAreSavedAndLoadedWithTheirCollection()
        {
            string folder = Path.Combine(TestStorage.Root, "daytables-" + Guid.NewGuid().ToString());
            DateTime start = new DateTime(2021, 3, 5, 10, 0, 0);
            DayTable day = new DayTable { DataID = 5 };
            List<DayTable> rest;
            // rest would get tables for spans on other days; both spans here fall on the same day.
            day.Add(1, start, start.AddMinutes(1), 1001, out rest);
            day.Add(2, start.AddMinutes(2), start.AddMinutes(3), 2001, out rest);

            // One manager saves and a new one loads, so the data has to come back from the folder
            // on disk.
            new DayTableFileManager(folder).SaveDayTable(new List<DayTable> { day });
            DayTableFileManager reader = new DayTableFileManager(folder);
            DayTableCollection collection;
            DayTable loaded;

            Assert.True(reader.LoadDayTableCollection(out collection));
            Assert.Equal(new[] { start.Date }, collection.GetDates());
            // The collection maps the day's date to the table's DataID, 5.
            Assert.Equal(new List<long> { 5 }, collection.GetDayTableID(start.Date));
            Assert.True(reader.LoadDayTable(5, out loaded));
            Assert.Equal(new List<long> { 1001 }, loaded.GetDataIDs(1));
            Assert.Equal(new List<long> { 2001 }, loaded.GetDataIDs(2));
            Assert.Equal(start.AddMinutes(2), loaded.GetCameraRecord(2001).StartTime);
            Assert.Equal(start.AddMinutes(3), loaded.GetCameraRecord(2001).EndTime);
        }

        [Fact]
        public void ASpanOfAnotherSingleDayComesBackAsItsOwnDayTable()
        {
            DateTime start = new DateTime(2021, 3, 5, 10, 0, 0);
            DayTable day = new DayTable();
            List<DayTable> rest;
            day.Add(1, start, start.AddMinutes(1), 1001, out rest);
            // The second span starts one day later than the first.
            day.Add(1, start.AddDays(1), start.AddDays(1).AddMinutes(1), 1002, out rest);

            Assert.Equal(new List<long> { 1001 }, day.GetDataIDs(1));
            // Single fails unless exactly one extra table came back, and its Date is the next day.
            Assert.Equal((DateTime?)start.Date.AddDays(1), rest.Single().Date);
            Assert.Equal(new List<long> { 1002 }, rest.Single().GetDataIDs(1));
        }

        [Fact]
        public void ASmallDatapathIsRaisedToTheMinimumSizeWhenTheDiskHasRoom()
        {
            string folder = Path.Combine(TestStorage.Root, "systemtable-" + Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            SystemTableReadWriteConfigFile tables = new SystemTableReadWriteConfigFile();
            // 128,000,000 × 50 = 6,400,000,000 bytes, which is more than the 3,000,000,000
            // written.
            long minimum = 128000000L * 50;

            Assert.True(tables.Write(folder, new IndexIO.SystemTable { DatabaseID = "DB", DatapathID = 1, MaximumSize = 3000000000L }));
            // With more free space than the minimum, the stored MaximumSize is raised to
            // 6,400,000,000; otherwise the 3,000,000,000 that was written stays.
            Assert.Equal(new FileSystemIO().GetFreeSpace(folder) > minimum ? minimum : 3000000000L, tables.Read(folder).MaximumSize);
        }

        [Fact]
        public void ABufferedClipThatCannotBeRenamedKeepsItsNameAndIsNotCounted()
        {
            string folder = Path.Combine(TestStorage.Root, "buffer-" + Guid.NewGuid().ToString());
            string clip = Path.Combine(folder, "clip.mp4");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(clip, new byte[100]);
            var keys = new Constants().DATABASE.VIDEO_BUFFERING;
            BasicPropertyBag properties = new BasicPropertyBag();
            properties.Set(keys.OUTPUT_FILENAME, clip);
            properties.Set(keys.STARTTIME, new DateTime(2021, 3, 5, 10, 0, 0));
            properties.Set(keys.ENDTIME, new DateTime(2021, 3, 5, 10, 0, 2));
            DatafileInfo info;
            // The info is only needed to build the name the buffering would rename the clip to.
            VideoDatabaseHandler.ConvertToDataFileInfo(properties, out info);
            info.DBRecordID = 1;
            // A folder holds the name the clip is to be renamed to (the folder's first record id).
            Directory.CreateDirectory(Path.Combine(folder, new V2DataFileFormat().CreateDatafilename(info)));

            // The directory already holds the target name, so the rename fails and Add returns -1.
            Assert.Equal(-1, new FileNameIndexedVideoBuffering().Add(properties));
            // OUTPUT_FILENAME still points at the clip's first name.
            Assert.Equal(clip, properties.Get<string>(keys.OUTPUT_FILENAME, string.Empty));
        }

        /// <summary>
        /// Day tables held in memory, as the catalog builder reads them from the database.
        /// </summary>
        private class DayTablesInMemory : IVideoDatabaseAccess
        {
            /// <summary>
            /// Maps table ids to dates for the builder; filled in step with Tables.
            /// </summary>
            public readonly DayTableCollection Collection = new DayTableCollection();
            public readonly Dictionary<long, DayTable> Tables = new Dictionary<long, DayTable>();
            public DayTableCollection GetDayTableCollection() { return Collection; }
            public bool LoadDayTable(long id, out DayTable dt) { return Tables.TryGetValue(id, out dt); }
            /// <summary>
            /// Gives a null info with a new IOResult for every data id.
            /// </summary>
            public IOResult FindData(long dataid, out DatafileInfo datafileInfo) { datafileInfo = null; return new IOResult(); }
        }

        [Fact]
        public void CatalogOverTwoDaysHoldsTheRecordingsOfTheSecondDay()
        {
            DateTime start = new DateTime(2021, 3, 5, 10, 0, 0);
            DayTablesInMemory access = new DayTablesInMemory();
            List<DayTable> rest;
            for (int day = 0; day < 2; day++)
            {
                // Tables 1 and 2 hold one recording each, data ids 1001 and 1002, one day apart at
                // 10:00 to 10:01.
                access.Tables[day + 1] = new DayTable();
                access.Tables[day + 1].Add(1, start.AddDays(day), start.AddDays(day).AddMinutes(1), 1001 + day, out rest);
                access.Collection.Add(day + 1, access.Tables[day + 1]);
            }
            Dictionary<long, CameraRecordCatalog> catalog;

            // The group is null because the day tables come from the injected access object, and
            // the range runs from day one at 10:00 to day two at 11:00.
            Assert.True(new VideoCatalogBuilder("two days", null) { DatabaseAccessMethod = access }.CreateCatalogIndex(1, start, start.AddDays(1).AddHours(1), out catalog));
            // Both ids are present, so the recording of the second day is in the catalog too.
            Assert.Equal(new long[] { 1001, 1002 }, catalog.Keys.OrderBy(k => k));
        }

        [Fact]
        public void FrameTableFindsTheFirstAndLastDayAcrossAYearEnd()
        {
            VideoFileTable table = new VideoFileTable(1);
            table.Convert(new List<DateTime> { new DateTime(2020, 12, 30, 10, 0, 0), new DateTime(2021, 1, 2, 11, 0, 0) });

            // The two dates lie in different years, so the first and last days have to be found by
            // the full date.
            Assert.Equal(new DateTime(2020, 12, 30), table.GetFirstDay().Date);
            Assert.Equal(new DateTime(2021, 1, 2), table.GetLastDay().Date);
        }
    }
}
