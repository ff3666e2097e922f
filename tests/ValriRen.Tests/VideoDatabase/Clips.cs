using System;
using System.Drawing;
using System.IO;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.VideoDatabase;
using Xunit;

namespace ValriRen.Tests.VideoDatabase
{
    /// <summary>
    /// Test frames (small JPEGs drawn with System.Drawing) and clips built from them the way the recording
    /// pipeline builds them (VideoBuilderAndIndexer: an .mp4 with its frame index appended).
    /// </summary>
    public static class Clips
    {
        public static byte[] Frame(int number, int width = 160, int height = 120)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(Color.DarkBlue);
                g.FillRectangle(Brushes.Yellow, (number * 7) % (width - 20), height / 3, 20, 20);
                return new ValriRen.Utilities.UI.Graphics().BitmapToJpegToBuffer(bitmap);
            }
        }

        public static string Folder(string name)
        {
            TestStorage.Init();
            string folder = Path.Combine(TestStorage.Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Builds a clip of frames at 10 fps (100 ms apart from start) and returns its file.
        /// </summary>
        public static string Build(string folder, int camera_id, DateTime start, int frames)
        {
            VideoBuilderAndIndexer builder = new VideoBuilderAndIndexer();
            Assert.True(builder.Start(camera_id, new System.Windows.Size(160, 120), false, folder));
            for (int i = 0; i < frames; i++)
            {
                int count;
                Assert.True(builder.AddFrameToVideoBuild(Frame(i), start.AddMilliseconds(100 * i), out count));
            }
            Assert.True(builder.EndVideoBuild());
            return builder.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile;
        }

        public static string FFMPEG()
        {
            string exe;
            Assert.True(new FFMPEGResource().ExtractFFMPEG(out exe));
            return exe;
        }
    }
}
