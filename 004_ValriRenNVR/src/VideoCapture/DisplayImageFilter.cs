/*
 * Draws camera frames onto WPF Image controls, one main surface per image key, as a step in the
 * image-operation chain. Execute decides for each frame whether to draw it, count it as dropped or
 * skip it, then passes normal frames on to base.Execute. Drawing is marshalled to the surface's
 * dispatcher, where _DrawImage decodes the bytes at a chosen width into a WriteableBitmap kept per
 * key and reused while the size stays the same. Display sizes, hide flags and surface tables all
 * share the image key, and _sync serializes the registration, sizing and hiding methods against
 * the surface lookups in the display path.
 */
using ValriRen.NVR.Logging;
using ValriRen.NVR.Utilities;
using ValriRen.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class DisplayImageFilter : ImageOperationBase 
    {
        /// <summary>
        /// When true, a frame without a "resolution_decoded" property is treated as 640x480 when
        /// its display size is chosen; when false it is treated as 0x0, which leaves the bitmap
        /// decoded at full width.
        /// </summary>
        public bool UseDefaultDisplayResolution { get; set; }
        /// <summary>
        /// Built in the constructor around _GetLiveImage, which returns an empty array for any id;
        /// Execute feeds it the bytes of every captured, non-highlighted frame.
        /// </summary>
        public SampleImageRenderer SampleImages { get; set; }

        /// <summary>
        /// Fallback size, parsed by _ParseResolution into 640x480 for ids that have no size set.
        /// </summary>
        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";
        /// <summary>
        /// Per-key bitmaps that frames are drawn into; an entry holds null until the key's first
        /// frame is decoded, and is replaced only when the decoded size changes or the display is
        /// hidden.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _writable_bm = new Dictionary<int, WriteableBitmap>();
        /// <summary>
        /// Kept apart from _writable_bm so the normal and highlighted-motion frames of one key
        /// never draw into the same bitmap.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _highlightedimage_writable_bm = new Dictionary<int, WriteableBitmap>();

        private Dictionary<int, System.Windows.Controls.Image> _DisplaySurfaces = new Dictionary<int, Image>();
        private Dictionary<int, System.Windows.Controls.Image> _HighLightedMotionImageDisplaySurface = new Dictionary<int, Image>();
        /// <summary>
        /// Extra surfaces that _DrawImage points at the key's current bitmap after every drawn
        /// frame.
        /// </summary>
        private Dictionary<int, System.Windows.Controls.Image> _HookedImageDisplaySurface = new Dictionary<int, Image>();
        /// <summary>
        /// Flags set by HideDisplay; a missing entry counts as not hidden.
        /// </summary>
        private Dictionary<int, bool> _hidden_display = new Dictionary<int, bool>();
        /// <summary>
        /// Requested display sizes per key; a size with zero width or height means "use the frame's
        /// decoded size".
        /// </summary>
        private Dictionary<int, Size> _DisplaySize = new Dictionary<int, Size>();
        /// <summary>
        /// Measures how often frames are actually drawn per key; Execute stores the result on the
        /// frame as "fps_display".
        /// </summary>
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();
       


        private object _sync = new object();
        
        /// <summary>
        /// When true, _DrawImage caps the decode width at the size of the surface's Viewbox parent.
        /// </summary>
        private bool _RestrictToRenderedSize = true;
        private List<int> _display_surfaces_id = new List<int>();


        private Dictionary<int, long> _last_activity = new Dictionary<int, long>();

        public DisplayImageFilter()
        {
            FilterName = "DisplayImageFilter";
            SampleImages = new SampleImageRenderer(_GetLiveImage);
            UseDefaultDisplayResolution = true;
        }

        private byte[] _GetLiveImage(int id)
        {
            byte[] image = new byte[0];
            return image;
        }

       

        public bool RestrictToRenderedSize
        {
            get
            {
                return _RestrictToRenderedSize;
            }
            set
            {
                _RestrictToRenderedSize = value;
            }
        }


        public System.Windows.Controls.Image GetDisplaySurface(int id)
        {
            Image surface = null;
            if (_DisplaySurfaces.ContainsKey(id))
                surface = _DisplaySurfaces[id];

            return surface;
        }

        /// <summary>
        /// Hiding paints a 320x240 dark slate blue placeholder and drops both bitmaps for the key,
        /// so the first frame drawn after un-hiding builds a fresh bitmap and sets the surface's
        /// Source again. Un-hiding itself only clears the flag.
        /// </summary>
        public void HideDisplay(int id, bool hide)
        {
            lock (_sync)
            {
                _hidden_display[id] = hide;
                if (_DisplaySurfaces.ContainsKey(id))
                {
                    if (_hidden_display[id])
                    {
                        GraphicsHelper gh = new GraphicsHelper();
                        _DisplaySurfaces[id].Source = (ImageSource)gh.CreateImageSource(new Size(320, 240), Brushes.DarkSlateBlue);

                        _writable_bm[id] = null;
                        _highlightedimage_writable_bm[id] = null;
                    }
                }
            }
        }

        /// <summary>
        /// A key counts as hidden when its flag is set, when it has no main surface, or when that
        /// surface's IsVisible is false; Execute uses this to skip drawing frames that would not be
        /// seen.
        /// </summary>
        public bool IsDisplayHidden(int id)
        {
            bool is_hidden = false;
            lock (_sync)
            {
                if (_hidden_display.ContainsKey(id))
                    is_hidden = _hidden_display[id];

                if (!is_hidden)
                {
                    if (_DisplaySurfaces.ContainsKey(id))
                    {
                        is_hidden = !_DisplaySurfaces[id].IsVisible;
                    }
                    else
                        is_hidden = true;
                }
            }

            return is_hidden;
        }

        /// <summary>
        /// 32768 is wider than any decoded width, so _GetDisplayResolution cuts it back to the
        /// decoded size; for example, a 1920x1080 stream is drawn at 1920 wide. With no
        /// "resolution_decoded", the UseDefaultDisplayResolution fallback applies instead.
        /// </summary>
        public void SetDisplaySizeToNative(int id)
        {
            UpdateDisplaySize(id, new Size (32768, 32768));
        }

        public void UpdateDisplaySize(int id, Size size)
        {
            lock (_sync)
            {
                _DisplaySize[id] = size;
            }
        }

        /// <summary>
        /// Returns the stored request, or 640x480 for an unknown id; this is the requested size,
        /// not the size _GetDisplayResolution ends up using.
        /// </summary>
        public Size GetDisplaySize (int id)
        {
            Size found = _ParseResolution(DEFAULT_DISPLAY_RESLOUTION);
            lock(_sync)
            {
                if (_DisplaySize.ContainsKey(id))
                    found = _DisplaySize[id];
            }

            return found;
        }

        /// <summary>
        /// A second call for an id that already has a surface does nothing; RemoveDisplaySurface
        /// has to run first to replace it.
        /// </summary>
        public void AddDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            lock (_sync)
            {
                if (!_DisplaySurfaces.ContainsKey(id))
                {
                    _DisplaySurfaces[id] = surface;

                    if (!_display_surfaces_id.Contains(id))
                        _display_surfaces_id.Add(id);
                }
            }
        }

        /// <summary>
        /// Also drops the key's bitmap and hide flag, so a surface added later starts unhidden and
        /// gets a new bitmap on its first frame. Display sizes and the hooked and highlighted
        /// surfaces stay as they are.
        /// </summary>
        public void RemoveDisplaySurface(int id)
        {
            lock (_sync)
            {
                _DisplaySurfaces.Remove(id);
                _writable_bm.Remove(id);
                _hidden_display.Remove(id);
            }
        }

        /// <summary>
        /// Clears every main surface and bitmap but keeps hide flags, display sizes and the
        /// highlighted and hooked tables.
        /// </summary>
        public void RemoveDisplaySurfaces()
        {
            lock (_sync)
            {
                _DisplaySurfaces.Clear();
                _writable_bm.Clear();
            }
        }

        /// <summary>
        /// Unlike AddDisplaySurface, this replaces any earlier highlighted surface for the id.
        /// </summary>
        public void SetHighLightedMotionImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            lock (_sync)
            {
                _HighLightedMotionImageDisplaySurface[id] = surface;
            }
        }

        /// <summary>
        /// Also drops the highlighted bitmap, so a highlighted surface set later gets a fresh one
        /// on its first frame.
        /// </summary>
        public void RemoveHighLightedMotionImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                _HighLightedMotionImageDisplaySurface.Remove(id);
                _highlightedimage_writable_bm.Remove(id);
            }
        }

        /// <summary>
        /// Makes sure the id has a highlighted bitmap entry and returns that bitmap, which is null
        /// until the first highlighted-motion frame for the id is drawn. The caller holds that one
        /// bitmap object, and a later change of frame size replaces it with another.
        /// </summary>
        public ImageSource HookHighLightedMotionImageDisplaySurface(int id)
        {
            ImageSource surface = null;
            if (!_highlightedimage_writable_bm.ContainsKey(id))
            {
                _highlightedimage_writable_bm[id] = null;
            }

            if (_highlightedimage_writable_bm.ContainsKey(id))
            {
                surface = _highlightedimage_writable_bm[id];
            }
            return surface;
        }

        
        /// <summary>
        /// The surface gets null until the first frame creates the bitmap; each drawn frame then
        /// sets it to the id's current bitmap, which a new frame size replaces.
        /// </summary>
        public void HookImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
            if (!_writable_bm.ContainsKey(id))
            {
                _writable_bm[id] = null;
            }

            if (_writable_bm.ContainsKey(id))
            {
                surface.Source = _writable_bm[id];
            }
            _HookedImageDisplaySurface[id] = surface;
        }

        /// <summary>
        /// The surface keeps whatever Source it last had; it only stops receiving new bitmaps.
        /// </summary>
        public void RemoveHookedImageDisplaySurface(int id)
        {
            _HookedImageDisplaySurface.Remove(id);
        }

        private bool _DisplayImage(ImageData image_data, float display_fps)
        {            
            bool display = true;
            float source_fps = image_data.Properties.Get<float>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, 0);
            if (source_fps > display_fps)
            {
               
                if (!_last_activity.ContainsKey(image_data.ImageKey))
                {
                    _last_activity[image_data.ImageKey] = DateTime.Now.Ticks;
                }
                else
                {
                    

                    //please refer to frequencycalculator .blockactivity for more details
                    long delay = (long)(1000 / display_fps);

                    long timespan_Ms = (DateTime.Now.Ticks - _last_activity[image_data.ImageKey]) / TimeSpan.TicksPerMillisecond;
                    display = timespan_Ms >= delay;

                    if (display)
                        _last_activity[image_data.ImageKey] = DateTime.Now.Ticks - ((timespan_Ms - delay) * TimeSpan.TicksPerMillisecond);
                }
            }
            return display;
        }

        protected override void Execute(ImageData image_data)
        {
            


            // The queue count is read once, so every branch below judges the same backlog. A frame
            // is drawn only while the count is within BufferLimit, the frame carries "display" =
            // true and its key is not hidden.
            int buffer_Count = _GetQueueCount();
            if (buffer_Count <= BufferLimit
               && image_data.Properties.Get<bool>("display", false)
               && !IsDisplayHidden(image_data.ImageKey))

            {
                // Logs a drawn frame for this key and records the resulting draw rate on the
                // frame.
                image_data.Properties.Set("fps_display", _fps_calc.LogActivity(image_data.ImageKey));
                _DisplayTheImage(image_data);
            }
            else if (!image_data.IsCapturedImage())
            {
                //not a captured image of an actual camera, display regardless
                _DisplayTheImage(image_data);
            }
            else if (buffer_Count > BufferLimit)
            {
               // Only a backlog counts as a drop; a captured frame refused because of its
               // "display" flag or a hidden key is skipped without being counted.
               AddFrameDropped(image_data);
            }


            // Highlighted-motion frames stop here: they are neither sampled nor passed to
            // base.Execute.
            if (!image_data.IsHighlightedMotionImage())
            {
                if (image_data.IsCapturedImage())
                    SampleImages.UpdateSample(image_data.ImageKey, image_data.Data);


                // An "execute" property of false keeps the frame from being passed to
                // base.Execute; a missing property lets it through.
                if (!image_data.ProcessImage())
                {

                }
                else
                {
                    base.Execute(image_data);
                }
            }
        }

        private void _DisplayTheImage(ImageData image_data)
        {
           

            if (!image_data.IsHighlightedMotionImage())
            {
                // Normal frames get their size from _GetDisplayResolution and are marked
                // "displayed" before drawing, even when the key has no surface.
                Size display_resolution = _GetDisplayResolution(image_data);
                image_data.Properties.Set("displayed", true);
                image_data.Properties.Set("resolution_display", display_resolution);

                Image surface = null;
                lock (_sync)
                {
                    if (_DisplaySurfaces.ContainsKey(image_data.ImageKey))
                        surface = _DisplaySurfaces[image_data.ImageKey];
                }
                if (surface != null)
                {
                    // Invoke blocks the calling thread until _DrawImage has run on the surface's
                    // dispatcher, because WPF objects may only be touched on the thread that owns
                    // them.
                    surface.Dispatcher.Invoke(new _DrawImageDelegate(_DrawImage), DispatcherPriority.Input, surface, image_data, display_resolution, false);
                }
            }
            else
            {               
                Image highlighted_surface = null;
                lock (_sync)
                {
                    if (_HighLightedMotionImageDisplaySurface.ContainsKey(image_data.ImageKey))
                        highlighted_surface = _HighLightedMotionImageDisplaySurface[image_data.ImageKey];
                }
                if (highlighted_surface != null)
                {
                    // Highlighted frames carry their own size text; a missing or unparsable value
                    // falls back to 320x240.
                    string resolution = image_data.Properties.Get<string>("resolution_highlightedimage", "320x240");
                    Size image_resolution; 
                    if (!General.TryParseResolution(resolution, out image_resolution))
                        image_resolution = new Size(320, 240);

                    highlighted_surface.Dispatcher.Invoke(new _DrawImageDelegate(_DrawImage), DispatcherPriority.Input, highlighted_surface, image_data, image_resolution, true);
                }
            }
        }

        /// <summary>
        /// Starts from the size requested for the key. A missing or zero-sided request takes the
        /// frame's decoded size, and a request wider than the decoded size is replaced by the whole
        /// decoded size. For example, a request of 800x600 with a 640x480 stream gives 640x480,
        /// while 320x240 with a 1280x720 stream stays 320x240. Only widths are compared.
        /// </summary>
        private Size _GetDisplayResolution(ImageData image_data)
        {
            Size  display_resolution= new Size(0, 0);
            lock (_sync)
            {
                if (_DisplaySize.ContainsKey(image_data.ImageKey))
                {
                    display_resolution = _DisplaySize[image_data.ImageKey];
                }

                Size overall_size = _ParseResolution(image_data.Properties.Get<string>("resolution_decoded", UseDefaultDisplayResolution ? DEFAULT_DISPLAY_RESLOUTION : "0x0"));
                if (display_resolution.Width == 0 || display_resolution.Height == 0)
                {
                    display_resolution = overall_size;
                }
                else
                {
                    if (display_resolution.Width > overall_size.Width)
                        display_resolution = overall_size;
                }
            }

            return display_resolution;
        }


        /// <summary>
        /// Lowercases the text and splits it on "x", so "1920X1080" gives 1920x1080; text that does
        /// not split into exactly two integers, such as "1920x" or "abc", gives 0x0.
        /// </summary>
        private Size _ParseResolution(string text)
        {
            Size size = new Size();
            if (!string.IsNullOrWhiteSpace(text))
            {
                string[] parts = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    int x = 0;
                    int y = 0;
                    if (int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y))
                    {
                        size = new Size(x, y);
                    }
                }
            }

            return size;
        }

        private delegate void _DrawImageDelegate(System.Windows.Controls.Image display_surface, ImageData image_data, Size display_resolution, bool is_highlightedmotion_image);
        private void _DrawImage(System.Windows.Controls.Image display_surface, ImageData image_data, Size display_resolution, bool is_highlightedmotion_image)
        {
            if (!is_highlightedmotion_image)
            {
                // The cap applies only when the surface's parent is a Viewbox; other parents
                // report 10000x10000, so any request up to 10000 wide passes unchanged. Example: a
                // 1280x720 request inside a 400x300 Viewbox becomes 400x300, and that size is
                // written back as "resolution_display".
                if (_RestrictToRenderedSize)
                {
                    var surface_size = _GetSurfaceSize(display_surface);
                    if (display_resolution.Width > surface_size.Width)
                    {
                        display_resolution = surface_size;
                        image_data.Properties.Set("resolution_display", new Size(display_resolution.Width, display_resolution.Height));
                    }
                }

                if (!_writable_bm.ContainsKey(image_data.ImageKey))
                    _writable_bm[image_data.ImageKey] = null;

                WriteableBitmap writabl_bitmap = _writable_bm[image_data.ImageKey];
                // ToArray copies the whole stream content whatever the stream's current position
                // is.
                byte[] bytes = image_data.Data.ToArray();
                _AssignWritableBitmap(ref writabl_bitmap, display_surface, bytes, display_resolution);
                _writable_bm[image_data.ImageKey] = writabl_bitmap;
                // Hooked surfaces are reassigned on every frame because _AssignWritableBitmap may
                // have created a new bitmap object.
                if (_HookedImageDisplaySurface.ContainsKey(image_data.ImageKey))
                    _HookedImageDisplaySurface[image_data.ImageKey].Source = writabl_bitmap;

                //we don't know the resolution ..we just retrieved it
                #region set the resolution_display
                if (display_resolution.Width == 0)
                {
                    // A zero width means no decode width was applied, so the size is read from the
                    // bitmap that was actually produced.
                    image_data.Properties.Set("resolution_display", new Size(writabl_bitmap.Width, writabl_bitmap.Height));
                }
                #endregion
            }
            else
            {

                //highlighted motion capture
                if (!_highlightedimage_writable_bm.ContainsKey(image_data.ImageKey))
                    _highlightedimage_writable_bm[image_data.ImageKey] = null;

                WriteableBitmap writabl_bitmap = _highlightedimage_writable_bm[image_data.ImageKey];
                _AssignWritableBitmap(ref writabl_bitmap, display_surface, image_data.Data.ToArray(), display_resolution);
                _highlightedimage_writable_bm[image_data.ImageKey] = writabl_bitmap;
            }
        }

        /// <summary>
        /// ActualWidth and ActualHeight are the Viewbox's laid-out size. Before layout they read
        /// 0x0, which turns the request into 0x0 and so decodes the frame at full size.
        /// </summary>
        private Size _GetSurfaceSize(System.Windows.Controls.Image display_surface)
        {
            Size found_size = new Size(10000, 10000) ;
            if (display_surface.Parent is System.Windows.Controls.Viewbox)
            {
                found_size = new Size(((Viewbox)display_surface.Parent).ActualWidth, ((Viewbox)display_surface.Parent).ActualHeight);
            }

            return found_size;
        }


        /// <summary>
        /// Returns the key's current bitmap, or null before its first frame. Unlike
        /// HookImageDisplaySurface it registers nothing, so the caller is not updated when a size
        /// change replaces the bitmap.
        /// </summary>
        public ImageSource HookDisplaySurface(int id)
        {
            ImageSource surface = null;
            if (_writable_bm.ContainsKey(id))
            {
                surface = _writable_bm[id];
            }
            return surface;
        }

        private void _AssignWritableBitmap(ref  WriteableBitmap writable_bm, System.Windows.Controls.Image display_sruface, byte[] data, Size display_size )
        {
            BitmapSource  a;
            BitmapImage b = new BitmapImage();
            b.BeginInit();
            // The 32767 bound also lets SetDisplaySizeToNative's 32768 skip the decode width. When
            // only the width is set, BitmapImage keeps the aspect ratio, so a 1280x720 frame
            // decoded at width 640 comes out 640x360.
            if (display_size.Width < 32767 && display_size.Width != 0)
            {  //0 is return if overall size is not found. Hence it will be 0, then there is no need to set the decodepixelwidth
                b.DecodePixelWidth = (int)display_size.Width;
            }

            b.StreamSource = new MemoryStream(data);
            b.EndInit();
            a = b;

            bool new_resolution = false;
            if (writable_bm == null)
                new_resolution = true;
            else
            {
                // A null bitmap (first frame, or after hiding) or a different decoded size forces
                // a new bitmap; otherwise the existing one is overwritten in place, so surfaces
                // already bound to it update without their Source being set again.
                if (writable_bm.Width != a.Width || writable_bm.Height != a.Height)
                    new_resolution = true;
            }



            if (new_resolution)
            {
                // The new bitmap copies the decoded pixel size, DPI and pixel format, so the
                // WritePixels call below matches it exactly.
                writable_bm = new WriteableBitmap(a.PixelWidth, a.PixelHeight, a.DpiX, a.DpiY, a.Format, null);

                //update the size of the imagesurface
                if (display_sruface != null)
                {
                    display_sruface.Source = writable_bm;
                }
            }



            // Stride rounds each row's bits up to whole bytes: 640 pixels at 32 bits give
            // (20480+7)/8 = 2560 bytes, and 641 pixels at 24 bits give (15384+7)/8 = 1923.
            int stride = ((a.PixelWidth * a.Format.BitsPerPixel) + 7) / 8;
            byte[] pixels = new byte[stride * a.PixelHeight];
            // The whole frame is copied out and written over the full bitmap rectangle on every
            // call.
            a.CopyPixels(pixels, stride, 0);

            writable_bm.WritePixels(new Int32Rect(0, 0, a.PixelWidth, a.PixelHeight), pixels, stride, 0);
        }



        public void HookPreMaskedImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {

        }

        public void RemovePreMaskHookedImageDisplaySurface(int id)
        {

        }
        
    }
}
