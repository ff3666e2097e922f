using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// GDI+ helpers for the frames and still images: blank images, resizing, text, copying and JPEG encoding.
    /// </summary>
    public class Graphics
    {
        #region Methods

        /// <summary>
        /// The bitmap as JPEG bytes at the highest quality.
        /// </summary>
        public byte[] BitmapToJpegToBuffer(Bitmap bitmap)
        {
            return BitmapToJpegToBuffer(bitmap, 100);
        }

        /// <summary>
        /// The bitmap as JPEG bytes; quality runs from 0 to 100.
        /// </summary>
        public byte[] BitmapToJpegToBuffer(Bitmap bitmap, long quality)
        {
            ImageCodecInfo jpeg_codec = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, System.Math.Max(0L, System.Math.Min(100L, quality)));
                bitmap.Save(stream, jpeg_codec, parameters);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A new image of the size, filled with the colour.
        /// </summary>
        public Bitmap CreateImage(Size size, Color colour)
        {
            return CreateSimpleBitmap(size.Width, size.Height, colour);
        }

        /// <summary>
        /// A new image of the width and height, filled with the colour.
        /// </summary>
        public Bitmap CreateSimpleBitmap(int width, int height, Color colour)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                g.Clear(colour);
            }
            return bitmap;
        }

        /// <summary>
        /// A new image of the size, with the bitmap scaled onto it.
        /// </summary>
        public Bitmap ResizeImage(Bitmap bitmap, Size size)
        {
            Bitmap resized = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(resized))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, new Rectangle(0, 0, size.Width, size.Height));
            }
            return resized;
        }

        /// <summary>
        /// Draws the text on the bitmap with its top left corner at the point.
        /// </summary>
        public void WriteOnImage(Bitmap bitmap, string text, Point at, Color colour)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, System.Math.Max(8, bitmap.Height / 20), GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(colour))
            {
                g.DrawString(text, font, brush, at);
            }
        }

        /// <summary>
        /// Draws the source image onto the target with its top left corner at the point.
        /// </summary>
        public void CopyImage(Bitmap target, Bitmap source, Point at)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(target))
            {
                g.DrawImage(source, new Rectangle(at.X, at.Y, source.Width, source.Height));
            }
        }

        #endregion

        /// <summary>
        /// Writes lines of caption text on an image, over it or in a bar added to it.
        /// </summary>
        public class ImageCaptioning
        {
            #region Nested Types

            /// <summary>
            /// Where the caption goes: one bit for each side, none of them for the middle.
            /// </summary>
            [Flags]
            public enum CaptionPosition
            {
                Top = 1,
                Bottom = 2,
                Left = 4,
                Right = 8,
                MiddleMiddle = 16,
                TopLeft = Top | Left,
                TopRight = Top | Right,
                BottomLeft = Bottom | Left,
                BottomRight = Bottom | Right
            }

            /// <summary>
            /// How the caption looks.
            /// </summary>
            [Serializable]
            public class ImageCaptionParameters
            {
                public ImageCaptionParameters()
                {
                    CaptionAndTextPositioning = CaptionPosition.TopLeft;
                    CaptionBoxColour = Color.Black;
                    SideBarColour = Color.DimGray;
                    TextBackgroundColour = Color.Black;
                    TextColour = Color.White;
                    EnableTextBackgroud = true;
                    TextBackgroundAlphaBlend = 128;
                    TextPadding = new Padding(2);
                    AutoSizeCaption = 0;
                }

                public CaptionPosition CaptionAndTextPositioning { get; set; }

                /// <summary>
                /// The colour of the bar CaptionAppend adds.
                /// </summary>
                public Color CaptionBoxColour { get; set; }

                /// <summary>
                /// The colour of the strip beside the text in the bar CaptionAppend adds.
                /// </summary>
                public Color SideBarColour { get; set; }

                public Color TextBackgroundColour { get; set; }

                public Color TextColour { get; set; }

                /// <summary>
                /// Whether the text of an overlay stands on a box of TextBackgroundColour.
                /// </summary>
                public bool EnableTextBackgroud { get; set; }

                /// <summary>
                /// The opacity of the text background, 0 to 255.
                /// </summary>
                public int TextBackgroundAlphaBlend { get; set; }

                public Padding TextPadding { get; set; }

                /// <summary>
                /// When above 0, the share of the image's height the text may fill; the font is sized to fit it.
                /// </summary>
                public float AutoSizeCaption { get; set; }
            }

            #endregion

            public ImageCaptioning()
            {
                CaptionParameters = new ImageCaptionParameters();
            }

            #region Properties

            public ImageCaptionParameters CaptionParameters { get; set; }

            /// <summary>
            /// When true, the text padding is left out when the font is sized to AutoSizeCaption.
            /// </summary>
            public bool IgnoreTextPaddingInCalculations { get; set; }

            #endregion

            #region Methods

            /// <summary>
            /// Draws the lines on the bitmap, in the corner or the middle that CaptionAndTextPositioning names.
            /// </summary>
            public void CaptionOverlay(Bitmap bitmap, string[] lines)
            {
                string text = string.Join(Environment.NewLine, lines ?? new string[0]);
                if (text.Length == 0)
                    return;

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                using (Font font = _CreateFont(g, text, bitmap.Size))
                {
                    Size box = _TextBoxSize(g, text, font);
                    Point at = _Place(box, bitmap.Size);
                    if (CaptionParameters.EnableTextBackgroud)
                    {
                        using (Brush background = new SolidBrush(Color.FromArgb(_Alpha(), CaptionParameters.TextBackgroundColour)))
                        {
                            g.FillRectangle(background, new Rectangle(at, box));
                        }
                    }
                    _DrawText(g, text, font, at);
                }
            }

            /// <summary>
            /// A new bitmap: the image with a bar of CaptionBoxColour added above it (Top) or below it, holding the lines.
            /// </summary>
            public Bitmap CaptionAppend(Bitmap bitmap, string[] lines)
            {
                string text = string.Join(Environment.NewLine, lines ?? new string[0]);
                using (System.Drawing.Graphics measure = System.Drawing.Graphics.FromImage(bitmap))
                using (Font font = _CreateFont(measure, text.Length == 0 ? " " : text, bitmap.Size))
                {
                    Size box = _TextBoxSize(measure, text.Length == 0 ? " " : text, font);
                    bool top = (CaptionParameters.CaptionAndTextPositioning & CaptionPosition.Top) == CaptionPosition.Top;
                    bool right = (CaptionParameters.CaptionAndTextPositioning & CaptionPosition.Right) == CaptionPosition.Right;
                    Bitmap result = new Bitmap(bitmap.Width, bitmap.Height + box.Height, PixelFormat.Format24bppRgb);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
                    using (Brush bar = new SolidBrush(CaptionParameters.CaptionBoxColour))
                    using (Brush side_bar = new SolidBrush(CaptionParameters.SideBarColour))
                    {
                        int bar_y = top ? 0 : bitmap.Height;
                        g.FillRectangle(bar, new Rectangle(0, bar_y, result.Width, box.Height));
                        g.DrawImage(bitmap, new Rectangle(0, top ? box.Height : 0, bitmap.Width, bitmap.Height));
                        int text_x = right ? System.Math.Max(0, result.Width - box.Width) : 0;
                        int side_bar_x = right ? System.Math.Max(0, text_x - CaptionParameters.TextPadding.Right) : box.Width;
                        g.FillRectangle(side_bar, new Rectangle(side_bar_x, bar_y, System.Math.Max(2, CaptionParameters.TextPadding.Right), box.Height));
                        _DrawText(g, text, font, new Point(text_x, bar_y));
                    }
                    return result;
                }
            }

            private int _Alpha()
            {
                return System.Math.Max(0, System.Math.Min(255, CaptionParameters.TextBackgroundAlphaBlend));
            }

            /// <summary>
            /// A font whose text block fills AutoSizeCaption of the image's height, or a size in step with the image.
            /// </summary>
            private Font _CreateFont(System.Drawing.Graphics g, string text, Size image_size)
            {
                float size = System.Math.Max(8f, image_size.Height / 24f);
                if (CaptionParameters.AutoSizeCaption > 0)
                {
                    using (Font probe = new Font(FontFamily.GenericSansSerif, 100f, GraphicsUnit.Pixel))
                    {
                        SizeF measured = g.MeasureString(text, probe);
                        Padding padding = IgnoreTextPaddingInCalculations ? Padding.Empty : CaptionParameters.TextPadding;
                        float room_height = image_size.Height * CaptionParameters.AutoSizeCaption - padding.Vertical;
                        float room_width = image_size.Width - padding.Horizontal;
                        float scale = System.Math.Min(room_height / measured.Height, room_width / measured.Width);
                        size = System.Math.Max(4f, 100f * scale);
                    }
                }
                return new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
            }

            private Size _TextBoxSize(System.Drawing.Graphics g, string text, Font font)
            {
                SizeF measured = g.MeasureString(text, font);
                Padding padding = CaptionParameters.TextPadding;
                return new Size((int)System.Math.Ceiling(measured.Width) + padding.Horizontal, (int)System.Math.Ceiling(measured.Height) + padding.Vertical);
            }

            private Point _Place(Size box, Size image_size)
            {
                CaptionPosition position = CaptionParameters.CaptionAndTextPositioning;
                int x = (image_size.Width - box.Width) / 2;
                int y = (image_size.Height - box.Height) / 2;
                if ((position & CaptionPosition.Left) == CaptionPosition.Left)
                    x = 0;
                if ((position & CaptionPosition.Right) == CaptionPosition.Right)
                    x = image_size.Width - box.Width;
                if ((position & CaptionPosition.Top) == CaptionPosition.Top)
                    y = 0;
                if ((position & CaptionPosition.Bottom) == CaptionPosition.Bottom)
                    y = image_size.Height - box.Height;
                return new Point(x, y);
            }

            private void _DrawText(System.Drawing.Graphics g, string text, Font font, Point box_corner)
            {
                using (Brush brush = new SolidBrush(CaptionParameters.TextColour))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    g.DrawString(text, font, brush, box_corner.X + CaptionParameters.TextPadding.Left, box_corner.Y + CaptionParameters.TextPadding.Top);
                }
            }

            #endregion
        }
    }
}
