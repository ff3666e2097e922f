/*
 * Decodes one key's queued frames into frozen BitmapImages and holds the latest one of each kind
 * until the display filter's UI timer collects it. ProcessImage is driven by the base class from
 * InputQueue. It decodes frames marked "display" at a width capped by the configured size, the
 * native resolution and the surface size, stores the bitmap under _sync and clears a read pin.
 * GetImageToDisplay hands each bitmap out once and sets the pin again. Hooked and pre-masked
 * copies are made only while their hook counts are above zero. After each frame, stale captured
 * frames are discarded from the queue.
 */
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class DisplayImageFilter2Compartment : ImageProcessingCompartmentBase
    {
        #region PROPERTIES
        private Size _DisplaySize;
        public Size DisplaySize
        {
            get
            {
                return _DisplaySize;
            }
            set
            {
                this._DisplaySize = value;
            }
        }
        public bool UseDefaultDisplayResolution
        {
            get;
            set;
        }

        #region Image_Access_PIN
        /// <summary>
        /// A pin that is true means the slot holds no unread image. ProcessImage sets it false, and
        /// GetImageToDisplay sets it true.
        /// </summary>
        bool _ImageReadPin = true;
        bool _HighlightedImageReadPin = true;
        bool _HookedImageReadPin = true;
        bool _HookedPreMaskedImageReadPin = true;
        #endregion

        private Image _DisplaySurface;
        public Image DisplaySurface
        {
            get
            {
                return _DisplaySurface;
            }
            set
            {
                this._DisplaySurface = value;
            }
        }

        Object _sync = new Object();

        #endregion

        #region PRIVATE_MEMBERS

        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();

        /// <summary>
        /// The latest bitmap per slot; only the newest survives if the UI does not collect it in
        /// time.
        /// </summary>
        BitmapImage _ImageToDisplay = null;
        byte[] _ImagetoDisplayData = new byte[0];
        BitmapImage _HighlightedImageToDisplay = null;
        BitmapImage _HookedImageToDisplay = null;
        BitmapImage _HookedPreMaskedImageToDisplay = null;
        /// <summary>
        /// Set by the most recent HookDisplaySurface call. When true, hooked images are decoded
        /// separately at full size.
        /// </summary>
        bool _surface_hooked_at_display_resolution = false;
        /// <summary>
        /// Used only as counters of active hooks; the pushed values are never read.
        /// </summary>
        private ConcurrentStack<bool> _display_hooks =
            new ConcurrentStack<bool>();
        private ConcurrentStack<bool> _premasked_image_hooks =
            new ConcurrentStack<bool>();
        #endregion

        #region LIFE_CYCLE
        public DisplayImageFilter2Compartment()
        {
        }

        public bool IsDisplayHidden
        {
            get;
            set;
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Always returns true. The array is the stored reference itself and stays empty until the
        /// first displayed frame.
        /// </summary>
        public bool GetImageLiveImage(out byte[] data)
        {
            bool r = false;
            data = new byte[0];
            lock (_sync)
            {
                data = this._ImagetoDisplayData;
                r = true;
            }
            return r;
        }
        /// <summary>
        /// Type 0 is the main image, 1 highlighted motion, 2 hooked and 3 pre-masked; any other
        /// value returns false. A true result comes once per stored image, because reading sets the
        /// pin.
        /// </summary>
        public bool GetImageToDisplay(out BitmapImage bitmap, byte type = 0)
        {
            bool r = false;
            bitmap = null;
            lock (_sync)
            {
                if (type == 0)
                {
                    if (!this._ImageReadPin)
                    {
                        bitmap = this._ImageToDisplay;
                        this._ImageReadPin = true;
                        r = true;
                    }
                }
                else if (type == 1)
                {
                    if (!this._HighlightedImageReadPin)
                    {
                        bitmap = this._HighlightedImageToDisplay;
                        this._HighlightedImageReadPin = true;
                        r = true;
                    }
                }
                else if (type == 2)
                {
                    if (!this._HookedImageReadPin)
                    {
                        bitmap = this._HookedImageToDisplay;
                        this._HookedImageReadPin = true;
                        r = true;
                    }
                }
                else if (type == 3)
                {
                    if (!this._HookedPreMaskedImageReadPin)
                    {
                        bitmap = this._HookedPreMaskedImageToDisplay;
                        this._HookedPreMaskedImageReadPin = true;
                        r = true;
                    }
                }
            }
            return r;
        }
        #endregion


        /// <summary>
        /// Frames that lack a true "display" property, or that arrive while the display is hidden,
        /// are not decoded. The queue is still trimmed for them.
        /// </summary>
        protected override void ProcessImage(ImageData image_data)
        {
            // Records how many frames were waiting when this one was processed.
            image_data.Properties.Set("buffercount_DisplayImageCanvasCompartmentINPUT", this.InputQueue.Count);

            if (image_data.Properties.Get<bool>("display", false))
            {
                if (this.IsDisplayHidden == false)
                {
                    if (image_data.IsHighlightedMotionImage() == false)
                    {
                        System.Windows.Size display_resolution = this._GetDisplayResolution(image_data);
                        System.Windows.Size surface_size = image_data.Properties.Get<System.Windows.Size>("display_surfacesize",
                            display_resolution);
                        // Only widths are compared. Example: native 1920x1080 with a Viewbox of
                        // 800x450 gives a decode size of 800x450.
                        if (display_resolution.Width > surface_size.Width)
                        {
                            display_resolution = surface_size;
                        }

                        image_data.Properties.Set("displayed", true);
                        image_data.Properties.Set("resolution_display", display_resolution);

                        BitmapImage bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // A width of 0, or one of 32767 or more, decodes at native size. Setting
                        // only DecodePixelWidth keeps the aspect ratio.
                        if (display_resolution.Width < 32767 && display_resolution.Width != 0)
                        {
                            bitmap.DecodePixelWidth = (int)(display_resolution.Width);
                        }
                        var bs = image_data.Data.ToArray();
                        bitmap.StreamSource = new MemoryStream(bs);
                        bitmap.EndInit();
                        // Freezing lets the UI thread use a bitmap that was built on this worker
                        // thread.
                        bitmap.Freeze();
                        lock (_sync)
                        {
                            // The raw bytes are kept alongside the bitmap for _GetLiveImage in the
                            // filter.
                            this._ImagetoDisplayData = bs;
                            this._ImageToDisplay = bitmap;
                            this._ImageReadPin = false;

                            if (this._display_hooks.Count > 0)
                            {
                                // When true, the hooked image is decoded again at full size;
                                // otherwise it shares the downscaled display bitmap.
                                if(this._surface_hooked_at_display_resolution)
                                    this._HookedImageToDisplay = this._CreateBitmapToHook(image_data.Data.ToArray());
                                else
                                    this._HookedImageToDisplay = bitmap;
                                this._HookedImageReadPin = false;
                            }
                            if (this._premasked_image_hooks.Count > 0)
                            {
                                // Uses the PRE_MASKED_IMAGE bytes when that property is present;
                                // otherwise the display bitmap is reused.
                                if(image_data.Properties.Exists(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE))
                                    this._HookedPreMaskedImageToDisplay = this._CreateBitmapToHook(image_data.Properties.Get<System.IO.MemoryStream>(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE, new MemoryStream()).ToArray());
                                else
                                {
                                    this._HookedPreMaskedImageToDisplay = bitmap;
                                }
                                    this._HookedPreMaskedImageReadPin = false;
                            }
                        }
                    }
                    else
                    {
                        // Highlighted motion frames are decoded at full size, with no display-size
                        // cap.
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = new MemoryStream(image_data.Data.ToArray());
                        image.EndInit();
                        image.Freeze();
                        lock (_sync)
                        {
                            this._HighlightedImageToDisplay = image;
                            this._HighlightedImageReadPin = false;
                        }

                    }
                }
            }

            // Dequeues until one frame is left, keeping only the non-captured frames it removed.
            // Those are re-enqueued behind the remaining frame, so a slow display skips older
            // captures but not other frame kinds.
            List<ImageData> igd = new List<ImageData>();
            while (this.InputQueue.Count > 1)
            {
                ImageData data;
                if (this.InputQueue.TryDequeue(out data))
                {
                    if(!data.IsCapturedImage())
                        igd.Add(data);
                }
            }
            foreach (var item in igd)
            {
                this.InputQueue.Enqueue(item);
            }
        }

        /// <summary>
        /// Decodes the bytes at native size and freezes the result for cross-thread use.
        /// </summary>
        private BitmapImage _CreateBitmapToHook(byte[] data)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }


        /// <summary>
        /// Each call adds one hook and overwrites the resolution flag for all active hooks.
        /// </summary>
        public void HookDisplaySurface(bool use_display_resolution)
        {
            this._surface_hooked_at_display_resolution = use_display_resolution;
            this._display_hooks.Push(true);
        }
        public bool IsSurfaceHooked()
        {
            return this._display_hooks.Count > 0;
        }
        public void UnHookDisplaySurface()
        {
            bool result = false;
            this._display_hooks.TryPop(out result);
        }
        public void HookPreMaskedSurface()
        {
            this._premasked_image_hooks.Push(true);
        }
        public bool IsPreMaskedSurfaceHooked()
        {
            return this._premasked_image_hooks.Count > 0;
        }
        public void UnHookPreMaskedSurface()
        {
            bool result = false;
            this._premasked_image_hooks.TryPop(out result);
        }

        /// <summary>
        /// Example: DisplaySize 640x480 with "resolution_decoded" of "1280x720" keeps 640x480. A
        /// zero DisplaySize, or a width above native such as 32768, yields the native size. Without
        /// that property, the default is "640x480" when UseDefaultDisplayResolution is set and
        /// "0x0" otherwise.
        /// </summary>
        private Size _GetDisplayResolution(ImageData image_data)
        {
            Size r = new Size(0, 0);

            lock (_sync)
            {
                if (this._DisplaySize.Width > 0)
                {
                    r = this._DisplaySize;
                }
                Size native_resolution = General.ParseResolution(image_data.Properties.Get<string>(("resolution_decoded"),
                                        (UseDefaultDisplayResolution ? DEFAULT_DISPLAY_RESLOUTION : "0x0")), "0x0");
                if (r.Width == 0 || r.Height == 0)
                {
                    r = native_resolution;
                }
                else
                {
                    if (r.Width > native_resolution.Width)
                        r = native_resolution;
                }
            }
            return r;
        }
    }
}
