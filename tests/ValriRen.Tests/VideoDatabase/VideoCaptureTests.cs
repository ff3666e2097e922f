/*
 * Drives the capture side: a motion-sensing stage, a pipeline fed by a virtual capture device, the
 * property injector and the image grid maker. Frames are small JPEG scenes from _Scene, pushed in
 * through a queue, a source or Process, and collected at the end by an ObservingStage. Frames
 * arrive asynchronously, so every check polls with _WaitFor. A pipeline is set up by registering
 * operations and adding the source, then starting the pipeline before the devices; shutdown runs
 * in the reverse order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using Xunit;

namespace ValriRen.Tests.VideoDatabase
{
    public class VideoCaptureTests
    {
        /// <summary>
        /// The last stage of a pipeline: keeps what reaches it.
        /// </summary>
        private class ObservingStage : ImageOperationBase
        {
            /// <summary>
            /// A ConcurrentQueue is used because frames are added while the test thread reads the
            /// queue.
            /// </summary>
            public readonly ConcurrentQueue<ImageData> Seen = new ConcurrentQueue<ImageData>();

            protected override void Execute(ImageData image_data)
            {
                Seen.Enqueue(image_data);
                // Recording first and then calling the base leaves the stage's normal handling of
                // the frame unchanged.
                base.Execute(image_data);
            }
        }

        public VideoCaptureTests()
        {
            TestStorage.Init();
        }

        private static byte[] _Scene(bool with_square, Color colour)
        {
            // Builds a 160x120 frame cleared to colour; the optional white 40x40 square at (60,40)
            // is the only difference between a still scene and a changed one.
            using (Bitmap bitmap = new Bitmap(160, 120))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(colour);
                if (with_square)
                    g.FillRectangle(Brushes.White, 60, 40, 40, 40);
                return new ValriRen.Utilities.UI.Graphics().BitmapToJpegToBuffer(bitmap);
            }
        }

        private static T _WaitFor<T>(Func<T> found) where T : class
        {
            // Polls every 20 ms for up to 30 seconds; a null result after the deadline fails the
            // test through Assert.NotNull.
            DateTime wait_until = DateTime.Now.AddSeconds(30);
            T result;
            while ((result = found()) == null && DateTime.Now < wait_until)
                Thread.Sleep(20);
            Assert.NotNull(result);
            return result;
        }

        [Fact]
        public void MotionIsDetectedBetweenTwoFramesAndMarksTheFrameForSaving()
        {
            MotionSensingCompartment stage = new MotionSensingCompartment(new Size(8, 8));
            string motion = new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED;
            List<ImageData> frames = new List<ImageData>();

            foreach (bool with_square in new[] { false, true })
            {
                stage.InputQueue.Enqueue(new ImageData { ImageKey = 1, Data = new MemoryStream(_Scene(with_square, Color.DarkGray)) });
                // Frames that report IsHighlightedMotionImage are skipped, so only the other
                // output frame for each input is compared.
                frames.Add(_WaitFor(() =>
                {
                    ImageData frame;
                    while (stage.OutputQueue.TryDequeue(out frame))
                        if (!frame.IsHighlightedMotionImage())
                            return frame;
                    return null;
                }));
            }

            // Each Get passes the default opposite to the expected value, so a frame lacking the
            // property fails. The still first frame must carry both flags as false, and the
            // changed second frame both as true.
            Assert.False(frames[0].Properties.Get(motion, true));
            Assert.False(frames[0].Properties.Get("save_image", true));
            Assert.True(frames[1].Properties.Get(motion, false));
            Assert.True(frames[1].Properties.Get("save_image", false));
        }

        [Fact]
        public void AVirtualSourceFeedsThePipelineWithItsCommandAndInjectedProperties()
        {
            CaptureDevice device = new CaptureDevice { ID = 7 };
            // The host "5" and the query parameters split and aspect come back in the frame's
            // "virtual" dictionary as id, split and aspect.
            device.MediaStreams.Add(new DeviceMediaStream { Scheme = DeviceScheme.VIRTUAL, MediaStream = new Uri("virtual://5?split=4&aspect=on") });
            DeviceHandler devices = new DeviceHandler();
            devices.Add(device);
            PropertyInjectorFilter injector = new PropertyInjectorFilter();
            // Persistent properties are keyed by camera, and 7 is the device ID that becomes the
            // frame's ImageKey.
            injector.AddPersistant(7, "site", "north gate");
            ObservingStage observer = new ObservingStage();
            Pipeline pipeline = new Pipeline();
            // The injector is registered before the observer, and the test relies on the observer
            // seeing frames after injection.
            pipeline.RegisterOperation(injector);
            pipeline.RegisterOperation(observer);
            pipeline.AddSource(devices.GetCaptureEngine());

            pipeline.Start();
            Assert.True(devices.Start());
            // The observer can see other frames too; only a frame marked as a virtual channel
            // counts.
            ImageData frame = _WaitFor(() => observer.Seen.FirstOrDefault(f => f.IsVirtualChannel()));
            devices.Stop();
            pipeline.Stop();

            Assert.Equal(7, frame.ImageKey);
            Assert.Equal("north gate", frame.Properties.Get("site", string.Empty));
            Dictionary<string, string> command = frame.Properties.Get("virtual", new Dictionary<string, string>());
            Assert.Equal("5", command["id"]);
            Assert.Equal("4", command["split"]);
            Assert.Equal("on", command["aspect"]);
        }

        [Fact]
        public void APipelineStoppedAndStartedAgainPumpsFramesAgain()
        {
            CaptureDevice device = new CaptureDevice { ID = 8 };
            device.MediaStreams.Add(new DeviceMediaStream { Scheme = DeviceScheme.VIRTUAL, MediaStream = new Uri("virtual://5?split=4") });
            DeviceHandler devices = new DeviceHandler();
            devices.Add(device);
            ObservingStage observer = new ObservingStage();
            Pipeline pipeline = new Pipeline();
            pipeline.RegisterOperation(observer);
            pipeline.AddSource(devices.GetCaptureEngine());

            pipeline.Start();
            // The extra Stop and Start check that a stopped pipeline can be started again and
            // still pump frames from its source.
            pipeline.Stop();
            pipeline.Start();
            Assert.True(devices.Start());
            ImageData frame = _WaitFor(() => observer.Seen.FirstOrDefault(f => f.IsVirtualChannel()));
            devices.Stop();
            pipeline.Stop();

            Assert.Equal(8, frame.ImageKey);
        }

        [Fact]
        public void APropertySetAgainAfterItExpiredIsInjectedAgain()
        {
            PropertyInjectorFilter injector = new PropertyInjectorFilter();
            ObservingStage observer = new ObservingStage();
            injector.RegisterNext(observer);

            // The first value expires one millisecond before it is set, so it is already out of
            // date for the first frame.
            injector.AddPersistant(3, "weather", "rain", DateTime.Now.AddMilliseconds(-1));
            injector.Process(new ImageData { ImageKey = 3 });
            // Waiting here makes the first frame pass through the injector before the property is
            // set again.
            _WaitFor(() => observer.Seen.FirstOrDefault());
            injector.AddPersistant(3, "weather", "sun");
            injector.Process(new ImageData { ImageKey = 3 });
            // Skip(1) takes the second frame, processed after "sun" was set; it must carry the new
            // value even though an expired entry for the same key came first.
            ImageData frame = _WaitFor(() => observer.Seen.Skip(1).FirstOrDefault());

            Assert.Equal("sun", frame.Properties.Get("weather", string.Empty));
        }

        [Fact]
        public void TheGridTilesTheLatestImageOfEachCamera()
        {
            ImageGridMaker.ImageGridSource sources = new ImageGridMaker.ImageGridSource();
            sources.AddImage(1, _Scene(false, Color.Red), string.Empty);
            sources.AddImage(2, _Scene(false, Color.Blue), string.Empty);
            // A 320x240 grid of 4 cells gives four 160x120 tiles in two rows, the same size as
            // each scene.
            ImageGridMaker grid = new ImageGridMaker(sources) { Resolution = "320x240", BackgroundColour = Color.Black };

            // Cameras 1 and 2 fill the first two tiles from left to right; the third argument is
            // an empty list.
            var result = grid.BuildGrid(4, new List<int> { 1, 2 }, new List<int>());

            Assert.Single(result.Data);
            using (Bitmap image = new Bitmap(new MemoryStream(result.Data[0])))
            {
                Assert.Equal(new Size(320, 240), image.Size);
                // Each pixel is the centre of a tile: (80,60) is top-left for camera 1, (240,60)
                // top-right for camera 2, and (80,180) bottom-left with no camera, so it shows
                // background. The checks use thresholds rather than exact colours because the
                // scenes pass through JPEG.
                Color top_left = image.GetPixel(80, 60), top_right = image.GetPixel(240, 60), bottom = image.GetPixel(80, 180);
                Assert.True(top_left.R > 200 && top_left.B < 60, top_left.ToString());
                Assert.True(top_right.B > 200 && top_right.R < 60, top_right.ToString());
                Assert.True(bottom.R < 40 && bottom.G < 40 && bottom.B < 40, bottom.ToString());
            }
        }
    }
}
