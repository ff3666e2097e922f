// Stand-in for AForge.Vision's motion detection (AForge.Vision.Motion), which the registry here does not
// serve: a two-frame difference detector, grid motion areas and the detector that joins them, written
// from what MotionSensingCompartment asks of them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Vision.Motion
{
    /// <summary>
    /// Finds the changed pixels of a frame.
    /// </summary>
    public interface IMotionDetector
    {
        /// <summary>
        /// Fraction (0..1) of the pixels that changed in the last frame.
        /// </summary>
        float MotionLevel { get; }

        /// <summary>
        /// Takes a grayscale frame (one byte a pixel, row by row) and returns one flag a pixel, true
        /// where it changed.
        /// </summary>
        bool[] ProcessFrame(byte[] gray, int width, int height);

        void Reset();
    }

    /// <summary>
    /// Works on the changed pixels a detector found, e.g. measures them per area.
    /// </summary>
    public interface IMotionProcessing
    {
        void ProcessFrame(Bitmap frame, bool[] motion, int width, int height);
    }

    /// <summary>
    /// Compares each frame with the one before it: a pixel whose gray value moves by more than the
    /// threshold has changed.
    /// </summary>
    public class TwoFramesDifferenceDetector : IMotionDetector
    {
        private const int DIFFERENCE_THRESHOLD = 15;
        private byte[] _previous_frame = null;
        private int _previous_width = 0;
        private int _previous_height = 0;

        /// <summary>
        /// When set, a changed pixel counts only when its 3x3 neighbourhood changed too, so
        /// single-pixel flicker is not motion.
        /// </summary>
        public bool SuppressNoise { get; set; }

        public float MotionLevel { get; private set; }

        public bool[] ProcessFrame(byte[] gray, int width, int height)
        {
            bool[] motion = new bool[width * height];
            MotionLevel = 0;
            if (_previous_frame != null && _previous_width == width && _previous_height == height)
            {
                for (int i = 0; i < motion.Length; i++)
                {
                    motion[i] = System.Math.Abs(gray[i] - _previous_frame[i]) > DIFFERENCE_THRESHOLD;
                }

                if (SuppressNoise)
                {
                    motion = _Erode(motion, width, height);
                }

                int changed = 0;
                foreach (bool pixel in motion)
                {
                    if (pixel) changed++;
                }

                MotionLevel = (float)changed / motion.Length;
            }

            _previous_frame = gray;
            _previous_width = width;
            _previous_height = height;
            return motion;
        }

        public void Reset()
        {
            _previous_frame = null;
            MotionLevel = 0;
        }

        private static bool[] _Erode(bool[] motion, int width, int height)
        {
            bool[] result = new bool[motion.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bool keep = motion[y * width + x];
                    for (int dy = -1; dy <= 1 && keep; dy++)
                    {
                        for (int dx = -1; dx <= 1 && keep; dx++)
                        {
                            int nx = x + dx, ny = y + dy;
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height)
                                keep = motion[ny * width + nx];
                        }
                    }

                    result[y * width + x] = keep;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Splits the frame into GridWidth x GridHeight cells and measures the changed-pixel fraction
    /// of each, in MotionGrid[x, y]; optionally draws a border around the cells with enough motion.
    /// </summary>
    public class GridMotionAreaProcessing : IMotionProcessing
    {
        public int GridWidth { get; set; } = 16;
        public int GridHeight { get; set; } = 16;
        public bool HighlightMotionGrid { get; set; } = true;
        public float MotionAmountToHighlight { get; set; } = 0.15f;
        public Color HighlightColor { get; set; } = Color.Red;
        public float[,] MotionGrid { get; private set; } = new float[0, 0];

        public void ProcessFrame(Bitmap frame, bool[] motion, int width, int height)
        {
            float[,] grid = new float[GridWidth, GridHeight];
            for (int cx = 0; cx < GridWidth; cx++)
            {
                for (int cy = 0; cy < GridHeight; cy++)
                {
                    Rectangle cell = _Cell(cx, cy, width, height);
                    int changed = 0;
                    for (int y = cell.Top; y < cell.Bottom; y++)
                    {
                        for (int x = cell.Left; x < cell.Right; x++)
                        {
                            if (motion[y * width + x]) changed++;
                        }
                    }

                    grid[cx, cy] = cell.Width * cell.Height == 0 ? 0 : (float)changed / (cell.Width * cell.Height);
                }
            }

            MotionGrid = grid;
            if (HighlightMotionGrid)
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(frame))
                using (Pen pen = new Pen(HighlightColor))
                {
                    for (int cx = 0; cx < GridWidth; cx++)
                    {
                        for (int cy = 0; cy < GridHeight; cy++)
                        {
                            if (grid[cx, cy] >= MotionAmountToHighlight)
                            {
                                Rectangle cell = _Cell(cx, cy, width, height);
                                graphics.DrawRectangle(pen, cell.X, cell.Y, cell.Width - 1, cell.Height - 1);
                            }
                        }
                    }
                }
            }
        }

        private Rectangle _Cell(int cx, int cy, int width, int height)
        {
            int left = cx * width / GridWidth, top = cy * height / GridHeight;
            return new Rectangle(left, top, (cx + 1) * width / GridWidth - left, (cy + 1) * height / GridHeight - top);
        }
    }

    /// <summary>
    /// Runs a detector over each frame and hands its changed pixels to the processing.
    /// </summary>
    public class MotionDetector
    {
        private readonly IMotionDetector _detector;
        private readonly IMotionProcessing _processing;

        public MotionDetector(IMotionDetector detector, IMotionProcessing processing)
        {
            _detector = detector;
            _processing = processing;
        }

        /// <summary>
        /// Returns the fraction of changed pixels against the previous frame; 0 for the first one.
        /// </summary>
        public float ProcessFrame(Bitmap frame)
        {
            int width = frame.Width, height = frame.Height;
            byte[] gray = new byte[width * height];
            Bitmap source = frame.PixelFormat == PixelFormat.Format24bppRgb ? frame : frame.Clone(new Rectangle(0, 0, width, height), PixelFormat.Format24bppRgb);
            BitmapData data = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, data.Stride);
                    for (int x = 0; x < width; x++)
                    {
                        gray[y * width + x] = (byte)((row[x * 3 + 2] * 299 + row[x * 3 + 1] * 587 + row[x * 3] * 114) / 1000);
                    }
                }
            }
            finally
            {
                source.UnlockBits(data);
                if (source != frame) source.Dispose();
            }

            bool[] motion = _detector.ProcessFrame(gray, width, height);
            if (_processing != null)
                _processing.ProcessFrame(frame, motion, width, height);
            return _detector.MotionLevel;
        }

        /// <summary>
        /// Forgets the previous frame, so the next one starts a new comparison.
        /// </summary>
        public void Reset()
        {
            _detector.Reset();
        }
    }
}
