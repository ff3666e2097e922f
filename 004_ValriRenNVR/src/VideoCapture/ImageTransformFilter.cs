/*
 * Applies per-camera image transforms in a capture pipeline: it rotates and black-box masks
 * captured frames, and it also runs virtual cameras whose frames are made by cropping another
 * camera's image or by tiling several cameras into a grid. Execute routes each frame. Ordinary
 * captured frames are rotated and masked, forwarded to the base filter, and their bytes stored in
 * the grid maker's image sources and in every TransformSource that names that camera as its
 * source. Virtual-channel frames register or refresh a TransformSource and park themselves in
 * _transforms_pending. A 1 ms timer then builds the output in _ProcessTransform and sends it back
 * through the same rotate, mask and store path, so a virtual camera's output can feed further
 * transforms. Static helpers build and parse the crop, grid and mask command strings that carry
 * these settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;
using System.Collections.Concurrent;
using ValriRen.WPF.Utilities;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Logging;
using ValriRen.Utilities.UI;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using AlraNia;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageTransformFilter : ImageOperationBase
    {
        /// <summary>
        /// User-editable settings for a grid virtual camera, shown in a property grid with the
        /// display names and descriptions given here and serialized through the DataMember
        /// attributes.
        /// </summary>
        public class VirtualCameraGridSettings : ApplicationConfigurationObject
        {
            [DisplayName("Maintain Aspect Ratio")]
            [Description("If selected a border may appear around the image, if not selected the image will fill all available space.")]
            [DataMember]
            public bool MaintainAspect { get; set; }
            [DisplayName("Highlight On Motion")]
            [Description("Select to have a red border appear around any image where motion is detected.")]
            [DataMember]
            public bool Highlight { get; set; }
            /// <summary>
            /// Kept as a "WxH" string chosen from ResolutionItemsSource rather than as a Size.
            /// </summary>
            [DisplayName("Resolution")]
            [Description("The resolution of the complete grid.")]
            [ItemsSource(typeof(ResolutionItemsSource))]
            [DataMember]
            public string Resolution { get; set; }
            /// <summary>
            /// A colour name; _TransformGrid turns the grid command's background value into a
            /// colour with System.Drawing.Color.FromName.
            /// </summary>
            [DisplayName("Background Colour")]
            [Description("The background colour of the grid that will be visible if no image occupies the space.")]
            [ItemsSource(typeof(ColoursItemsSource))]
            [DataMember]
            public string Background { get; set; }
            /// <summary>
            /// Defaults: stretch to fill, no motion highlight, 1024x768, black background.
            /// </summary>
            public VirtualCameraGridSettings()
            {
                MaintainAspect = false;
                Highlight = false;
                Resolution = "1024x768";
                Background = "Black";
            }
        }
        /// <summary>
        /// Per virtual camera state: the latest frame of its source camera plus the parsed crop or
        /// grid parameters, kept in _transforms under the virtual camera's image key.
        /// </summary>
        class TransformSource
        {
            /// <summary>
            /// Image key of the camera whose frames feed this transform; _SaveForVirtulization
            /// matches incoming frames against it.
            /// </summary>
            public int SourceImageKey { get; set; }
            /// <summary>
            /// Empty until the first source frame is copied in; Execute only queues a virtual frame
            /// once this is non-empty.
            /// </summary>
            public byte[] Data { get; set; }
            /// <summary>
            /// Time stamp of the source frame held in Data; _ProcessTransform compares it with
            /// _last_source_transformed to skip re-cropping an unchanged frame.
            /// </summary>
            public DateTime TimeReceived { get; set; }
            public BasicPropertyBag Properties { get; set; }
            public TransformSource()
            {
                Data = new byte[0];
                Properties = new BasicPropertyBag();
                // new DateTime() is DateTime.MinValue, the same value Execute seeds into
                // _last_source_transformed, so no crop runs until a real source time has been
                // copied in.
                TimeReceived = new DateTime();
            }
        }
        private Timer _t = null;
        /// <summary>
        /// Property names used in image and transform property bags. "virtual" holds the parsed
        /// virtual-camera command as a Dictionary&lt;string, string&gt;, and the *_struct keys hold
        /// the parsed Rect and Size.
        /// </summary>
        private string KEY_VIRTUAL = "virtual";
        private string KEY_CROPRECT = "crop";
        private string KEY_CROPRECT_STRUCT = "crop_struct"; //Rect
        private string KEY_RESOLUTION_DECODED = "resolution_decoded";
        private string KEY_SOURCESIZE = "source_size";
        private string KEY_SOURCESIZE_STRUCT = "sourcesize_struct"; //Size
        private string KEY_CAMERA_IDS = "cameras";

        private object _sync = new object();

        /// <summary>
        /// Keyed by the virtual camera's image key; entries are replaced when a new or restarted
        /// virtual command arrives and are never removed here.
        /// </summary>
        private ConcurrentDictionary<int, TransformSource> _transforms = new ConcurrentDictionary<int, TransformSource>();
        /// <summary>
        /// Per virtual camera, the source TimeReceived last used to produce a frame.
        /// </summary>
        private ConcurrentDictionary<int, DateTime> _last_source_transformed = new ConcurrentDictionary<int, DateTime>();

        /// <summary>
        /// Rotation to apply to each camera's frames, keyed by image key.
        /// </summary>
        private ConcurrentDictionary<int, System.Windows.Media.Imaging.Rotation> _rotations = new ConcurrentDictionary<int, System.Windows.Media.Imaging.Rotation>();
        /// <summary>
        /// Mask settings per image key: the image size the rectangles were drawn against, plus the
        /// rectangles in that coordinate space.
        /// </summary>
        private ConcurrentDictionary<int, Tuple<Size, List<Rect>>> _mask_areas = new ConcurrentDictionary<int, Tuple<Size, List<Rect>>>();
        /// <summary>
        /// Latest virtual frame waiting for a transform, one per virtual key. A newer frame
        /// overwrites the older one, and entries stay after processing, so the timer revisits each
        /// key on every tick.
        /// </summary>
        private ConcurrentDictionary<int, ImageData> _transforms_pending = new ConcurrentDictionary<int, ImageData>();
        private ConcurrentQueue<ImageData> _transforms_complete = new ConcurrentQueue<ImageData>();
        /// <summary>
        /// Latest JPEG bytes of every camera and virtual output, fed by _SaveForVirtulization and
        /// read by _grid_maker when a grid is built.
        /// </summary>
        private Utilities.ImageGridMaker.ImageGridSource _gridmaker_imagesources = new Utilities.ImageGridMaker.ImageGridSource();

        private Utilities.ImageGridMaker _grid_maker = null;
        
        /// <summary>
        /// Re-entrancy guard for the timer callback: 0 means idle, 1 means a pass is running;
        /// switched with Interlocked.CompareExchange.
        /// </summary>
        private int _is_busy = 0;

        public ImageTransformFilter()
        {
            FilterName = "ImageTransformFilter";
            _grid_maker = new Utilities.ImageGridMaker(_gridmaker_imagesources);
            // The timer is created without a schedule and started by Change(1, 1): first tick
            // after 1 ms, then every 1 ms. Overlapping ticks are skipped by the _is_busy guard.
            _t = new Timer(_t_cb);
            _t.Change(1, 1);
        }

        /// <summary>
        /// Builds the mask string that ParseMaskCommand reads. For a 640x480 source and one
        /// rectangle at (10,20) sized 30x40, the result is
        /// "source_size=640,480&amp;mask=10,20,30,40" under a culture that uses ',' as the list
        /// separator.
        /// </summary>
        public static string BuildMaskCommand(Size source_image_size, List<Rect> rects)
        {
            string command = "source_size=" + source_image_size.ToString();
            foreach (var rect in rects)
            {
                // Rectangles with no area, including Rect.Empty whose size is negative infinity,
                // are left out of the command.
                if (rect.Height > 0 && rect.Width > 0)
                    command += "&mask=" + rect.ToString();
            }
            return command;
        }

        public static Uri BuildCropCommand(int id, Size source_image_size, Rect crop_rectangle)
        {
            return new Uri(@"virtual://" + id.ToString() + @"?action=crop&source_size=" + source_image_size.ToString() + "&crop=" + crop_rectangle.ToString());
        }

        /// <summary>
        /// Returns (success, source size, crop rectangle); on any missing key, wrong action or
        /// parse failure the flag stays false and the size and rect are all zero.
        /// </summary>
        public static Tuple<bool, Size, Rect> ParseCropCommand(Uri command)
        {
            Tuple<bool, Size, Rect> rect = new Tuple<bool, Size, Rect>(false, new Size(), new Rect());
            var pairs = VirtualCaptureType.ParseCommand(command);
            if (pairs.ContainsKey("action") && pairs.ContainsKey(@"source_size") && pairs.ContainsKey(@"crop"))
            {
                if (pairs["action"] == @"crop")
                {
                    try
                    {
                        Size source_image_size = Size.Parse(pairs[@"source_size"]);
                        Rect crop_rectangle = Rect.Parse(pairs[@"crop"]);

                        rect = new Tuple<bool, Size, Rect>(true, source_image_size, crop_rectangle);
                    }
                    catch (Exception) { }
                }
            }
            return rect;
        }

        /// <summary>
        /// Reads the format made by BuildMaskCommand. Success needs at least one mask rectangle and
        /// a source size with positive width and height.
        /// </summary>
        public static Tuple<bool, Size, List<Rect>> ParseMaskCommand(string command)
        {
            bool success = false;
            List<Rect> mask_rects = new List<Rect>();
            Size source_image_size = new Size();
            if (!String.IsNullOrWhiteSpace(command))
            {
                var COMMANDS = command.Split('&');

                try
                {
                    foreach (var c in COMMANDS)
                    {
                        // "mask" is tested before "source_size", so a segment containing both
                        // words is treated as a mask. Segments with more than one '=' are ignored.
                        if (c.Contains("mask"))
                        {
                            var p = c.Split('=');
                            if (p.Length == 2)
                            {
                                // A parse failure leaves the loop through the catch below, keeping
                                // only the rectangles and size read before the bad segment.
                                Rect rect = Rect.Parse(p[1]);
                                mask_rects.Add(rect);
                            }
                        }
                        else if (c.Contains("source_size"))
                        {
                            var p = c.Split('=');
                            if (p.Length == 2)
                            {
                                source_image_size = Size.Parse(p[1]);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            // Example: "source_size=0,0&mask=1,1,2,2" has a rectangle but a zero size, so it
            // fails.
            success = mask_rects.Count > 0;
            if (success)
                success = (source_image_size.Width > 0 && source_image_size.Height > 0);
            return new Tuple<bool, Size, List<Rect>>(success, source_image_size, mask_rects);
        }
        /// <summary>
        /// Produces a grid URI for virtual id 0 with split=0. The id list must be non-empty,
        /// because Last throws on an empty sequence.
        /// </summary>
        public static Uri BuildGridCommand(bool maintain_aspect, bool highlight_motion, string background_color, Size image_size, List<int> id)
        {
            string url = String.Format(@"virtual://0/?action=grid&split=0&aspect={0}&background={1}&source_size={2}&highlight={3}&cameras=", maintain_aspect ? "on" : "off", background_color, image_size, highlight_motion ? "on" : "off");
            // A comma follows each id whose value differs from the last one, so [3,5,7] becomes
            // "cameras=3,5,7".
            int last = id.Last();
            foreach (int i in id)
            {
                url += i.ToString();
                if (i != last) url += ",";
            }
            return new Uri(url);
        }

        /// <summary>
        /// Returns (maintain aspect, highlight motion, background, source size, camera ids). An
        /// already parsed dictionary takes priority over the URI, and defaults of off, off, Black,
        /// 1280x720 and no cameras apply to absent keys.
        /// </summary>
        public static Tuple<bool, bool, string, Size, List<int>> ParseGridCommand(Uri uri, Dictionary<string, string> command = null)
        {
            bool maintain_aspect = false;
            bool highlight_motion = false;
            string background_colour = "Black";
            Size source_image_size = new Size(1280, 720);
            List<int> camera_ids = new List<int>();
            if (command == null & uri != null) command = VirtualCaptureType.ParseCommand(uri);
            // A non-numeric camera id throws inside int.Parse. The values read before that point
            // are kept and the rest of the dictionary is skipped.
            try
            {
                foreach (var pair in command)
                {
                    if (pair.Key == "aspect")
                    {
                        maintain_aspect = pair.Value == "on";
                    }

                    if (pair.Key == "highlight")
                    {
                        highlight_motion = pair.Value == "on";
                    }

                    if (pair.Key == "background")
                    {
                        background_colour = pair.Value;
                    }

                    if (pair.Key == "source_size")
                    {
                        // Falls back to 1280x720 when the value cannot be read as a resolution.
                        source_image_size = General.ParseResolution(pair.Value, "1280x720");
                    }

                    if (pair.Key == "cameras")
                    {
                        if (!String.IsNullOrEmpty(pair.Value))
                            camera_ids = pair.Value.Split(',').Select(int.Parse).ToList();
                    }
                }
            }
            catch (Exception) { }
            return new Tuple<bool, bool, string, Size, List<int>>(maintain_aspect, highlight_motion, background_colour, source_image_size, camera_ids);
        }


        /// <summary>
        /// Storing Rotate0 leaves frames untouched, because _DoCapturedImageExecute only rotates
        /// for other values.
        /// </summary>
        public void UpdateRotation(int id, System.Windows.Media.Imaging.Rotation rotation)
        {
            _rotations[id] = rotation;
        }

        public void RemoveRotation(int id)
        {
            System.Windows.Media.Imaging.Rotation rotation;
            _rotations.TryRemove(id, out rotation);
        }

        /// <summary>
        /// A command that fails ParseMaskCommand leaves the camera's existing mask areas in place;
        /// RemoveMaskAreas clears them.
        /// </summary>
        public void UpdateMaskAreas(int id, string mask_command)
        {
            var p = ParseMaskCommand(mask_command);
            if (p.Item1)
            {
                _mask_areas[id] = new Tuple<Size, List<Rect>>(p.Item2, p.Item3);
            }
        }

        public void RemoveMaskAreas(int id)
        {
            Tuple<Size, List<Rect>> areas = null;
            _mask_areas.TryRemove(id, out areas);
        }

        /// <summary>
        /// Entry point for every frame. The pending count is read once, before routing, and only
        /// virtual-channel frames are throttled against BufferLimit.
        /// </summary>
        protected override void Execute(ImageData image_data)
        {
            int num_pending = _GetQueueCount();
            if (!image_data.IsVirtualChannel())
            {
                // Ordinary camera frame: rotated and masked, then forwarded, and only afterwards
                // stored for grids and crops, so virtual cameras receive the rotated, masked
                // bytes.
                _DoCapturedImageExecute(image_data);
                _SaveForVirtulization(image_data);
            }
            else
            {
                if (num_pending <= BufferLimit)
                {
                    // Virtual captured frames are not forwarded here; their output is produced
                    // later by the timer. Other virtual frames go straight to the base filter.
                    if (image_data.IsCapturedImage())
                    {
                        var source_id = image_data.GetVirtualSourceID();
                        if (source_id != null)
                        {
                            // DateTime.MinValue marks that this virtual camera has not produced a
                            // frame yet.
                            if (!_last_source_transformed.ContainsKey(image_data.ImageKey))
                                _last_source_transformed[image_data.ImageKey] = new DateTime();
                            //This might be a repeat image, look for it in the transforms that we are executing
                            if (_transforms.ContainsKey(image_data.ImageKey) && _transforms[image_data.ImageKey].SourceImageKey == source_id && !_IsVirtualRestart(image_data))
                            {
                                // Same source and no restart flag means the existing transform is
                                // reused; the frame is only queued once a source frame has filled
                                // Data.
                                if (_transforms[image_data.ImageKey].Data.Length != 0)//Maybe its a new image but we don't have the source yet
                                {
                                    _transforms_pending[image_data.ImageKey] = image_data;
                                }
                            }
                            else
                            {
                                // New source, restart flag or first frame: build a fresh
                                // TransformSource from the frame's properties. The "virtual"
                                // property holds the parsed command.
                                TransformSource ts = new TransformSource();
                                ts.SourceImageKey = source_id.Value;
                                ts.Properties.Add(image_data.Properties);
                                //For cropping need region and original size
                                if (_IsActionCrop(ts.Properties))
                                {
                                    var vp = ts.Properties.Get<Dictionary<string, string>>(KEY_VIRTUAL, new Dictionary<string, string>());
                                    Size original_size = new Size(1, 1);
                                    Rect region = new Rect(1, 1, 1, 1);
                                    // Values that fail to parse keep the 1x1 size or rect, which
                                    // the checks below treat as invalid.
                                    General.TryParseResolution(vp[KEY_SOURCESIZE], out original_size);
                                    try { region = Rect.Parse(vp[KEY_CROPRECT]); }
                                    catch (Exception) { region = new Rect(1, 1, 1, 1); }
                                    if (original_size.Height > 1) ts.Properties.Set(KEY_SOURCESIZE_STRUCT, original_size);
                                    if (region.Height > 1) ts.Properties.Set(KEY_CROPRECT_STRUCT, region);
                                    // Either value still at height 1 discards the transform, so an
                                    // invalid crop command leaves no entry in _transforms.
                                    if (original_size.Height == 1 || region.Height == 1) ts = null;
                                    if (ts != null && vp.Keys.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED))
                                        ts.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED, vp[_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED]);
                                }
                                // ts may already be null after a failed crop check. Execute relies
                                // on a command never carrying both the crop and the grid action.
                                if (_IsActionGrid(ts.Properties))
                                {
                                    var vp = ts.Properties.Get<Dictionary<string, string>>(KEY_VIRTUAL, new Dictionary<string, string>());
                                    Size original_size = new Size(1, 1);
                                    List<int> camera_ids = new List<int>();
                                    var grid_command = ParseGridCommand(null, vp);
                                    original_size = grid_command.Item4;
                                    camera_ids = grid_command.Item5;
                                    // A grid needs a source size whose height is not 1 and at
                                    // least one camera id.
                                    if (original_size.Height == 1 || camera_ids.Count == 0) ts = null;
                                    // The grid image sources are reset for each new grid command,
                                    // and the listed cameras are cleared again when the grid is
                                    // valid.
                                    _gridmaker_imagesources.ClearAll();
                                    if (ts != null)
                                    {
                                        ts.Properties.Set(KEY_CAMERA_IDS, camera_ids);
                                        foreach (int id in camera_ids)
                                        {
                                            _gridmaker_imagesources.Clear(id);
                                        }
                                        // The grid's output resolution is the source_size value
                                        // from the command.
                                        ts.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED, vp[KEY_SOURCESIZE]);
                                    }
                                }
                                // An invalid crop or grid leaves any earlier transform for this
                                // key in place.
                                if (ts != null)
                                {
                                    _transforms[image_data.ImageKey] = ts;
                                }
                            }
                        }
                    }
                    else base.Execute(image_data);
                }
                else
                {
                    //Discard the image
                    if (!image_data.IsCapturedImage())
                    {
                        // Over the buffer limit, non-captured frames still pass on; captured ones
                        // are dropped and counted.
                        base.Execute(image_data);
                    }
                    else AddFrameDropped(image_data);
                }
            }
        }

        /// <summary>
        /// True when the frame carries the restart property, which forces Execute to rebuild the
        /// transform even for an unchanged source.
        /// </summary>
        private bool _IsVirtualRestart(ImageData image_data)
        {
            bool answer = false;
            answer = image_data.Properties.Exists(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIRTUAL_CAMERA_RESTART);
            return answer;
        }

        /// <summary>
        /// Captured frames are stored as a byte copy for grids and copied into every transform that
        /// uses this image key as its source, together with its properties and time. Any other
        /// frame clears this key from the grid sources.
        /// </summary>
        private void _SaveForVirtulization(ImageData image_data)
        {
            if (image_data.IsCapturedImage())
            {
                if (image_data.Data != null)
                {
                    _gridmaker_imagesources.AddImage(image_data.ImageKey, image_data.Data.ToArray(), string.Empty);
                    // Several virtual cameras can share one source; ToList snapshots the matches
                    // before they are updated.
                    var affected = _transforms.Values.Where(k => k.SourceImageKey == image_data.ImageKey).ToList();
                    if (affected.Count > 0)
                    {
                        foreach (var ts in affected)
                        {
                            ts.Data = image_data.Data.ToArray();
                            ts.Properties.Add(image_data.Properties);
                            ts.TimeReceived = image_data.TimeReceived;
                        }
                    }
                }
            }
            else _gridmaker_imagesources.Clear(image_data.ImageKey);
        }

        /// <summary>
        /// Rotates, then masks, then always forwards the frame to the base filter. A frame with
        /// null Data is forwarded unchanged.
        /// </summary>
        private void _DoCapturedImageExecute(ImageData image_data)
        {
            if (image_data.Data != null)
            {
                System.Windows.Media.Imaging.Rotation rotation = System.Windows.Media.Imaging.Rotation.Rotate0;
                // A wrapper TransformSource is used only to reuse _TransformRotate; it is not
                // stored in _transforms.
                if (_rotations.TryGetValue(image_data.ImageKey, out rotation))
                {
                    if (rotation != System.Windows.Media.Imaging.Rotation.Rotate0)
                    {
                        TransformSource ts = new TransformSource();
                        ts.Data = image_data.Data.ToArray();
                        ts.SourceImageKey = image_data.ImageKey;
                        ts.TimeReceived = image_data.TimeReceived;
                        // The rotated JPEG replaces the frame data, and the decoded size that
                        // _TransformRotate recorded is copied onto the frame.
                        image_data.Data = _TransformRotate(ts, rotation);
                        if (ts.Properties.Exists("resolution_decoded"))
                            image_data.Properties.Set("resolution_decoded", ts.Properties.Get("resolution_decoded", ""));
                    }
                }
                // Masking runs after rotation, so the mask rectangles are scaled against the
                // rotated image's dimensions.
                if (_IsMaskedImage(image_data))
                {
                    var m = _mask_areas[image_data.ImageKey];
                    _Mask(image_data, m.Item1, m.Item2);
                }
            }
            base.Execute(image_data);
        }

        /// <summary>
        /// Checks Count before the key lookup.
        /// </summary>
        private bool _IsMaskedImage(ImageData image_data)
        {
            return _mask_areas.Count > 0 && _mask_areas.ContainsKey(image_data.ImageKey);
        }

        /// <summary>
        /// A transform without a "virtual" property yields an empty dictionary and so reports no
        /// crop action; _IsActionGrid below works the same way.
        /// </summary>
        private bool _IsActionCrop(BasicPropertyBag ts)
        {
            var vp = ts.Get<Dictionary<string, string>>(KEY_VIRTUAL, new Dictionary<string, string>());
            return IsActionCrop(null, vp);
        }

        private bool _IsActionGrid(BasicPropertyBag ts)
        {
            var vp = ts.Get<Dictionary<string, string>>(KEY_VIRTUAL, new Dictionary<string, string>());
            return IsActionGrid(null, vp);
        }

        /// <summary>
        /// When both arguments are given, the URI is parsed and the dictionary is ignored. Only an
        /// "action" value of exactly "grid" returns true.
        /// </summary>
        public static bool IsActionGrid(Uri uri, Dictionary<string, string> command = null)
        {
            bool answer = false;
            if (uri != null)
            {
                command = VirtualCaptureType.ParseCommand(uri);
            }
            if (command != null)
            {
                if (command.ContainsKey("action"))
                {
                    answer = command["action"] == "grid";
                }
            }
            return answer;
        }

        /// <summary>
        /// Same rules as IsActionGrid, for the "crop" action.
        /// </summary>
        public static bool IsActionCrop(Uri uri, Dictionary<string, string> command = null)
        {
            bool answer = false;
            if (uri != null)
            {
                command = VirtualCaptureType.ParseCommand(uri);
            }
            if (command != null)
            {
                if (command.ContainsKey("action"))
                {
                    answer = command["action"] == "crop";
                }
            }
            return answer;
        }

        /// <summary>
        /// Crops the source JPEG held in the transform, re-encodes it as JPEG and records the frame
        /// size and resulting resolution in ts.Properties. Returns null when the crop or size
        /// structs are missing, or when decoding or cropping throws.
        /// </summary>
        private MemoryStream _TransformCrop(TransformSource ts)
        {
            MemoryStream ms = null;
            if (ts.Properties.Exists(KEY_CROPRECT_STRUCT) && ts.Properties.Exists(KEY_SOURCESIZE_STRUCT))
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(ts.Data);
                bitmap.EndInit();
                try
                {
                    System.Windows.Media.Imaging.BitmapSource bs;

                    // The decoded image's size stands as the current size, and the size stored
                    // with the command stands as the space the crop rectangle was drawn in.
                    Size source_image_size = new Size(bitmap.Width, bitmap.Height);
                    ts.Properties.Set("resolution_source", source_image_size);

                    Size size = ts.Properties.Get<Size>(KEY_SOURCESIZE_STRUCT, new Size());
                    Rect crop = ts.Properties.Get<System.Windows.Rect>(KEY_CROPRECT_STRUCT, new System.Windows.Rect());
                    // Example: a 640x360 frame with command size 1280x720 and crop
                    // (200,100,400,300) gives the scaled crop (100,50,200,150).
                    Rect scaled = ValriRen.NVR.VideoCapture.ImageTransformFilter.ScaleRect(source_image_size, size, crop);
                    // Convert.ToInt32 rounds each coordinate to the nearest integer, with halves
                    // rounded to even.
                    bs = new CroppedBitmap(bitmap, new System.Windows.Int32Rect(Convert.ToInt32(scaled.X), Convert.ToInt32(scaled.Y), Convert.ToInt32(scaled.Width), Convert.ToInt32(scaled.Height)));
                    JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
                    jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bs));
                    // ms stays open so it can be returned. The resize branch replaces it with a
                    // new stream. In the else branch, the encoded stream itself is returned.
                    ms = new MemoryStream();
                    {
                        jpegBitmapEncoder.Save(ms);
                        ts.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, Convert.ToInt32(ms.Length));
                        string sz = ts.Properties.GetAsString(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED, "");
                        System.Drawing.Size os;
                        // When the command carries a decoded resolution with positive width, the
                        // cropped JPEG is resized to it and the size actually produced is
                        // recorded.
                        if (!String.IsNullOrEmpty(sz) && General.TryParseResolution(sz, out os) && os.Width > 0)
                        {
                            System.Drawing.Size scaled_sz;
                            ms = new MemoryStream(ValriRen.NVR.Utilities.General.ResizeImage(ms, os, out scaled_sz));
                            ts.Properties.Set(KEY_RESOLUTION_DECODED, scaled_sz.Width.ToString() + "x" + scaled_sz.Height.ToString());
                        }
                        else
                        {
                            // Without a target resolution, the recorded size is the rounded crop
                            // size and the encoded stream is rewound for reading.
                            ts.Properties.Set(KEY_RESOLUTION_DECODED, Convert.ToInt32(scaled.Width).ToString() + "x" + Convert.ToInt32(scaled.Height).ToString());
                            ms.Position = 0;
                        }
                    }
                }
                catch (Exception) { }
            }
            return ms;
        }
        /// <summary>
        /// Builds one grid frame from the stored camera images using the options in the transform's
        /// "virtual" dictionary. Returns an empty stream when the grid maker returns no data.
        /// </summary>
        private MemoryStream _TransformGrid(TransformSource ts)
        {
            MemoryStream ms = new MemoryStream();
            var vp = ts.Properties.Get<Dictionary<string, string>>(KEY_VIRTUAL, new Dictionary<string, string>());
            var vi = ts.Properties.Get<List<int>>(KEY_CAMERA_IDS, new List<int>());

            // These defaults apply only to keys missing from the command; they differ from
            // ParseGridCommand's defaults (640x480 and aspect on here).
            string source_size = "640x480";
            int split = 0;
            bool maintain = true;
            string background = "Black";
            bool highlight = false;
            if (vp.ContainsKey("split"))
            {
                string s = vp["split"];
                // A split value that is not a number becomes 4, and the next line maps 1 to 4 as
                // well; 0, as written by BuildGridCommand, passes through unchanged.
                if (!int.TryParse(s, out split)) split = 4;
            }
            if (split == 1) split = 4;
            if (vp.ContainsKey("aspect"))
            {
                // Any value other than "off" turns the option on, including an empty string.
                maintain = vp["aspect"] == "off" ? false : true;
            }
            if (vp.ContainsKey("highlight"))
            {
                highlight = vp["highlight"] == "off" ? false : true;
            }
            if (vp.ContainsKey("background"))
            {
                background = vp["background"];
            }
            if (vp.ContainsKey(KEY_SOURCESIZE)) source_size = vp[KEY_SOURCESIZE];
            // The resolution string is stored in a Size for "resolution_source" and passed
            // unparsed to the grid maker as its Resolution.
            Size image_size = General.ParseResolution(source_size, "640x480");
            ts.Properties.Set("resolution_source", image_size);

            _grid_maker.Resolution = source_size;
            // The colour is looked up by name.
            _grid_maker.BackgroundColour = System.Drawing.Color.FromName(background);
            _grid_maker.MaintainAspectRatio = maintain;
            List<int> with_motion = new List<int>();
            if (highlight) {
                string motion = ts.Properties.Get<string>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_CAMERASLIST, "");
                // The motion list is a comma-separated string of camera ids, written into
                // ts.Properties by _ProcessTransform before the next grid is built.
                if (!String.IsNullOrEmpty(motion)) with_motion = motion.Split(',').Select(c => Convert.ToInt32(c)).ToList();
            }
            // Cameras in with_motion are passed to the grid maker along with the split count and
            // the camera order in vi.
            var result = _grid_maker.BuildGrid(split, vi, with_motion);
            if (result.Data.Count > 0)
            {
                ms = new MemoryStream(result.Data[0]);
            }
            // The grid's output size is recorded as the requested source size string.
            ts.Properties.Set(KEY_RESOLUTION_DECODED, source_size);
            ts.Properties.Set("multicam_metadata", result.MetaData);
            return ms;
        }

        /// <summary>
        /// Masks through WPF imaging: the frame is decoded, a blank box is drawn over each scaled
        /// rectangle with GraphicsHelper, and the result is re-encoded as JPEG. _Mask does the same
        /// job with System.Drawing.
        /// </summary>
        private void _MaskOrig(ImageData image_data, Size source, List<Rect> rects)
        {
            MemoryStream ms = null;
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(image_data.Data.ToArray());
            bitmap.EndInit();
            BitmapSource bms = bitmap;
            bms.Freeze();
            Size sz = new Size(bitmap.Width, bitmap.Height);
            // Bytes per row, rounded up to whole bytes: 641 pixels at 24 bits is 15384 bits, or
            // 1923 bytes.
            int stride = (bms.PixelWidth * bms.Format.BitsPerPixel + 7) / 8;

            GraphicsHelper helper = new GraphicsHelper();

            foreach (var r in rects)
            {
                if (r.Width > 0 && r.Height > 0)
                {
                    // Rectangles are scaled from the mask's source size to the decoded size; a
                    // 640x480 mask on a 1280x960 frame doubles every coordinate.
                    Rect rect = ScaleRect(sz, source, r);
                    var black = _CreateBlackBox(rect.Size, System.Windows.Media.Brushes.Black, bms.Format, stride, bms.Palette);
                    bms = helper.DrawOnBitmapSource(bms, (RenderTargetBitmap)black, rect.TopLeft);
                }
            }
            JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
            jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bms));
            using (ms = new MemoryStream())
            {
                jpegBitmapEncoder.Save(ms);
            }
            image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE, image_data.Data);
            image_data.Data = ms;
        }

        /// <summary>
        /// Masks with System.Drawing: each positive rectangle is scaled to the actual frame size,
        /// covered by a black image of that size, and the frame is re-encoded as JPEG.
        /// </summary>
        private void _Mask(ImageData image_data, Size source, List<Rect> rects)
        {
            MemoryStream ms = null;
            using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(image_data.Data))
            {
                Size sz = new Size(image.Width, image.Height);
                Graphics helper = new Graphics();
                foreach (var r in rects)
                {
                    if (r.Width > 0 && r.Height > 0)
                    {
                        Rect rect = ScaleRect(sz, source, r);
                        // The casts truncate, so a scaled rect of 10.9 by 20.9 becomes a 10x20
                        // box.
                        var size = new System.Drawing.Size((int)rect.Width, (int)rect.Height);
                        using (System.Drawing.Bitmap black = helper.CreateImage(size, System.Drawing.Color.Black))
                        {
                            // The black image is drawn into the frame at the rectangle's top-left
                            // corner, truncated to whole pixels.
                            helper.CopyImage(image, black, new System.Drawing.Point((int)rect.X, (int)rect.Y));
                        }
                    }
                }
                ms = new MemoryStream(helper.BitmapToJpegToBuffer(image));
            }
            // The unmasked stream is kept under PRE_MASKED_IMAGE before the frame data is
            // replaced.
            image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE, image_data.Data);
            image_data.Data = ms;
        }

        /// <summary>
        /// Creates a 96 DPI bitmap of the given size whose pixel buffer is left zero-filled; the
        /// buffer holds height times stride bytes.
        /// </summary>
        private BitmapSource _CreateBlackBox(Size size, System.Windows.Media.Brush brush, System.Windows.Media.PixelFormat pixel_format, int stride, BitmapPalette palette)
        {
            int width = (int)size.Width;
            int height = (int)size.Height;
            byte[] pixels = new byte[height * stride];
            BitmapSource bitmapSource = BitmapSource.Create(width, height, 96, 96,
              pixel_format, palette, pixels, stride);
            return bitmapSource;
        }

        /// <summary>
        /// Draws a rectangle with the given fill and border into a new RenderTargetBitmap of the
        /// given size and DPI. The drawing runs synchronously on the application's dispatcher at
        /// Input priority, so Application.Current must exist and the caller blocks until the
        /// dispatcher runs it.
        /// </summary>
        public System.Windows.Media.Imaging.RenderTargetBitmap CreateImageSource(Size size, double dpiX, double dpiY, System.Windows.Media.Brush fill_colour, System.Windows.Media.Brush border_colour, double border_thickness)
        {
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)size.Width, (int)size.Height, dpiX, dpiY, System.Windows.Media.PixelFormats.Default);
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        var rect = new System.Windows.Shapes.Rectangle
                        {
                            Fill = fill_colour,
                            Stroke = border_colour,
                            StrokeThickness = border_thickness
                        };

                        // Arranging at the full size lays out the shape before it is rendered.
                        rect.Arrange(new System.Windows.Rect(size));
                        rtb.Render(rect);
                    }
                    )
                , System.Windows.Threading.DispatcherPriority.Input);
            return rtb;
        }

        /// <summary>
        /// Decodes the transform's JPEG with the rotation applied while decoding, re-encodes it as
        /// JPEG and records the rotated size.
        /// </summary>
        private MemoryStream _TransformRotate(TransformSource ts, Rotation rotation)
        {
            BitmapSource bs;
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(ts.Data);
                // Rotation must be set between BeginInit and EndInit to take effect.
                bitmap.Rotation = rotation;
                bitmap.EndInit();
                bs = bitmap;
            }
            // Width and Height already reflect the rotation: a 1280x720 image at 96 DPI turned by
            // 90 degrees records "720x1280".
            ts.Properties.Set("resolution_decoded", bs.Width.ToString() + "x" + bs.Height.ToString());
            MemoryStream ms = null;
            JpegBitmapEncoder jpegBitmapEncoder = new JpegBitmapEncoder();
            jpegBitmapEncoder.Frames.Add(BitmapFrame.Create(bs));
            // The returned stream is left open and rewound so callers can read it from the start.
            ms = new MemoryStream();
            jpegBitmapEncoder.Save(ms);
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// Maps a rectangle drawn on an image of original_image_size onto an image of
        /// current_image_size by scaling x and width by the width ratio, and y and height by the
        /// height ratio. A zero original dimension gives infinite or NaN results.
        /// </summary>
        public static Rect ScaleRect(Size current_image_size, Size original_image_size, Rect crop_rect)
        {
            Double ScaleX = current_image_size.Width / original_image_size.Width;
            Double ScaleY = current_image_size.Height / original_image_size.Height;

            return new Rect(crop_rect.X * ScaleX, crop_rect.Y * ScaleY, crop_rect.Width * ScaleX, crop_rect.Height * ScaleY);
        }

        private void _t_cb(object state)
        {
            //Attempt to transform at a reasonable rate
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // Every pending key is processed on each pass. A failure in one transform does not
                // stop the others.
                foreach (KeyValuePair<int, ImageData> kvp in _transforms_pending)
                {
                    try { _ProcessTransform(kvp.Value); }
                    catch (Exception) { }
                }
                // The busy flag is reset with a plain write. Exceptions from _ProcessTransform
                // are caught per transform, so the flag is always cleared.
                _is_busy = 0;
            }
        }
        /// <summary>
        /// Builds and emits the output frame for one virtual camera from its TransformSource. A
        /// crop is rebuilt only when the source time has changed, while a grid is rebuilt on every
        /// call.
        /// </summary>
        private void _ProcessTransform(ImageData image_data)
        {
            ImageData new_image = new ImageData();
            new_image.ImageKey = image_data.ImageKey;

            // Both times start at DateTime.MinValue, so no crop runs until _SaveForVirtulization
            // has copied in a real source frame time.
            if (_last_source_transformed[image_data.ImageKey] != _transforms[image_data.ImageKey].TimeReceived)
            {
                if (_IsActionCrop(_transforms[image_data.ImageKey].Properties))
                {
                    new_image.Data = _TransformCrop(_transforms[image_data.ImageKey]);
                }
            }
            if (_IsActionGrid(_transforms[image_data.ImageKey].Properties))
            {
                new_image.Data = _TransformGrid(_transforms[image_data.ImageKey]);
                // Copies the transform's multi-camera metadata property onto the output frame.
                new_image.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MULTICAMERA_METADATA, _transforms[image_data.ImageKey].Properties.Get(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MULTICAMERA_METADATA));
            }
            // Null data (no crop produced and not a grid) emits nothing and leaves the
            // last-transformed time unchanged, so the crop is tried again on the next tick.
            if (new_image.Data != null)
            {
                new_image.TimeReceived = DateTime.Now;
                new_image.Properties.Add(image_data.Properties);
                new_image.Properties.Set(KEY_RESOLUTION_DECODED, _transforms[image_data.ImageKey].Properties.Get(KEY_RESOLUTION_DECODED));
                new_image.Properties.Set("resolution_source", _transforms[image_data.ImageKey].Properties.GetAsString("resolution_source", "0x0"));
                new_image.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, _transforms[image_data.ImageKey].Properties.Get(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, 0));
                // The current motion camera list is read from the static log table and stored on
                // the transform, where the next _TransformGrid call reads it for highlighting.
                string l; Log.StaticTableLog.GetFirst<string>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_CAMERASLIST, out l);
                _transforms[image_data.ImageKey].Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_CAMERASLIST, l);
                // Records the source time used for this frame, so an unchanged crop source is not
                // processed again.
                _last_source_transformed[image_data.ImageKey] = _transforms[image_data.ImageKey].TimeReceived;
                // The output goes through the same rotate, mask and forward path as a real camera
                // frame, then is stored, so grids and other transforms whose source is this
                // virtual camera receive it.
                _DoCapturedImageExecute(new_image);
                _SaveForVirtulization(new_image);
            }
        }
    }
}
