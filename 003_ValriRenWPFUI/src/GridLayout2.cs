/*
 * Shows camera images in a WPF Grid that has a fixed number of slots, 36 by default, each slot an
 * Image with a Label caption laid over it, plus one shared selection Border and one Line that
 * marks a drag. The constructors call _GridLayout, which builds every control, hooks up the mouse
 * handlers and fills each slot's WriteableBitmap from a placeholder. Frames come in through
 * SetImageByPositionNumber, which finds a slot through the CameraPositioning2 map, copies the
 * pixels into that slot's bitmap and records state in the ImageParameters held in the Image's Tag.
 * Changing the split rebuilds the Grid's rows, columns and placement. Mouse handlers select a
 * slot, switch to a single view on double-click and swap two slots by dragging, raising events
 * that can cancel a split change or a drag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Input;

using System.ComponentModel;

using VideoClipBuilder.Common;
using ValriRen.Utilities.Logging;
using ValriRen.WPF.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.WPF.UI
{
  /// <summary>
  /// Keeps three arrays indexed by slot: _images, _caption and _writable_bm. Each slot's
  /// ImageParameters.Index must equal that slot's array position, so swapping slots rewrites Index.
  /// </summary>
  public class GridLayout2
  {
    /// <summary>
    /// The host Grid. Its Parent is cast to Panel to hold the drag line and to give mouse
    /// coordinates, so the Grid must sit directly in a Panel.
    /// </summary>
    private Grid _grid;

    #region crap

    /// <summary>
    /// Where the first click of a possible double-click landed, relative to the clicked element;
    /// MouseMove also measures its 4-pixel drag threshold from this point.
    /// </summary>
    private System.Windows.Point _clickPosition;

    /// <summary>
    /// Sets the size of every per-slot array once, in _GridLayout. Changing it later through
    /// MaximumImagePositions does not resize them.
    /// </summary>
    private int _max_images = 36;

    /// <summary>
    /// Time of the last click that started a click pair; _DetectDoubleClick compares it with a 300
    /// ms window.
    /// </summary>
    private DateTime _lastClick = DateTime.Now;

    /// <summary>
    /// True while a first click is waiting for a possible second one.
    /// </summary>
    private bool _firstClickDone = false;
    /// <summary>
    /// Set on left-button-down only when EnableImageSwapping is on, so all drag tracking stays
    /// inactive while swapping is disabled.
    /// </summary>
    private bool _leftbtn_down = false;
    /// <summary>
    /// Becomes true once the cursor has moved more than 4 pixels with the button held, which turns
    /// a press into a drag.
    /// </summary>
    private bool _mouse_move = false;

    /// <summary>
    /// Drag indicator drawn from the press point to the cursor. It lives in the Grid's parent panel
    /// so it can cross cell boundaries.
    /// </summary>
    private Line _line = new Line();
    /// <summary>
    /// Start of the drag line, in the parent panel's coordinates.
    /// </summary>
    private System.Windows.Point _init_position;
    /// <summary>
    /// Slot where the press began, the drag source. It stays -1 until the first click.
    /// </summary>
    private int _init_index = -1;
    /// <summary>
    /// Slot under the cursor during a drag, the drop target; MouseEnter updates it.
    /// </summary>
    private int _curr_index = -1;

    private List<string> _split_names = new List<string>();

    /// <summary>
    /// Current split name. Code compares it with both word and digit forms such as "one" and "1".
    /// </summary>
    private string _current_split_p = string.Empty;
    /// <summary>
    /// Split to restore when a double-click leaves the single view.
    /// </summary>
    private string _last_split_p = string.Empty;

    /// <summary>
    /// Set by a double-click so that the next movement past the threshold clears it instead of
    /// starting a drag.
    /// </summary>
    private bool _was_doubleclick = false;

    /// <summary>
    /// Selection frame. It is moved onto the selected image's cells rather than drawn on the image.
    /// </summary>
    private Border _border = new Border();

    private Label[] _caption;
    private Image[] _images;

    private Dictionary<int, UILoginParameters> _login_parameters = new Dictionary<int, UILoginParameters>();

    /// <summary>
    /// Lock for slot data (Tags and pixel copies). It is assigned inside the construction loop, and
    /// the object from the last pass is the one used afterwards.
    /// </summary>
    private object _images_sync;

    /// <summary>
    /// Descriptor used to attach a visibility-change callback to each Image without subclassing.
    /// </summary>
    private DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(UIElement));
    /// <summary>
    /// Descriptor used to attach an opacity-change callback, so each caption can follow its image's
    /// opacity.
    /// </summary>
    private DependencyPropertyDescriptor opacity_descriptor = DependencyPropertyDescriptor.FromProperty(UIElement.OpacityProperty, typeof(UIElement));

    /// <summary>
    /// Maps cameras to slot positions. Every camera-based method resolves its slot through this
    /// map.
    /// </summary>
    private CameraPositioning2 _camera_positions;

    #endregion
    #region delegates

    #region DragBegin

    /// <summary>
    /// DragBegin fires when a drag crosses the move threshold. DragEnd fires on release, and its
    /// Cancel decides whether the swap happens.
    /// </summary>
    public delegate void DragBeginDelegate(Object sender, DragImageEventArgs e);
    public event DragBeginDelegate DragBegin;
    public event DragBeginDelegate DragEnd;

    #endregion
    #region BeforeSplitChange

    /// <summary>
    /// Passed to BeforeSplitChange and then to AfterSplitChange as the same object. Setting Cancel
    /// in the Before handler stops the layout change.
    /// </summary>
    public class SplitChangeEventArgs : EventArgs
    {
      public string PreviousSplit { get; set; }

      public string NewSplit { get; set; }

      public bool InitiatedFromImageDblClick { get; set; }

      public bool Cancel { get; set; }
    }

    public delegate void SplitChangeDelegate(Object sender, SplitChangeEventArgs e);

    public event SplitChangeDelegate BeforeSplitChange;
    public event SplitChangeDelegate AfterSplitChange;

    #endregion
    #region ImageSelected

    #region ImageSelectedEventArgs

    /// <summary>
    /// Raised for left clicks and, when enabled, right clicks on a slot. Position is the slot index
    /// and Camera is a copy of that slot's camera.
    /// </summary>
    public class ImageSelectedEventArgs : EventArgs
    {
      private Int32 _position;
      private CameraPositioning2.GRID_CAMERA _camera;
      private string _camera_name;
      private bool _active;
      private MouseButton _button;
      private Image _image_container;

      #region properties

      public Int32 Position
      {
        get { return _position; }
        set { _position = value; }
      }

      public CameraPositioning2.GRID_CAMERA Camera
      {
        get { return _camera; }
        set { _camera = value; }
      }

      public string CameraName
      {
        get { return _camera_name; }
        set { _camera_name = value; }
      }

      public bool IsActive
      {
        get { return _active; }
        set { _active = value; }
      }

      public MouseButton Button
      {
        get { return _button; }
        set { _button = value; }
      }

      public Image ImageContainer
      {
        get { return _image_container; }
        set { _image_container = value; }
      }

      #endregion

      /// <summary>
      /// Defaults used when the event is not filled in: no position (-1), inactive, empty name.
      /// </summary>
      public ImageSelectedEventArgs()
      {
        IsActive = false;
        Position = -1;
        Camera = new CameraPositioning2.GRID_CAMERA();
        CameraName = string.Empty;
      }
    }

    #endregion

    public delegate void ImageSelectedDelegate(Object sender, ImageSelectedEventArgs e);

    public event ImageSelectedDelegate ImageSelected;

    #endregion
    #endregion
    #region public properties

    #region mouse right-click

    /// <summary>
    /// When true, a right click selects the slot and raises ImageSelected, but never starts a drag.
    /// </summary>
    public bool EnableSelectOnRightClick { get; set; }

    #endregion

    #region highlights

    /// <summary>
    /// Maps to the drag line's stroke. _GridLayout sets its own green stroke during construction,
    /// so only values set after construction take effect.
    /// </summary>
    public System.Windows.Media.Brush ImageSwapIndicatorColour
    {
      get
      {
        return _line.Stroke;
      }
      set
      {
        _line.Stroke = value;
      }
    }

    public System.Windows.Media.Brush ImageSelectedIndicatorColour
    {
      get
      {
        return _border.BorderBrush;
      }
      set
      {
        _border.BorderBrush = value;
      }
    }

    /// <summary>
    /// Reads only the Right side of the border thickness and truncates it to int; the setter
    /// applies one value to all four sides.
    /// </summary>
    public int ImageSelectedBorderThickness
    {
      get
      {
        return (int)(_border.BorderThickness.Right);
      }
      set
      {
        _border.BorderThickness = new Thickness(value);
      }
    }

    public bool EnableImageSwapping { get; set; }

    public System.Windows.Media.Imaging.BitmapSource PlaceHolderImage { get; set; }

    #endregion

    #region grid lines

    /// <summary>
    /// Grid lines are the Grid background showing through the gaps left by each image's margin, so
    /// this colour is the line colour.
    /// </summary>
    public System.Windows.Media.Brush GridLineColour
    {
      get
      {
        return _grid.Background;
      }
      set
      {
        _grid.Background = value;
      }
    }

    private double _GridLineThickness;
    /// <summary>
    /// Only stored here. It takes effect in margins computed later (_DrawCaptioning,
    /// _GetImageMargin), not on margins already applied.
    /// </summary>
    public double GridLineThickness
    {
      get
      {
        return _GridLineThickness;
      }
      set
      {
        _GridLineThickness = value;
      }
    }

    #endregion

    #region captioning

    private bool _EnableImageCaptioning;
    public bool EnableImageCaptioning
    {
      get
      {
        return _EnableImageCaptioning;
      }
      // Recomputes every caption. Visibility is set when captioning is off (hide) or when the slot
      // is visible and has an image (show). Slots that are hidden or have no image keep their
      // current caption visibility when captioning is turned on.
      set
      {
        _EnableImageCaptioning = value;
        for(var ctr=0;ctr<_caption.Length;ctr++)
        {
          // Casts each Tag to ImageParameters, so this setter needs _GridLayout to have run first.
          _SetCaptionProperties(ctr, !_EnableImageCaptioning || ((_images[ctr].Visibility == Visibility.Visible) && ((ImageParameters)_images[ctr].Tag).HasImage));
        }
      }
    }
    private double _CaptionToImageRatio;
    public double CaptionToImageRatio
    {
      get
      {
        return _CaptionToImageRatio;
      }
      // Resizes every caption at once. Font size is the image's shorter side times this ratio, so
      // 0.05 on a 400x300 image gives 15.
      set
      {
        _CaptionToImageRatio = value;
        for (Int32 ctr = 0; ctr < _images.Length; ctr++)
        {
          _ResizeCaption(_images[ctr]);
        }
      }
    }

    #endregion

    /// <summary>
    /// Reports a stored 36 as 32 and stores a requested 32 as 36, matching the "thirtytwo" split
    /// that lays out 6x6 = 36 cells.
    /// </summary>
    public int MaximumImagePositions
    {
      get
      {
        return _max_images == 36 ? 32 : _max_images;
      }
      set
      {
        _max_images = value == 32 ? 36 : value;
      }
    }
    #endregion

    #region captioning

    private ImageLayoutParameters _CaptionLayout;
    private object _sync_caption = new object();

    /// <summary>
    /// Guarded by _sync_caption, the same lock that _SetCaptionProperties and _PositionCaption hold
    /// while reading it, so a layout is never swapped in the middle of applying one.
    /// </summary>
    public ImageLayoutParameters CaptionLayout
    {
      get
      {
        return _CaptionLayout;
      }
      set
      {
        lock(_sync_caption)
        {
          _CaptionLayout = value;
        }
      }
    } 

    #endregion

    #region captioning support

    /// <summary>
    /// Per-slot caption data: a camera name, a time-stamp for periodic checks, and a JPEG snapshot
    /// kept in a file under the system temp folder.
    /// </summary>
    public class CameraCaptionInfo
    {
      public String Name { get; set; }

      public DateTime LastCheck { get; set; }

      public Boolean SnapShotSet { get; set; }

      /// <summary>
      /// Guid to name Archived Image
      /// </summary>
      private String _image_guid = Guid.NewGuid().ToString().Substring(0, 17).Replace("-",String.Empty);

      private object _sync = new object();

      /// <summary>
      /// LastCheck starts an hour in the past, so HasLastCheckExpired reports true on its first
      /// call.
      /// </summary>
      public CameraCaptionInfo()
      {
        Name = String.Empty;
        LastCheck = DateTime.Now.AddHours(-1);
        SnapShotSet = false;
      }

      /// <summary>
      /// Check if the Last Check(Schedule Checked) has expired ( > 1 min)
      /// </summary>
      public bool HasLastCheckExpired()
      {
        // Expired means strictly more than one minute has passed since the last SetLastCheck.
        bool expired = false;
        lock(_sync)
          expired = (DateTime.Now.Subtract(LastCheck).TotalMinutes > 1);
        return expired;
      }

      public void SetLastCheck()
      {
        lock(_sync)
          LastCheck = DateTime.Now;
      }

      /// <summary>
      /// Moves LastCheck an hour back, which forces the next HasLastCheckExpired to return true.
      /// </summary>
      public void ClearLastCheck()
      {
        lock(_sync)
          LastCheck = DateTime.Now.AddHours(-1);
      }

      /// <summary>
      /// Writes the bitmap as JPEG, overwriting any earlier snapshot file. SnapShotSet turns true
      /// only after the save succeeds, and any exception is swallowed, leaving the flag as it was.
      /// </summary>
      public void SaveSnapshot(BitmapSource bitmap)
      {
        JpegBitmapEncoder encoder = new JpegBitmapEncoder();

        try
        {
          encoder.Frames.Add(BitmapFrame.Create(bitmap));

          using (FileStream stream = new
            FileStream(GetSnapShotFilename(), FileMode.Create, FileAccess.Write))
          {
            encoder.Save(stream);
            SnapShotSet = true;
            stream.Close();
          }
        }
        catch (Exception)
        {
        }
      }


      /// <summary>
      /// Returns null when no snapshot is set or when reading fails. BitmapCacheOption.OnLoad
      /// decodes the whole image during EndInit, so the bitmap stays usable after the using block
      /// closes the stream.
      /// </summary>
      public BitmapSource GetSnapShot()
      {
        BitmapImage bitmap = null;

        if (SnapShotSet)
        {
          try
          {
            using (FileStream stream = new
              FileStream(GetSnapShotFilename(), FileMode.Open, FileAccess.Read))
            {
              bitmap = new BitmapImage();
              bitmap.BeginInit();
              bitmap.CacheOption = BitmapCacheOption.OnLoad;
              bitmap.StreamSource = stream;
              bitmap.EndInit();
              stream.Close();
            }
          }
          catch (Exception)
          {
            bitmap = null;
          }
        }
        return bitmap;
      }

      /// <summary>
      /// Clears the flag before the delete, so a failed delete still makes GetSnapShot return null.
      /// </summary>
      public void ClearSnapShot()
      {
        SnapShotSet = false;
        try
        {
          File.Delete(GetSnapShotFilename());
        }
        catch(Exception)
        {

        }
      }

      /// <summary>
      /// Creates the folder on demand, each time a path is needed.
      /// </summary>
      private string GetSnapShotFolder()
      {
        // Create SnapShot Folder on TEMP if not exists
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SGClientSnapshots");
        if (!Directory.Exists(folder))
        {
          Directory.CreateDirectory(folder);
        }
        return folder;
      }

      /// <summary>
      /// Keeps the file name unique per instance. It takes the first 17 characters of a GUID string
      /// and drops the two dashes they contain, leaving 15 hex digits.
      /// </summary>
      private string GetSnapShotFilename()
      {
        return System.IO.Path.Combine(GetSnapShotFolder(), "Snapshot" + _image_guid + ".jpg");
      }
    }

    #endregion

    /// <summary>
    /// State stored in each Image's Tag. The Tag object is replaced, not edited, when slots are
    /// swapped.
    /// </summary>
    private class ImageParameters
    {
      private int _index;
      private bool _selected;
      private ImageSource _imgsrc;
      private bool _hasimage;
      private CameraPositioning2.GRID_CAMERA _camera;
      private CameraCaptionInfo _caption;
      /// <summary>
      /// Set to have VideoLoss Icon, avoid overwriting img content
      /// </summary>
      private bool _videoloss;

      public int Index
      {
        get { return _index; }
        set { _index = value; }
      }

      public bool Selected
      {
        get { return _selected; }
        set { _selected = value; }
      }

      public ImageSource OriginalImage
      {
        get { return _imgsrc; }
        set { _imgsrc = value; }
      }

      public bool HasImage
      {
        get { return _hasimage; }
        set { _hasimage = value; }
      }

      public CameraPositioning2.GRID_CAMERA Camera
      {
        get { return _camera; }
        set { _camera = value; }
      }

      public CameraCaptionInfo CameraCaptionHelper
      {
        get { return _caption; }
        set { _caption = value; }
      }

      public bool VideoLoss
      {
        get { return _videoloss; }
        set { _videoloss = value; }
      }

      public ImageParameters()
      {
        _ImagePatameters();
      }

      /// <summary>
      /// Shared initialisation for the constructors. It does not set Index, so the parameterless
      /// constructor leaves Index at 0.
      /// </summary>
      private void _ImagePatameters()
      {
        Camera = new CameraPositioning2.GRID_CAMERA();
        Selected = false;
        HasImage = false;
        CameraCaptionHelper = new CameraCaptionInfo();
        VideoLoss = false;
      }

      public ImageParameters(int index)
      {
        Index = index;
        _ImagePatameters();
      }

      public ImageParameters(int index, ImageSource image)
      {
        Index = index;
        OriginalImage = image;
        _ImagePatameters();
      }

      /// <summary>
      /// CameraCaptionHelper is shared by reference, not duplicated, so a swap moves a camera's
      /// caption info and snapshot along with it. Camera is copied through its copy constructor.
      /// </summary>
      public ImageParameters CopyData()
      {
        ImageParameters ip = new ImageParameters();
        ip.Selected = Selected;
        // Clone requires OriginalImage to be set. Index is not copied and gets the constructor
        // default.
        ip.OriginalImage = OriginalImage.Clone();
        ip.Camera = new CameraPositioning2.GRID_CAMERA(Camera);
        ip.HasImage = HasImage;
        ip.VideoLoss = VideoLoss;
        ip.CameraCaptionHelper = CameraCaptionHelper;
        return ip;
      }
    }

    private DebugLogging _debug_log = new DebugLogging();

    private double _font_size = 8.0;

    /// <summary>
    /// Cell, row and span of one slot, used by _DoCustomSplit; it defaults to a 1x1 cell at the
    /// origin.
    /// </summary>
    private class ImagePosition
    {
      private int _col;
      private int _row;
      private int _colspan;
      private int _rowspan;

      public int Column
      {
        get { return _col; }
        set { _col = value; }
      }

      public int Row
      {
        get { return _row; }
        set { _row = value; }
      }

      public int ColumnSpan
      {
        get { return _colspan; }
        set { _colspan = value; }
      }

      public int RowSpan
      {
        get { return _rowspan; }
        set { _rowspan = value; }
      }

      public ImagePosition()
      {
        Column = 0;
        Row = 0;
        ColumnSpan = 1;
        RowSpan = 1;
      }
    }

    /// <summary>
    /// Order matters. PlaceHolderImage, _writable_bm and _images_sync must all exist before
    /// SetImageByCameraNumber runs inside the loop, and the Grid's parent must be a Panel for the
    /// drag line to be added.
    /// </summary>
    public void _GridLayout(Grid grid, System.Windows.Media.Imaging.BitmapSource place_holder_image)
    {
      _debug_log.Enabled = false;

      PlaceHolderImage = place_holder_image;

      EnableSelectOnRightClick = true;

      EnableImageSwapping = true;
      _GridLineThickness = 1;
      ImageSelectedBorderThickness = 2;
      ImageSelectedIndicatorColour = System.Windows.Media.Brushes.Green;
      _EnableImageCaptioning = true;
      _CaptionToImageRatio = 0.05;
      _CaptionLayout = new ImageLayoutParameters();

      _grid = grid;
      _grid.MouseLeave += new MouseEventHandler(_grid_MouseLeave);
      // The map is sized to the same slot count as the control arrays.
      _camera_positions = new CameraPositioning2(_max_images);
      _images = new Image[_max_images];
      _caption = new Label[_max_images];
      _writable_bm = new WriteableBitmap[_max_images];
      _grid.ShowGridLines = false;
      _grid.Background = System.Windows.Media.Brushes.LightGray;

      GraphicsHelper gh = new GraphicsHelper();


      for (Int32 ctr = 0; ctr < _max_images; ctr++)
      {
        // Must be non-null before SetImageByCameraNumber below takes the lock during the same
        // pass.
        _images_sync = new object();

        _images[ctr] = new Image();
        _grid.Children.Add(_images[ctr]);
        _images[ctr].Visibility = Visibility.Hidden;
        _images[ctr].MouseLeftButtonDown += new MouseButtonEventHandler(GridLayout_MouseLeftButtonDown);
        _images[ctr].MouseLeftButtonUp += new MouseButtonEventHandler(GridLayout_MouseLeftButtonUp);
        _images[ctr].MouseRightButtonDown += new MouseButtonEventHandler(GridLayout_MouseRightButtonDown);
        _images[ctr].MouseMove += new MouseEventHandler(GridLayout_MouseMove);
        _images[ctr].MouseLeave += new MouseEventHandler(GridLayout_MouseLeave);
        _images[ctr].MouseEnter += new MouseEventHandler(GridLayout_MouseEnter);
        // Every slot gets the same handlers. Each handler finds its slot from the sender's Tag,
        // not from the sender itself.
        _images[ctr].SizeChanged += new SizeChangedEventHandler(GridLayout_SizeChanged);

        _images[ctr].Name = "ViewImage" + ctr.ToString();
        _images[ctr].Stretch = System.Windows.Media.Stretch.Fill;
        // Index starts equal to the array position, which the rest of the class relies on.
        _images[ctr].Tag = new ImageParameters(ctr);
        ((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.Name = "Camera " + (ctr + 1).ToString();

        descriptor.AddValueChanged(_images[ctr], GridLayout_VisibilityChanged);
        opacity_descriptor.AddValueChanged(_images[ctr], GridLayout_OpacityChanged);

        //if no place holder is specified, create a generic one
        if (PlaceHolderImage == null)
        {
          // Runs only on the first pass, since PlaceHolderImage is non-null afterwards. It builds
          // a 320x240 black bitmap and converts it to Bgr24.
          PlaceHolderImage = gh.CreateImageSource(new Size(320, 240), System.Windows.Media.Brushes.Black);
          System.Windows.Media.Imaging.FormatConvertedBitmap fcb = new System.Windows.Media.Imaging.FormatConvertedBitmap(PlaceHolderImage, System.Windows.Media.PixelFormats.Bgr24, PlaceHolderImage.Palette, 100);
          PlaceHolderImage = fcb;
        }

        // Each slot starts mapped to a camera value built from -1 and the slot number, so every
        // slot has an entry before a real camera is assigned.
        _camera_positions.UpdateIndex(ctr, new CameraPositioning2.GRID_CAMERA(-1, ctr, ctr));

        // Writes the placeholder pixels into the slot. The bitmap entry is still null here, so
        // _AssignImage allocates it.
        SetImageByCameraNumber(new CameraPositioning2.GRID_CAMERA(-1, ctr, ctr), PlaceHolderImage, false);

        _images[ctr].Source = _writable_bm[ctr];
        ((ImageParameters)_images[ctr].Tag).HasImage = false;
        // Each image gives up half the line thickness on every side, so two neighbours leave one
        // full thickness of background between them; a thickness of 1 gives 0.5 + 0.5.
        _images[ctr].Margin = new Thickness(_GridLineThickness / 2);

        _caption[ctr] = new Label();
        _grid.Children.Add(_caption[ctr]);
        // Clicks pass through the caption to the Image underneath, so the caption never blocks
        // selection or dragging.
        _caption[ctr].IsHitTestVisible = false;
        _caption[ctr].Visibility = System.Windows.Visibility.Hidden;
      }

      _border.BorderThickness = new Thickness(ImageSelectedBorderThickness);
      _border.BorderBrush = ImageSelectedIndicatorColour;
      // Added after all images and captions, so with equal ZIndex the border draws on top of them.
      _grid.Children.Add(_border);

      ((Panel)grid.Parent).Children.Add(_line);
      _line.Stroke = new SolidColorBrush(Colors.Green);
      _line.StrokeStartLineCap = PenLineCap.Round;
      _line.StrokeEndLineCap = PenLineCap.Triangle;
      // A wide, semi-transparent stroke with a triangle end cap, which reads as an arrow from
      // source to target.
      _line.StrokeThickness = 35;
      _line.Opacity = 0.6;
      _line.IsHitTestVisible = false;
      _line.Visibility = System.Windows.Visibility.Hidden;
    }

    #region constructor

    public GridLayout2(Grid grid)
    {
      _GridLayout(grid, null);
    }

    public GridLayout2(Grid grid, System.Windows.Media.Imaging.BitmapSource place_holder_image)
    {
      _GridLayout(grid, place_holder_image);
    }

    #endregion
    #region site login paramters

    /// <summary>
    /// Returns null when no entry exists for the site index.
    /// </summary>
    public UILoginParameters GetLoginParamaters(int siteindex)
    {
      UILoginParameters login_parameters = null;

      if (_login_parameters.ContainsKey(siteindex))
        login_parameters = _login_parameters[siteindex];

      return login_parameters;
    }

    /// <summary>
    /// Resolves the camera's site index through the position map, then looks up login data.
    /// </summary>
    public UILoginParameters GetLoginParameters(CameraPositioning2.GRID_CAMERA camera)
    {
      int index = _camera_positions.GetSiteIndex(camera);
      return GetLoginParamaters(index);
    }

    #endregion
    #region source

    /// <summary>
    /// Returns the bitmap shown in the camera's slot at call time. _AssignImage replaces that array
    /// entry when an incoming frame's size, format or DPI differ.
    /// </summary>
    public ImageSource HookSource(CameraPositioning2.GRID_CAMERA camera)
    {
      return _writable_bm[_camera_positions.GetPosition(camera)];
    }

    #endregion

    #region events

    /// <summary>
    /// The caption font follows the image size, so every layout or window resize rescales it.
    /// </summary>
    private void GridLayout_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      _ResizeCaption((Image)sender);
    }

    /// <summary>
    /// Copies the image's opacity to its caption, so the caption dims along with a dimmed drag
    /// source or target.
    /// </summary>
    private void GridLayout_OpacityChanged(object sender, EventArgs e)
    {
      Int32 index = ((ImageParameters)((Image)sender).Tag).Index;
      _caption[index].Opacity = ((Image)sender).Opacity;
    }

    private void GridLayout_VisibilityChanged(object sender, EventArgs e)
    {
      _debug_log.WriteToLog("Visibility, " + ((ImageParameters)((Image)sender).Tag).Index.ToString() + ":" + ((Image)sender).Visibility.ToString());
    }

    /// <summary>
    /// Selects the slot and reports a right click only when EnableSelectOnRightClick is set. It
    /// never touches drag state beyond recording indexes.
    /// </summary>
    private void GridLayout_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      Image image = (Image)sender;
      {
        if (EnableSelectOnRightClick)
        {
          _DoMouseSelectedImage(image);
          _DoImageSelected(image, MouseButton.Right);
        }
      }
    }

    /// <summary>
    /// IsActive reflects only whether OriginalImage is non-null. Nothing is built when no handler
    /// is attached.
    /// </summary>
    private void _DoImageSelected(Image image, MouseButton button)
    {
      if (ImageSelected != null)
      {
        ImageSelectedEventArgs ea = new ImageSelectedEventArgs();
        ea.Position = ((ImageParameters)image.Tag).Index;
        ea.Camera = new CameraPositioning2.GRID_CAMERA(((ImageParameters)image.Tag).Camera);
        ea.Button = button;
        ea.ImageContainer = image;
        if (((ImageParameters)image.Tag).OriginalImage != null)
        {
          ea.IsActive = true;
        }
        ImageSelected(this, ea);
      }

    }

    /// <summary>
    /// Blanks every name, makes every check timestamp expired and deletes every snapshot file.
    /// </summary>
    public void ClearCameraNames()
    {
      for (int ctr = 0; ctr < _images.Length; ctr++)
      {
        ((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.Name = string.Empty;
        ((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.ClearLastCheck();
        ((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.ClearSnapShot();
      }
    }

    public CameraCaptionInfo GetCameraCaptionHelper(CameraPositioning2.GRID_CAMERA camera)
    {
      return ((ImageParameters)_images[_camera_positions.GetPosition(camera)].Tag).CameraCaptionHelper;
    }

    /// <summary>
    /// Collects names of slots whose camera's Site equals site_index, in slot order. The result is
    /// empty when none match.
    /// </summary>
    public string[] GetCameraNames(int site_index)
    {
      List<string> names = new List<string>();
      for (Int32 ctr = 0; ctr < _images.Length; ctr++)
      {
        if (((ImageParameters)_images[ctr].Tag).Camera.Site == site_index)
        {
          names.Add(((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.Name);
        }
      }

      string[] result = new string[names.Count];
      names.CopyTo(result);
      return result;
    }

    /// <summary>
    /// Returns the snapshot of the first slot, in slot order, that has one set. It returns null
    /// when none is set or the first one cannot be read.
    /// </summary>
    public BitmapSource GetArchivedSnapshot()
    {
      BitmapSource bitmap = null;

      for (Int32 ctr = 0; ctr < _images.Length; ctr++)
      {
        if (((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.SnapShotSet)
        {
          bitmap = ((ImageParameters)_images[ctr].Tag).CameraCaptionHelper.GetSnapShot();
          break;
        }
      }
      return bitmap;
    }

    #endregion
    #region visibility

    public bool IsCameraVisible(CameraPositioning2.GRID_CAMERA camera)
    {
      return (IsVisible(_camera_positions.GetPosition(camera)));
    }

    #endregion
    #region image application

    #region camera (no) argument is an overload only

    /// <summary>
    /// The -1 position is a placeholder argument, because a non-null camera makes
    /// SetImageByPositionNumber look the position up.
    /// </summary>
    public void SetImageByCameraNumber(CameraPositioning2.GRID_CAMERA camera, BitmapSource bi, bool video_loss)
    {
      SetImageByPositionNumber(-1, camera, bi, video_loss);
    }

    /// <summary>
    /// A camera, when given, overrides position_number and is written back into the map and the
    /// slot's Tag. The pixel copy is skipped only when the slot is already in video loss and this
    /// call also reports video loss, so the first loss image stays on screen. OriginalImage,
    /// HasImage and VideoLoss are updated in every case, so clearing to the placeholder also marks
    /// HasImage true.
    /// </summary>
    public void SetImageByPositionNumber(int position_number, CameraPositioning2.GRID_CAMERA camera, BitmapSource bi, bool video_loss)
    {
      lock (_images_sync)
      {
        if (camera != null)
        {
          position_number = _camera_positions.GetPosition(camera);
          _camera_positions.UpdateIndex(position_number, camera);
          ((ImageParameters)_images[position_number].Tag).Camera = new CameraPositioning2.GRID_CAMERA(camera);
        }

        // this part makes the distinction between a request to display a video_loss image and a real image being displayed
        // we don't want to change wats on the image if we're in video loss
        if (!(((ImageParameters)_images[position_number].Tag).VideoLoss && video_loss))
        {
          _AssignImage(position_number, bi);
        }

        ((ImageParameters)_images[position_number].Tag).OriginalImage = bi;
        ((ImageParameters)_images[position_number].Tag).HasImage = true;
        ((ImageParameters)_images[position_number].Tag).VideoLoss = video_loss;
      }
    }
    /// <summary>
    /// Changes only the map entry. It does not move pixels or Tags.
    /// </summary>
    public void UpdatePosition(int position, CameraPositioning2.GRID_CAMERA camera)
    {
      _camera_positions.UpdateIndex(position, camera);
    }
    /// <summary>
    /// Goes by slot number with no camera, so the map and the Tag's camera are left unchanged.
    /// </summary>
    public void SetImageByPositionNumber(int position_number, BitmapSource bi, bool video_loss)
    {
      SetImageByPositionNumber(position_number, null, bi, video_loss);
    }

    /// <summary>
    /// One bitmap per slot, which each Image.Source points at. Frames are copied into it rather
    /// than replacing Source.
    /// </summary>
    WriteableBitmap[] _writable_bm;
    /// <summary>
    /// Reuses the slot's bitmap when the incoming frame matches it, otherwise allocates a new one
    /// and repoints Image.Source at it.
    /// </summary>
    private void _AssignImage(int index, BitmapSource bi)
    {
      bool new_bitmap = false;

      if (_writable_bm[index] == null)
      {
        new_bitmap = true;
      }
      else
      {
        // Compares pixel sizes, format and DPI, which are what the new bitmap is built from.
        if ((_writable_bm[index].PixelWidth != bi.PixelWidth) || (_writable_bm[index].PixelHeight != bi.PixelHeight) ||
            (_writable_bm[index].Format != bi.Format) || (_writable_bm[index].DpiX != bi.DpiX) || (_writable_bm[index].DpiY != bi.DpiY))
        {
          new_bitmap = true;
        }
      }
      if (new_bitmap)
      {
        _writable_bm[index] = new WriteableBitmap(bi.PixelWidth, bi.PixelHeight, bi.DpiX, bi.DpiY, bi.Format, null);
        _images[index].Source = _writable_bm[index];

      }

      // Rounds bits per row up to whole bytes. 320 pixels of Bgr24 (24 bpp) gives (7680 + 7) / 8 =
      // 960 bytes, so a 240-row buffer holds 230400 bytes.
      int stride = (bi.PixelWidth * bi.Format.BitsPerPixel + 7) / 8;
      byte[] pixels = new byte[stride * bi.PixelHeight];

      bi.CopyPixels(pixels, stride, 0);
      // Copies the whole frame in one write, matching the region read by CopyPixels.
      _writable_bm[index].WritePixels(new Int32Rect(0, 0, bi.PixelWidth, bi.PixelHeight), pixels, stride, 0);
    }

    #endregion

    #region image retreival

    /// <summary>
    /// Returns the last frame stored for the camera's slot, which may be the placeholder. The read
    /// happens under the same lock as the writers.
    /// </summary>
    public BitmapSource GetImageByCameraNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      BitmapSource bi = null;
      lock (_images_sync)
      {
        bi = (BitmapSource)((ImageParameters)_images[_camera_positions.GetPosition(camera)].Tag).OriginalImage;
      }
      return bi;
    }

    public BitmapSource GetImageByPositionNumber(int position_number)
    {
      BitmapSource bi = null;
      lock (_images_sync)
      {
        bi = (BitmapSource)((ImageParameters)_images[position_number].Tag).OriginalImage;
      }
      return bi;
    }

    #endregion
    #region clear image

    /// <summary>
    /// Puts the placeholder back and clears video loss, so the next real frame is drawn.
    /// </summary>
    public void ClearImageByCameraNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      SetImageByCameraNumber(camera, PlaceHolderImage, false);
    }

    public void ClearImageByPositionNumber(int position_number)
    {
      SetImageByPositionNumber(position_number, PlaceHolderImage, false);
    }

    #endregion

    #region caption control

    #region clear

    public void ClearCaptionbyCameraNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      ClearCaptionByPositionNumber(_camera_positions.GetPosition(camera));
    }

    /// <summary>
    /// The caption becomes visible again when the next _SetCaption meets its show conditions.
    /// </summary>
    public void ClearCaptionByPositionNumber(int position_number)
    {
      _caption[position_number].Visibility = Visibility.Hidden;
      _caption[position_number].Content = string.Empty;
    }

    #endregion

    #endregion

    #endregion
    #region Drag And Drop Image

    #region event handlers

    /// <summary>
    /// While the button is held (and not right after a double-click), dims any slot other than the
    /// source to 0.2 and records it as the drop target.
    /// </summary>
    private void GridLayout_MouseEnter(object sender, MouseEventArgs e)
    {
      if (_leftbtn_down && (!_was_doubleclick))
      {
        Image path = (Image)sender;
        {
          if (((ImageParameters)path.Tag).Index != _init_index)
          {
            path.Opacity = 0.2;
          }
          _curr_index = ((ImageParameters)path.Tag).Index;
        }
      }
    }

    /// <summary>
    /// Restores full opacity when leaving a target, but leaves the source dimmed.
    /// </summary>
    private void GridLayout_MouseLeave(object sender, MouseEventArgs e)
    {
      if (_leftbtn_down)
      {
        Image path = (Image)sender;
        {
          if (((ImageParameters)path.Tag).Index != _init_index)
          {
            path.Opacity = 1;
          }
        }
      }
    }

    /// <summary>
    /// Leaving the Grid cancels any drag: flags are reset and opacity restored, and no DragEnd or
    /// swap happens.
    /// </summary>
    void _grid_MouseLeave(object sender, MouseEventArgs e)
    {
      _debug_log.WriteToLog("GRID Collapse Line");
      _mouse_move = false;
      _leftbtn_down = false;
      _line.Visibility = System.Windows.Visibility.Hidden;
      if (_curr_index >= 0)
        _images[_curr_index].Opacity = 1;

      if (_init_index >= 0)
        _images[_init_index].Opacity = 1;
    }

    /// <summary>
    /// Image raises this on the control under the cursor at release, so it can run on a slot other
    /// than the one where the press began.
    /// </summary>
    private void GridLayout_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      //Draggin finished
      _line.Visibility = System.Windows.Visibility.Hidden;
      _line.X1 = _line.X2 = _line.Y1 = _line.Y2 = 0;

      if (_init_index >= 0)
        _images[_init_index].Opacity = 1;
      if (_curr_index >= 0)
        _images[_curr_index].Opacity = 1;

      if (_leftbtn_down)
      {
        _leftbtn_down = false;
        // Only a real drag raises DragEnd and swaps. A press and release without movement past the
        // threshold does neither.
        if (_mouse_move)
        {
          _mouse_move = false;
          //generate an event and give the app a chance to cancel it
          DragImageEventArgs e_drag = new DragImageEventArgs();
          if (DragEnd != null)
          {
            e_drag.StartIndex = _init_index;
            e_drag.EndIndex = _curr_index;
            DragEnd(this, e_drag);
          }
          _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
          if (!e_drag.Cancel)
          {
            // Swaps the target with the source unless the DragEnd handler cancelled.
            _SwapPosition(_curr_index, _init_index);
          }
        }
      }
    }

    /// <summary>
    /// Swap images within the grid
    /// </summary>
    private void _SwapPosition(int index1, int index2)
    {
      // Both indexes must be valid. The placeholder flags are read before the swap because
      // CopyData clones OriginalImage, so after the swap the moved placeholder is no longer the
      // same reference as PlaceHolderImage.
      if (index1 > -1 && index2 > -1)
      {
        bool A_isPlaceholder = (((GridLayout2.ImageParameters)(_images[index1].Tag)).OriginalImage == this.PlaceHolderImage);
        bool B_isPlaceholder = (((GridLayout2.ImageParameters)(_images[index2].Tag)).OriginalImage == this.PlaceHolderImage);

        // The slot contents move only when the map swap succeeds.
        if (_camera_positions.Swap(index1, index2))
        {
          // Swaps Tags and captions only. Pixels stay in each slot's bitmap until the next frame,
          // except where a placeholder is rewritten below.
          _SwapImageControlContents(index1, index2);

          // The Selected flag travelled with its Tag, so the border is moved to whichever slot now
          // holds it.
          Image selected_image = _GetSelected();
          _SetSelectedBorder(selected_image);

          // The slot that received the other's placeholder gets the real PlaceHolderImage
          // reference and its pixels redrawn.
          if (B_isPlaceholder)
            ClearImageByPositionNumber(index1);

          if (A_isPlaceholder)
            ClearImageByPositionNumber(index2);
        }
      }
    }

    public CameraPositioning2.GRID_CAMERA GetCameraAtPosition(int position)
    {
      return _camera_positions.GetCamera(position);
    }

    public int GetSiteIndex(CameraPositioning2.GRID_CAMERA camera)
    {
      return _camera_positions.GetSiteIndex(camera);
    }

    public int GetChannelNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      return _camera_positions.GetChannelIndex(camera);
    }

    public int GetCameraNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      return _camera_positions.GetCameraIndex(camera);
    }

    /// <summary>
    /// Moves a camera to new_position by swapping it with whatever is there. A negative lookup
    /// result or an unchanged position does nothing.
    /// </summary>
    public void SetCameraNumberAtPosition(int new_position, CameraPositioning2.GRID_CAMERA camera)
    {
      int original_position = _camera_positions.GetPosition(camera);
      if (original_position > -1 && original_position != new_position)
      {
        _SwapPosition(original_position, new_position);
      }
    }

    /// <summary>
    /// swaps all the properties of the two image controls sourced from the indexes passed
    /// </summary>
    private void _SwapImageControlContents(int index1, int index2)
    {
      // Copies are made first so each slot gets a fresh Tag. CopyData's shared caption helper
      // travels with its camera.
      lock (_images_sync)
      {
        // CopyData does not copy Index, which is set again just below. It calls
        // OriginalImage.Clone(), so OriginalImage must not be null.
        ImageParameters ip1 = ((ImageParameters)_images[index1].Tag).CopyData();
        ImageParameters ip2 = ((ImageParameters)_images[index2].Tag).CopyData();
        ip1.Index = index2;
        ip2.Index = index1;
        _images[index1].Tag = ip2;
        _images[index2].Tag = ip1;

        {
          // Content is cast to string, so captions are expected to hold only strings or null.
          string str_tmp = (string)_caption[index1].Content;
          _caption[index1].Content = _caption[index2].Content;
          _caption[index2].Content = str_tmp;
        }
        {
          Visibility visibility = _caption[index1].Visibility;
          _caption[index1].Visibility = _caption[index2].Visibility;
          _caption[index2].Visibility = visibility;
        }
      }
    }

    /// <summary>
    /// Does nothing while the button is up. Before the drag starts, it checks the movement
    /// threshold. Once started, it only moves the line's end to the cursor.
    /// </summary>
    private void GridLayout_MouseMove(object sender, MouseEventArgs e)
    {
      if (_leftbtn_down)
      {
        Image image = (Image)sender;
        System.Windows.Point cursor_position = e.GetPosition(image);

        if (!_mouse_move)
        {
          // More than 4 pixels on either axis starts a drag; a press at (10,10) that moves to
          // (15,10) differs by 5 in X and qualifies.
          if (Math.Abs(_clickPosition.X - cursor_position.X) > 4 || Math.Abs(_clickPosition.Y - cursor_position.Y) > 4)
          {
            if (!_was_doubleclick)
            {
              // The single view, named "one" or "1", has nothing to swap with, so no drag starts
              // there.
              if ((_current_split_p != "one") && (_current_split_p != "1"))
              {
                // in single mode, no dragging carry on
                _mouse_move = true;
                _line.X1 = _init_position.X;
                _line.Y1 = _init_position.Y;
                _line.X2 = _line.X1;
                _line.Y2 = _line.Y1;
                _line.Visibility = Visibility.Visible;
                _images[_init_index].Opacity = 0.2;
                if ((DragBegin != null))
                {
                  DragImageEventArgs e_drag = new DragImageEventArgs();
                  e_drag.StartIndex = _init_index;
                  e_drag.EndIndex = _curr_index;
                  DragBegin(this, e_drag);
                }
                _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
              }
            }
            else
              _was_doubleclick = false;
          }
        }
        else
        {
          // The end point uses the parent panel's coordinates, the same frame as _init_position.
          System.Windows.Point pos = e.GetPosition((Panel)_grid.Parent);
          _line.X2 = pos.X;
          _line.Y2 = pos.Y;
        }
      }
    }

    #endregion

    #endregion
    #region visibility

    /// <summary>
    /// Indexes outside the slot range return false instead of throwing.
    /// </summary>
    public bool IsVisible(int index)
    {
      bool result = false;
      if (index >= 0 && index < _images.Length)
      {
        if (_images[index].Visibility == Visibility.Visible)
          result = true;
      }
      return result;
    }

    public Size GetSize(CameraPositioning2.GRID_CAMERA camera)
    {
      return _GetSize(_camera_positions.GetPosition(camera));
    }

    /// <summary>
    /// Returns an empty Size when the slot is hidden or not yet laid out. Anything wider than 640
    /// or taller than 480 becomes exactly 640x480 without keeping its ratio, so 800x300 gives
    /// 640x480.
    /// </summary>
    public Size _GetSize(int index)
    {
      Size size;
      size = new Size();
      if (IsVisible(index))
      {
        if (_images[index].ActualWidth != 0 && _images[index].ActualHeight != 0)
        {
          if (_images[index].ActualWidth > 640 || _images[index].ActualHeight > 480)
          {
            size = new Size(640, 480);
          }
          else
            size = new Size(_images[index].ActualWidth, _images[index].ActualHeight);
        }
      }
      return size;
    }

    #endregion
    #region selecting

    /// <summary>
    /// Clears only the flags; the border is not moved.
    /// </summary>
    private void _DeSelectAll()
    {
      for (int ctr = 0; ctr < _images.Length; ctr++)
      {
        ((ImageParameters)_images[ctr].Tag).Selected = false;
      }
      _debug_log.WriteToLog("Deselect All Fired");
    }

    public void SetSelectedByCameraNumber(CameraPositioning2.GRID_CAMERA camera)
    {
      _SetSelectedBorder(_images[_camera_positions.GetPosition(camera)]);
    }

    public void SetSelectedByPosition(int position_number)
    {
      _SetSelectedBorder(_images[position_number]);
    }


    /// <summary>
    /// Ignores null. The border moves only onto a visible image, but the selection flag moves even
    /// for a hidden one, leaving the border at its old cells.
    /// </summary>
    private void _SetSelectedBorder(Image image)
    {
      if (image != null)
      {
        if (image.Visibility == Visibility.Visible)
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

    #endregion
    #region captioning control

    /// <summary>
    /// Half a grid line plus the border thickness keeps content inside the selection frame; 1 and 2
    /// give 2.5 on each side.
    /// </summary>
    private Thickness _GetImageMargin()
    {
      return new Thickness((((double)(_GridLineThickness / 2)) + ((double)ImageSelectedBorderThickness)));
    }

    /// <summary>
    /// For each visible slot, the caption takes its image's cells and a margin clear of the border,
    /// is set to auto size and shown, and is then hidden again if the slot has no image. Hidden
    /// slots get hidden captions.
    /// </summary>
    private void _DrawCaptioning()
    {
      for (Int32 ctr = 0; ctr < _images.Length; ctr++)
      {
        if (_images[ctr].Visibility == Visibility.Visible)
        {
          Grid.SetRow(_caption[ctr], Grid.GetRow(_images[ctr]));
          Grid.SetColumn(_caption[ctr], Grid.GetColumn(_images[ctr]));
          Grid.SetRowSpan(_caption[ctr], Grid.GetRowSpan(_images[ctr]));
          Grid.SetColumnSpan(_caption[ctr], Grid.GetColumnSpan(_images[ctr]));

          _caption[ctr].Margin = new Thickness((((double)(_GridLineThickness / 2)) + ((double)ImageSelectedBorderThickness)));
          // NaN means auto size, which replaces any fixed height an earlier _FormatCaption set.
          _caption[ctr].Height = double.NaN;
          _caption[ctr].Width = double.NaN;
          // A starting value only; _SetCaptionProperties calls _ResizeCaption, which sets the real
          // size from the image when it has been laid out.
          _caption[ctr].FontSize = 8;

          _SetCaptionProperties(ctr, true);

          if (!((ImageParameters)_images[ctr].Tag).HasImage)
            _caption[ctr].Visibility = Visibility.Hidden;
        }
        else
          _caption[ctr].Visibility = Visibility.Hidden;
      }

    }

    /// <summary>
    /// Reapplies colours and size to every caption without changing visibility. The public wrapper
    /// exists for use after CaptionLayout changes.
    /// </summary>
    private void _SetCaptionProperties()
    {
      for (Int32 ctr = 0; ctr < _caption.Length; ctr++)
      {
        _SetCaptionProperties(ctr, false);
      }
    }

    public void SetCaptionProperties()
    {
      _SetCaptionProperties();
    }

    /// <summary>
    /// Reads colours from CaptionLayout, which must be non-null. The background alpha is
    /// TextBackgroundAlphaBlend cast to byte, or 0 (fully transparent) when text background is
    /// disabled. With set_visibility true, the caption is shown when captioning is on and hidden
    /// when it is off.
    /// </summary>
    private void _SetCaptionProperties(int index, bool set_visibility)
    {
      lock (_sync_caption)
      {
        _ResizeCaption(_images[index]);
        _caption[index].Foreground = new SolidColorBrush(Color.FromArgb(_CaptionLayout.Caption.TextColour.A, _CaptionLayout.Caption.TextColour.R, _CaptionLayout.Caption.TextColour.G, _CaptionLayout.Caption.TextColour.B));
        byte blend = (byte)_CaptionLayout.Caption.TextBackgroundAlphaBlend;
        if (!_CaptionLayout.Caption.EnableTextBackgroud)
        {
          blend = 0;
        }
        _caption[index].Background = new SolidColorBrush(Color.FromArgb(blend, _CaptionLayout.Caption.TextBackgroundColour.R, _CaptionLayout.Caption.TextBackgroundColour.G, _CaptionLayout.Caption.TextBackgroundColour.B));

        if (_EnableImageCaptioning)
          if (set_visibility)
            _caption[index].Visibility = Visibility.Visible;

        if (!_EnableImageCaptioning)
          if (set_visibility)
            _caption[index].Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Font size is the image's shorter side times CaptionToImageRatio; 320x240 at 0.05 gives 12.
    /// Before layout, the size is 0 and nothing changes. The caption is found through the image's
    /// Tag Index.
    /// </summary>
    private void _ResizeCaption(Image image)
    {
      double size = (image.ActualHeight < image.ActualWidth) ? image.ActualHeight : image.ActualWidth;
      _font_size = (double)size * CaptionToImageRatio;


      if (_font_size > 0)
      {
        int index = ((ImageParameters)image.Tag).Index;
        _caption[index].FontSize = _font_size;
        if (!string.IsNullOrEmpty((string)_caption[index].Content))
          _FormatCaption(index, (string)_caption[index].Content);

        _PositionCaption(index);
      }
    }

    public void CaptionImageByCameraNumber(CameraPositioning2.GRID_CAMERA camera, string[] message)
    {
      _SetCaption(_camera_positions.GetPosition(camera), message);
    }

    public void CaptionImageByPositionNumber(int position, string[] message)
    {
      _SetCaption(position, message);
    }

    /// <summary>
    /// Joins lines with Environment.NewLine. A separator is added only after non-empty text, so
    /// leading empty entries vanish: {"", "B"} gives "B", while {"A", "", "C"} gives "A", a blank
    /// line, then "C". This method never hides the caption.
    /// </summary>
    private void _SetCaption(int index, string[] message)
    {
      string composite_message = string.Empty;

      for (Int32 ctr = 0; ctr < message.Length; ctr++)
      {
        if (!string.IsNullOrEmpty(composite_message))
          composite_message += Environment.NewLine;

        composite_message += message[ctr];

      }

      _caption[index].Content = composite_message;
      _FormatCaption(index, composite_message);
      // The caption is only shown when captioning is on and the view both has an image and is
      // visible; otherwise the text is stored for later.
      if ( (_EnableImageCaptioning) && ((((ImageParameters)_images[index].Tag).HasImage)) && (_images[index].Visibility == Visibility.Visible))
      {
        if (_caption[index].Visibility != Visibility.Visible)
          _caption[index].Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Places the caption at the top with no bottom margin and pushes the image down by the
    /// caption's Width plus half a grid line.
    /// </summary>
    private void _ArrangeHeaderFooterCaption(int index)
    {
      _caption[index].Margin = new Thickness(_GridLineThickness / 2, _GridLineThickness / 2, _GridLineThickness / 2, 0);
      _images[index].Margin = new Thickness(_GridLineThickness / 2, _caption[index].Width + (_GridLineThickness / 2), _GridLineThickness / 2, _GridLineThickness / 2);
    }

    /// <summary>
    /// Starts from top-left and then applies each flag in CaptionAndTextPositioning in turn. When
    /// TOP and BOTTOM are both set, BOTTOM wins, and RIGHT wins over LEFT, because those checks
    /// come later.
    /// </summary>
    private void _PositionCaption(int index)
    {
      _caption[index].HorizontalAlignment = HorizontalAlignment.Left;
      _caption[index].VerticalAlignment = VerticalAlignment.Top;
      lock (_sync_caption)
      {
        if (((int)_CaptionLayout.Caption.CaptionAndTextPositioning & (int)(CaptionPositionEnum.TOP)) == (int)(CaptionPositionEnum.TOP))
        {
          _caption[index].VerticalAlignment = VerticalAlignment.Top;
        }
        if (((int)_CaptionLayout.Caption.CaptionAndTextPositioning & (int)(CaptionPositionEnum.BOTTOM)) == (int)(CaptionPositionEnum.BOTTOM))
        {
          _caption[index].VerticalAlignment = VerticalAlignment.Bottom;
        }
        if (((int)_CaptionLayout.Caption.CaptionAndTextPositioning & (int)(CaptionPositionEnum.LEFT)) == (int)(CaptionPositionEnum.LEFT))
        {
          _caption[index].HorizontalAlignment = HorizontalAlignment.Left;
        }
        if (((int)_CaptionLayout.Caption.CaptionAndTextPositioning & (int)(CaptionPositionEnum.RIGHT)) == (int)(CaptionPositionEnum.RIGHT))
        {
          _caption[index].HorizontalAlignment = HorizontalAlignment.Right;
        }
      }
    }

    /// <summary>
    /// Fixes the Label's Height to the measured height of the text at the current font and removes
    /// padding. The width stays automatic.
    /// </summary>
    private void _FormatCaption(int index, string multi_line_message)
    {
      System.Windows.Media.Typeface tf = new System.Windows.Media.Typeface(_caption[index].FontFamily, _caption[index].FontStyle, _caption[index].FontWeight, _caption[index].FontStretch);
      GraphicsHelper gh = new GraphicsHelper();

      System.Windows.Media.FormattedText FormatText = gh.GetTextFormat(multi_line_message, tf, _caption[index].FontSize, _caption[index].Foreground);

      _caption[index].Height = FormatText.Height;
      _caption[index].Padding = new Thickness(0);

    }

    #endregion
    #region status

    /// <summary>
    /// Returns the first selected slot in slot order, or null when nothing is selected.
    /// </summary>
    private Image _GetSelected()
    {
      Image selected_image = null;
      for (int ctr = 0; ctr < _images.Length; ctr++)
      {
        if (((ImageParameters)_images[ctr].Tag).Selected)
        {
          selected_image = _images[ctr];
          break;
        }
      }
      return selected_image;
    }

    public int GetSelectedPositionNumber()
    {
      // Position 0 is returned when nothing is selected yet.
      int index = 0;
      lock (_images_sync)
      {
        Image selected = _GetSelected();
        if (selected != null)
          index = ((ImageParameters)selected.Tag).Index;
      }
      return index;
    }

    /// <summary>
    /// Returns -1 when the selected slot has no stored image. It reads the camera from the map, not
    /// from the Tag.
    /// </summary>
    public int GetSelectedCameraNumber()
    {
      int index = GetSelectedPositionNumber();
      int camera = _camera_positions.GetCamera(index).Camera;
      if (((ImageParameters)_images[index].Tag).OriginalImage == null)
        camera = -1;
      return camera;
    }

    public CameraPositioning2.GRID_CAMERA GetSelectedCamera()
    {
      int index = GetSelectedPositionNumber();
      return _camera_positions.GetCamera(index);

    }

    #endregion
    #region mouse events

    /// <summary>
    /// Records the press slot as both drag source and target. Outside the single view "1", normal
    /// selection moves the border. When the current or previous split is "1", the flags are set
    /// directly and the border is placed only if the current split is not "1". The word form "one"
    /// is not checked here.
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

    private void GridLayout_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Records the drag start before anything else. The drag is armed only when swapping is
      // enabled.
      _init_position = e.GetPosition((Panel)_grid.Parent);
      _leftbtn_down = EnableImageSwapping;
      Image image = (Image)sender;
      _DoMouseSelectedImage(image);

      // A double-click in a multi-view switches to "1" and shows the clicked slot full screen. A
      // double-click in the single view restores the previous split.
      if (_DetectDoubleClick(sender, e))
      {
        _was_doubleclick = true;
        if (_current_split_p != "1")
        {
          _last_split_p = _current_split_p;
          // The split name changes before BeforeSplitChange runs, and the handler receives the old
          // and new names.
          _current_split_p = "1";

          _debug_log.WriteToLog("DBL Click, prev:" + _last_split_p + ", curr:" + _current_split_p);

          SplitChangeEventArgs ea = new SplitChangeEventArgs();
          ea.InitiatedFromImageDblClick = true;
          ea.NewSplit = _current_split_p;
          ea.PreviousSplit = _last_split_p;
          ea.Cancel = false;

          if (BeforeSplitChange != null)
          {
            BeforeSplitChange(this, ea);
          }
          if (!ea.Cancel)
          {
            Int32 index = ((ImageParameters)((Image)sender).Tag).Index;
            // Goes straight to the full-screen layout, bypassing _SetSplitPlugin.
            SetPositionFullScreen(index);

            if (AfterSplitChange != null)
            {
              AfterSplitChange(this, ea);
            }
          }


        }
        else
        {
          // Restores through _SetSplitPlugin, which sets _last_split_p to "1". The next line then
          // makes it equal to the restored split, so the next _DoMouseSelectedImage takes the
          // normal selection path.
          _SetSplitPlugin(_last_split_p, true);
          _last_split_p = _current_split_p;
        }


      }

      _debug_log.WriteToLog("Init Index:" + _init_index.ToString() + ", Curr Index:" + _curr_index.ToString());
      // ImageSelected comes last, after any split change made by this click.
      _DoImageSelected(image, MouseButton.Left);
    }

    #region single mode

    public void SetCameraFullScreen(CameraPositioning2.GRID_CAMERA camera)
    {
      SetPositionFullScreen(_camera_positions.GetPosition(camera));

    }

    /// <summary>
    /// Hides every other slot and clears all row and column definitions. A Grid with none has a
    /// single cell and clamps each child's Row and Column into it, so the one visible image fills
    /// the Grid. _current_split_p is not changed here.
    /// </summary>
    public void SetPositionFullScreen(int position)
    {
      for (Int32 ctr = 0; ctr < _images.Length; ctr++)
      {
        if (ctr != position)
        {
          _images[ctr].Visibility = Visibility.Hidden;
        }
      }

      _images[position].Visibility = Visibility.Visible;
      _RemoveGridRowsCols();
      _DrawCaptioning();
    }

    #endregion

    #region split screen plugin

    /// <summary>
    /// After the change, and even when the name did not change, makes sure slot 0 is selected and
    /// framed in the single view when it is visible.
    /// </summary>
    public void SetSplitPlugin(string split_name)
    {
      _SetSplitPlugin(split_name, false);

      if ((_current_split_p == "1") || (_current_split_p == "one"))
      {
        if (_images[0].Visibility == Visibility.Visible)
        {
          if (!((ImageParameters)_images[0].Tag).Selected)
          {
            _SetSelectedBorder(_images[0]);
          }
        }
      }
    }

    /// <summary>
    /// might not be useful, use with caution
    /// </summary>
    public string GetSplitPlugin()
    {
      return _current_split_p;
    }

    /// <summary>
    /// Does nothing when the name equals the current split, and nothing else if BeforeSplitChange
    /// cancels. Otherwise it hides everything, rebuilds the grid for the named layout, shows the
    /// first max_split slots and re-frames the selection if it is still visible.
    /// </summary>
    private void _SetSplitPlugin(string split_name, bool from_image_dblclick)
    {
      _debug_log.WriteToLog("Split Change B4, prev:" + _current_split_p + ", curr:" + split_name);
      SplitChangeEventArgs ea;
      if (split_name != _current_split_p)
      {
        ea = new SplitChangeEventArgs();
        ea.InitiatedFromImageDblClick = from_image_dblclick;
        ea.NewSplit = split_name;
        ea.PreviousSplit = _current_split_p;
        ea.Cancel = false;

        _debug_log.WriteToLog("Split Change AF, prev:" + _current_split_p + ", curr:" + split_name);

        if (BeforeSplitChange != null)
        {
          BeforeSplitChange(this, ea);
        }

        if (!ea.Cancel)
        {
          _border.Visibility = Visibility.Hidden;
          _HideImages();
          _RemoveGridRowsCols();
          Int32 max_split = 0;

          // For the single view no definitions are added, so slot 0 fills the only cell.
          if ((split_name == "one") || (split_name == "1"))
          {
            max_split = 1;
            _images[0].Visibility = Visibility.Visible;
          }

          if ((split_name == "four") || (split_name == "4"))
          {
            max_split = 4;
            _AddColumnsRows(2, 2);
          }

          if ((split_name == "six") || (split_name == "6"))
          {
            max_split = 6;
            _DoSixSplit();
          }

          if ((split_name == "nine") || (split_name == "9"))
          {
            max_split = 9;
            _AddColumnsRows(3, 3);
          }

          if ((split_name == "ten") || (split_name == "10"))
          {
            max_split = 10;
            _DoTenSplit();
          }

          if ((split_name == "sixteen") || (split_name == "16"))
          {
            max_split = 16;
            _AddColumnsRows(4, 4);
          }

          if ((split_name == "thirtytwo") || (split_name == "32"))
          {
            // "thirtytwo" shows 36 slots in a 6x6 grid, matching the 32-to-36 mapping in
            // MaximumImagePositions.
            max_split = 36;
            _AddColumnsRows(6, 6);
          }

          // Any unrecognised name falls back to the 4x4 layout, but _current_split_p still stores
          // that name.
          if (max_split == 0)
          {
            max_split = 16;
            _AddColumnsRows(4, 4);
          }

          // Visible slots are always the first max_split indexes, so the number of slots
          // (_max_images) must be at least max_split; the default of 36 covers the largest layout.
          for (int ctr = 0; ctr < max_split; ctr++)
          {
            _images[ctr].Visibility = Visibility.Visible;
          }

          _last_split_p = _current_split_p;
          _current_split_p = split_name;

          Image image = _GetSelected();
          if (image != null)
          {
            if (image.Visibility == Visibility.Visible)
            {
              _debug_log.WriteToLog("Selected Image : " + ((ImageParameters)image.Tag).Index.ToString());
              _SetSelectedBorder(image);
            }
          }

          _DrawCaptioning();

          if (AfterSplitChange != null)
          {
            AfterSplitChange(this, ea);
          }
          _debug_log.WriteToLog("Split Change LF, prev:" + _current_split_p + ", curr:" + split_name);
        }
      }
    }

    /// <summary>
    /// Fills cells row by row, so slot = row * columns + column; in 3x3, slot 5 is row 1, column 2.
    /// Spans are reset to 1 because the six and ten layouts give some slots a span of 2.
    /// </summary>
    private void _AddColumnsRows(int columns, int rows)
    {
      _DrawColumns(columns);
      _DrawRows(rows);
      int imgno = 0;
      for (int rowctr = 0; rowctr < rows; rowctr++)
      {
        for (int colctr = 0; colctr < columns; colctr++)
        {
          Grid.SetColumn(_images[imgno], colctr);
          Grid.SetRow(_images[imgno], rowctr);
          Grid.SetColumnSpan(_images[imgno], 1);
          Grid.SetRowSpan(_images[imgno], 1);
          imgno++;
        }
      }
    }

    /// <summary>
    /// Three by three. Slot 0 covers the top-left 2x2, slots 1 and 2 fill the right column, and
    /// slots 3 to 5 fill the bottom row.
    /// </summary>
    private void _DoSixSplit()
    {
      _DrawColumns(3);
      _DrawRows(3);

      Grid.SetColumn(_images[0], 0);
      Grid.SetRow(_images[0], 0);
      Grid.SetColumnSpan(_images[0], 2);
      Grid.SetRowSpan(_images[0], 2);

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

      for (int index = 1; index < 6; index++)
      {
        Grid.SetColumnSpan(_images[index], 1);
        Grid.SetRowSpan(_images[index], 1);
      }
    }

    /// <summary>
    /// image_positions[i] places slot i, so the array must not be longer than the number of slots.
    /// </summary>
    private void _DoCustomSplit(int rows, int columns, ImagePosition[] image_positions)
    {
      _DrawRows(rows);
      _DrawColumns(columns);

      for (int index = 0; index < image_positions.Length; index++)
      {
        Grid.SetColumn(_images[index], image_positions[index].Column);
        Grid.SetRow(_images[index], image_positions[index].Row);
        Grid.SetColumnSpan(_images[index], image_positions[index].ColumnSpan);
        Grid.SetRowSpan(_images[index], image_positions[index].RowSpan);
      }
    }

    /// <summary>
    /// Four by four. Slots 0 and 1 each cover a 2x2 block across the top half, and slots 2 to 9
    /// fill rows 2 and 3 left to right.
    /// </summary>
    private void _DoTenSplit()
    {
      _DrawColumns(4);
      _DrawRows(4);

      Grid.SetColumn(_images[0], 0);
      Grid.SetRow(_images[0], 0);
      Grid.SetColumnSpan(_images[0], 2);
      Grid.SetRowSpan(_images[0], 2);

      Grid.SetColumn(_images[1], 2);
      Grid.SetRow(_images[1], 0);
      Grid.SetColumnSpan(_images[1], 2);
      Grid.SetRowSpan(_images[1], 2);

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
    }

    /// <summary>
    /// New definitions use the default star size, so the columns split the width equally.
    /// </summary>
    private void _DrawColumns(int columns)
    {
      for (int ctr = 0; ctr < columns; ctr++)
      {
        ColumnDefinition gridCol1 = new ColumnDefinition();
        _grid.ColumnDefinitions.Add(gridCol1);
      }
    }

    private void _DrawRows(int rows)
    {
      for (int ctr = 0; ctr < rows; ctr++)
      {
        RowDefinition gridRow1 = new RowDefinition();
        _grid.RowDefinitions.Add(gridRow1);
      }
    }

    private void _RemoveGridRowsCols()
    {
      _grid.ColumnDefinitions.Clear();
      _grid.RowDefinitions.Clear();
    }

    /// <summary>
    /// Removes the definitions only; images keep their visibility and placement.
    /// </summary>
    public void Clear()
    {
      _RemoveGridRowsCols();
    }
    private void _HideImages()
    {
      for (int ctr = 0; ctr < _max_images; ctr++)
      {
        _images[ctr].Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// A click that comes more than 300 ms after the recorded first click, or with no first click
    /// pending, becomes the new first click. Otherwise it is a double-click if it lands less than 4
    /// pixels from the first on both axes. A click at (50,50) then one 200 ms later at (52,51)
    /// counts; the same second click at 350 ms starts a new pair.
    /// </summary>
    private bool _DetectDoubleClick(object sender, MouseButtonEventArgs e)
    {
      UIElement element = sender as UIElement;
      DateTime click_time = DateTime.Now;
      TimeSpan click_gap = click_time - _lastClick;
      bool double_click = false;

      if (click_gap.TotalMilliseconds > 300 || !_firstClickDone)
      {
        _clickPosition = e.GetPosition(element);
        _firstClickDone = true;
        _lastClick = DateTime.Now;
      }
      else
      {
        System.Windows.Point pos = e.GetPosition(element);
        if (Math.Abs(_clickPosition.X - pos.X) < 4 && Math.Abs(_clickPosition.Y - pos.Y) < 4)
          double_click = true;
        else
          double_click = false;
        // Any second click ends the pair, so a third fast click starts a new one instead of
        // counting as another double-click.
        _firstClickDone = false;
      }

      return (double_click);
    }

    #endregion

    #endregion
    #region site indexes

    /// <summary>
    /// Passes straight through to the position map, as do the other site methods below.
    /// </summary>
    public void SetSiteIndex(Int32 site, Int32 position)
    {
      _camera_positions.SetSiteIndex(site, position);
    }

    public void SetSiteIndex(Int32 site)
    {
      _camera_positions.SetSiteIndex(site);
    }

    public List<Int32> GetSiteIndexList()
    {
      return _camera_positions.GetSiteIndexList();
    }

    public List<Int32> GetUnassingedChannels()
    {
      return _camera_positions.GetUnassignedChannels();
    }
    #endregion
  }
}
