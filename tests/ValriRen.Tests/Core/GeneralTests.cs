/*
 * Exercises the resolution, data ID, time percentage and image helpers of General, plus
 * RS485Config's property hiding, through xUnit facts that each check worked examples. Each fact
 * builds its own inputs, so the facts share no state and can run in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.Utilities;
using Xunit;
using WindowsSize = System.Windows.Size;

namespace ValriRen.Tests.Core
{
    public class GeneralTests
    {
        [Fact]
        public void ResolutionsParseInBothSizeTypesAndFallBackToTheDefault()
        {
            Size drawing;
            WindowsSize windows;

            // Parsing accepts an upper- or lower-case x between the numbers and fills either
            // System.Drawing.Size or the WPF Size through the same method name.
            Assert.True(General.TryParseResolution("640X480", out drawing));
            Assert.Equal(new Size(640, 480), drawing);
            Assert.True(General.TryParseResolution("1280x720", out windows));
            Assert.Equal(new WindowsSize(1280, 720), windows);
            // A missing height, or text with no numbers, makes TryParseResolution return false.
            Assert.False(General.TryParseResolution("640x", out drawing));
            Assert.False(General.TryParseResolution("wide", out windows));

            // Unparseable input gives the fallback. A string fallback such as "1x1" is itself
            // parsed into the size returned.
            Assert.Equal(new Size(320, 240), General.ParseResolution("bad", new Size(320, 240)));
            Assert.Equal(new WindowsSize(1, 1), General.ParseResolution("", "1x1"));
            Assert.Equal(new WindowsSize(800, 600), General.ParseResolution("800x600", "1x1"));
        }

        [Fact]
        public void ClosestMatchesAndSortingFollowTheSizes()
        {
            int index;
            List<string> available = new List<string> { "1920x1080", "640x480", "1280x720" };

            // 1200x700 is nearest 1280x720, and the index is its position in the list as given,
            // not in a sorted list.
            Assert.Equal("1280x720", General.GetClosestResolution("1200x700", available, out index));
            Assert.Equal(2, index);
            Assert.Equal(30, General.GetClosestInt(40, new List<int> { 1, 15, 30 }));
            // The order is by rising width, then height: 1280x720 comes before 1280x960.
            Assert.Equal(new[] { "640x480", "1280x720", "1280x960", "1920x1080" },
                General.SortResolutionsAscending(new List<string> { "1920x1080", "1280x960", "640x480", "1280x720" }));
        }

        [Fact]
        public void DataIdsRoundTripAndTimePercentagesStayWithinBounds()
        {
            int datapath, record;
            // Packing data path 7 and record 123456 into one ID and unpacking it gives both back
            // unchanged.
            General.ConvertFromDataID(General.ConvertToDataID(7, 123456), out datapath, out record);
            Assert.Equal(7, datapath);
            Assert.Equal(123456, record);

            DateTime start = new DateTime(2024, 1, 1, 10, 0, 0);
            DateTime end = start.AddHours(1);
            // Fifteen minutes into a one-hour span is 25 percent. Times before the start or after
            // the end give 0 and 100.
            Assert.Equal(25, General.CalculateTimePercentage(start, end, start.AddMinutes(15)));
            Assert.Equal(0, General.CalculateTimePercentage(start, end, start.AddMinutes(-5)));
            Assert.Equal(100, General.CalculateTimePercentage(start, end, end.AddMinutes(5)));
        }

        [Fact]
        public void CreatedImagesHaveTheirSizeAndResizingReportsTheSizeMade()
        {
            byte[] image = General.CreateImage(new Size(320, 240), Color.Blue, Color.White, "Video Loss");
            using (Bitmap decoded = new Bitmap(new MemoryStream(image)))
                Assert.Equal(new Size(320, 240), decoded.Size);

            Size made;
            // The aspect ratio is kept: 320x240 into a 160x160 box gives 160x120, and the reported
            // size matches the decoded bitmap.
            byte[] resized = General.ResizeImage(new MemoryStream(image), new Size(160, 160), out made);
            Assert.Equal(new Size(160, 120), made);
            using (Bitmap decoded = new Bitmap(new MemoryStream(resized)))
                Assert.Equal(made, decoded.Size);

            // With these arguments the result fills the 100x100 box exactly instead of keeping
            // 4:3.
            General.ResizeImage(image, new Size(100, 100), false, out made, true);
            Assert.Equal(new Size(100, 100), made);
        }

        [Fact]
        public void HidingAnOptionLeavesTheOtherOptionsBrowsable()
        {
            // Hiding AlwaysShowAdvancedOptions must leave another property, Address, browsable.
            new RS485Config().SetBrowsableProperty("AlwaysShowAdvancedOptions", false);

            Assert.True(TypeDescriptor.GetProperties(typeof(RS485Config))["Address"].IsBrowsable);
        }
    }
}
