using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices; // required for DLLImport
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Resources;
using System.Reflection;

namespace ValriRen.WPF.Utilities
{
    public class GraphicsHelper
    {
        /// <summary>
        /// Calls the DLL interface to delete the HBITMAP
        /// </summary>
        /// <param name="hObject"></param>
        /// <returns></returns>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Creates an image source from specified visual and dimensions
        /// </summary>
        /// <param name="size"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <returns></returns>
        public RenderTargetBitmap CreateImageSource(Size size, double dpiX, double dpiY, Brush fill_colour, Brush border_colour, double border_thickness)
        {
            //this could all be one effecient call - but i've left it as is for clarity
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, dpiX, dpiY, PixelFormats.Default);

            // A shape never placed in a visual tree needs Arrange before it can render, or it
            // draws at zero size.
            Rectangle z = new Rectangle();
            z.Fill = fill_colour;
            z.Stroke = border_colour;
            z.StrokeThickness = border_thickness;
            z.Arrange(new Rect(size));
            bmp.Render(z);

            return bmp;
        }
        // <overlload>
        public RenderTargetBitmap CreateImageSource(Size size, Brush fill_colour, Brush border_colour, double border_thickness)
        {
            // 96 dpi makes one device-independent unit equal one pixel.
            return this.CreateImageSource(size, 96, 96, fill_colour, border_colour, border_thickness);
        }
        // <overlload>
        public RenderTargetBitmap CreateImageSource(Size size, Brush fill_colour)
        {
            // A zero-thickness stroke in the fill colour gives a plain filled rectangle with no
            // visible border.
            return this.CreateImageSource(size, fill_colour, fill_colour, 0);
        }

        /// <summary>
        /// Writes text onto a bitmapsource
        /// </summary>
        /// <param name="bms"></param>
        /// <param name="location"></param>
        /// <param name="formatted_text"></param>
        /// <returns></returns>
        public BitmapSource WriteOnBitmapSource(BitmapSource bms, Point location, FormattedText formatted_text)
        {
            DrawingVisual Visual = new DrawingVisual();
            DrawingContext dc = Visual.RenderOpen();

            // Drawing uses the size in device-independent units while the output uses the pixel
            // size and dpi of the source, so the image keeps its resolution.
            dc.DrawImage(bms, new Rect(0, 0, bms.Width, bms.Height));
            dc.DrawText(formatted_text, location);
            dc.Close();

            RenderTargetBitmap ret = new RenderTargetBitmap(bms.PixelWidth, bms.PixelHeight, bms.DpiX, bms.DpiY, PixelFormats.Default);
            ret.Render(Visual);

            return ret;
        }
        // <overlload>
        public BitmapSource WriteOnBitmapSource(BitmapSource bms, string text, Point location, Typeface typeface, double font_size, Brush font_colour)
        { return this.WriteOnBitmapSource(bms, location, this.GetTextFormat(text, typeface, font_size, font_colour)); }

        /// <summary>
        /// Creates the formatted text used to write on a bitmapsource
        /// </summary>
        /// <param name="text"></param>
        /// <param name="typeface"></param>
        /// <param name="font_size"></param>
        /// <param name="font_colour"></param>
        /// <returns></returns>
        public FormattedText GetTextFormat(string text, Typeface typeface, double font_size, Brush font_colour)
        {
            // A fixed en-US culture keeps text shaping the same on any machine.
            FormattedText ft = new FormattedText(text, new System.Globalization.CultureInfo("en-us"), FlowDirection.LeftToRight, typeface, font_size, font_colour);
            return ft;
        }


        /// <summary>
        /// Draws one image ontop of another at the specified location
        /// </summary>
        /// <param name="target"></param>
        /// <param name="overlay"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public RenderTargetBitmap DrawOnBitmapSource(BitmapSource target, BitmapSource overlay, Point location)
        {
            DrawingVisual Visual = new DrawingVisual();
            DrawingContext dc = Visual.RenderOpen();

            dc.DrawImage(target, new Rect(0, 0, target.Width, target.Height));
            // The overlay is cropped to the target's pixel bounds. Parts drawn outside them are
            // lost.
            dc.DrawImage(overlay, new Rect(location, new Size(overlay.Width, overlay.Height)));
            dc.Close();

            RenderTargetBitmap ret = new RenderTargetBitmap(target.PixelWidth, target.PixelHeight, target.DpiX, target.DpiY, PixelFormats.Default);
            ret.Render(Visual);

            return ret;
        }

        public RenderTargetBitmap ResizeBitmapSource(BitmapSource bms, Size new_size)
        {
            Rect r = new Rect(0, 0, new_size.Width, new_size.Height);

            // Make a DrawingVisual to draw
            var dVisual = new DrawingVisual();
            using (var drawingContext = dVisual.RenderOpen())
                drawingContext.DrawImage(bms, r);

            var width = r.Width;
            var height = r.Height;

            // Create BitmapSource
            var resizedBitmapSource =
                new RenderTargetBitmap((int)width, (int)height,
                                        bms.DpiX,
                                        bms.DpiY,
                                        PixelFormats.Default);
            resizedBitmapSource.Render(dVisual);
            return resizedBitmapSource;
        }
        public BitmapSource BitmapSourceFromBitmap(System.Drawing.Bitmap bm)
        {
            BitmapSource ret = null;
            // GetHbitmap creates a GDI object that the garbage collector does not free, so the
            // finally block must delete it even if the conversion throws.
            IntPtr hbitmap = bm.GetHbitmap();

            FormatConvertedBitmap _image_format_converted = new FormatConvertedBitmap();
            try
            {
                ret = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                // Convert the format so that it can be bound to our control - CreateBitmapSourceFromHBitmap doesn't set this properly
                _image_format_converted.BeginInit();
                _image_format_converted.Source = ret;
                // Converting to Bgr24 drops any alpha channel, so transparent areas become opaque.
                _image_format_converted.DestinationFormat = PixelFormats.Bgr24;
                _image_format_converted.EndInit();
            }
            finally
            {
                // DLL call to release the bitmap.
                DeleteObject(hbitmap);
            }

            return _image_format_converted;

        }
        public System.Drawing.Bitmap BitmapFromBitmapSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            // The encoder writes BMP into the stream before the stream is disposed, and the
            // returned Bitmap is a copy of the one decoded from that stream, so it does not
            // depend on the stream.
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                using (System.Drawing.Bitmap decoded = new System.Drawing.Bitmap(outStream))
                {
                    bitmap = new System.Drawing.Bitmap(decoded);
                }
            }
            return bitmap;
        }

        public ImageSource GetEmbeddedImage(string filename)
        {
            ImageSource ret = null;

            // The calling assembly is searched, not this one, so the image must be embedded in the
            // assembly that calls this method.
            Assembly asm = System.Reflection.Assembly.GetCallingAssembly();
            string[] resourcenames = asm.GetManifestResourceNames();

            for (int i = 0; i < resourcenames.Length; ++i)
            {
                // Names are matched by a case-insensitive suffix, and the loop does not stop at
                // the first match, so the last matching resource wins. Only .png, .jpg, .ico and
                // .bmp extensions are decoded; any other file returns null.
                if (resourcenames[i].ToLower().EndsWith(filename.ToLower().Trim()))
                {

                    if (filename.ToLower().Trim().EndsWith(".png"))
                    {   // PNG
                        ret = new System.Windows.Media.Imaging.PngBitmapDecoder(asm.GetManifestResourceStream(resourcenames[i]), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default).Frames[0];

                    }
                    else if (filename.ToLower().Trim().EndsWith(".jpg"))
                    {   // JPG
                        ret = new JpegBitmapDecoder(asm.GetManifestResourceStream(resourcenames[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                    else if (filename.ToLower().Trim().EndsWith(".ico"))
                    {   // ICON
                        ret = new IconBitmapDecoder(asm.GetManifestResourceStream(resourcenames[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                    else if (filename.ToLower().Trim().EndsWith(".bmp"))
                    {   // BMP
                        ret = new BmpBitmapDecoder(asm.GetManifestResourceStream(resourcenames[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                }
            }
            return ret;
        }


    }
}
