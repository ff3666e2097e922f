using System;
using System.Text;
using GarvoDor;
using Xunit;

namespace ValriRen.Tests.GarvoDor
{
    public class StartAndBookmarkTextTests
    {
        [Fact]
        public void BookmarkTextNeedsThreeFieldsAndANumericPosition()
        {
            // Fields are joined by the character with code 2; a bookmark text needs exactly three
            // of them: position, time and description.
            string d = Encoding.ASCII.GetString(new byte[] { 2 });
            LocalSearchFilePlayer.InFileBookmark bookmark = new LocalSearchFilePlayer.InFileBookmark();

            // Two fields and four fields are both rejected, and so is a position that is not a
            // number.
            Assert.False(bookmark.FromString("12" + d + "20210305100001500"));
            Assert.False(bookmark.FromString("12" + d + "20210305100001500" + d + "a" + d + "b"));
            Assert.False(bookmark.FromString("x" + d + "20210305100001500" + d + "a"));

            Assert.True(bookmark.FromString("12" + d + "20210305100001500" + d + "gate"));
            Assert.Equal(new DateTime(2021, 3, 5, 10, 0, 1, 500), bookmark.FrameInformation.Time);
            Assert.Equal(12, bookmark.FrameInformation.Position);
            Assert.Equal("12" + d + "20210305100001500" + d + "gate", bookmark.ToString());

            LocalSearchFilePlayer.InFileBookmark bad_time = new LocalSearchFilePlayer.InFileBookmark();
            // A time that does not parse (month 13) still returns true; only the frame information
            // is dropped and the description is kept.
            Assert.True(bad_time.FromString("12" + d + "20211305100001500" + d + "gate"));
            Assert.Null(bad_time.FrameInformation);
            Assert.Equal("gate", bad_time.Description);
        }
    }
}
