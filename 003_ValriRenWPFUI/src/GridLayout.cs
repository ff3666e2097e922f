/*
 * Shows up to _max_images pictures in a WPF Grid, each slot being an Image with an overlaid
 * caption Label, plus one selection Border in the grid and one drag-indicator Line in the grid's
 * parent panel. Pictures are addressed by position (slot index); camera numbers are turned into
 * positions through _camera_positions, and incoming bitmaps are copied into one WriteableBitmap
 * per slot. A split change clears the grid's rows and columns, rebuilds them from a built-in name
 * or a plugin's SplitParameters, places and shows the first N slots, redraws captions and raises
 * BeforeSplitChange/AfterSplitChange. Mouse handlers share the press, drag and split fields to
 * select slots, toggle a double-clicked slot to full screen ("1") and back, and swap two slots by
 * dragging. The constructor must run first: it builds every array and needs grid.Parent to be a
 * Panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Shapes;
using ValriRen.Plugin;
using VideoClipBuilder.Common;
using ValriRen.WPF.Utilities;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Works on the UI thread through WPF controls; only image data, swaps and caption layout reads
    /// are guarded by locks.
    /// </summary>
    public class GridLayout
    {
        /// <summary>
        /// Host grid; its Background shows through the gaps that image margins leave, which is why
        /// GridLineColour maps onto it.
        /// </summary>
        private Grid _grid;

        #region Private Variables
        /// <summary>
        /// Slot count used by the constructor to size every array; 36 fills the 6x6 "thirtytwo"
        /// split, and MaximumImagePositions reports it as 32.
        /// </summary>
        private int _max_images = 36;
        /// <summary>
        /// Point of the first click of a possible double-click, relative to the clicked image; it
        /// is also the origin for the 4-pixel drag threshold in GridLayout_MouseMove.
        /// </summary>
        private Point _clickPosition;
        /// <summary>
        /// Time of that first click; _DetectDoubleClick compares the next press against it with a
        /// 300 ms window.
        /// </summary>
        private DateTime _lastClick = DateTime.Now;
        /// <summary>
        /// True after a press was taken as the first of a pair; the second press clears it so a
        /// third press starts a new pair.
        /// </summary>
        private bool _firstClickDone = false;
        /// <summary>
        /// Armed on a left press only when EnableImageSwapping is true; cleared on button up or
        /// when the pointer leaves the grid.
        /// </summary>
        private bool _leftbtn_down = false;
        /// <summary>
        /// True once the pointer has moved past the threshold and a drag with a visible _line is in
        /// progress.
        /// </summary>
        private bool _mouse_move = false;
        /// <summary>
        /// Press point in the parent panel's coordinates, used as the fixed start of _line.
        /// </summary>
        private Point _init_position;
        /// <summary>
        /// Drag indicator drawn from the press point to the pointer, in the parent panel rather
        /// than in the grid.
        /// </summary>
        private Line _line = new Line();
        /// <summary>
        /// Slot where the press started; -1 until the first press.
        /// </summary>
        private int _init_index = -1;
        /// <summary>
        /// Slot currently under the pointer during a press, used as the drop target; -1 until the
        /// first press.
        /// </summary>
        private int _curr_index = -1;
        private List<string> _split_names = new List<string>();
        /// <summary>
        /// Name of the active split; "1" is also the value set when a slot is double-clicked to
        /// full screen.
        /// </summary>
        private string _current_split_p = string.Empty;
        /// <summary>
        /// Split that was active before _current_split_p; a double-click in full screen restores
        /// it.
        /// </summary>
        private string _last_split_p = string.Empty;
        /// <summary>
        /// Set by a double-click; the next move past the threshold only clears it instead of
        /// starting a drag.
        /// </summary>
        private bool _was_doubleclick = false;
        /// <summary>
        /// Selection indicator; it is moved to the selected slot's row, column and spans.
        /// </summary>
        private Border _border = new Border();
        /// <summary>
        /// One caption per slot, indexed the same way as _images.
        /// </summary>
        private Label[] _caption;
        /// <summary>
        /// Split layouts collected from plugins by AddPlugin, searched by name in _SetSplitPlugin.
        /// </summary>
        private List<SplitParameters> _splits_p = new List<SplitParameters>();
        /// <summary>
        /// Used to subscribe to Visibility changes of each Image, which are only logged.
        /// </summary>
        private DependencyPropertyDescriptor descriptor =
            DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(UIElement));
        /// <summary>
        /// Used to subscribe to Opacity changes of each Image so the caption can copy them.
        /// </summary>
        private DependencyPropertyDescriptor opacity_descriptor =
            DependencyPropertyDescriptor.FromProperty(UIElement.OpacityProperty, typeof(UIElement));
        private Image[] _images;
        /// <summary>
        /// Lock for Tag data and pixel writes; it is created inside the constructor loop and the
        /// instance left after the loop is the one every lock uses.
        /// </summary>
        private object _images_sync;
        /// <summary>
        /// Two-way map between camera numbers and positions; every ByCameraNumber method goes
        /// through it.
        /// </summary>
        private CameraPositioning _camera_positions;
        private double _GridLineThickness;
        private bool _EnableImageCaptioning;
        private double _CaptionToImageRatio;
        /// <summary>
        /// Font size from the most recent _ResizeCaption call.
        /// </summary>
        private double _font_size = 8.0;
        /// <summary>
        /// Bitmap shown by each slot; _AssignImage reallocates it when an incoming bitmap's size or
        /// format differs.
        /// </summary>
        private WriteableBitmap[] _writable_bm;
        private ValriRen.Utilities.Logging.DebugLogging _debug_log = new ValriRen.Utilities.Logging.DebugLogging();
        /// <summary>
        /// Colour, background and alignment settings for all captions; replaced and read under
        /// _sync_caption.
        /// </summary>
        private ImageLayoutParameters _CaptionLayout;
        private object _sync_caption = new object();
        #endregion Private Variables

        #region Public Variables
        /// <summary>
        /// When true, a right press selects the slot and raises ImageSelected, without starting a
        /// drag or double-click check.
        /// </summary>
        public bool EnableSelectOnRightClick { get; set; }

        /// <summary>
        /// Stroke of the drag line; the constructor sets it to green after its other setup.
        /// </summary>
        public Brush ImageSwapIndicatorColour 
        {
            get { return _line.Stroke; }
            set { _line.Stroke = value; }
        }

        public Brush ImageSelectedIndicatorColour
        {
            get { return _border.BorderBrush; }
            set { _border.BorderBrush = value; }
        }

        /// <summary>
        /// The setter makes all four sides equal, so reading the right side gives the whole
        /// thickness.
        /// </summary>
        public int ImageSelectedBorderThickness
        {
            get { return (int)_border.BorderThickness.Right; }
            set { _border.BorderThickness = new Thickness(value); }
        }

        public bool EnableImageSwapping { get; set; }

        public BitmapSource PlaceHolderImage { get; set; }

        public Brush GridLineColour 
        {
            get { return _grid.Background; }
            set { _grid.Background = value; }
        }

        /// <summary>
        /// Only stores the value; image margins set in the constructor are not refreshed, and
        /// captions pick it up the next time _DrawCaptioning runs.
        /// </summary>
        public double GridLineThickness
        {
            get { return _GridLineThickness; }
            set 
            {
                _GridLineThickness = value;
            }
        }

        /// <summary>
        /// Refreshes every caption's style as well as its visibility.
        /// </summary>
        public bool EnableImageCaptioning
        {
            get { return _EnableImageCaptioning; }
            set
            {
                _EnableImageCaptioning = value;
                for (int i = 0; i < _caption.Length; i++)
                {
                    // When disabling, set_visibility is true for every slot, so all captions hide;
                    // when enabling, it is true only for visible slots with a real image, and the
                    // rest keep their current visibility.
                    _SetCaptionProperties(i, !_EnableImageCaptioning || (IsVisible(i) && ((ImageParameters)_images[i].Tag).HasImage));
                }
            }
        }

        /// <summary>
        /// The arrays are sized in the constructor, so the count at construction fixes how many
        /// slots exist.
        /// </summary>
        public int MaximumImagePositions 
        {
            get 
            {
                // Maps the internal 36 slots of the 6x6 layout to 32 for callers; the setter maps
                // 32 back to 36.
                return _max_images == 36 ? 32 : _max_images;
            }
            set 
            {
                _max_images = value == 32 ? 36 : value;
            }
        }

        /// <summary>
        /// New settings take effect when SetCaptionProperties, _DrawCaptioning or a resize next
        /// restyles the captions.
        /// </summary>
        public ImageLayoutParameters CaptionLayout
        {
            get { return _CaptionLayout; }
            set
            {
                lock (_sync_caption)
                {
                    _CaptionLayout = value;
                }

            }
        }

        /// <summary>
        /// Caption font size is the image's smaller side times this ratio; a 200x150 image at 0.05
        /// gets 150 * 0.05 = 7.5.
        /// </summary>
        public double CaptionToImageRatio
        {
            get { return _CaptionToImageRatio; }
            set
            {
                _CaptionToImageRatio = value;
                for (int i = 0; i < _images.Length; i++)
                {
                    _ResizeCaption(_images[i]);
                }
            }
        }

        #endregion Public Variables

        #region Delegates
        /// <summary>
        /// DragBegin fires when a press passes the move threshold; DragEnd fires on release and may
        /// set Cancel to stop the swap.
        /// </summary>
        public delegate void DragBeginDelegate(object sender, DragImageEventArgs e);
        public event DragBeginDelegate DragBegin;
        public event DragBeginDelegate DragEnd;

        /// <summary>
        /// BeforeSplitChange may set Cancel to keep the current layout; AfterSplitChange receives
        /// the same arguments once the change is done.
        /// </summary>
        public delegate void SplitChangeDelegate(object sender, SplitChangeEventArgs e);
        public event SplitChangeDelegate BeforeSplitChange;
        public event SplitChangeDelegate AfterSplitChange;

        /// <summary>
        /// Raised after every left press and, when enabled, every right press on a slot.
        /// </summary>
        public delegate void ImageSelectedDelegate(object sender, ImageSelectedEventArgs e);
        public event ImageSelectedDelegate ImageSelected;
        #endregion Delegates

        #region Event Classes
        /// <summary>
        /// Defaults mean no position, no camera and not active until _DoImageSelected fills them
        /// in.
        /// </summary>
        public class ImageSelectedEventArgs : EventArgs
        {
            public int Position { get; set; }
            public int Camera { get; set; }
            public string CameraName { get; set; }
            public bool IsActive { get; set; }
            public MouseButton Button { get; set; }
            public Image ImageContainer { get; set; }
            public ImageSelectedEventArgs()
            {
                IsActive = false;
                Position = -1;
                Camera = -1;
                CameraName = string.Empty;
            }
        }

        /// <summary>
        /// Carries the old and new split names; Cancel is read back after BeforeSplitChange.
        /// </summary>
        public class SplitChangeEventArgs : EventArgs
        {
            public string PreviousSplit { get; set; }
            public string NewSplit { get; set; }
            public bool InitiatedFromImageDblClick { get; set; }
            public bool Cancel { get; set; }
        }
        #endregion Event Classes

        #region Private Class
        /// <summary>
        /// Per-slot data kept in each Image.Tag; Index must equal the slot it sits in, which
        /// _SwapImageControlContents restores after swapping.
        /// </summary>
        class ImageParameters
        {
            public int Index { get; set; }
            public bool Selected { get; set; }
            public ImageSource OriginalImage { get; set; }
            public bool HasImage { get; set; }
            public ImageParameters()
            {

            }
            public ImageParameters(int index)
            {
                Index = index;
                Selected = false;
                HasImage = false;
            }
            public ImageParameters(int index, ImageSource image)
            {
                Index = index;
                OriginalImage = image;
                Selected = false;
                HasImage = false;
            }
            /// <summary>
            /// Copies selection, HasImage and a clone of the source but leaves Index at 0, so the
            /// caller must set it.
            /// </summary>
            public ImageParameters CopyData()
            {
                ImageParameters ip = new ImageParameters();
                ip.Selected = Selected;
                ip.HasImage = HasImage;
                ip.OriginalImage = OriginalImage.Clone();
                return ip;
            }
        }

        /// <summary>
        /// Cell and span of one slot for _DoCustomSplit; the defaults give a single cell at the top
        /// left.
        /// </summary>
        class ImagePosition
        {
            public int Column { get; set; }
            public int Row { get; set; }
            public int ColumnSpan { get; set; }
            public int RowSpan { get; set; }
            public ImagePosition()
            {
                Column = 0;
                Row = 0;
                ColumnSpan = 1;
                RowSpan = 1;
            }
        }
        #endregion Private Classes

        #region Constructors
        /// <summary>
        /// Uses a generated black placeholder.
        /// </summary>
        public GridLayout(Grid grid)
        {
            _GridLayout(grid, null);
        }

        /// <summary>
        /// A null place_holder_image also makes the constructor generate a black placeholder.
        /// </summary>
        public GridLayout(Grid grid, BitmapSource place_holder_image)
        {
            _GridLayout(grid, place_holder_image);

        }

        /// <summary>
        /// Shared construction: sets defaults through properties (which write into _border), builds
        /// all slots, captions, the border and the drag line.
        /// </summary>
        public void _GridLayout(Grid grid, BitmapSource place_holder_image)
        {
            _debug_log.Enabled = false;
            PlaceHolderImage = place_holder_image;

            EnableSelectOnRightClick = true;
            EnableImageSwapping = true;

            _GridLineThickness = 1.0;
            ImageSelectedBorderThickness = 2;
            ImageSelectedIndicatorColour = Brushes.Green;

            _EnableImageCaptioning = true;
            _CaptionToImageRatio = 0.05;
            _CaptionLayout = new ImageLayoutParameters();
            _grid = grid;
            // Leaving the grid aborts any drag in progress.
            _grid.MouseLeave += new MouseEventHandler(_grid_MouseLeave);
            _camera_positions = new CameraPositioning(_max_images);
            _images = new Image[_max_images];
            _caption = new Label[_max_images];
            _writable_bm = new WriteableBitmap[_max_images];
            _grid.ShowGridLines = false;
            _grid.Background = Brushes.LightGray;
            GraphicsHelper gh = new GraphicsHelper();
            
            // Each iteration fully builds one slot, its placeholder pixels and its hidden caption.
            for (int i = 0; i < _max_images; i++)
            {
                // The lock object has to exist before SetImageByCameraNumber below locks on it.
                _images_sync = new object();
                _images[i] = new Image();
                _grid.Children.Add(_images[i]);
                _images[i].Visibility = Visibility.Hidden;
                
                _images[i].MouseLeftButtonDown += new MouseButtonEventHandler(GridLayout_MouseLeftButtonDown);
                _images[i].MouseLeftButtonUp += new MouseButtonEventHandler(GridLayout_MouseLeftButtonUp);
                _images[i].MouseRightButtonDown += new MouseButtonEventHandler(GridLayout_MouseRightButtonDown);
                _images[i].MouseMove += new MouseEventHandler(GridLayout_MouseMove);
                _images[i].MouseLeave += new MouseEventHandler(GridLayout_MouseLeave);
                _images[i].MouseEnter += new MouseEventHandler(GridLayout_MouseEnter);
                // Each size change recomputes the caption font for that slot.
                _images[i].SizeChanged += new SizeChangedEventHandler(GridLayout_SizeChanged);

                _images[i].Name = "ViewImage" + i.ToString();
                _images[i].Stretch = System.Windows.Media.Stretch.Fill;
                // Index stores the slot number so handlers can find the matching caption and
                // bitmap from the sender.
                _images[i].Tag = new ImageParameters(i);
                descriptor.AddValueChanged(_images[i], GridLayout_VisibilityChanged);
                opacity_descriptor.AddValueChanged(_images[i], GridLayout_OpacityChanged);
                // The placeholder is generated once, on the first pass, as a 320x240 black image
                // converted to Bgr24; later passes reuse it.
                if (PlaceHolderImage == null)
                {
                    PlaceHolderImage = gh.CreateImageSource(new Size(320.0, 240.0), Brushes.Black);
                    FormatConvertedBitmap f = new FormatConvertedBitmap(PlaceHolderImage, PixelFormats.Bgr24, PlaceHolderImage.Palette, 100.0);
                    PlaceHolderImage = f;
                }
                // Fills the slot mapped to camera i with placeholder pixels through the same path
                // as real frames.
                SetImageByCameraNumber(i, PlaceHolderImage);
                // Binds this slot's Image to its own writable bitmap.
                _images[i].Source = _writable_bm[i];
                ((ImageParameters)_images[i].Tag).HasImage = false;
                // Half the line thickness on each side leaves one full line of grid background
                // between neighbours; 1.0 gives 0.5 + 0.5.
                _images[i].Margin = new Thickness(_GridLineThickness / 2.0);

                _caption[i] = new Label();
                _grid.Children.Add(_caption[i]);
                // Captions ignore hit testing so clicks and moves reach the image beneath.
                _caption[i].IsHitTestVisible = false;
                _caption[i].Visibility = Visibility.Hidden;
            }

            _border.BorderThickness = new Thickness(ImageSelectedBorderThickness);
            _border.BorderBrush = ImageSelectedIndicatorColour;
            // Added after all images and captions, so with equal ZIndex the border draws above
            // them.
            _grid.Children.Add(_border);
            ((Panel)grid.Parent).Children.Add(_line);
            _line.Stroke = new SolidColorBrush(Colors.Green);
            _line.StrokeStartLineCap = PenLineCap.Round;
            _line.StrokeEndLineCap = PenLineCap.Triangle;
            _line.StrokeThickness = 35;
            _line.Opacity = 0.6;
            // The line ignores hit testing so the images under the pointer still receive
            // MouseEnter during a drag.
            _line.IsHitTestVisible = false;
            _line.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns the camera's current slot bitmap; if _AssignImage later allocates a new one, a
        /// caller still holds the old object.
        /// </summary>
        public ImageSource HookSource(int camera_number)
        {
            return _writable_bm[_camera_positions.GetIndex(camera_number)];
        }

        #endregion Constructors

        #region Image Events

        /// <summary>
        /// Keeps the caption font in proportion to the image size.
        /// </summary>
        void GridLayout_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _ResizeCaption((Image)sender);
        }

        /// <summary>
        /// The caption copies the image opacity, so drag dimming to 0.2 also dims its caption.
        /// </summary>
        void GridLayout_OpacityChanged(object sender, EventArgs e)
        {
            int index = ((ImageParameters)((Image)sender).Tag).Index;
            _caption[index].Opacity = ((Image)sender).Opacity;
        }

        void GridLayout_VisibilityChanged(object sender, EventArgs e)
        {
            _debug_log.WriteToLog("Visibility, " + ((ImageParameters)((Image)sender).Tag).Index.ToString() + ":" + ((Image)sender).Visibility.ToString());
        }

        /// <summary>
        /// Does not arm dragging or double-click detection; only selects and reports.
        /// </summary>
        private void GridLayout_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image i = (Image)sender;
            if (EnableSelectOnRightClick)
            {
                _DoMouseSelectedImage(i);
                _DoImageSelected(i, MouseButton.Right);
            }
        }

        /// <summary>
        /// Builds the event only when a handler is attached; IsActive is true whenever
        /// OriginalImage is non-null, which includes the placeholder.
        /// </summary>
        private void _DoImageSelected(Image image, MouseButton button)
        {
            if (ImageSelected != null)
            {
                ImageSelectedEventArgs e = new ImageSelectedEventArgs();
                e.Position = ((ImageParameters)image.Tag).Index;
                e.Camera = _camera_positions.GetCameraNumber(e.Position);
                e.Button = button;
                e.ImageContainer = image;
                if (((ImageParameters)image.Tag).OriginalImage != null)
                {
                    e.IsActive = true;
                }
                ImageSelected(this, e);
            }
        }

        /// <summary>
        /// An unmapped camera gives an index that IsVisible rejects, so the result is false.
        /// </summary>
        public bool IsCameraVisible(int camera_number)
        {
            return IsVisible(_camera_positions.GetIndex(camera_number));
        }

        public void SetImageByCameraNumber(int camera_number, BitmapSource bi)
        {
            // Images are stored according to their positions, not camera numbers.
            SetImageByPositionNumber(_camera_positions.GetIndex(camera_number), bi);
        }

        /// <summary>
        /// Marks HasImage true for every bitmap, including the placeholder passed by the Clear
        /// methods.
        /// </summary>
        public void SetImageByPositionNumber(int position_number, BitmapSource bi)
        {
            lock (_images_sync)
            {

                _AssignImage(position_number, bi);
                ((ImageParameters)_images[position_number].Tag).OriginalImage = bi;
                ((ImageParameters)_images[position_number].Tag).HasImage = true;
            }
        }

        /// <summary>
        /// Reuses the slot bitmap when width, height and format match, otherwise reallocates it and
        /// rebinds the Image, then copies every pixel.
        /// </summary>
        private void _AssignImage(int index, BitmapSource bi)
        {
            bool first = false;
            if (_writable_bm[index] == null)
            {
                first = true;
            }
            else if (_writable_bm[index].Width != bi.Width || _writable_bm[index].Height != bi.Height || _writable_bm[index].Format != bi.Format)
            {
                first = true;
            }
            if (first)
            {
                _writable_bm[index] = new WriteableBitmap(
                    bi.PixelWidth,
                    bi.PixelHeight,
                    bi.DpiX,
                    bi.DpiY,
                    bi.Format,
                    null);
                _images[index].Source = _writable_bm[index];
            }
            // Bytes per row rounded up to whole bytes; 320 pixels of Bgr24 (24 bits) gives (7680 +
            // 7) / 8 = 960, and 240 rows need 230400 bytes.
            int stride = (bi.PixelWidth * bi.Format.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * bi.PixelHeight];
            bi.CopyPixels(pixels, stride, 0);
            _writable_bm[index].WritePixels(
                new Int32Rect(0, 0, bi.PixelWidth, bi.PixelHeight),
                pixels, stride, 0);

        }

        /// <summary>
        /// Returns the stored source, which is the placeholder after a clear; the lock keeps a
        /// concurrent swap from changing the Tag mid-read.
        /// </summary>
        public BitmapSource GetImageByCameraNumber(int camera_number)
        {
            BitmapSource bi = null;
            lock (_images_sync)
            {
                bi = (BitmapSource) ((ImageParameters)_images[_camera_positions.GetIndex(camera_number)].Tag).OriginalImage;
            }
            return bi;
        }

        public BitmapSource GetImageByPositionNumber(int position_number)
        {
            BitmapSource bi = null;
            lock (_images_sync)
            {
                bi = (BitmapSource) ((ImageParameters)_images[position_number].Tag).OriginalImage;
            }
            return bi;
        }

        /// <summary>
        /// Clearing writes the placeholder pixels and stores it as the slot's source, so HasImage
        /// becomes true.
        /// </summary>
        public void ClearImageByCameraNumber(int camera_number)
        {
            //Images are stored according to their positions, not camera numbers.
            SetImageByCameraNumber(camera_number, PlaceHolderImage);
        }

        public void ClearImageByPositionNumber(int position_number)
        {
            SetImageByPositionNumber(position_number, PlaceHolderImage);
        }

        public void ClearCaptionbyCameraNumber(int camera_number)
        {
            ClearCaptionByPositionNumber(_camera_positions.GetIndex(camera_number));
        }

        /// <summary>
        /// Hides and empties the caption; a later _SetCaption can show it again.
        /// </summary>
        public void ClearCaptionByPositionNumber(int position_number)
        {
            _caption[position_number].Visibility = Visibility.Hidden;
            _caption[position_number].Content = string.Empty;
        }

        /// <summary>
        /// Appends one SplitParameters per description in the order the plugin reports them.
        /// </summary>
        public void AddPlugin(ISplitScreenPlugin plugin)
        {
            List<SplitDescriptions> lsd = plugin.GetDescriptions();
            foreach (SplitDescriptions sd in lsd)
            {
                _splits_p.Add(plugin.GetSplit(sd.Name));
            }
        }

        /// <summary>
        /// During a press, dims the slot under the pointer as the drop target (unless it is the
        /// start slot) and records it as _curr_index.
        /// </summary>
        void GridLayout_MouseEnter(object sender, MouseEventArgs e)
        {
            if ((_leftbtn_down) && !_was_doubleclick)
            {
                Image i = (Image)sender;
                if (((ImageParameters)i.Tag).Index != _init_index)
                {
                    i.Opacity = 0.2;
                }
                _curr_index = ((ImageParameters)i.Tag).Index;
            }
        }

        /// <summary>
        /// Restores full opacity when the pointer leaves a target slot; the start slot keeps its
        /// dimming.
        /// </summary>
        void GridLayout_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_leftbtn_down)
            {
                Image i = (Image)sender;
                if (((ImageParameters)i.Tag).Index != _init_index)
                {
                    i.Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Ends any press or drag without raising DragEnd or swapping, and undoes both dimmings.
        /// </summary>
        void _grid_MouseLeave(object sender, MouseEventArgs e)
        {
            _debug_log.WriteToLog("GRID Collapse Line");
            _mouse_move = false;
            _leftbtn_down = false;
            _line.Visibility = Visibility.Hidden;
            if (_curr_index >= 0) _images[_curr_index].Opacity = 1.0;
            if (_init_index >= 0) _images[_init_index].Opacity = 1.0;
        }

        /// <summary>
        /// Always hides and resets the line and restores both slot opacities; a swap happens only
        /// if the press became a drag.
        /// </summary>
        void GridLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _line.Visibility = Visibility.Hidden;
            _line.X1 = 0.0;
            _line.X2 = 0.0;
            _line.Y1 = 0.0;
            _line.Y2 = 0.0;
            if (_init_index >= 0) _images[_init_index].Opacity = 1.0;
            if (_curr_index >= 0) _images[_curr_index].Opacity = 1.0;
            if (_leftbtn_down)
            {
                _leftbtn_down = false;
                if (_mouse_move)
                {
                    _mouse_move = false;
                    DragImageEventArgs de = new DragImageEventArgs();
                    if (DragEnd != null)
                    {
                        de.StartIndex = _init_index;
                        de.EndIndex = _curr_index;
                        DragEnd(this, de);
                    }
                    _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
                    // A DragEnd handler can veto the swap through Cancel.
                    if (!de.Cancel)
                    {
                        _SwapPosition(_curr_index, _init_index);
                    }
                }
            }
        }

        /// <summary>
        /// Moves Tag data and captions between two slots; pixel buffers stay in place, so a slot
        /// that received placeholder data gets placeholder pixels written, while others keep their
        /// old pixels until the next Set call.
        /// </summary>
        private void _SwapPosition(int index1, int index2)
        {
            if ((index1 > -1) && (index2 > -1))
            {
                bool i1_ph = false;
                bool i2_ph = false;
                // Compared by reference against the placeholder before the swap, because
                // afterwards the Tags have moved.
                i1_ph = ((ImageParameters)_images[index1].Tag).OriginalImage == PlaceHolderImage;
                i2_ph = ((ImageParameters)_images[index2].Tag).OriginalImage == PlaceHolderImage;
                // The camera map decides whether the swap is allowed; nothing else changes if it
                // refuses.
                if (_camera_positions.Swap(index1, index2))
                {

                    _SwapImageControlContents(index1, index2);
                    // The Selected flag travelled with the data, so the border follows the
                    // selected picture to its new slot.
                    Image img = _GetSelected();
                    _SetSelectedBorder(img);
                    // Example: slot 2 shows a camera, slot 5 the placeholder; after swapping, slot
                    // 2 receives the placeholder data and is redrawn with placeholder pixels.
                    if (i2_ph) ClearImageByPositionNumber(index1);
                    if (i1_ph) ClearImageByPositionNumber(index2);
                }
            }
        }

        public int GetCameraNumberAtPosition(int position)
        {
            return _camera_positions.GetCameraNumber(position);
        }

        /// <summary>
        /// Moves a camera by swapping it with whatever occupies new_position; an unmapped camera or
        /// one already there changes nothing, and no drag events fire.
        /// </summary>
        public void SetCameraNumberAtPosition(int new_position, int camera)
        {
            int old_position = _camera_positions.GetIndex(camera);
            if (old_position > -1 && old_position != new_position)
            {
                _SwapPosition(old_position, new_position);
            }
        }

        /// <summary>
        /// Runs under the image lock so readers never see half-swapped Tags; Index is rewritten so
        /// each Tag again matches its slot.
        /// </summary>
        private void _SwapImageControlContents(int index1, int index2)
        {
            lock (_images_sync)
            {
                // Copy across the data ...
                ImageParameters ip1 = ((ImageParameters)_images[index1].Tag).CopyData();
                ImageParameters ip2 = ((ImageParameters)_images[index2].Tag).CopyData();
                // Set the correct position number of the data ...
                ip1.Index = index2;
                ip2.Index = index1;
                _images[index1].Tag = ip2;
                _images[index2].Tag = ip1;
                // Copy across the caption too ...
                string cap_content = (string)_caption[index1].Content;
                _caption[index1].Content = _caption[index2].Content;
                _caption[index2].Content = cap_content;
                Visibility v = _caption[index1].Visibility;
                _caption[index1].Visibility = _caption[index2].Visibility;
                _caption[index2].Visibility = v;
            }
        }

        /// <summary>
        /// Before a drag starts, waits for the pointer to move more than 4 pixels from the first
        /// click; afterwards it only stretches the line to the pointer.
        /// </summary>
        void GridLayout_MouseMove(object sender, MouseEventArgs e)
        {
            if (_leftbtn_down)
            {
                Image i = (Image)sender;
                Point p = e.GetPosition(i);
                if (!_mouse_move)
                {
                    // The threshold is measured relative to the image under the pointer, while
                    // _clickPosition was taken relative to the pressed image.
                    if ((Math.Abs(_clickPosition.X - p.X) > 4.0) || (Math.Abs(_clickPosition.Y - p.Y) > 4.0))
                    {
                        if (!_was_doubleclick)
                        {
                            // No drag is started in the single-slot layouts, since there is
                            // nothing to swap with.
                            if ((_current_split_p != "one") && (_current_split_p != "1"))
                            {
                                _mouse_move = true;
                                _line.X1 = _init_position.X;
                                _line.Y1 = _init_position.Y;
                                _line.X2 = _line.X1;
                                _line.Y2 = _line.Y1;
                                _line.Visibility = Visibility.Visible;
                                // The start slot is dimmed; the target gets dimmed by
                                // GridLayout_MouseEnter.
                                _images[_init_index].Opacity = 0.2;
                                if (DragBegin != null)
                                {
                                    DragImageEventArgs de = new DragImageEventArgs();
                                    de.StartIndex = _init_index;
                                    // At drag start this still equals StartIndex unless the
                                    // pointer has already entered another slot.
                                    de.EndIndex = _curr_index;
                                    DragBegin(this, de);
                                }
                                _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
                            }
                        }
                        else _was_doubleclick = false;
                    }
                }
                else
                {
                    // The line end uses parent coordinates to match the start point.
                    Point p1 = e.GetPosition((Panel)_grid.Parent);
                    _line.X2 = p1.X;
                    _line.Y2 = p1.Y;
                }
            }
        }

        /// <summary>
        /// Any index outside the slot range, such as -1 for an unmapped camera, counts as not
        /// visible.
        /// </summary>
        public bool IsVisible(int index)
        {
            bool visible = false;
            if ((index > -1) && (index < _images.Length))
            {
                if (_images[index].Visibility == System.Windows.Visibility.Visible)
                    visible = true;
            }
            return visible;
        }

        public Size GetSize(int camera_number)
        {
            return _GetSize(_camera_positions.GetIndex(camera_number));
        }

        /// <summary>
        /// Returns an empty size for hidden or unmeasured slots; if either side exceeds the cap it
        /// returns 640x480 outright, so 800x300 becomes 640x480 rather than a scaled size.
        /// </summary>
        public Size _GetSize(int index)
        {
            Size s = new Size();
            if (IsVisible(index))
            {
                if ((_images[index].ActualWidth > 0) && (_images[index].ActualHeight > 0))
                {
                    if ((_images[index].ActualWidth > 640) || (_images[index].ActualHeight > 480))
                    {
                        s = new Size(640, 480);
                    }
                    else s = new Size(_images[index].ActualWidth, _images[index].ActualHeight);
                }
            }
            return s;
        }

        /// <summary>
        /// Only clears the flags; the border stays where it was.
        /// </summary>
        private void _DeSelectAll()
        {
            for (int i = 0; i < _images.Length; i++)
            {
                ((ImageParameters)_images[i].Tag).Selected = false;
            }
            _debug_log.WriteToLog("Deselect All Fired");
        }

        /// <summary>
        /// The Selected flag is set even when the slot is hidden, but the border only moves to a
        /// visible slot.
        /// </summary>
        public void SetSelectedByCameraNumber(int camera_number)
        {
            _SetSelectedBorder(_images[_camera_positions.GetIndex(camera_number)]);
        }

        public void SetSelectedByPosition(int position_number)
        {
            _SetSelectedBorder(_images[position_number]);
        }

        /// <summary>
        /// Places the border over the image's cell and spans, then makes this the only selected
        /// slot.
        /// </summary>
        private void _SetSelectedBorder(Image image)
        {
            if (image != null)
            {
                if (image.Visibility == System.Windows.Visibility.Visible)
                {
                    Grid.SetRow(_border, Grid.GetRow(image));
                    Grid.SetColumn(_border, Grid.GetColumn(image));
                    Grid.SetRowSpan(_border, Grid.GetRowSpan(image));
                    Grid.SetColumnSpan(_border, Grid.GetColumnSpan(image));
                    _border.Visibility = Visibility.Visible;
                }
                _DeSelectAll();
                ((ImageParameters)image.Tag).Selected = true;
                _debug_log.WriteToLog("Selected Image : " + ((ImageParameters)image.Tag).Index.ToString());
            }
        }

        private Thickness _GetImageMargin()
        {
            return new Thickness((_GridLineThickness / 2.0) + ImageSelectedBorderThickness);
        }

        /// <summary>
        /// Gives each visible slot's caption the same cell and spans, an inset margin (1.0 line and
        /// 2 border give 2.5) and auto size, then restyles it; slots without a real image and
        /// hidden slots keep their captions hidden.
        /// </summary>
        private void _DrawCaptioning()
        {
            for (int i = 0; i < _images.Length; i++)
            {
                if (_images[i].Visibility == System.Windows.Visibility.Visible)
                {
                    Grid.SetRow(_caption[i], Grid.GetRow(_images[i]));
                    Grid.SetColumn(_caption[i], Grid.GetColumn(_images[i]));
                    Grid.SetRowSpan(_caption[i], Grid.GetRowSpan(_images[i]));
                    Grid.SetColumnSpan(_caption[i], Grid.GetColumnSpan(_images[i]));
                    _caption[i].Margin = new Thickness((_GridLineThickness / 2.0) + ImageSelectedBorderThickness);
                    _caption[i].Height = Double.NaN;
                    _caption[i].Width = Double.NaN;
                    _caption[i].FontSize = 8.0;
                    // Shows the caption only if captioning is enabled; the font size 8 set above
                    // is overridden when the image already has a size.
                    _SetCaptionProperties(i, true);
                    if (!((ImageParameters)_images[i].Tag).HasImage)
                        _caption[i].Visibility = Visibility.Hidden;
                }
                else _caption[i].Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Restyles every caption without changing visibility; SetCaptionProperties exposes this
        /// for use after CaptionLayout changes.
        /// </summary>
        private void _SetCaptionProperties()
        {
            for (int i = 0; i < _caption.Length; i++)
            {
                _SetCaptionProperties(i, false);
            }
        }

        public void SetCaptionProperties()
        {
            _SetCaptionProperties();
        }

        /// <summary>
        /// Resizes the caption, applies text colour and background under the caption lock, and
        /// changes visibility only when set_visibility is true.
        /// </summary>
        private void _SetCaptionProperties(int index, bool set_visibility)
        {
            byte ab;
            lock (_sync_caption)
            {
                _ResizeCaption(_images[index]);
                _caption[index].Foreground = new SolidColorBrush(Color.FromArgb(_CaptionLayout.Caption.TextColour.A,
                    _CaptionLayout.Caption.TextColour.R, _CaptionLayout.Caption.TextColour.G, _CaptionLayout.Caption.TextColour.B));
                // The background alpha comes from the layout but becomes 0 (fully transparent)
                // when the text background is disabled.
                ab = (byte)_CaptionLayout.Caption.TextBackgroundAlphaBlend;
                if (!_CaptionLayout.Caption.EnableTextBackgroud)
                {
                    ab = 0;
                }
                _caption[index].Background = new SolidColorBrush(Color.FromArgb(ab,
                    _CaptionLayout.Caption.TextBackgroundColour.R, _CaptionLayout.Caption.TextBackgroundColour.G, _CaptionLayout.Caption.TextBackgroundColour.B));
                if ((_EnableImageCaptioning) && (set_visibility))
                    _caption[index].Visibility = Visibility.Visible;
                if ((set_visibility) && (!_EnableImageCaptioning))
                    _caption[index].Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Uses the image's smaller side, so a slot that is not laid out yet gives 0 and nothing
        /// changes.
        /// </summary>
        private void _ResizeCaption(Image image)
        {
            double square = (image.ActualHeight < image.ActualWidth) ? image.ActualHeight : image.ActualWidth;
            _font_size = square * _CaptionToImageRatio;
            if (_font_size > 0.0)
            {
                int index = ((ImageParameters)image.Tag).Index;
                _caption[index].FontSize = _font_size;
                // Only a non-empty caption is re-measured; positioning still happens for empty
                // ones.
                if (!string.IsNullOrEmpty((string)_caption[index].Content))
                    _FormatCaption(index, (string)_caption[index].Content);
                _PositionCaption(index);
            }
        }

        public void CaptionImageByCameraNumber(int camera, string[] message)
        {
            _SetCaption(_camera_positions.GetIndex(camera), message);
        }

        public void CaptionImageByPositionNumber(int position, string[] message)
        {
            _SetCaption(position, message);
        }

        /// <summary>
        /// Joins the lines with newlines and shows the caption only when captioning is on, the slot
        /// has a real image and is visible; it never hides here.
        /// </summary>
        private void _SetCaption(int index, string[] message)
        {
            string multi_line_message = string.Empty;
            for (int i = 0; i < message.Length; i++)
            {
                // A newline is added only once text exists, so leading empty lines vanish: {"",
                // "A"} gives "A", while {"A", "", "B"} keeps its blank middle line.
                if (!string.IsNullOrEmpty(multi_line_message)) multi_line_message += Environment.NewLine;
                multi_line_message += message[i];
            }
            _caption[index].Content = multi_line_message;
            _FormatCaption(index, multi_line_message);
            if ((_EnableImageCaptioning) && (((ImageParameters)_images[index].Tag).HasImage) && (_images[index].Visibility == System.Windows.Visibility.Visible))
            {
                if (_caption[index].Visibility != System.Windows.Visibility.Visible)
                    _caption[index].Visibility = Visibility.Visible;
            }
        }

        private void _ArrangeHeaderFooterCaption(int index)
        {
            _caption[index].Margin = new Thickness(_GridLineThickness / 2.0, _GridLineThickness / 2.0, _GridLineThickness / 2.0, 0);
            _images[index].Margin = new Thickness(_GridLineThickness / 2.0, _caption[index].Width + (_GridLineThickness / 2.0), _GridLineThickness / 2.0, _GridLineThickness / 2.0);
        }

        /// <summary>
        /// Starts at top left, then applies the flags in order, so when both Top and Bottom are set
        /// Bottom wins, and Right wins over Left.
        /// </summary>
        private void _PositionCaption(int index)
        {
            _caption[index].HorizontalAlignment = HorizontalAlignment.Left;
            _caption[index].VerticalAlignment = VerticalAlignment.Top;
            lock(_sync_caption)
            {
                if ((_CaptionLayout.Caption.CaptionAndTextPositioning & CaptionAndTextPositioning.Top) == CaptionAndTextPositioning.Top)
                {
                    _caption[index].VerticalAlignment = VerticalAlignment.Top;
                }
                if ((_CaptionLayout.Caption.CaptionAndTextPositioning & CaptionAndTextPositioning.Bottom) == CaptionAndTextPositioning.Bottom)
                {
                    _caption[index].VerticalAlignment = VerticalAlignment.Bottom;
                }
                if ((_CaptionLayout.Caption.CaptionAndTextPositioning & CaptionAndTextPositioning.Left) == CaptionAndTextPositioning.Left)
                {
                    _caption[index].HorizontalAlignment = HorizontalAlignment.Left;
                }
                if ((_CaptionLayout.Caption.CaptionAndTextPositioning & CaptionAndTextPositioning.Right) == CaptionAndTextPositioning.Right)
                {
                    _caption[index].HorizontalAlignment = HorizontalAlignment.Right;
                }
            }

        }

        /// <summary>
        /// Sets the label height to the measured text height with no padding, so the caption fits
        /// its lines; the width stays automatic.
        /// </summary>
        private void _FormatCaption(int index, string multi_line_message)
        {
            // Create the initial formatted text string.
            Typeface tf = new Typeface(_caption[index].FontFamily, _caption[index].FontStyle, _caption[index].FontWeight, _caption[index].FontStretch);
            GraphicsHelper gh = new GraphicsHelper();
            FormattedText frmTxt = gh.GetTextFormat(multi_line_message, tf, _caption[index].FontSize, _caption[index].Foreground);
            _caption[index].Height = frmTxt.Height;
            _caption[index].Padding = new Thickness(0);
        }

        /// <summary>
        /// Returns the first slot with Selected set, or null when none is selected.
        /// </summary>
        private Image _GetSelected()
        {
            Image img = null;
            for (int i = 0; i < _images.Length; i++)
            {
                if (((ImageParameters)_images[i].Tag).Selected)
                {
                    img = _images[i];
                    break;
                }
            }
            return img;
        }

        public int GetSelectedPositionNumber()
        {
            int index = 0;
            lock (_images_sync)
            {
                Image img = _GetSelected();
                // Position 0 is returned when nothing is selected yet. The lock guards against
                // tag replacement during a swap.
                if (img != null)
                    index = ((ImageParameters)img.Tag).Index;    
            }
            return index;
        }

        /// <summary>
        /// With no selection this reports the camera mapped to position 0.
        /// </summary>
        public int GetSelectedCameraNumber()
        {
            int index = GetSelectedPositionNumber();
            int camera_number = _camera_positions.GetCameraNumber(index);
            // To allow us to have the position number even if there is no camera...
            if (((ImageParameters)_images[index].Tag).OriginalImage == null)
                camera_number = -1;
            return camera_number;
        }

        /// <summary>
        /// Records the pressed slot as both start and current drag index, then selects it; when the
        /// current or previous split is "1" it sets the flag directly and draws the border only
        /// outside full screen.
        /// </summary>
        private void _DoMouseSelectedImage(Image image)
        {
            _init_index = ((ImageParameters)image.Tag).Index;
            _curr_index = _init_index;
            if ((_last_split_p != "1") && (_current_split_p != "1"))
            {
                _SetSelectedBorder(image);
            }
            else
            {
                _DeSelectAll();
                ((ImageParameters)image.Tag).Selected = true;
                if (_current_split_p != "1")
                    _SetSelectedBorder(image);
                _debug_log.WriteToLog("Selecting New Image : " + ((ImageParameters)image.Tag).Index.ToString());
            }
        }

        /// <summary>
        /// Order matters: the press point and drag arming come first, selection next, then the
        /// double-click check, and ImageSelected is raised last after any split change.
        /// </summary>
        void GridLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _init_position = e.GetPosition((Panel)_grid.Parent);
            // Pressing only arms a drag when swapping is enabled.
            _leftbtn_down = EnableImageSwapping;
            Image i = (Image)sender;
            _DoMouseSelectedImage(i);
            // A double-click in a multi-slot layout switches the clicked slot to full screen; a
            // double-click in full screen restores the split held in _last_split_p.
            if (_DetectDoubleClick(sender, e))
            {
                _was_doubleclick = true;
                if (_current_split_p != "1")
                {
                    // Kept so both names can be put back if a handler cancels.
                    string prev_last = _last_split_p;
                    _last_split_p = _current_split_p;
                    _current_split_p = "1";
                    _debug_log.WriteToLog("DBL Click, prev:" + _last_split_p + ", curr:" + _current_split_p);
                    SplitChangeEventArgs as_e = new SplitChangeEventArgs();
                    as_e.InitiatedFromImageDblClick = true;
                    as_e.NewSplit = _current_split_p;
                    as_e.PreviousSplit = _last_split_p;
                    as_e.Cancel = false;
                    if (BeforeSplitChange != null)
                    {
                        BeforeSplitChange(this, as_e);
                    }
                    if (!as_e.Cancel)
                    {
                        int pos = ((ImageParameters)((Image)sender).Tag).Index;
                        // Unlike _SetSplitPlugin, this path fires the events itself. It records
                        // "1" as current before BeforeSplitChange, and the previous values are
                        // restored if the change is cancelled.
                        SetPositionFullScreen(pos);
                        if (AfterSplitChange != null)
                        {
                            AfterSplitChange(this, as_e);
                        }
                    }
                    else
                    {
                        _current_split_p = _last_split_p;
                        _last_split_p = prev_last;
                    }
                }
                else
                {
                    // Example: last "four", current "1"; _SetSplitPlugin sets current to "four"
                    // and last to "1", then this line sets last to "four" as well.
                    _SetSplitPlugin(_last_split_p, true);
                    _last_split_p = _current_split_p;
                }
            }
            _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
            _DoImageSelected(i, System.Windows.Input.MouseButton.Left);
        }

        public void SetCameraFullScreen(int camera)
        {
            SetPositionFullScreen(_camera_positions.GetIndex(camera));
        }

        /// <summary>
        /// Shows only the given slot and removes every row and column, so the grid has one cell and
        /// the slot fills it; it does not change the split names or raise events.
        /// </summary>
        public void SetPositionFullScreen(int position)
        {
            for (int i = 0; i < _images.Length; i++)
            {
                if (i != position)
                {
                    _images[i].Visibility = Visibility.Hidden;
                }
            }
            _images[position].Visibility = Visibility.Visible;
            _RemoveGridRowsCols();
            _DrawCaptioning();
        }

        /// <summary>
        /// Public change that counts as not coming from a double-click; in single-slot layouts it
        /// also selects slot 0 if it is visible and not yet selected.
        /// </summary>
        public void SetSplitPlugin(string split_name)
        {
            _SetSplitPlugin(split_name, false);
            if ((_current_split_p == "1") || (_current_split_p == "one"))
            {
                if (_images[0].Visibility == System.Windows.Visibility.Visible)
                {
                    if (!((ImageParameters)_images[0].Tag).Selected)
                    {
                        _SetSelectedBorder(_images[0]);
                    }
                }
            }
        }

        public string GetSplitPlugin()
        {
            return _current_split_p;
        }

        /// <summary>
        /// Does nothing when the name equals the current split; otherwise asks BeforeSplitChange,
        /// then hides everything, rebuilds rows and columns, shows the first N slots and records
        /// the names.
        /// </summary>
        private void _SetSplitPlugin(string split_name, bool from_image_dblclick)
        {
            _debug_log.WriteToLog("Split Change B4, prev:" + _current_split_p + ", curr:" + split_name);
            if (split_name != _current_split_p)
            {
                SplitChangeEventArgs e = new SplitChangeEventArgs();
                e.InitiatedFromImageDblClick = from_image_dblclick;
                e.NewSplit = split_name;
                e.PreviousSplit = _current_split_p;
                e.Cancel = false;
                _debug_log.WriteToLog("Split Change AF, prev:" + _current_split_p + ", curr:" + split_name);
                if (BeforeSplitChange != null)
                {
                    BeforeSplitChange(this, e);
                }
                if (!e.Cancel)
                {
                    // The border is hidden first and only shown again if the selected slot is
                    // still visible in the new layout.
                    _border.Visibility = Visibility.Hidden;
                    _HideImages();
                    _RemoveGridRowsCols();
                    int images = 0;
                    if ((split_name == "one") || (split_name == "1"))
                    {
                        images = 1;
                        _images[0].Visibility = Visibility.Visible;
                    }
                    if ((split_name == "four") || (split_name == "4"))
                    {
                        images = 4;
                        _AddColumnsRows(2, 2);
                    }
                    if ((split_name == "six") || (split_name == "6"))
                    {
                        images = 6;
                        _DoSixSplit();
                    }
                    if ((split_name == "nine") || (split_name == "9"))
                    {
                        images = 9;
                        _AddColumnsRows(3, 3);
                    }
                    if ((split_name == "ten") || (split_name == "10"))
                    {
                        images = 10;
                        _DoTenSplit();
                    }
                    if ((split_name == "sixteen") || (split_name == "16"))
                    {
                        images = 16;
                        _AddColumnsRows(4, 4);
                    }
                    // "thirtytwo" shows 36 slots on a 6x6 grid.
                    if ((split_name == "thirtytwo") || (split_name == "32"))
                    {
                        images = 36;
                        _AddColumnsRows(6, 6);
                    }
                    // Plugin splits are only searched when no built-in name matched.
                    if (images == 0)
                    {
                        // Then must be one of the plugins, check those ...
                        foreach (SplitParameters sp in _splits_p)
                        {
                            if (sp.Name == split_name)
                            {
                                images = sp.Split;
                                _DoPluginSplit(sp);
                            }
                        }
                    }
                    // An unknown name falls back to the 4x4 layout but is still recorded as the
                    // current split.
                    if (images == 0)
                    {
                        // this is just the default!
                        images = 16;
                        _AddColumnsRows(4, 4);
                    }
                    // Slots 0 to images-1 are shown, so every layout must place exactly those
                    // slots.
                    for (int i = 0; i < images; i++)
                    {
                        _images[i].Visibility = Visibility.Visible;
                    }
                    // The previous name is saved before the new one overwrites it.
                    _last_split_p = _current_split_p;
                    _current_split_p = split_name;

                    Image selected = _GetSelected();
                    if (selected != null)
                    {
                        if (selected.Visibility == System.Windows.Visibility.Visible)
                        {
                            _debug_log.WriteToLog("Selected Image : " + ((ImageParameters)selected.Tag).Index.ToString());
                            _SetSelectedBorder(selected);
                        }
                    }
                    // Captions are redrawn before AfterSplitChange so handlers see the final
                    // layout.
                    _DrawCaptioning();
                    if (AfterSplitChange != null)
                    {
                        AfterSplitChange(this, e);
                    }
                    _debug_log.WriteToLog("Split Change LF, prev:" + _current_split_p + ", curr:" + split_name);
                }
            }
        }

        /// <summary>
        /// Fills cells row by row and resets spans left over from the six- or ten-split; in a 3x3
        /// grid slot 4 lands at row 1, column 1.
        /// </summary>
        private void _AddColumnsRows(int columns, int rows)
        {
            _DrawColumns(columns);
            _DrawRows(rows);

            int image_index = 0;

            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    Grid.SetColumn(_images[image_index], column);
                    Grid.SetRow(_images[image_index], row);
                    Grid.SetColumnSpan(_images[image_index], 1);
                    Grid.SetRowSpan(_images[image_index], 1);
                    image_index++;
                }
            }
        }

        /// <summary>
        /// Positions only as many slots as the plugin gives parameters for, with the plugin's own
        /// spans.
        /// </summary>
        private void _DoPluginSplit(SplitParameters split_params)
        {
            _DrawColumns(split_params.Columns);
            _DrawRows(split_params.Rows);
            for (int i = 0; i < split_params.ImagePositionParameters.Length; i++)
            {
                Grid.SetColumn(_images[i], split_params.ImagePositionParameters[i].Column);
                Grid.SetRow(_images[i], split_params.ImagePositionParameters[i].Row);
                Grid.SetColumnSpan(_images[i], split_params.ImagePositionParameters[i].ColumnSpan);
                Grid.SetRowSpan(_images[i], split_params.ImagePositionParameters[i].RowSpan);
            }
        }

        private void _DoSixSplit()
        {
            _DrawColumns(3);
            _DrawRows(3);
            // The six-split uses a 3x3 grid with position 0 spanning 2x2. The spans of the other
            // five are reset to 1.
            Grid.SetColumn(_images[0], 0);
            Grid.SetRow(_images[0], 0);
            Grid.SetColumnSpan(_images[0], 2);
            Grid.SetRowSpan(_images[0], 2);
            // Slots 1 and 2 fill the right column beside slot 0, and slots 3 to 5 fill the bottom
            // row.
            Grid.SetColumn(_images[1], 2);
            Grid.SetRow(_images[1], 0);
            Grid.SetColumn(_images[2], 2);
            Grid.SetRow(_images[2], 1);
            Grid.SetColumn(_images[3], 0);
            Grid.SetRow(_images[3], 2);
            Grid.SetColumn(_images[4], 1);
            Grid.SetRow(_images[4], 2);
            Grid.SetColumn(_images[5], 2);
            Grid.SetRow(_images[5], 2);
            for (int i = 1; i < 6; i++)
            {
                Grid.SetColumnSpan(_images[i], 1);
                Grid.SetRowSpan(_images[i], 1);
            }
        }

        private void _DoCustomSplit(int rows, int columns, ImagePosition[] image_positions)
        {
            _DrawRows(rows);
            _DrawColumns(columns);
            for (int i = 0; i < image_positions.Length; i++)
            {
                Grid.SetColumn(_images[i], image_positions[i].Column);
                Grid.SetRow(_images[i], image_positions[i].Row);
                Grid.SetColumnSpan(_images[i], image_positions[i].ColumnSpan);
                Grid.SetRowSpan(_images[i], image_positions[i].RowSpan);
            }
        }

        private void _DoTenSplit()
        {
            _DrawColumns(4);
            _DrawRows(4);
            // The ten-split uses a 4x4 grid with two 2x2 images on top and eight single cells
            // below. The spans of the single cells are reset to 1.
            Grid.SetColumn(_images[0], 0);
            Grid.SetRow(_images[0], 0);
            Grid.SetColumnSpan(_images[0], 2);
            Grid.SetRowSpan(_images[0], 2);
            Grid.SetColumn(_images[1], 2);
            Grid.SetRow(_images[1], 0);
            Grid.SetColumnSpan(_images[1], 2);
            Grid.SetRowSpan(_images[1], 2);
            // Slots 2 to 5 fill row 2 and slots 6 to 9 fill row 3, left to right.
            Grid.SetColumn(_images[2], 0);
            Grid.SetRow(_images[2], 2);
            Grid.SetColumn(_images[3], 1);
            Grid.SetRow(_images[3], 2);
            Grid.SetColumn(_images[4], 2);
            Grid.SetRow(_images[4], 2);
            Grid.SetColumn(_images[5], 3);
            Grid.SetRow(_images[5], 2);
            Grid.SetColumn(_images[6], 0);
            Grid.SetRow(_images[6], 3);
            Grid.SetColumn(_images[7], 1);
            Grid.SetRow(_images[7], 3);
            Grid.SetColumn(_images[8], 2);
            Grid.SetRow(_images[8], 3);
            Grid.SetColumn(_images[9], 3);
            Grid.SetRow(_images[9], 3);
            for (int i = 2; i < 10; i++)
            {
                Grid.SetColumnSpan(_images[i], 1);
                Grid.SetRowSpan(_images[i], 1);
            }
        }

        /// <summary>
        /// Appends definitions with default star sizing, so cells share space equally; callers
        /// clear the old ones first.
        /// </summary>
        private void _DrawColumns(int columns)
        {
            for (int i = 0; i < columns; i++)
            {
                ColumnDefinition cc = new ColumnDefinition();
                _grid.ColumnDefinitions.Add(cc);
            }
        }

        private void _DrawRows(int rows)
        {
            for (int i = 0; i < rows; i++)
            {
                RowDefinition rd = new RowDefinition();
                _grid.RowDefinitions.Add(rd);
            }
        }

        private void _RemoveGridRowsCols()
        {
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();
        }

        /// <summary>
        /// Only removes rows and columns; images keep their visibility and cell settings, so
        /// visible slots end up stacked in the single remaining cell.
        /// </summary>
        public void Clear()
        {
            _RemoveGridRowsCols();
        }

        private void _HideImages()
        {
            for (int i = 0; i < _max_images; i++)
            {
                _images[i].Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A press counts as the second half of a double-click when it comes within 300 ms of the
        /// first and lands less than 4 pixels away on both axes; both values are fixed here rather
        /// than read from system settings.
        /// </summary>
        private bool _DetectDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UIElement mvElt = sender as UIElement;

            DateTime thisClick = System.DateTime.Now;
            TimeSpan elapsed = thisClick - _lastClick;
            bool dbl_click_detected = false;
            // A late press, or one with no pending first click, becomes the new first click;
            // example: first at (10,10), second 200 ms later at (12,11) gives true.
            if ((elapsed.TotalMilliseconds > 300) || !_firstClickDone)
            {
                _clickPosition = e.GetPosition(mvElt);
                _firstClickDone = true;
                _lastClick = System.DateTime.Now;
            }
            else
            {
                Point p = e.GetPosition(mvElt);
                if ((Math.Abs(_clickPosition.X - p.X) < 4.0) && (Math.Abs(_clickPosition.Y - p.Y) < 4.0))
                    dbl_click_detected = true;
                else dbl_click_detected = false;

                // Any second press, matching or not, ends the pair so the next press starts over.
                _firstClickDone = false;
            }
            return dbl_click_detected;
        }
        #endregion Image Events
    }
}
