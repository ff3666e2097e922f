/*
 * Tests the FFMPEG-based video path end to end. It builds a clip from JPEG frames and reads back
 * its appended index, pulls single and batched frames out of a clip, joins two clips and splits
 * the result, and encodes JPEGs into MPEG-4 VOPs that are then decoded again. Frame totals are
 * checked independently with ffprobe, which must be on the PATH. Join and split finish
 * asynchronously, so that test waits up to a minute on an event that each BuildComplete handler
 * sets.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using Xunit;
using FrameExtractor = ValriRen.NVR.FFMPEG.FrameExtractor;

namespace ValriRen.Tests.VideoDatabase
{
    public class FFMPEGTests
    {
        /// <summary>
        /// ffprobe with -count_frames decodes the first video stream and prints nb_read_frames as a
        /// bare number (csv=p=0). Output is read to the end before WaitForExit so a full pipe
        /// cannot stall the child. int.Parse throws on empty or error output, which fails the test.
        /// </summary>
        private static int _CountFrames(string file)
        {
            using (Process ffprobe = Process.Start(new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"" + file + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = ffprobe.StandardOutput.ReadToEnd();
                ffprobe.WaitForExit();
                return int.Parse(output.Trim());
            }
        }

        /// <summary>
        /// Decodes a JPEG only to read its pixel size, which is checked on extracted frames and
        /// decoded images.
        /// </summary>
        private static Size _Size(byte[] jpeg)
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(jpeg)))
                return bitmap.Size;
        }

        /// <summary>
        /// A frame of noise: its VOPs are larger than the 2000-byte blocks the encoder and decoder read.
        /// </summary>
        private static byte[] _Noise(int seed, Size size)
        {
            // Random(seed) makes each seed give the same noise on every run. The buffer is Stride
            // * Height, so row padding is filled too.
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                byte[] pixels = new byte[data.Stride * size.Height];
                new Random(seed).NextBytes(pixels);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                bitmap.UnlockBits(data);
                return new ValriRen.Utilities.UI.Graphics().BitmapToJpegToBuffer(bitmap);
            }
        }

        [Fact]
        public void FramesBecomeAClipWithItsIndex()
        {
            // The clip has 20 frames 100 ms apart on camera 4, so the index should report 20
            // frames at 10 fps.
            string clip = Clips.Build(Clips.Folder("build"), 4, new DateTime(2021, 3, 5, 10, 0, 0), 20);
            VideoFileFrameIndexTable index;

            Assert.True(new VideoFileIndexer().ExtractIndex(clip, out index));
            Assert.Equal(20, index.TotalFrames);
            Assert.Equal(10, index.FPS);
            Assert.Equal(4, index.CameraID);
            Assert.Equal("160x120", index.ExtendedData[new ValriRen.NVR.Constants().PLAYER.EXTENDEDDATAKEYS.RESOLUTION]);
            // ffprobe confirms that the .mp4 itself decodes to 20 frames, not just that the index
            // says so.
            Assert.Equal(20, _CountFrames(clip));
        }

        [Fact]
        public void FramesAreReadBackFromAClip()
        {
            string clip = Clips.Build(Clips.Folder("extract"), 1, new DateTime(2021, 3, 5, 10, 0, 0), 20);
            byte[] jpeg, data;
            string message;

            // Width and height of 0 are passed, and the test expects the clip's own 160x120 size
            // back.
            Assert.True(FrameExtractor.ExtractOneFrame(Clips.FFMPEG(), clip, "MPEG4", 1.0m, 0, 0, out jpeg, out message), message);
            Assert.Equal(new Size(160, 120), _Size(jpeg));
            // Six frames scaled to 80x60 come back in one buffer, which ParseFrames splits into
            // separate JPEGs.
            Assert.True(FrameExtractor.ExtractFrames(Clips.FFMPEG(), clip, "MPEG4", FrameExtractor.ConvertPositionToSeconds(10, 5), 80, 60, 6, out data, out message), message);
            var frames = FrameExtractor.ParseFrames(data);
            Assert.Equal(6, frames.Count);
            Assert.Equal(new Size(80, 60), _Size(frames[5]));
        }

        [Fact]
        public void ClipsAreJoinedAndSplit()
        {
            string folder = Clips.Folder("joinsplit");
            string first = Clips.Build(folder, 1, new DateTime(2021, 3, 5, 10, 0, 0), 20);
            // The first clip covers 20 frames × 100 ms = 2 s from 10:00:00, so this one starts
            // exactly where it ends.
            string second = Clips.Build(folder, 1, new DateTime(2021, 3, 5, 10, 0, 2), 15);
            VideoBuilder.BuildProgressEventArgs joined = null, split = null;
            ManualResetEvent done = new ManualResetEvent(false);
            string id;

            FFMPEGJoinVideoFiles join = new FFMPEGJoinVideoFiles { VideoOutputFile = Path.Combine(folder, "joined.mp4") };
            join.InputVideoFiles.AddRange(new[] { first, second });
            join.BuildComplete += (s, e) => { joined = e; done.Set(); };
            Assert.True(join.BeginJoin(out id), join.ErrorMessage);
            Assert.True(done.WaitOne(60000));
            Assert.True(joined.Success, join.ErrorMessage);
            // The joined file should hold 20 + 15 = 35 frames.
            Assert.Equal(35, _CountFrames(join.VideoOutputFile));

            // Without Reset, the split's WaitOne would return at once because the join already set
            // the event.
            done.Reset();
            // StartFrame and EndFrame are inclusive here: 24 − 5 + 1 = 20 frames, as asserted
            // below.
            FFMPEGSplitVideoFile splitter = new FFMPEGSplitVideoFile { VideoInputFile = join.VideoOutputFile, VideoOutputFile = Path.Combine(folder, "split.mp4"), StartFrame = 5, EndFrame = 24, KnownTotalFramesofInputSource = 20 };
            splitter.BuildComplete += (s, e) => { split = e; done.Set(); };
            Assert.True(splitter.BeginSplit(out id), splitter.ErrorMessage);
            Assert.True(done.WaitOne(60000));
            Assert.True(split.Success, splitter.ErrorMessage);
            Assert.Equal(20, _CountFrames(splitter.VideoOutputFile));
        }

        [Fact]
        public void EncodedFramesDecodeToJpegsOfTheirSize()
        {
            Size size = new Size(320, 240);
            FrameEncoder encoder = new FrameEncoder();
            FrameDecoder decoder = new FrameDecoder();
            byte[] vop, image = new byte[0];
            // packet_id is passed by ref to Decode. The first Encode uses it (-2), and later calls
            // use the loop counter.
            int packet_id = -2;

            encoder.Encode(packet_id, _Noise(0, size), size, out vop);
            // The first output is not an image but a fixed-length GOP_CONFIG VOP; decoding it
            // yields no image.
            Assert.Equal(54, vop.Length);
            Assert.Equal(ObjectPlaneParser.VOPType.GOP_CONFIG, new ObjectPlaneParser().GetVOPType(vop));
            decoder.Decode(vop, ref packet_id, image);
            // The decoder's ffmpeg gives its first image once it has probed a few frames.
            for (int i = 1; i < 100 && image.Length == 0; i++)
            {
                // Encode can return an empty VOP, and those are not passed to the decoder. At most
                // 99 more frames are tried.
                encoder.Encode(i, _Noise(i, size), size, out vop);
                if (vop.Length > 0)
                    image = decoder.Decode(vop, ref packet_id, new byte[0]);
            }

            Assert.Equal(size, _Size(image));
        }
    }
}
