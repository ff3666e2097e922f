/*
 * Shows decoded camera frames on WPF Image controls, one slot per image key. Execute, called by
 * the pipeline base, creates the key's compartment if needed and stamps the frame with the hidden
 * state, the last fps and the surface size. It then enqueues the frame, or reports it dropped once
 * the queue count exceeds BufferLimit. A 1 ms thread timer marshals onto the dispatcher of the
 * first registered surface and copies each compartment's newly decoded bitmaps onto the main,
 * hooked, pre-masked and highlighted surfaces. All per-key dictionaries are guarded by _sync, and
 * hook calls index _display_compartments directly, so the key's compartment must already exist.
 */
using ValriRen.NVR.Utilities;
using ValriRen.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Pipeline filter that hands frames to per-key DisplayImageFilter2Compartment workers and
    /// assigns their bitmaps to UI surfaces from a timer.
    /// </summary>
    public class DisplayImageFilter2 : ImageOperationBase
    {
        #region LIFE CYCLE
        /// <summary>
        /// The timer is created without a due time, and Change(1, 1) then starts it: the first
        /// callback comes after 1 ms and later ones every 1 ms on thread-pool threads.
        /// </summary>
        public DisplayImageFilter2()
        {
            this.FilterName = "DisplayImageFilter";
            // SampleImages is handed _GetLiveImage, which reads the latest encoded bytes that a
            // compartment stored.
            this.SampleImages = new SampleImageRenderer(_GetLiveImage);

            this.UseDefaultDisplayResolution = true;
            this._RestrictToRenderedSize = true;

            _t = new System.Threading.Timer(this._t_cb);
            this._t.Change(1, 1);
        }

        /// <summary>
        /// Returns an empty array when the key has no compartment yet. Otherwise it returns the
        /// byte array the compartment last displayed, which is the same array reference the
        /// compartment holds.
        /// </summary>
        private byte[] _GetLiveImage(int id)
        {
            byte[] data = new byte[0];
            if (this._display_compartments.ContainsKey(id))
            {
                DisplayImageFilter2Compartment search_compartment = this._display_compartments[id];
                search_compartment.GetImageLiveImage(out data);
            }
            return data;
        }

        #endregion

        public bool UseDefaultDisplayResolution
        {
            get;
            set;
        } 

        public SampleImageRenderer SampleImages
        {
            get;
            set;
        }

        /// <summary>
        /// Parsed by _ParseResolution into 640x480. It is used by GetDisplaySize for keys that have
        /// no compartment.
        /// </summary>
        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";

        private Dictionary<int, WriteableBitmap> _writable_bm =
            new Dictionary<int, WriteableBitmap>();

        private Dictionary<int, WriteableBitmap> _highlightedimage_writable_bm =
            new Dictionary<int, WriteableBitmap>();

        private Dictionary<int, System.Windows.Controls.Image> _DisplaySurfaces =
            new Dictionary<int, System.Windows.Controls.Image>();

        private Dictionary<int, System.Windows.Controls.Image> _HighLightedMotionImageDisplaySurface =
            new Dictionary<int, System.Windows.Controls.Image>();

        private Dictionary<int, System.Windows.Controls.Image> _HookedImageDisplaySurface =
            new Dictionary<int, System.Windows.Controls.Image>();

        private Dictionary<int, System.Windows.Controls.Image> _HookedPreMaskedImageDisplaySurface =
            new Dictionary<int, System.Windows.Controls.Image>();

        /// <summary>
        /// Explicit hide flags per key; an absent key means the display was not explicitly hidden.
        /// </summary>
        private Dictionary<int, bool> _hidden_display =
            new Dictionary<int, bool>();

        private ValriRen.NVR.Utilities.FrequencyCalculator _fps_calc = new ValriRen.NVR.Utilities.FrequencyCalculator();

        private Object _sync = new Object();
        public System.Windows.Controls.Image GetDisplaySurface(int id)
        {
            System.Windows.Controls.Image image = null;
            if (this._DisplaySurfaces.ContainsKey(id))
                image = this._DisplaySurfaces[id];
            return image;
        }
        /// <summary>
        /// The flag is stored even when no surface is registered for the key. Hiding a registered
        /// surface swaps its source for a 320x240 DarkSlateBlue placeholder. Unhiding leaves that
        /// placeholder until the timer assigns the next decoded frame.
        /// </summary>
        public void HideDisplay(int id, bool hide)
        {
            lock (_sync)
            {
                this._hidden_display[id] = hide;
                if (this._DisplaySurfaces.ContainsKey(id))
                    if (this._hidden_display[id] == true)
                    {
                        GraphicsHelper helper = new GraphicsHelper();
                        this._DisplaySurfaces[id].Source = (ImageSource)helper.CreateImageSource(new Size(320, 240), Brushes.DarkSlateBlue);
                        this._writable_bm[id] = null;
                        this._highlightedimage_writable_bm[id] = null;
                    }
            }
        }
        /// <summary>
        /// The explicit flag wins. Otherwise the key counts as hidden when no surface is registered
        /// or the surface's IsVisible is false. Example: key 3 with no surface gives true, so
        /// Execute marks its compartment hidden and the compartment skips decoding.
        /// </summary>
        public bool IsDisplayHidden(int id)
        {
            bool hidden = false;
            lock (this._sync)
            {
                if (this._hidden_display.ContainsKey(id))
                    hidden = this._hidden_display[id];
                if (hidden == false)
                {
                    if (this._DisplaySurfaces.ContainsKey(id))
                    {
                        hidden = !this._DisplaySurfaces[id].IsVisible;
                    }else
                    hidden = true;
                }
            }
            return hidden;
        }
        /// <summary>
        /// 32768 exceeds any realistic native width, so _GetDisplayResolution in the compartment
        /// falls back to the native decoded size. ProcessImage's check of less than 32767 then
        /// leaves DecodePixelWidth unset.
        /// </summary>
        public void SetDisplaySizeToNative(int id)
        {
            this.UpdateDisplaySize(id, new Size(32768, 32768));
        }
        /// <summary>
        /// Creates the compartment first, so a size can be set before any frame for the key
        /// arrives.
        /// </summary>
        public void UpdateDisplaySize(int id, System.Windows.Size size)
        {
            lock (_sync)
            {
                this._InitializeCompartment(id);
                this._display_compartments[id].DisplaySize = size;
            }
        }
        /// <summary>
        /// Gives 640x480 when the key has no compartment. Otherwise it gives the stored size, which
        /// stays 0x0 until UpdateDisplaySize is called.
        /// </summary>
        public System.Windows.Size GetDisplaySize(int id)
        {
            Size size = this._ParseResolution(DEFAULT_DISPLAY_RESLOUTION);
            lock (_sync)
            {
                if (this._display_compartments.ContainsKey(id))
                    size = this._display_compartments[id].DisplaySize;
            }
            return size;
        }
        /// <summary>
        /// Only the first surface per key is kept. Later calls with the same id are ignored until
        /// RemoveDisplaySurface runs.
        /// </summary>
        public void AddDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            this._InitializeCompartment(id);
            lock (_sync)
            {
                if (!_DisplaySurfaces.ContainsKey(id))
                {
                    this._DisplaySurfaces[id] = surface;
                    this._display_compartments[id].DisplaySurface = surface;
                }
            }
        }
        /// <summary>
        /// Drops the surface, bitmap cache and hide flag, but keeps the compartment and its hook
        /// counts. The compartment is created if it is absent, so clearing its DisplaySurface
        /// cannot hit a missing key.
        /// </summary>
        public void RemoveDisplaySurface(int id)
        {
            this._InitializeCompartment(id);
            lock (_sync)
            {
                this._DisplaySurfaces.Remove(id);
                this._writable_bm.Remove(id);
                this._hidden_display.Remove(id);
                this._display_compartments[id].DisplaySurface = null;
            }
        }
        /// <summary>
        /// Clears only the surfaces and writable bitmaps; compartments, hide flags and hooked or
        /// highlighted surfaces stay.
        /// </summary>
        public void RemoveDisplaySurfaces()
        {
            lock (_sync)
            {
                this._DisplaySurfaces.Clear();
                this._writable_bm.Clear();
            }
        }
        /// <summary>
        /// Replaces any existing highlighted-motion surface for the key.
        /// </summary>
        public void SetHighLightedMotionImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            lock (_sync)
            {
                this._HighLightedMotionImageDisplaySurface[id] = surface;
            }
        }
        public void RemoveHighLightedMotionImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                this._HighLightedMotionImageDisplaySurface.Remove(id);
            }
        }
        /// <summary>
        /// Passes true, so the compartment decodes the hooked image separately at full size instead
        /// of sharing the display bitmap.
        /// </summary>
        public void HookImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            lock (_sync)
            {
                this._HookedImageDisplaySurface[id] = surface;
                this._display_compartments[id].HookDisplaySurface(true);
            }
        }
        /// <summary>
        /// Hooks are counted, so each Hook call needs a matching removal before the compartment
        /// stops producing hooked images.
        /// </summary>
        public void RemoveHookedImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                this._HookedImageDisplaySurface.Remove(id);
                this._display_compartments[id].UnHookDisplaySurface();
            }
        }
        /// <summary>
        /// Each call adds one to the compartment's pre-masked hook count.
        /// </summary>
        public void HookPreMaskedImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            lock (_sync)
            {
                this._HookedPreMaskedImageDisplaySurface[id] = surface;
                this._display_compartments[id].HookPreMaskedSurface();
            }
        }
        public void RemovePreMaskHookedImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                this._HookedPreMaskedImageDisplaySurface.Remove(id);
                this._display_compartments[id].UnHookPreMaskedSurface();
            }
        }

        /// <summary>
        /// When true, Execute attaches the parent Viewbox's size so the compartment can cap the
        /// decode width.
        /// </summary>
        private bool _RestrictToRenderedSize = true;
        public bool RestrictToRenderedSize
        {
            get
            {
                return _RestrictToRenderedSize;
            }
            set
            {
                this._RestrictToRenderedSize = value;
            }
        }

        private Dictionary<int, DisplayImageFilter2Compartment> _display_compartments =
                    new Dictionary<int, DisplayImageFilter2Compartment>();
        /// <summary>
        /// Creates a compartment lazily; repeated calls for the same key keep the existing one.
        /// </summary>
        private void _InitializeCompartment(int image_key)
        {
            lock (this._sync)
            {
                if (!this._display_compartments.Keys.Contains(image_key))
                {
                    this._display_compartments[image_key] = new DisplayImageFilter2Compartment();
                }
            }
        }

        /// <summary>
        /// The steps run in this order: the queue count is read, the compartment is ensured, the
        /// hidden state is copied, and then the frame is enqueued or dropped. Highlighted motion
        /// frames are enqueued but never update samples or continue downstream. Only captured
        /// images update SampleImages. Other frames continue only when ProcessImage() is true.
        /// </summary>
        protected override void Execute(ImageData image_data)
        {
            int queued_images_count = this._GetQueueCount();
            this._InitializeCompartment(image_data.ImageKey);

            // Copied before enqueueing, so the compartment skips decoding for hidden displays.
            this._display_compartments[image_data.ImageKey].IsDisplayHidden = this.IsDisplayHidden(image_data.ImageKey);
            // The fps value is written by the timer callback from earlier displayed frames, so it
            // lags by at least one tick.
            if (this._fps.ContainsKey(image_data.ImageKey))
                image_data.Properties.Set("fps_display", this._fps[image_data.ImageKey]);

            // At or under BufferLimit the frame is queued; above it the base records a dropped
            // frame.
            if (queued_images_count <= base.BufferLimit)
            {
                if (this._RestrictToRenderedSize)
                {
                    // Fetch current available size of the display surface and send it along for processing.
                    lock (this._sync)
                    {
                        if (this._DisplaySurfaces.ContainsKey(image_data.ImageKey))
                            image_data.Properties.Set("display_surfacesize", _GetSurfaceSize(this._DisplaySurfaces[image_data.ImageKey]));
                    }
                }

                this._display_compartments[image_data.ImageKey].InputQueue.Enqueue(image_data);
            }
            else if (queued_images_count > base.BufferLimit)
            {
                base.AddFrameDropped(image_data);
            }

            if (image_data.IsHighlightedMotionImage() == false)
            {              
                if (image_data.IsCapturedImage())
                    this.SampleImages.UpdateSample(image_data.ImageKey, image_data.Data);

                if (image_data.ProcessImage() == false) { }
                else
                base.Execute(image_data);
            }
        }

        /// <summary>
        /// Example: "640X480" is lowercased and split on "x" into ["640","480"], giving 640x480.
        /// Null, blank, "640" or "ax480" all yield 0x0.
        /// </summary>
        private System.Windows.Size _ParseResolution(string text)
        {
            System.Windows.Size r = new System.Windows.Size();
            if (!String.IsNullOrWhiteSpace(text))
            {
                string[] data = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
                if (data.Length == 2)
                {
                    int w = 0, h = 0;
                    if (Int32.TryParse(data[0], out w) && Int32.TryParse(data[1], out h))
                    {
                        r.Width = w;
                        r.Height = h;
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Uses the parent Viewbox's actual size. Any other parent gives 10000x10000, which in
        /// practice never caps the decode width; for example, 640 is not greater than 10000.
        /// </summary>
        private System.Windows.Size _GetSurfaceSize(System.Windows.Controls.Image display_surface)
        {
            System.Windows.Size r = new System.Windows.Size(10000, 10000);
            if (display_surface.Parent is System.Windows.Controls.Viewbox)
            {
                r = new System.Windows.Size(((System.Windows.Controls.Viewbox)display_surface.Parent).ActualWidth,
                    ((System.Windows.Controls.Viewbox)display_surface.Parent).ActualHeight);
            }
            return r;
        }

        /// <summary>
        /// 0 means idle and 1 means a callback is running. CompareExchange lets only one of the 1
        /// ms timer callbacks proceed at a time.
        /// </summary>
        private int _is_busy = 0;
        System.Threading.Timer _t;
        /// <summary>
        /// Written on the UI thread in _t_cb and read by Execute on the pipeline thread.
        /// </summary>
        private Dictionary<int, float> _fps = new Dictionary<int, float>();

        /// <summary>
        /// One dispatcher, that of the first non-null surface, serves every key. Invoke blocks this
        /// pool thread until the UI work finishes, at Background priority. Any exception ends the
        /// tick silently, and the busy flag is then cleared so the next tick can run.
        /// </summary>
        private void _t_cb(object state)
        {
            if (System.Threading.Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
            {
                if (this._DisplaySurfaces.Count > 0)
                {
                    try
                    {
                        System.Windows.Controls.Image first_surface;
                        lock (this._sync)
                            first_surface = this._DisplaySurfaces.First(d => d.Value != null).Value;
                        first_surface.Dispatcher.Invoke(() =>
                        {
                            lock (this._sync)
                            {
                            foreach (int key in this._display_compartments.Keys)
                            {
                                if (this._DisplaySurfaces.ContainsKey(key))
                                {
                                    BitmapImage bs = null;
                                    // A type 0 request succeeds only once per newly stored frame.
                                    // Hooked and pre-masked surfaces are therefore refreshed only
                                    // on ticks that also bring a new main frame.
                                    if (this._display_compartments[key].GetImageToDisplay(out bs))
                                    {
                                        this._DisplaySurfaces[key].Source = bs;

                                        if (this._HookedImageDisplaySurface.ContainsKey(key))
                                        {
                                            if (this._display_compartments[key].GetImageToDisplay(out bs, 2))
                                            {
                                                this._HookedImageDisplaySurface[key].Source = bs;
                                            }
                                        }

                                        if (this._HookedPreMaskedImageDisplaySurface.ContainsKey(key))
                                        {
                                            if (this._display_compartments[key].GetImageToDisplay(out bs, 3))
                                            {
                                                this._HookedPreMaskedImageDisplaySurface[key].Source = bs;
                                            }
                                        }

                                        // Logged only when a new main frame was shown, so it
                                        // measures displayed frames, not received ones.
                                        this._fps[key] = this._fps_calc.LogActivity(key);
                                    }
                                }
                                // The highlighted-motion surface is checked even for keys without
                                // a main surface.
                                lock (this._sync)
                                {
                                    if (this._HighLightedMotionImageDisplaySurface.ContainsKey(key))
                                    {
                                        BitmapImage bs = null;
                                        if (this._display_compartments[key].GetImageToDisplay(out bs, 1))
                                        {
                                            this._HighLightedMotionImageDisplaySurface[key].Source = bs;
                                        }
                                    }
                                }
                            }
                            }
                        }, DispatcherPriority.Background);
                    }
                    catch (Exception)
                    {
                    }
                }
                this._is_busy = 0;
            }
        }

        /// <summary>
        /// Reallocates when the cache is null or its Width and Height differ from the source, then
        /// copies every pixel row. Example stride: 640 px at 24 bpp gives (15360 + 7) / 8 = 1920
        /// bytes.
        /// </summary>
        private void _AssignWritableBitmap(ref WriteableBitmap writable_bm, BitmapImage bs)
        {
            BitmapSource source = (BitmapSource)bs;
            bool bm_invalid = false;
            if (writable_bm == null)
                bm_invalid = true;
            else
            {
                if (writable_bm.Width != source.Width ||
                    writable_bm.Height != source.Height)
                    bm_invalid = true;
            }

            if (bm_invalid)
            {
                writable_bm = new WriteableBitmap(
                    source.PixelWidth, source.PixelHeight,
                    source.DpiX, source.DpiY,
                    source.Format,
                    null);
            }

            int stride = ((source.PixelWidth * source.Format.BitsPerPixel) + 7) / 8;
            byte[] pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);
            writable_bm.WritePixels(
                                            new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight),
                                            pixels,
                                            stride,
                                            0);

        }

        private int _next_key_index = 0;
        private delegate void _DrawImageDelegate(System.Windows.Controls.Image display_surface, ImageData image_data, System.Windows.Size display_resolution, bool is_highlightedmotion_image);

    }
}
