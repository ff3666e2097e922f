using System;
using System.Reflection;
using System.Text;
using GarvoDor;
using Xunit;

namespace ValriRen.Tests.GarvoDor
{
    public class StartAndBookmarkTextTests
    {
        [Fact]
        public void DotNetReleaseNumbersMapToTheirVersions()
        {
            MethodInfo check = typeof(DetectDotNet).GetMethod("CheckFor45DotVersion", BindingFlags.NonPublic | BindingFlags.Static);
            Func<int, double> version = release => (double)check.Invoke(null, new object[] { release });

            Assert.Equal(0.0, version(378388));
            Assert.Equal(4.5, version(378389));
            Assert.Equal(4.51, version(378675));
            Assert.Equal(4.52, version(379893));
            Assert.Equal(4.6, version(393273));
            Assert.Equal(4.6, version(528040));
        }

        [Fact]
        public void BookmarkTextNeedsThreeFieldsAndANumericPosition()
        {
            string d = Encoding.ASCII.GetString(new byte[] { 2 });
            LocalSearchFilePlayer.InFileBookmark bookmark = new LocalSearchFilePlayer.InFileBookmark();

            Assert.False(bookmark.FromString("12" + d + "20210305100001500"));
            Assert.False(bookmark.FromString("12" + d + "20210305100001500" + d + "a" + d + "b"));
            Assert.False(bookmark.FromString("x" + d + "20210305100001500" + d + "a"));

            Assert.True(bookmark.FromString("12" + d + "20210305100001500" + d + "gate"));
            Assert.Equal(new DateTime(2021, 3, 5, 10, 0, 1, 500), bookmark.FrameInformation.Time);
            Assert.Equal(12, bookmark.FrameInformation.Position);
            Assert.Equal("12" + d + "20210305100001500" + d + "gate", bookmark.ToString());

            LocalSearchFilePlayer.InFileBookmark bad_time = new LocalSearchFilePlayer.InFileBookmark();
            Assert.True(bad_time.FromString("12" + d + "20211305100001500" + d + "gate"));
            Assert.Null(bad_time.FrameInformation);
            Assert.Equal("gate", bad_time.Description);
        }
    }
}
