/*
 * Shows an image and lets the user draw rectangles over it, either one crop area or several mask
 * areas when AllowMultipleRectangles is set. Starting shapes come from Command, a crop URI, or
 * from MultiRectangleCommand, a mask string, and are drawn once the image has a real render size.
 * SourceSize always records the size that the canvas rectangles were last measured against, so
 * resizing can rescale them from old to new. Dragging on the grid draws or redraws a rectangle,
 * and OK turns the canvas rectangles back into a crop URI or a mask string.
 */
using ValriRen.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowAreaSelector.xaml
    /// </summary>
    public partial class WindowAreaSelector : Window
    {

        /// <summary>
        /// Crop URI in, and crop URI out after OK in single-rectangle mode.
        /// </summary>
        public Uri Command { get; set; }

        /// <summary>
        /// Mask string in, and mask string out after OK in multiple-rectangle mode.
        /// </summary>
        public string MultiRectangleCommand { get; set; }

        /// <summary>
        /// Becomes the host part of the crop URI and the Tag of the image control.
        /// </summary>
        public int ID { get; set; }

        public bool ShowText { get; set; }

        /// <summary>
        /// After OK in single mode, the last rectangle of positive size taken from the canvas, in
        /// display units.
        /// </summary>
        public System.Windows.Rect CropRectangle { get; private set; }

        public System.Windows.Size SourceSize { get; private set; }

        public System.Windows.Media.Brush RectangleFillColour { get; set; }

        public System.Windows.Media.Brush RectangleBorderColour { get; set; }

        public double RectangleOpacity { get; set; }

        /// <summary>
        /// After OK, every rectangle of positive size on the canvas, in display units.
        /// </summary>
        public List<System.Windows.Rect> Rectangles { get; private set; }

        /// <summary>
        /// Raised from Loaded with imageDisplay as sender, so a handler can supply the picture
        /// before layout.
        /// </summary>
        public event EventHandler<EventArgs> ImageSourceLoaded;

        public bool AllowMultipleRectangles { get; set; }


        /// <summary>
        /// Press point in theGrid coordinates. Each drag measures the rectangle from here.
        /// </summary>
        private Point mouseDownPos;
        private bool mouseDown = false;
        /// <summary>
        /// Rectangle currently being drawn; Grid_MouseDown either replaces it or reuses it.
        /// </summary>
        private Rectangle _rectangle = new Rectangle();
        private Rectangle _selected_rectangle = null;
        /// <summary>
        /// Fill of the selected rectangle before it was greyed, so deselecting can restore it.
        /// </summary>
        private Brush _last_selected_rectangle_brush = null;
        /// <summary>
        /// Makes the initial drawing in _Loaded run only once, since LayoutUpdated keeps firing.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Write-only passthrough to the image control.
        /// </summary>
        public System.Windows.Media.ImageSource DisplaySource
        {
            set
            {
                imageDisplay.Source = value;
            }
        }




        /// <summary>
        /// Constructor
        /// </summary>
        public WindowAreaSelector()
        {
            InitializeComponent();

            ShowText = true;

            Rectangles = new List<System.Windows.Rect>();

            RectangleFillColour = Brushes.Blue;
            RectangleBorderColour = Brushes.Black;

            AllowMultipleRectangles = false;

            RectangleOpacity = 0.5;

            this.SizeChanged += WindowAreaSelector_SizeChanged;
            this.Loaded += WindowAreaSelector_Loaded;
            this.ContentRendered += WindowAreaSelector2_ContentRendered;
        }

        private void WindowAreaSelector2_ContentRendered(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// New rectangles take the fill and opacity current at creation, so later changes to those
        /// properties do not touch shapes already on the canvas.
        /// </summary>
        private Rectangle _InitRectangle()
        {
            Rectangle r = new Rectangle()
            {
                Visibility = System.Windows.Visibility.Hidden,
                Stroke = System.Windows.Media.Brushes.Black,
                StrokeThickness = 1,
                Fill = this.RectangleFillColour,
                Opacity = this.RectangleOpacity
            };

            r.MouseDown += _rectangle_MouseDown;
            return r;
        }

        /// <summary>
        /// Selection applies only in multiple mode. The previous selection gets its stored fill
        /// back, and the clicked shape is greyed until it is removed or another is picked.
        /// </summary>
        void _rectangle_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        //-----------------------------------------------------------------------------------
        {
            if (this.AllowMultipleRectangles)
            {
                // Deselect current
                _Deselect(_selected_rectangle);

                _selected_rectangle = (Rectangle)sender;

                _last_selected_rectangle_brush = _selected_rectangle.Fill;

                _selected_rectangle.Fill = Brushes.Gray;


            }
        }

        void _Deselect(Rectangle rectangle)
        //-----------------------------------------------------------------------------------
        {
            if (rectangle != null)
                rectangle.Fill = _last_selected_rectangle_brush;


            _selected_rectangle = null;

        }

        private void WindowAreaSelector_Loaded(object sender, RoutedEventArgs e)
        {

            // Handlers can read the ID back from the sender's Tag.
            imageDisplay.Tag = this.ID;


            EventHandler<EventArgs> h = ImageSourceLoaded;
            if (h != null) h(imageDisplay, new EventArgs());

            if (this.Rectangles == null) this.Rectangles = new List<System.Windows.Rect>();

            // Subscribed here rather than in the constructor, so the size check below starts after
            // the image source may have been set.
            this.LayoutUpdated += WindowAreaSelector_LayoutUpdated;

        }

        private void WindowAreaSelector_LayoutUpdated(object sender, EventArgs e)
        {
            // Since this happens everytime we rescroll, it will check initial state for entire life of the control.

            if (!_loaded && imageDisplay.RenderSize.Height != 0 && imageDisplay.RenderSize.Width != 0)
            {
                this._Loaded();
                _loaded = true;
            }
        }

        private void _Loaded()
        {

            // Parse mask operation
            if (this.AllowMultipleRectangles)
            {




                // If parsing fails (Item1 false), Rectangles and SourceSize keep their earlier
                // values.
                Tuple<bool, Size, List<Rect>> results = VideoCapture.ImageTransformFilter.ParseMaskCommand(MultiRectangleCommand);
                if (results.Item1)
                {

                    SourceSize = results.Item2;
                    Rectangles = results.Item3;
                }
            }

            // Parse Crop operation
            else if (Command != null)
            {

                Tuple<bool, Size, Rect> results = VideoCapture.ImageTransformFilter.ParseCropCommand(Command);
                if (results.Item1)
                {

                    SourceSize = results.Item2;
                    CropRectangle = results.Item3;


                }
                // Added whether or not parsing succeeded, so a failed parse adds the current
                // CropRectangle value.
                Rectangles.Add(CropRectangle);

            }



            foreach (Rect rect in Rectangles)
            {
                _rectangle = _InitRectangle();
                canvasOverlay.Children.Add(_rectangle);

                // Converts from SourceSize units into the image's current render size before
                // placing the shape.
                Rect r = VideoCapture.ImageTransformFilter.ScaleRect(imageDisplay.RenderSize, SourceSize, rect);


                System.Windows.Controls.Canvas.SetTop(_rectangle, r.Y);
                System.Windows.Controls.Canvas.SetLeft(_rectangle, r.X);
                _rectangle.Width = r.Width;
                _rectangle.Height = r.Height;
                _rectangle.Visibility = System.Windows.Visibility.Visible;

                // Leaves CropRectangle as the last drawn rectangle in display units.
                CropRectangle = r;
            }


            // Rectangles on the canvas are now in display units.
            SourceSize = imageDisplay.RenderSize;

            // No longer accumlate rectangles.
            if (!AllowMultipleRectangles)
                Rectangles = new List<Rect>();


        }

        void WindowAreaSelector_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The measurement text would no longer sit over the resized rectangle, so it is hidden
            // until the next drag.
            TextBlockMeasurements.Visibility = System.Windows.Visibility.Hidden;


            foreach (UIElement c in canvasOverlay.Children)
            {

                // The type test skips any non-rectangle child, such as the measurement text.
                if (c is Rectangle)
                {
                    Rectangle rectangle = null;
                    rectangle = (Rectangle)c;

                    System.Windows.Rect rect = new Rect(
                                                                    System.Windows.Controls.Canvas.GetLeft(rectangle)
                                                                    ,
                                                                    System.Windows.Controls.Canvas.GetTop(rectangle)
                                                                    ,
                                                                    rectangle.Width,
                                                                    rectangle.Height);

                    // Scales from the size the rectangle was last measured against to the new
                    // render size; SourceSize is then updated so the next resize scales from here.
                    System.Windows.Rect r = VideoCapture.ImageTransformFilter.ScaleRect(imageDisplay.RenderSize, SourceSize, rect);


                    System.Windows.Controls.Canvas.SetTop(rectangle, r.Y);
                    System.Windows.Controls.Canvas.SetLeft(rectangle, r.X);
                    rectangle.Width = r.Width;
                    rectangle.Height = r.Height;


                }
            }


            //update size
            SourceSize = imageDisplay.RenderSize;
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // In single mode a new rectangle is added only while the canvas holds at most one
            // child; after that the same _rectangle is redrawn from the new press point.
            if (canvasOverlay.Children.Count <= 1 || AllowMultipleRectangles)
            {
                _rectangle = _InitRectangle();
                _rectangle.Name = "RECT" + canvasOverlay.Children.Count.ToString();
                canvasOverlay.Children.Add(_rectangle);


                // Keeps the measurement text above the newest rectangle.
                System.Windows.Controls.Panel.SetZIndex(TextBlockMeasurements,
                                                         System.Windows.Controls.Panel.GetZIndex(_rectangle) + 1);
            }


            mouseDown = true;
            mouseDownPos = e.GetPosition(theGrid);
            // Capturing the mouse keeps move and up events coming while the drag leaves the grid.
            theGrid.CaptureMouse();
            System.Windows.Controls.Canvas.SetLeft(_rectangle, mouseDownPos.X);
            System.Windows.Controls.Canvas.SetTop(_rectangle, mouseDownPos.Y);
            _rectangle.Width = 0;
            _rectangle.Height = 0;
            _rectangle.Visibility = System.Windows.Visibility.Visible;

            TextBlockMeasurements.Visibility = System.Windows.Visibility.Hidden;
        }

        private void Grid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mouseDown = false;
            theGrid.ReleaseMouseCapture();

            Point mouseUpPos = e.GetPosition(theGrid);
        }



        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {



            if (mouseDown)
            {
                Point mouseMovePos = e.GetPosition(theGrid);


                // Width changes only while the projected right edge stays within the image and the
                // pointer is right of zero. Example: press at X=100 with Left=100 on a 640-wide
                // image, then moving to X=700 gives 100+700-100=700, over 640, so the width stays
                // at its last value.
                if (System.Windows.Controls.Canvas.GetLeft(_rectangle) + mouseMovePos.X - this.mouseDownPos.X <= imageDisplay.ActualWidth && mouseMovePos.X > 0)
                {
                    // Dragging left moves Left to the pointer so Width stays positive.
                    if (this.mouseDownPos.X < mouseMovePos.X)
                    {
                        System.Windows.Controls.Canvas.SetLeft(this._rectangle, this.mouseDownPos.X);
                        this._rectangle.Width = mouseMovePos.X - this.mouseDownPos.X;
                    }
                    else
                    {
                        System.Windows.Controls.Canvas.SetLeft(this._rectangle, mouseMovePos.X);
                        this._rectangle.Width = this.mouseDownPos.X - mouseMovePos.X;
                    }
                }

                // Same rule for the vertical edge against the image height.
                if (System.Windows.Controls.Canvas.GetTop(_rectangle) + mouseMovePos.Y - this.mouseDownPos.Y <= imageDisplay.ActualHeight & mouseMovePos.Y > 0)
                {
                    if (this.mouseDownPos.Y < mouseMovePos.Y)
                    {
                        System.Windows.Controls.Canvas.SetTop(this._rectangle, this.mouseDownPos.Y);
                        this._rectangle.Height = mouseMovePos.Y - this.mouseDownPos.Y;
                    }
                    else
                    {
                        System.Windows.Controls.Canvas.SetTop(this._rectangle, mouseMovePos.Y);
                        this._rectangle.Height = this.mouseDownPos.Y - mouseMovePos.Y;
                    }
                }

                // Rectangles under 5 units on either side get no measurement text.
                if (this._rectangle.Height < 5 || this._rectangle.Width < 5)
                {
                    TextBlockMeasurements.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    TextBlockMeasurements.Visibility = this.ShowText ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    TextBlockMeasurements.Text = "Image Size : " + imageDisplay.RenderSize.ToString() + "\r\n" +

                        new System.Windows.Rect(
                            System.Windows.Controls.Canvas.GetLeft(_rectangle),
                            System.Windows.Controls.Canvas.GetTop(_rectangle),
                            this._rectangle.Width,
                            this._rectangle.Height).ToString();







                    System.Windows.Controls.Canvas.SetTop(TextBlockMeasurements,
                                                         System.Windows.Controls.Canvas.GetTop(_rectangle) + _rectangle.Height / 2);


                    // Centring uses the text's ActualWidth from the last layout pass.
                    System.Windows.Controls.Canvas.SetLeft(TextBlockMeasurements,
                        System.Windows.Controls.Canvas.GetLeft(_rectangle) + _rectangle.Width / 2 - TextBlockMeasurements.ActualWidth / 2);

                    //update size
                    this.SourceSize = imageDisplay.RenderSize;
                }
            }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {

            // Rebuilt from the canvas, so the list matches exactly what is drawn, in display
            // units.
            this.Rectangles.Clear();

            this.SourceSize = imageDisplay.RenderSize;

            foreach (UIElement c in canvasOverlay.Children)
            {

                if (c is Rectangle)
                {

                    Rectangle rectangle = (Rectangle)c;

                    // Zero-size rectangles, such as one left by a click with no drag, are skipped.
                    if (rectangle.Width > 0 && rectangle.Height > 0)
                    {
                        this.CropRectangle = new System.Windows.Rect(
                                                                    System.Windows.Controls.Canvas.GetLeft(rectangle)
                                                                    ,
                                                                    System.Windows.Controls.Canvas.GetTop(rectangle)
                                                                    ,
                                                                    rectangle.Width,
                                                                    rectangle.Height);

                        this.Rectangles.Add(this.CropRectangle);

                    }


                }

            }

            if (!this.AllowMultipleRectangles)
            {
                // Both sides must exceed 20 display units; otherwise a message is shown and the
                // window stays open.
                if (this.CropRectangle.Width > 20 && this.CropRectangle.Height > 20)
                {

                    this.Command = BuildVirtualUrl(ID, this.SourceSize, this.CropRectangle);



                    this.DialogResult = true;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Crop Area Too Small");
                }

            }
            else
            {

                // An empty canvas gives an empty mask string, and the window still closes with
                // true.
                if (Rectangles.Count >= 1)
                {
                    this.MultiRectangleCommand = VideoCapture.ImageTransformFilter.BuildMaskCommand(this.SourceSize, this.Rectangles);
                }
                else
                {
                    this.MultiRectangleCommand = String.Empty;

                }

                this.DialogResult = true;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        //--------------------------------------------------------------------
        {
            this.DialogResult = false;
        }

        private Uri BuildVirtualUrl(int id, System.Windows.Size source_image_size, System.Windows.Rect crop_rectangle)
        {

            return new Uri("virtual://" + id.ToString() + "?action=crop&source_size=" + source_image_size.ToString() + "&crop=" + crop_rectangle.ToString());
        }

        private void buttonRemove_Click(object sender, RoutedEventArgs e)
        {


            if (_selected_rectangle != null)
            {
                Rect r = new Rect(Canvas.GetLeft(_selected_rectangle),
                                  Canvas.GetTop(_selected_rectangle),
                                  _selected_rectangle.Width,
                                  _selected_rectangle.Height);
                if (Rectangles.Count > 0)
                {
                    // Looks for a list entry with exactly the shape's coordinates, and removes the
                    // first match only.
                    int i = Rectangles.FindIndex(rect => rect.Top == r.Top && rect.Left == r.Left && rect.Width == r.Width && rect.Height == r.Height);
                    if (i > -1) Rectangles.RemoveAt(i);
                }

                // The shape leaves the canvas even when no list entry matched.
                canvasOverlay.Children.Remove(_selected_rectangle);
                _selected_rectangle = null;
            }
        }
    }
}
