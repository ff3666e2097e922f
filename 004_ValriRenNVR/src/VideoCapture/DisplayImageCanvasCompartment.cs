/*
 * Turns incoming frames into a bitmap scaled to a canvas pane and hands the newest one to a
 * reader. ProcessImage decodes and resizes a frame, discards the frames still waiting, and stores
 * the result with ImageReadPin cleared. GetImageToOverlay returns that bitmap and sets the pin
 * again, so each stored image is read at most once.
 */
using System;
using System.Linq;
using System.Drawing;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    public class DisplayImageCanvasCompartment : ImageProcessingCompartmentBase
    {
        /// <summary>
        /// True means there is nothing new to read; it starts true so no image is returned before
        /// the first frame is processed.
        /// </summary>
        public bool ImageReadPin { get; set; }

        public DisplayImageCanvasCompartment()
        {
            ImageReadPin = true;
        }

        Bitmap _ImageToOverlay = null;
        object _sync = new object();

        /// <summary>
        /// Returns false with a null bitmap when nothing new was stored. The caller gets the stored
        /// Bitmap object itself; this class does not dispose it.
        /// </summary>
        public bool GetImageToOverlay(out Bitmap bitmap)
        {
            bool status = false;
            bitmap = null;
            if (ImageReadPin == false)
            {
                lock (_sync)
                {
                    bitmap = _ImageToOverlay;
                    ImageReadPin = true;
                    status = true;
                }
            }
            return status;

        }

        DisplayImageCanvasFilter.CanvasPaneInformation _pane_info = null;
        public DisplayImageCanvasFilter.CanvasPaneInformation PaneInformation
        {
            get
            {
                DisplayImageCanvasFilter.CanvasPaneInformation info;
                lock (_sync)
                {
                    info = _pane_info;
                }
                return info;
            }
            set
            {
                lock (_sync)
                {
                    _pane_info = value;
                }
            }
        }

        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_DisplayImageCanvasCompartmentINPUT", InputQueue.Count);

            System.Drawing.Bitmap original = new System.Drawing.Bitmap(image_data.Data);
            DisplayImageCanvasFilter.CanvasPaneInformation info = this.PaneInformation;
            // PaneInformation and its ImageSize must be set before frames arrive, since both are
            // dereferenced here.
            System.Drawing.Bitmap bitmap = General.ResizeImage(original, info.ImageSize.Value);
            // The original is disposed only when the resize produced a new bitmap, because the
            // same object may have come back.
            if (!ReferenceEquals(bitmap, original))
                original.Dispose();

            ImageData ii;
            // Frames still waiting are dropped, so the compartment works on the newest input
            // instead of falling behind.
            while (InputQueue.Count > 0)
                InputQueue.TryDequeue(out ii);

            lock (_sync)
            {
                _ImageToOverlay = bitmap;
                ImageReadPin = false;
            }
        }
    }
}
