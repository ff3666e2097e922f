using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using UIGraphics = ValriRen.Utilities.UI.Graphics;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Helpers shared by the NVR parts: folders, resolutions "WxH", still images, progress and data ids.
    /// </summary>
    public static class General
    {
        #region Private Data Members
        /// <summary>
        /// The resolutions offered for output and streaming, ascending.
        /// </summary>
        private static readonly string[] SUPPORTED_RESOLUTIONS = { "320x240", "640x480", "800x600", "1024x768", "1280x720", "1920x1080" };
        /// <summary>
        /// The entry without an "x" that stands for an image's own size.
        /// </summary>
        private const string ORIGINAL_RESOLUTION = "Original";
        /// <summary>
        /// A live resolution code n (1 to 10) stands for n times this size.
        /// </summary>
        private static readonly Size LIVE_RESOLUTION_STEP = new Size(160, 120);
        private const int LIVE_RESOLUTION_CODES = 10;
        #endregion

        #region Folders
        public static string GetApplicationWideStorageFolder()
        {
            return new Constants().APPLICATION.FOLDERS.APPLICATION_ROOT_FOLDER;
        }

        /// <summary>
        /// The Documents folder of this machine's user, where shared clips and files are put.
        /// </summary>
        public static string GetServerMyDocumentsFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// The folder of the clips only their owner sees; callers create it when missing.
        /// </summary>
        public static string GetServerPrivateClipsFolder()
        {
            return Path.Combine(GetServerMyDocumentsFolder(), "Private Clips");
        }

        /// <summary>
        /// The name of the NVR server's WCF service.
        /// </summary>
        public static string WCFServiceName()
        {
            return new Constants().APPLICATION.WCFSERVICE.Name;
        }

        public static bool IsCtrlAPressed()
        {
            return ValriRen.WPF.UI.General.IsCtrlAPressed();
        }
        #endregion

        #region Resolutions
        /// <summary>
        /// Reads "WxH" ("x" in either case) into width and height; anything else gives false.
        /// </summary>
        private static bool _TryParse(string text, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string[] parts = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && int.TryParse(parts[0], out width) && int.TryParse(parts[1], out height) && width >= 0 && height >= 0;
        }

        public static bool TryParseResolution(string text, out System.Windows.Size size)
        {
            int width, height;
            bool ok = _TryParse(text, out width, out height);
            size = ok ? new System.Windows.Size(width, height) : new System.Windows.Size();
            return ok;
        }

        public static bool TryParseResolution(string text, out Size size)
        {
            int width, height;
            bool ok = _TryParse(text, out width, out height);
            size = ok ? new Size(width, height) : new Size();
            return ok;
        }

        /// <summary>
        /// The resolution in text, else the one in default_resolution, else 0x0.
        /// </summary>
        public static System.Windows.Size ParseResolution(string text, string default_resolution)
        {
            System.Windows.Size size;
            if (!TryParseResolution(text, out size))
                TryParseResolution(default_resolution, out size);
            return size;
        }

        public static Size ParseResolution(string text, Size default_resolution)
        {
            Size size;
            return TryParseResolution(text, out size) ? size : default_resolution;
        }

        /// <summary>
        /// The supported resolutions, ascending; with_original puts "Original" (an image's own size)
        /// first.
        /// </summary>
        public static List<string> GetSupportedResolutions(bool with_original)
        {
            List<string> resolutions = new List<string>(SUPPORTED_RESOLUTIONS);
            if (with_original)
                resolutions.Insert(0, ORIGINAL_RESOLUTION);
            return resolutions;
        }

        /// <summary>
        /// A live resolution code 1 to 10 gives that many steps of 160x120 (4 gives "640x480"); the
        /// width of a supported resolution gives that resolution. Anything else gives an empty
        /// string, which does not parse.
        /// </summary>
        public static string GetSupportedResolution(int resolution)
        {
            if (resolution >= 1 && resolution <= LIVE_RESOLUTION_CODES)
                return (LIVE_RESOLUTION_STEP.Width * resolution).ToString() + "x" + (LIVE_RESOLUTION_STEP.Height * resolution).ToString();
            string width = resolution.ToString() + "x";
            return SUPPORTED_RESOLUTIONS.FirstOrDefault(r => r.StartsWith(width)) ?? string.Empty;
        }

        public static string GetClosestSupportedResolution(string resolution)
        {
            int index;
            return GetClosestResolution(resolution, GetSupportedResolutions(false), out index);
        }

        /// <summary>
        /// The entry of resolutions nearest to resolution (least difference of width plus height)
        /// and its index. A resolution that does not parse, or an empty list, gives resolution back
        /// and index -1.
        /// </summary>
        public static string GetClosestResolution(string resolution, List<string> resolutions, out int index)
        {
            index = -1;
            Size wanted;
            if (!TryParseResolution(resolution, out wanted))
                return resolution;

            int best = int.MaxValue;
            for (int i = 0; i < resolutions.Count; i++)
            {
                Size candidate;
                if (TryParseResolution(resolutions[i], out candidate))
                {
                    int difference = System.Math.Abs(candidate.Width - wanted.Width) + System.Math.Abs(candidate.Height - wanted.Height);
                    if (difference < best)
                    {
                        best = difference;
                        index = i;
                    }
                }
            }
            return index < 0 ? resolution : resolutions[index];
        }

        /// <summary>
        /// The value of values nearest to value; an empty list gives value back.
        /// </summary>
        public static int GetClosestInt(int value, List<int> values)
        {
            return values.Count == 0 ? value : values.OrderBy(v => System.Math.Abs((long)v - value)).First();
        }

        /// <summary>
        /// A new list sorted by width, then height; entries that do not parse come first.
        /// </summary>
        public static List<string> SortResolutionsAscending(List<string> resolutions)
        {
            Func<string, Size> size_of = r => { Size s; TryParseResolution(r, out s); return s; };
            return resolutions.OrderBy(r => size_of(r).Width).ThenBy(r => size_of(r).Height).ToList();
        }
        #endregion

        #region Images
        /// <summary>
        /// A JPEG of the size filled with background_colour, with the text centred in text_colour.
        /// </summary>
        public static byte[] CreateImage(Size size, Color background_colour, Color text_colour, string text)
        {
            UIGraphics graphics = new UIGraphics();
            using (Bitmap bitmap = graphics.CreateImage(size, background_colour))
            {
                if (!string.IsNullOrEmpty(text))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                    using (Font font = new Font(FontFamily.GenericSansSerif, System.Math.Max(8, size.Height / 12), GraphicsUnit.Pixel))
                    using (Brush brush = new SolidBrush(text_colour))
                    using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                    {
                        g.DrawString(text, font, brush, new RectangleF(0, 0, size.Width, size.Height), format);
                    }
                }
                return graphics.BitmapToJpegToBuffer(bitmap);
            }
        }

        public static byte[] CreateVideoLossImage()
        {
            return CreateVideoLossImage("Video Loss");
        }

        /// <summary>
        /// A 320x240 JPEG: the message in white on blue.
        /// </summary>
        public static byte[] CreateVideoLossImage(string message)
        {
            return CreateImage(new Size(320, 240), Color.Blue, Color.White, message);
        }

        /// <summary>
        /// A new bitmap of exactly the size, with the bitmap scaled onto it.
        /// </summary>
        public static Bitmap ResizeImage(Bitmap bitmap, Size size)
        {
            return new UIGraphics().ResizeImage(bitmap, size);
        }

        /// <summary>
        /// The JPEG in the stream scaled to fit the size, keeping its aspect ratio.
        /// </summary>
        public static byte[] ResizeImage(MemoryStream image, Size size)
        {
            Size result_size;
            return ResizeImage(image, size, out result_size);
        }

        public static byte[] ResizeImage(MemoryStream image, Size size, out Size result_size)
        {
            return ResizeImage(image.ToArray(), size, true, out result_size, true);
        }

        /// <summary>
        /// The image scaled to the size as JPEG, and the size made. With maintain_aspect_ratio the
        /// image fits within the size; an image already within the size is kept as it is unless
        /// stretch_if_original_smaller. high_quality picks bicubic over nearest neighbour scaling.
        /// </summary>
        public static byte[] ResizeImage(byte[] image, Size size, bool maintain_aspect_ratio, out Size result_size, bool high_quality, bool stretch_if_original_smaller = false)
        {
            using (MemoryStream ms = new MemoryStream(image))
            using (Bitmap original = new Bitmap(ms))
            {
                result_size = size;
                if (!stretch_if_original_smaller && original.Width <= size.Width && original.Height <= size.Height)
                {
                    result_size = original.Size;
                    return image;
                }
                if (maintain_aspect_ratio)
                {
                    double scale = System.Math.Min((double)size.Width / original.Width, (double)size.Height / original.Height);
                    result_size = new Size(System.Math.Max(1, (int)System.Math.Round(original.Width * scale)), System.Math.Max(1, (int)System.Math.Round(original.Height * scale)));
                }
                using (Bitmap resized = new Bitmap(result_size.Width, result_size.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = high_quality ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;
                        g.DrawImage(original, new Rectangle(0, 0, result_size.Width, result_size.Height));
                    }
                    return new UIGraphics().BitmapToJpegToBuffer(resized);
                }
            }
        }
        #endregion

        #region Progress and Data Ids
        /// <summary>
        /// How far current lies from start to end, as 0 to 100.
        /// </summary>
        public static int CalculateTimePercentage(DateTime start, DateTime end, DateTime current)
        {
            double span = (end - start).TotalMilliseconds;
            if (span <= 0)
                return current >= end ? 100 : 0;
            double percentage = (current - start).TotalMilliseconds * 100.0 / span;
            return (int)System.Math.Max(0, System.Math.Min(100, percentage));
        }

        /// <summary>
        /// One id for a record of a data path: the data path id in the high 32 bits, the record id in
        /// the low 32 bits.
        /// </summary>
        public static long ConvertToDataID(int datapath_id, int record_id)
        {
            return ((long)datapath_id << 32) | (uint)record_id;
        }

        public static void ConvertFromDataID(long data_id, out int datapath_id, out int record_id)
        {
            datapath_id = (int)(data_id >> 32);
            record_id = unchecked((int)(data_id & 0xFFFFFFFFL));
        }
        #endregion
    }
}
