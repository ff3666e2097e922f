using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using ValriRen.NVR.Networking;
using UIGraphics = ValriRen.Utilities.UI.Graphics;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Builds one image out of the latest images of several cameras, laid out in a grid (the virtual
    /// grid camera).
    /// </summary>
    public class ImageGridMaker
    {
        #region Nested Types
        /// <summary>
        /// The latest image and caption of each camera. The pipeline adds while a timer builds grids,
        /// so every access takes the lock.
        /// </summary>
        public class ImageGridSource
        {
            private object _sync = new object();
            private Dictionary<int, Tuple<byte[], string>> _images = new Dictionary<int, Tuple<byte[], string>>();

            public void AddImage(int key, byte[] jpeg, string caption)
            {
                lock (_sync)
                {
                    _images[key] = Tuple.Create(jpeg, caption);
                }
            }

            public void Clear(int key)
            {
                lock (_sync)
                {
                    _images.Remove(key);
                }
            }

            public void ClearAll()
            {
                lock (_sync)
                {
                    _images.Clear();
                }
            }

            internal Tuple<byte[], string> Get(int key)
            {
                lock (_sync)
                {
                    Tuple<byte[], string> image;
                    return _images.TryGetValue(key, out image) ? image : null;
                }
            }
        }
        #endregion

        #region Private Data Members
        private ImageGridSource _source = null;
        private const int MOTION_BORDER_WIDTH = 3;
        #endregion

        #region Properties
        /// <summary>
        /// The size of the grid image, "WxH"; one that does not parse gives 640x480.
        /// </summary>
        public string Resolution { get; set; }
        public Color BackgroundColour { get; set; }
        /// <summary>
        /// Each camera image fits its cell keeping its aspect ratio, instead of filling it.
        /// </summary>
        public bool MaintainAspectRatio { get; set; }
        #endregion

        #region Constructor
        public ImageGridMaker(ImageGridSource source)
        {
            _source = source;
            Resolution = "640x480";
            BackgroundColour = Color.Black;
            MaintainAspectRatio = true;
        }
        #endregion

        #region Methods
        /// <summary>
        /// One JPEG of Resolution in Data[0] holding the cameras in order, row by row. split is the
        /// number of cells (0: as many as cameras); cameras beyond the cells are left out. Cameras in
        /// with_motion get a red border. MetaData reads "split;count;id,x,y,w,h;..." with the
        /// rectangle of each camera's image in the grid.
        /// </summary>
        public FrameData BuildGrid(int split, List<int> camera_ids, List<int> with_motion)
        {
            FrameData result = new FrameData();
            Size size = General.ParseResolution(Resolution, new Size(640, 480));
            int cells = split > 0 ? split : System.Math.Max(1, camera_ids.Count);
            int columns = (int)System.Math.Ceiling(System.Math.Sqrt(cells));
            int rows = (cells + columns - 1) / columns;
            int cell_width = size.Width / columns;
            int cell_height = size.Height / rows;
            int count = System.Math.Min(cells, camera_ids.Count);
            StringBuilder metadata = new StringBuilder(cells.ToString() + ";" + count.ToString());

            UIGraphics graphics = new UIGraphics();
            using (Bitmap grid = graphics.CreateImage(size, BackgroundColour))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(grid))
                {
                    for (int i = 0; i < count; i++)
                    {
                        int id = camera_ids[i];
                        Rectangle cell = new Rectangle((i % columns) * cell_width, (i / columns) * cell_height, cell_width, cell_height);
                        Rectangle placed = cell;
                        Tuple<byte[], string> image = _source.Get(id);
                        if (image != null && image.Item1 != null && image.Item1.Length > 0)
                        {
                            using (MemoryStream ms = new MemoryStream(image.Item1))
                            using (Bitmap camera_image = new Bitmap(ms))
                            {
                                placed = _Place(cell, camera_image.Size);
                                g.DrawImage(camera_image, placed);
                            }
                            if (!string.IsNullOrEmpty(image.Item2))
                                graphics.WriteOnImage(grid, image.Item2, placed.Location, Color.White);
                        }
                        if (with_motion.Contains(id))
                        {
                            using (Pen pen = new Pen(Color.Red, MOTION_BORDER_WIDTH))
                            {
                                g.DrawRectangle(pen, cell.X + 1, cell.Y + 1, cell.Width - MOTION_BORDER_WIDTH, cell.Height - MOTION_BORDER_WIDTH);
                            }
                        }
                        metadata.Append(";" + id.ToString() + "," + placed.X.ToString() + "," + placed.Y.ToString() + "," + placed.Width.ToString() + "," + placed.Height.ToString());
                    }
                }
                result.Data.Add(graphics.BitmapToJpegToBuffer(grid));
            }
            result.Width = size.Width;
            result.Height = size.Height;
            result.MetaData = metadata.ToString();
            return result;
        }

        /// <summary>
        /// Where an image of image_size goes in the cell: the whole cell, or centred in it at the
        /// largest size that keeps its aspect ratio.
        /// </summary>
        private Rectangle _Place(Rectangle cell, Size image_size)
        {
            if (!MaintainAspectRatio || image_size.Width == 0 || image_size.Height == 0)
                return cell;
            double scale = System.Math.Min((double)cell.Width / image_size.Width, (double)cell.Height / image_size.Height);
            int width = (int)(image_size.Width * scale);
            int height = (int)(image_size.Height * scale);
            return new Rectangle(cell.X + (cell.Width - width) / 2, cell.Y + (cell.Height - height) / 2, width, height);
        }
        #endregion
    }
}
