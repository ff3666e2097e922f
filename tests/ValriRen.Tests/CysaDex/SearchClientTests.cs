/*
 * Connects to the NVRServerFixture's service and drives an NVRSearchClient over it: the start
 * image of the fixture's clip camera at its clip time, then one single step forward. Frames reach
 * the test through the GotFrame event and a BlockingCollection, and _NextFrame skips loading
 * placeholders and decodes each real frame. The test expects the start frame at or after the clip
 * time, the next frame strictly later, and both tagged with the search's connection ID.
 * IClassFixture gives every test of the class the same fixture instance.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.RemoteAccess;
using ValriRen.Tests.NVRServer;
using ValriRen.WCF.Utilities;
using Xunit;

namespace ValriRen.Tests.CysaDexClient
{
    /// <summary>
    /// The search tab of CysaDex: its NVRSearchClient against the NVR server stand-in's recorded clip, on a client
    /// already connected as the login leaves it.
    /// </summary>
    [Collection("Shared state")]
    public class SearchClientTests : IClassFixture<NVRServerFixture>
    {
        private NVRServerFixture _server;

        public SearchClientTests(NVRServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void TheStartImageIsARecordedJpegAtTheTimeAndASingleStepForwardALaterOne()
        {
            WCFClientHelper<IDataRequest> client = _server.Client();
            Assert.True(client.Connect(), client.ErrorMessage);
            NVRSearchClient search = new NVRSearchClient { Client = client };
            BlockingCollection<SearchImage> frames = new BlockingCollection<SearchImage>();
            // Frames are queued so the test thread can take them in arrival order and wait for
            // each with a timeout.
            search.GotFrame += (sender, e) => frames.Add(e.ImageData);
            search.BeforeGotFrame += (sender, e) => { };

            search.GetStartImage(NVRServerFixture.CLIP_CAMERA, NVRServerFixture.CLIP_TIME);
            SearchImage start = _NextFrame(frames);
            Assert.True(start.Time >= NVRServerFixture.CLIP_TIME, start.Time.ToString("O"));
            // The frame's ConnectionID has to match the search client's own, tying the image to
            // this search.
            Assert.Equal(search.GetConnectionID(), start.ConnectionID);

            search.Play(FramePlayer.PlayDirection.SingleForward);
            SearchImage next = _NextFrame(frames);
            Assert.True(next.Time > start.Time, next.Time.ToString("O") + " after " + start.Time.ToString("O"));
            Assert.Equal(start.ConnectionID, next.ConnectionID);
        }

        /// <summary>
        /// The next frame that is not the loading placeholder: a JPEG of the recorded size (the placeholders are 320x240).
        /// </summary>
        private static SearchImage _NextFrame(BlockingCollection<SearchImage> frames)
        {
            SearchImage frame;
            do
                Assert.True(frames.TryTake(out frame, 60000), "a frame arrives");
            while (frame.State == ImageState.IS_LOADING);
            // Once the placeholders are skipped, the frame must be VALID and not any other state.
            Assert.Equal(ImageState.VALID, frame.State);
            // Decoding Data proves the bytes are a real image before its format and size are
            // checked.
            using (Image image = Image.FromStream(new MemoryStream(frame.Data)))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(64, 48), image.Size);
            }
            return frame;
        }
    }
}
