/*
 * Builds a vertical bar of clickable icons in a caller-supplied Grid, one icon per row. The icons
 * act like a radio group and report the chosen item's Action string through the
 * SplitterBarSelection event. The constructor reserves rows, loads seven layout icons and two
 * command icons from PNG files, and appends each one through Add. Each icon is an Image whose Tag
 * points back at its SplitterBarItem and whose registered name encodes its list index, so
 * _DeselectOthers and Select can find images by index. A mouse press selects an icon and raises
 * the event; Select does the same from code, with the event optional.
 */
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Input;

namespace ValriRen.WPF.UI
{
    public class SplitterBar
    {
        /// <summary>
        /// Each image is registered as this prefix plus its zero-based index in split_items; for
        /// example, the third item becomes SPLITBTN2.
        /// </summary>
        private const string PREFIX_IMAGENAME = "SPLITBTN";
        private Grid _main_grid;

        public class SplitterBarSelectionEventArgs : EventArgs
        {
            public string Action { get; set; }
        }

        public delegate void SplitterBarSelectionDelegate(object sender, SplitterBarSelectionEventArgs e);
        public event SplitterBarSelectionDelegate SplitterBarSelection;

        List<Image> images = new List<Image>();
        /// <summary>
        /// Index i in this list matches the image named with suffix i, because Add appends the item
        /// and names its image in the same step.
        /// </summary>
        List<SplitterBarItem> split_items = new List<SplitterBarItem>();
            
        public class SplitterBarItem
        {
            public ImageSource NormalImage { get; set; }
            public ImageSource DownImage { get; set; }
            public ImageSource SelectedImage { get; set; }
            public string Action { get; set; }
            /// <summary>
            /// True for the item currently shown as selected; the mouse handlers use it to choose
            /// between SelectedImage and NormalImage.
            /// </summary>
            public bool Clicked { get; set; }
            public string ToolTipText { get; set; }

            public SplitterBarItem()
            {
                Clicked = false;
            }
        };

        double _row_height = 0;

        /// <summary>
        /// row_height becomes the fixed height of every icon row, and each image stretches to fill
        /// its row.
        /// </summary>
        public SplitterBar(Grid grid, int row_height)
        {
            _main_grid = grid;
            _row_height = row_height;

            // Five fixed rows are created up front, so the first five icons need no row inserts.
            for (int i = 0; i < 5; i++)
            {
                _AddRowToGrid(false);
            }

            // Add the row for the option icons...
            RowDefinition option_row = new RowDefinition();
            // This row is added last with the default star height, so it takes the leftover space.
            // It stays at the bottom because later rows are inserted before it.
            grid.RowDefinitions.Add(option_row);

            SplitterBarItem[] items = new SplitterBarItem[7];
            for (int i = 0; i < items.Length; i++) items[i] = new SplitterBarItem(); 

            // Each icon is the first decoded frame of a PNG under a relative images path.
            // DownImage stays null, so a press dims the icon instead of swapping its picture.
            items[0].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\1split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[0].DownImage = null;
            items[0].SelectedImage = DrawBorder(items[0].NormalImage);
            items[0].Action = "1";
            items[0].ToolTipText = "Single Camera View";

            items[1].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\4split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[1].DownImage = null;
            items[1].SelectedImage = DrawBorder(items[1].NormalImage);
            items[1].Action = "4";
            items[1].ToolTipText = "Four Camera View";

            items[2].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\6split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[2].Action = "6";
            items[2].DownImage = null;
            items[2].SelectedImage = DrawBorder(items[2].NormalImage);
            items[2].ToolTipText = "Six Camera View";

            items[3].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\9split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[3].Action = "9";
            items[3].DownImage = null;
            items[3].SelectedImage = DrawBorder(items[3].NormalImage);
            items[3].ToolTipText = "Nine Camera View";

            items[4].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\10split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[4].Action = "10";
            items[4].DownImage = null;
            items[4].SelectedImage = DrawBorder(items[4].NormalImage);
            items[4].ToolTipText = "Ten Camera View";

            items[5].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\16split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[5].Action = "16";
            items[5].DownImage = null;
            items[5].SelectedImage = DrawBorder(items[5].NormalImage);
            items[5].ToolTipText = "Sixteen Camera View";

            items[6].NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\36split.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            items[6].Action = "32";
            items[6].DownImage = null;
            items[6].SelectedImage = DrawBorder(items[6].NormalImage);
            items[6].ToolTipText = "Thirty Six Camera View";

            // The layout icons take the first seven rows in array order; setup and newconnection
            // follow below them.
            Add(items);

            SplitterBarItem item;

            item = new SplitterBarItem();
            item.NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\setup.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            item.Action = "setup";
            item.DownImage = null;
            item.SelectedImage = DrawBorder(item.NormalImage);
            item.ToolTipText = "Client And Site Configuration";
            Add(item);

            item = new SplitterBarItem();
            item.NormalImage = new System.Windows.Media.Imaging.PngBitmapDecoder(new Uri(@".\images\connection.png", UriKind.Relative), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            item.Action = "newconnection";
            item.DownImage = null;
            item.SelectedImage = DrawBorder(item.NormalImage);
            item.ToolTipText = "Disconnect And Start New Connection";
            Add(item);

        }

        /// <summary>
        /// Items are added in array order, so array index decides row order.
        /// </summary>
        public void Add(SplitterBarItem[] item)
        {
            for (int i = 0; i < item.Length; i++)
            {
                Add(item[i]);
            }
        }

        public void Add(SplitterBarItem item)
        {
            split_items.Add(item);
            // If the grid starts empty, it holds six rows: five fixed rows plus the option row.
            // Items one to five fit rows 0 to 4. For the sixth item, 6 > 5, so a row is inserted
            // and the image goes in row 5.
            if (split_items.Count > _main_grid.RowDefinitions.Count - 1)
            {
                _AddRowToGrid(true);
            }
            // The count after the append is the one-based position, which _AddImageToGrid turns
            // into the zero-based row and the name suffix.
            _AddImageToGrid(item, split_items.Count);
        }

        private void _AddImageToGrid(SplitterBarItem item, int position)
        {
            Image image = new Image();
            image.Source = item.NormalImage;
            if (!string.IsNullOrEmpty(item.ToolTipText))
            {
                ToolTip tip = new ToolTip();
                tip.Content = item.ToolTipText;
                image.ToolTip = tip;
            }
            _main_grid.Children.Add(image);
            image.Name = PREFIX_IMAGENAME + (position - 1).ToString();
            Grid.SetRow(image, position - 1);
            // Registering in the grid's name scope lets FindName locate the image later; WPF
            // throws if the same name is registered twice in one scope.
            _main_grid.RegisterName(image.Name, image);
            image.Margin = new Thickness(3);
            // Tag links the image back to its item, so the shared handlers need no lookup.
            image.Tag = item;
            image.Stretch = Stretch.Fill;
            image.MouseDown += Window1_MouseDown;
            image.MouseUp += image_MouseUp;
            image.MouseLeave += image_MouseLeave;
            image.Cursor = Cursors.Hand;
        }

        void image_MouseLeave(object sender, MouseEventArgs e)
        {
            SplitterBarItem item = (SplitterBarItem)((Image)sender).Tag;
            // Leaving only swaps the picture back and leaves the opacity unchanged.
            if (item.Clicked && item.SelectedImage != null)
            {
                ((Image)sender).Source = item.SelectedImage;
            }
            else ((Image)sender).Source = item.NormalImage;
        }

        /// <summary>
        /// Resets every item to unselected, including the one about to be selected, because callers
        /// set the new selection afterwards.
        /// </summary>
        private void _DeselectOthers()
        {
            for (int i = 0; i < split_items.Count; i++)
            {
                Image img = (Image)_main_grid.FindName(PREFIX_IMAGENAME + i.ToString());
                img.Source = split_items[i].NormalImage;
                img.Opacity = 1.0;
                split_items[i].Clicked = false;
            }
        }

        /// <summary>
        /// Matches items whose Action equals action_key exactly; with no match nothing changes and
        /// no event is raised. Passing raise_event as false updates the bar without notifying
        /// listeners.
        /// </summary>
        public void Select(string action_key, bool raise_event)
        {
            for (int i = 0; i < split_items.Count; i++)
            {
                if (split_items[i].Action == action_key)
                {
                    _DeselectOthers();
                    Image img = (Image)_main_grid.FindName(PREFIX_IMAGENAME + i.ToString());
                    img.Source = split_items[i].SelectedImage;
                    split_items[i].Clicked = true;
                    if (raise_event)
                    {
                        if (SplitterBarSelection != null)
                        {
                            SplitterBarSelectionEventArgs args = new SplitterBar.SplitterBarSelectionEventArgs();
                            args.Action = split_items[i].Action;
                            SplitterBarSelection(this, args);
                        }
                    }
                    // The loop stops at the first match, so duplicate Action strings select only
                    // the earliest item.
                    break;
                }
            }
        }

        void image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SplitterBarItem item = (SplitterBarItem)((Image)sender).Tag;
            ((Image)sender).Opacity = 1.0;
            // After a press on this image Clicked is true, so the release shows the bordered
            // SelectedImage and restores full opacity.
            if (item.Clicked && item.SelectedImage != null)
            {
                ((Image)sender).Source = item.SelectedImage;
            }
            else ((Image)sender).Source = item.NormalImage;
        }

        private void _AddRowToGrid(bool insert)
        {
            RowDefinition rowDef = new RowDefinition();
            rowDef.Height = new GridLength(_row_height);

            if (insert)
            {
                // Inserting at Count - 1 keeps the last row, the option row, at the bottom.
                _main_grid.RowDefinitions.Insert(_main_grid.RowDefinitions.Count - 1, rowDef);
            }
            else _main_grid.RowDefinitions.Add(rowDef);
        }

        /// <summary>
        /// Renders a 32 by 32 rectangle, filled with colour and outlined in violet, into a bitmap
        /// at 96 dpi.
        /// </summary>
        private BitmapSource GetShape(Brush colour)
        {
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                                            32, 32,         //width and height
                                            96d, 96d,       //dpi
                                            PixelFormats.Default);

            // Create a rectangle and draw something inside it.
            Rectangle circle = new Rectangle();
            circle.Fill = colour;
            circle.Stroke = Brushes.Violet;
            circle.Arrange(new Rect(new Size(32, 32)));
            rtb.Render(circle);

            return rtb;
        }

        private BitmapSource DrawBorder(ImageSource image)
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            // Width and Height are in device-independent units; at 96 dpi one unit is one pixel,
            // so the output bitmap matches the icon size.
            dc.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
            double w = image.Width * 0.2;
            double t = image.Width * 0.1;
            // For a 40-unit-wide icon the pen is 4 thick and the corner radius is 8. The pen is
            // centred on the rectangle's edge, so only its inner half falls inside the bitmap.
            dc.DrawRoundedRectangle(null, new Pen(Brushes.Green, t), new Rect(new Size(image.Width, image.Height)), w, w);

            // Close must come before rendering, because the drawing content is only committed when
            // the context closes.
            dc.Close();

            // The (int) casts truncate fractional sizes, so a 40.5-unit icon gives a 40-pixel
            // bitmap.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                                            (int)image.Width, (int)image.Height,         //width and height
                                            96d, 96d,       //dpi
                                            PixelFormats.Default);
            rtb.Render(dv);
            
            return rtb;
        }

        /// <summary>
        /// Selection happens on press rather than release: the event fires here, before MouseUp
        /// restores the picture.
        /// </summary>
        void Window1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SplitterBarItem item = (SplitterBarItem)((Image)sender).Tag;
            _DeselectOthers();
            if (item.DownImage != null)
                ((Image)sender).Source = item.DownImage;
            else ((Image)sender).Opacity = .6;

            item.Clicked = true;
            if (SplitterBarSelection != null)
            {
                SplitterBarSelectionEventArgs args = new SplitterBar.SplitterBarSelectionEventArgs();
                args.Action = item.Action;
                SplitterBarSelection(this, args);
            }
        }
    }
}
