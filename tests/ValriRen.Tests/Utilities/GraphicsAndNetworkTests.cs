/*
 * Checks image helpers: caption layout on JPEG buffers, copying and resizing bitmaps, and
 * point-in-rectangle tests. It also checks free disk space and a subnet host sweep. The caption
 * tests encode a plain gray bitmap to JPEG, apply ImageLayoutParameters to that buffer in place,
 * then decode the result and compare its size and pixels.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using ValriRen.Utilities.Net.IPAddress;
using ValriRen.Utilities.UI.Drawing;
using Xunit;
using ImageCaptioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning;

namespace ValriRen.Tests.Utilities
{
    public class GraphicsAndNetworkTests
    {
        private static byte[] _Jpeg(Bitmap bitmap)
        {
            return new ValriRen.Utilities.UI.Graphics().BitmapToJpegToBuffer(bitmap);
        }

        /// <summary>
        /// Returns the bounding box of every pixel whose ARGB differs, or Rectangle.Empty when none
        /// differ. Right and bottom get +1 because FromLTRB is exclusive, so a single changed pixel
        /// at (3, 4) gives a 1×1 rectangle at (3, 4).
        /// </summary>
        private static Rectangle _ChangedArea(Bitmap before, Bitmap after)
        {
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < before.Height; y++)
                for (int x = 0; x < before.Width; x++)
                    if (before.GetPixel(x, y).ToArgb() != after.GetPixel(x, y).ToArgb())
                    {
                        left = System.Math.Min(left, x); right = System.Math.Max(right, x);
                        top = System.Math.Min(top, y); bottom = System.Math.Max(bottom, y);
                    }
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        [Fact]
        public void OverlayCaptionKeepsTheSizeAndChangesOnlyTheChosenCorner()
        {
            ValriRen.Utilities.UI.Graphics graphics = new ValriRen.Utilities.UI.Graphics();
            Bitmap plain = graphics.CreateImage(new Size(320, 240), Color.Gray);
            ImageLayoutParameters layout = new ImageLayoutParameters { Overlay = true };
            layout.Caption.CaptionAndTextPositioning = ImageCaptioning.CaptionPosition.BottomRight;
            byte[] image = _Jpeg(plain);
            // The baseline is decoded from the same JPEG, so the loss from the first encoding is
            // not counted as a change.
            Bitmap before = new Bitmap(new MemoryStream(image));

            layout.ApplyToImage(ref image, new[] { "Cam 1" });

            Bitmap after = new Bitmap(new MemoryStream(image));
            Assert.Equal(plain.Size, after.Size);
            Rectangle changed = _ChangedArea(graphics.ResizeImage(before, plain.Size), after);
            Assert.False(changed.IsEmpty);
            // In the 320×240 image, every changed pixel must lie at x 140 or more and y 100 or
            // more, toward the bottom-right corner.
            Assert.True(changed.Left >= 140 && changed.Top >= 100, changed.ToString());
        }

        [Fact]
        public void AppendedCaptionMakesATallerImage()
        {
            ImageLayoutParameters layout = new ImageLayoutParameters { Overlay = false };
            byte[] image = _Jpeg(new ValriRen.Utilities.UI.Graphics().CreateImage(new Size(320, 240), Color.Gray));

            layout.ApplyToImage(ref image, new[] { "Cam 1", "12:00" });

            Assert.Equal(new byte[] { 0xFF, 0xD8 }, image.Take(2));
            Bitmap after = new Bitmap(new MemoryStream(image));
            Assert.Equal(320, after.Width);
            // Appending two caption lines keeps the width and adds height.
            Assert.True(after.Height > 240);
        }

        [Fact]
        public void ResizeAndCopyImageDrawWhereAsked()
        {
            ValriRen.Utilities.UI.Graphics graphics = new ValriRen.Utilities.UI.Graphics();
            Bitmap frame = graphics.CreateImage(new Size(100, 80), Color.White);

            graphics.CopyImage(frame, graphics.CreateSimpleBitmap(10, 10, Color.Black), new Point(20, 30));

            // The 10×10 black square placed at (20, 30) covers x 20–29 and y 30–39. (25, 35) lies
            // inside it and (15, 35) lies to its left.
            Assert.Equal(Color.Black.ToArgb(), frame.GetPixel(25, 35).ToArgb());
            Assert.Equal(Color.White.ToArgb(), frame.GetPixel(15, 35).ToArgb());
            Assert.Equal(new Size(50, 40), graphics.ResizeImage(frame, new Size(50, 40)).Size);
        }

        [Fact]
        public void APointOnAnEdgeAtZeroIsInsideARectangleAtTheOrigin()
        {
            RectangleGeometry geometry = new RectangleGeometry();
            List<Rectangle> rects = new List<Rectangle> { new Rectangle(0, 0, 10, 10) };

            // Points on the left edge and on the top edge of a rectangle at the origin must count
            // as inside.
            Assert.True(geometry.IsPointInside(new Point(0, 5), rects));
            Assert.True(geometry.IsPointInside(new Point(5, 0), rects));
        }

        [Fact]
        public void FreeSpaceOfATempFolderIsReal()
        {
            TestStorage.Init();
            ValriRen.NVR.Database.LowLevel.FileSystemIO file_system = new ValriRen.NVR.Database.LowLevel.FileSystemIO();

            long free = file_system.GetFreeSpace(Path.GetTempPath());
            long total = file_system.GetTotalSpace(Path.GetTempPath());

            // Free space must be positive and no larger than the total; both values are shown if
            // the check fails.
            Assert.True(free > 0 && free <= total, free + " " + total);
        }

        [Fact]
        public void ASubnetSweepCoversItsHosts()
        {
            uint[] hosts = new IPSegment("192.168.1.10", "255.255.255.0").Hosts().ToArray();

            Assert.Equal(254, hosts.Length);
            Assert.Equal("192.168.1.1", IpHelpers.ToIpString(hosts.First()));
            Assert.Equal("192.168.1.254", IpHelpers.ToIpString(hosts.Last()));
        }
    }
}
