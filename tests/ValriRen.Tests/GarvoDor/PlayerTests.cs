/*
 * Drives LocalSearchFilePlayer and LocalDatabaseFolderPlayer against the clip and backup folder
 * that PlayerFixture prepares, and runs CatalogBuilder over that folder's day tables. The players
 * deliver frames asynchronously through GotFrame, so the tests push frames into a
 * BlockingCollection and take them one at a time with _Next. _AssertFrame then checks the state,
 * the time and the painted red level to prove which frame arrived. The usual order is: open the
 * player, ask for a start image at some time, take that frame, then step forward or work with
 * bookmarks from the current position.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GarvoDor;
using ValriRen.NVR.Database;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using Xunit;

namespace ValriRen.Tests.GarvoDor
{
    /// <summary>
    /// The players beneath GarvoDor's windows, on the recorded clip and the backup folder of PlayerFixture.
    /// </summary>
    public class PlayerTests : IClassFixture<PlayerFixture>
    {
        private readonly PlayerFixture _fixture;

        public PlayerTests(PlayerFixture fixture)
        {
            _fixture = fixture;
        }

        private static SearchFrameInformationArgs _Next(BlockingCollection<SearchFrameInformationArgs> frames)
        {
            SearchFrameInformationArgs frame;
            // Blocks until the player raises GotFrame; if no frame arrives within 60000 ms the
            // test fails instead of hanging.
            Assert.True(frames.TryTake(out frame, 60000), "no frame within a minute");
            return frame;
        }

        /// <summary>
        /// The frame is a JPEG of the recorded frame at that time: PlayerFixture paints frame n with red 12 * n.
        /// </summary>
        private void _AssertFrame(SearchFrameInformationArgs frame, int number)
        {
            Assert.Equal(ImageState.OK, frame.ImageData.State);
            // The frame time must equal FrameTime(number) exactly, so a neighbouring frame fails
            // here even if its colour happens to be close.
            Assert.Equal(_fixture.FrameTime(number), frame.ImageData.Time);
            using (Bitmap image = new Bitmap(new MemoryStream(frame.ImageData.Data)))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                // Pixel (120, 90) is sampled with a tolerance of 5 to absorb JPEG rounding; for
                // frame 10 the red channel must lie between 115 and 125.
                Assert.InRange(image.GetPixel(120, 90).R, number * 12 - 5, number * 12 + 5);
            }
        }

        private LocalSearchFilePlayer _OpenClip(BlockingCollection<SearchFrameInformationArgs> frames)
        {
            LocalSearchFilePlayer player = new LocalSearchFilePlayer();
            // The handler is attached before the clip is opened, so every frame the player later
            // produces lands in frames.
            player.GotFrame += (sender, e) => frames.Add(e);
            player.SetDataFileName(_fixture.Clip);
            return player;
        }

        [Fact]
        public void FilePlayerStartImageIsTheFrameAtOrAfterTheTimeAndTheFirstFramePastTheClip()
        {
            BlockingCollection<SearchFrameInformationArgs> frames = new BlockingCollection<SearchFrameInformationArgs>();
            LocalSearchFilePlayer player = _OpenClip(frames);

            // A time 40 ms before frame 10 must give frame 10, the first frame at or after the
            // requested time.
            player.GetStartImage(PlayerFixture.CAMERA, _fixture.FrameTime(10).AddMilliseconds(-40));
            _AssertFrame(_Next(frames), 10);

            // A time an hour past the clip's end gives frame 0, the clip's first frame, and not an
            // empty image.
            player.GetStartImage(PlayerFixture.CAMERA, _fixture.End.AddHours(1));
            _AssertFrame(_Next(frames), 0);
        }

        [Fact]
        public void FilePlayerStepsForwardToALaterFrame()
        {
            BlockingCollection<SearchFrameInformationArgs> frames = new BlockingCollection<SearchFrameInformationArgs>();
            LocalSearchFilePlayer player = _OpenClip(frames);
            player.GetStartImage(PlayerFixture.CAMERA, _fixture.FrameTime(4));
            _AssertFrame(_Next(frames), 4);

            // SingleForward produces exactly one frame, the one after the current frame 4.
            player.Play(FramePlayer.PlayDirection.SingleForward);

            _AssertFrame(_Next(frames), 5);
        }

        [Fact]
        public void FilePlayerBookmarksAreSavedInTheFile()
        {
            BlockingCollection<SearchFrameInformationArgs> frames = new BlockingCollection<SearchFrameInformationArgs>();
            LocalSearchFilePlayer player = _OpenClip(frames);
            player.GetStartImage(PlayerFixture.CAMERA, _fixture.FrameTime(6));
            // The start frame is only taken so the position is set before the bookmark is read
            // from it.
            _Next(frames);
            LocalSearchFilePlayer.InFileBookmark bookmark = player.GetBookmarkForCurrentPosition();
            bookmark.Description = "car at the gate, 10:00";

            // SaveBookmarks writes into the clip file itself, so a new player that opens the same
            // file sees the bookmark.
            Assert.True(player.SaveBookmarks(new List<LocalSearchFilePlayer.InFileBookmark> { bookmark }));

            LocalSearchFilePlayer reopened = new LocalSearchFilePlayer();
            reopened.SetDataFileName(_fixture.Clip);
            // Exactly one bookmark is expected, and its position, description and frame time must
            // all be preserved.
            LocalSearchFilePlayer.InFileBookmark saved = Assert.Single(reopened.GetBookmarks());
            Assert.Equal(bookmark.FrameInformation.Position, saved.FrameInformation.Position);
            Assert.Equal("car at the gate, 10:00", saved.Description);
            Assert.Equal(_fixture.FrameTime(6), saved.FrameInformation.Time);
        }

        [Fact]
        public void FilePlayerWithNoFrameHandlerReportsNoDataForAFileItCannotIndex()
        {
            // No GotFrame handler is attached, so the result is read back through LastImage
            // instead.
            LocalSearchFilePlayer player = new LocalSearchFilePlayer();
            player.SetDataFileName(Path.Combine(_fixture.Folder, "missing.mp4"));

            player.GetStartImage(PlayerFixture.CAMERA, _fixture.Start);

            // A file that cannot be indexed does not throw; the player records an image in the
            // NoData state.
            Assert.Equal(ImageState.NoData, player.LastImage().State);
        }

        [Fact]
        public void DatabaseFolderPlayerListsTheDayAndShowsItsFrames()
        {
            LocalDatabaseFolderPlayer player = new LocalDatabaseFolderPlayer(_fixture.Folder);
            BlockingCollection<SearchFrameInformationArgs> frames = new BlockingCollection<SearchFrameInformationArgs>();
            player.GotFrame += (sender, e) => frames.Add(e);

            DayTableCollection days = player.GetDayTableCollection();
            // The folder holds a single day, which is the date of the fixture's Start.
            Assert.Equal(new[] { _fixture.Start.Date }, days.GetDates());
            Assert.Equal("Gate", player.CameraNames[PlayerFixture.CAMERA]);

            player.GetStartImage(PlayerFixture.CAMERA, _fixture.FrameTime(3));
            SearchFrameInformationArgs frame = _Next(frames);
            _AssertFrame(frame, 3);
            // The frame also names the data file it came from, which the next test relies on to
            // detect the step into another file.
            Assert.Equal(_fixture.DataFile, frame.DataFilename);
        }

        [Fact]
        public void DatabaseFolderPlayerStepsFromTheLastFrameOfAFileToTheFirstOfTheNext()
        {
            LocalDatabaseFolderPlayer player = new LocalDatabaseFolderPlayer(_fixture.Folder);
            BlockingCollection<SearchFrameInformationArgs> frames = new BlockingCollection<SearchFrameInformationArgs>();
            player.GotFrame += (sender, e) => frames.Add(e);
            // End is the time of the last frame, FRAMES - 1, in the first data file.
            player.GetStartImage(PlayerFixture.CAMERA, _fixture.End);
            _AssertFrame(_Next(frames), PlayerFixture.FRAMES - 1);

            // Stepping forward from the last frame of one data file must cross into the next file
            // in the folder.
            player.Play(FramePlayer.PlayDirection.SingleForward);

            SearchFrameInformationArgs frame = _Next(frames);
            Assert.Equal(ImageState.OK, frame.ImageData.State);
            Assert.Equal(_fixture.NextStart, frame.ImageData.Time);
            Assert.Equal(_fixture.NextDataFile, frame.DataFilename);
        }

        [Fact]
        public void DatabaseFolderNotesAreKeptInTheFolder()
        {
            LocalDatabaseFolderPlayer player = new LocalDatabaseFolderPlayer(_fixture.Folder);

            // No explicit save follows, yet a fresh player on the same folder reads the note back,
            // so UpdateExtendedData must write it to the folder.
            player.UpdateExtendedData("notes", "checked by the night shift");

            LocalDatabaseFolderPlayer reopened = new LocalDatabaseFolderPlayer(_fixture.Folder);
            Assert.Equal("checked by the night shift", reopened.ExtendedData.GetAsString("notes", string.Empty));
        }

        [Fact]
        public void CatalogBuilderFindsTheClipsRecordForItsCameraAndRange()
        {
            // Loads the day-table list, then the day table for the fixture's date, then the frame
            // index from the data file; CreateCatalogIndex needs all three.
            DayTableFileManager days = new DayTableFileManager(_fixture.Folder);
            DayTableCollection collection;
            days.LoadDayTableCollection(out collection);
            // GetDayTableID returns a list of IDs for the date, and the first one is used.
            long daytable_id = collection.GetDayTableID(_fixture.Start)[0];
            DayTable day;
            Assert.True(days.LoadDayTable(daytable_id, out day));
            VideoFileFrameIndexTable index;
            Assert.True(VideoDatabaseBackup.GetIndexFromFile(_fixture.DataFile, out index));
            // Records are keyed by day-table ID and references by data ID, matching the IDs that
            // CreateCatalogIndex looks up.
            Dictionary<long, DayTable> records = new Dictionary<long, DayTable> { { daytable_id, day } };
            Dictionary<long, DataFileReference> references = new Dictionary<long, DataFileReference>
            {
                { _fixture.DataID, new DataFileReference { ReferenceID = _fixture.DataID, CameraID = PlayerFixture.CAMERA, Filename = _fixture.DataFile, Index = index } }
            };
            CatalogBuilder builder = new CatalogBuilder("test");
            Dictionary<long, CameraRecordCatalog> catalog;

            // The range Start to End covers exactly the one clip, so a single record is expected,
            // with its data ID, path and end time.
            Assert.True(builder.CreateCatalogIndex(PlayerFixture.CAMERA, _fixture.Start, _fixture.End, out catalog, collection, records, references));
            CameraRecordCatalog record = Assert.Single(catalog.Values);
            Assert.Equal(_fixture.DataID, record.DataID);
            Assert.Equal(_fixture.DataFile, record.DataFilePath);
            Assert.Equal(_fixture.End, record.DataFileInformation.EndTime);

            // With StartDateMustExist at its default, a start one second before the first recorded
            // frame makes the call fail.
            Assert.False(builder.CreateCatalogIndex(PlayerFixture.CAMERA, _fixture.Start.AddSeconds(-1), _fixture.End, out catalog, collection, records, references));
            builder.StartDateMustExist = false;
            // Turning the check off lets the same range succeed and still find the one clip.
            Assert.True(builder.CreateCatalogIndex(PlayerFixture.CAMERA, _fixture.Start.AddSeconds(-1), _fixture.End, out catalog, collection, records, references));
            Assert.Equal(_fixture.DataID, Assert.Single(catalog.Values).DataID);
        }
    }
}
