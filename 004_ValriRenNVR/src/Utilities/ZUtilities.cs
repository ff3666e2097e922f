/*
 * Helpers for image captioning, progress reporting, bounded logs and call-rate measuring.
 * ImageLayoutParameters copies its caption settings into a captioning helper, captions a decoded
 * frame either over the image or appended to it, and writes the frame back into the caller's
 * buffer as JPEG. CircularLog and CircularLog2 are lists guarded by a lock and capped at
 * MaximumEntries, dropping the oldest entry whenever an add goes past the cap. CircularLog also
 * stamps each entry with a rising sequence number, so a reader can poll for whatever came after
 * the last one it saw. FrequencyCalculator keeps one counter per key that groups calls by clock
 * second and averages recent seconds.
 */
using System;
using System.Linq;
using System.Drawing;

namespace ValriRen.NVR.Utilities
{

    [Serializable]
    public class ImageLayoutParameters
    {

        public bool Overlay { get; set; }
        public int ImageQuality { get; set; }
        public bool ShowDateTime { get; set; }
        public bool ShowNotes { get; set; }
        public bool ShowCameraName { get; set; }
        public bool ShowCameraNumber { get; set; }
        public bool ShowSiteName { get; set; }

        public ValriRen.Utilities.UI.Graphics.ImageCaptioning.ImageCaptionParameters Caption { get; set; }

        public System.Drawing.Size FrameResolution { get; set; }

        /// <summary>
        /// Defaults turn every caption field on, use overlay mode at JPEG quality 100, and set the
        /// frame resolution to 0 by 0.
        /// </summary>
        public ImageLayoutParameters()
        {
            Overlay = true;
            Caption = new ValriRen.Utilities.UI.Graphics.ImageCaptioning.ImageCaptionParameters();
            ImageQuality = 100;
            ShowDateTime = true;
            ShowNotes = true;
            ShowCameraName = true;
            ShowSiteName = true;
            ShowCameraNumber = true;
            FrameResolution = new System.Drawing.Size(0, 0);
        }

        /// <summary>
        /// Replaces image_data through ref with a newly encoded JPEG, so the caller's array is
        /// swapped rather than edited. The input may be any format the Bitmap constructor can
        /// decode.
        /// </summary>
        public void ApplyToImage(ref byte[] image_data, string[] message)
        {
            ValriRen.Utilities.UI.Graphics.ImageCaptioning captioning = new ValriRen.Utilities.UI.Graphics.ImageCaptioning();
            // Only these eight caption settings are copied; any other field of Caption keeps the
            // new helper's own default.
            captioning.CaptionParameters.TextPadding = Caption.TextPadding;
            captioning.CaptionParameters.CaptionAndTextPositioning = Caption.CaptionAndTextPositioning;
            captioning.CaptionParameters.TextBackgroundAlphaBlend = Caption.TextBackgroundAlphaBlend;
            captioning.CaptionParameters.CaptionBoxColour = Caption.CaptionBoxColour;
            captioning.CaptionParameters.EnableTextBackgroud = Caption.EnableTextBackgroud;
            captioning.CaptionParameters.SideBarColour = Caption.SideBarColour;
            captioning.CaptionParameters.TextBackgroundColour = Caption.TextBackgroundColour;
            captioning.CaptionParameters.TextColour = Caption.TextColour;

            // The stream stays open until after encoding, because a GDI+ Bitmap built from a
            // stream needs that stream for as long as the bitmap is in use.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(image_data);
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);

            if (Overlay)
            {
                captioning.CaptionOverlay(bitmap, message);
            }
            else
            {
                System.Drawing.Bitmap appended = captioning.CaptionAppend(bitmap, message);
                // CaptionAppend may return a new, larger bitmap. The source is disposed only when
                // it differs, so the bitmap that goes on to be encoded is never disposed early.
                if (!ReferenceEquals(appended, bitmap)) bitmap.Dispose();
                bitmap = appended;
            }

            ValriRen.Utilities.UI.Graphics graphics = new ValriRen.Utilities.UI.Graphics();
            image_data = graphics.BitmapToJpegToBuffer(bitmap, ImageQuality);
            bitmap.Dispose();
            stream.Dispose();

        }

        /// <summary>
        /// Saves a copy of the bitmap as uncompressed BMP bytes, whatever format the source had.
        /// </summary>
        public static Byte[] ToByteArray(Bitmap bm)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                Bitmap b = new Bitmap(bm);
                b.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                return ms.ToArray();
            }
        }

    }

    public class ProgressEventArgs : EventArgs
    {

        private int _Percentage;

        public string Message { get; set; }

        public int Count { get; set; }

        public int Total { get; set; }

        /// <summary>
        /// Whenever Total is positive, the getter recomputes the value and overwrites any set
        /// value. For example, Count 3 of Total 8 gives 37.5, truncated to 37, while 12 of 10 gives
        /// 120, clamped to 100. With Total 0 or below it returns the last set or computed value.
        /// </summary>
        public int Percentage
        {
            get
            {
                if (Total > 0)
                {
                    _Percentage = Math.Abs((int)(((float)Count / (float)Total) * 100));
                    if (_Percentage > 100) _Percentage = 100;
                }
                return _Percentage;
            }
            set
            {
                _Percentage = value;
            }
        }
        public ProgressEventArgs()
        {

        }
    }

    public class CircularLog<T>
    {

        public int MaximumEntries { get; set; }

        private System.Collections.Generic.List<LogItem<T>> _log = new System.Collections.Generic.List<LogItem<T>>();

        /// <summary>
        /// Sequence counter for entries. It is only ever incremented, and Clear does not reset it,
        /// so readers' saved indexes stay comparable after a clear.
        /// </summary>
        private uint index = 0;

        private class LogItem<U>
        {
            public uint Index { get; set; }
            public U Entry { get; set; }

            public LogItem(uint index, U entry)
            {
                Index = index;
                Entry = entry;
            }
        }

        private object _sync = new object();

        public CircularLog()
        {
            MaximumEntries = int.MaxValue;
        }

        public void AddEntry(T item)
        {
            lock (_sync)
            {
                // The index is incremented before the add, so the first entry is numbered 1 and a
                // caller starting from last_index 0 sees it.
                index++;
                _log.Add(new LogItem<T>(index, item));
                // Trims at most one entry per add, which is enough because each add grows the list
                // by exactly one.
                if (_log.Count > MaximumEntries) _log.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns the oldest entry numbered above last_index and sets this_index to its number. If
        /// none matches, it returns the newest entry again. For example, with entries 4, 5 and 6,
        /// last_index 4 yields entry 5, and last_index 6 yields entry 6 again. An empty log gives
        /// an empty string and 0.
        /// </summary>
        public string GetNextEntry(uint last_index, out uint this_index)
        {
            string ret = string.Empty;
            this_index = 0;
            lock (_sync)
            {
                if (_log.Count > 0)
                {
                    for (int i = 0; i < _log.Count; i++)
                    {
                        if (_log[i].Index > last_index)
                        {
                            ret = _log[i].Entry.ToString();
                            this_index = _log[i].Index;
                            break;
                        }
                    }
                    // This fallback also fires when the matching entry's ToString is empty, so the
                    // newest entry is returned in that case too.
                    if (string.IsNullOrEmpty(ret))
                    {
                        ret = _log[_log.Count - 1].Entry.ToString();
                        this_index = _log[_log.Count - 1].Index;
                    }
                }
            }
            return ret;
        }

        public int Count()
        {
            int ret = 0;
            lock (_sync)
            {
                ret = _log.Count;
            }
            return ret;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _log.Clear();
            }
        }

        public System.Collections.Generic.List<T> ToList()
        {
            return ToList(false);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public System.Collections.Generic.List<T> ToList(bool clear)
        {
            System.Collections.Generic.List<T> ret = new System.Collections.Generic.List<T>();
            lock (_sync)
            {
                foreach (LogItem<T> i in _log)
                {
                    ret.Add(i.Entry);
                }
                if (clear) _log.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Entries are copied under the lock and joined outside it, so other threads are not
        /// blocked while strings are built. An empty log returns "Log Is Empty."; otherwise entries
        /// are joined with newlines, oldest first.
        /// </summary>
        public string ToString(bool clear)
        {
            string ret = string.Empty;
            T[] arry = new T[0];
            lock (_sync)
            {
                if (_log.Count == 0) ret = "Log Is Empty.";
                else
                {
                    arry = new T[_log.Count];
                    for (int i = 0; i < _log.Count; i++)
                    {
                        arry[i] = _log[i].Entry;
                    }
                }
                if (clear) _log.Clear();
            }
            for (int i = 0; i < arry.Length; i++)
            {
                if (!string.IsNullOrEmpty(ret)) ret += Environment.NewLine;
                ret += arry[i].ToString();
            }

            // Reached only when the log held entries whose text was all empty, for example one
            // entry with an empty ToString.
            if (string.IsNullOrEmpty(ret)) return base.ToString();
            else return ret;
        }


    }

    /// <summary>
    /// Same bounded list as CircularLog but without sequence numbers, so readers cannot track which
    /// entries they have already seen.
    /// </summary>
    public class CircularLog2<T>
    {

        public int MaximumEntries { get; set; }

        private System.Collections.Generic.List<T> _log = new System.Collections.Generic.List<T>();

        private object _sync = new object();

        public CircularLog2()
        {
            MaximumEntries = int.MaxValue;
        }

        public void AddEntry(T item)
        {
            lock (_sync)
            {
                _log.Add(item);
                if (_log.Count > MaximumEntries) _log.RemoveAt(0);
            }
        }

        public string DequeueEntry()
        {
            string ret = string.Empty;
            lock (_sync)
            {
                if (_log.Count > 0)
                {
                }
            }
            return ret;
        }

        public int Count()
        {
            int ret = 0;
            lock (_sync)
            {
                ret = _log.Count;
            }
            return ret;
        }

        public void Clear()
        {
            lock (_sync)
            {
                _log.Clear();
            }
        }

        public System.Collections.Generic.List<T> ToList()
        {
            return ToList(false);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        public System.Collections.Generic.List<T> ToList(bool clear)
        {
            System.Collections.Generic.List<T> ret = new System.Collections.Generic.List<T>();
            lock (_sync)
            {
                foreach (T i in _log)
                {
                    ret.Add(i);
                }
                if (clear) _log.Clear();
            }
            return ret;
        }

        public string ToString(bool clear)
        {
            string ret = string.Empty;
            T[] arry = new T[0];
            lock (_sync)
            {
                if (_log.Count == 0) ret = "Log Is Empty.";
                else
                {
                    arry = new T[_log.Count];
                    // List.CopyTo keeps insertion order, so the joined text runs oldest to newest.
                    _log.CopyTo(arry, 0);
                }
                if (clear) _log.Clear();
            }
            for (int i = 0; i < arry.Length; i++)
            {
                if (!string.IsNullOrEmpty(ret)) ret += Environment.NewLine;
                ret += arry[i].ToString();
            }

            if (string.IsNullOrEmpty(ret)) return base.ToString();
            else return ret;
        }


    }

    public class FrequencyCalculator
    {

        public int SampleCount { get; set; }

        System.Collections.Generic.Dictionary<int, CalcFPS> _fps = new System.Collections.Generic.Dictionary<int, CalcFPS>();

        public FrequencyCalculator()
        {
            SampleCount = 5;
        }

        /// <summary>
        /// Creates the key's counter on first use and copies in the current SampleCount. Changing
        /// SampleCount later affects only keys added after the change. Returns that key's running
        /// average after counting this call.
        /// </summary>
        public float LogActivity(int key)
        {

            if (!_fps.ContainsKey(key))
            {
                _fps[key] = new CalcFPS();
                _fps[key].SampleCount = SampleCount;
            }

            return _fps[key]._calcFPS2();

        }

        public float GetTotalFPS()
        {
            // Sums each key's average, giving the combined rate across all keys.
            return _fps.Values.Sum(s => s.GetFPS());
        }

        private class CalcFPS
        {
            public int SampleCount { get; set; }
            /// <summary>
            /// Starts empty so it never matches a two-digit seconds string, which makes the first
            /// call always record a sample. As a result, GetFPS never averages an empty list for a
            /// key created through LogActivity.
            /// </summary>
            private string _last_sec = string.Empty;
            private int fps_count = 0;
            private int last_fps = 0;
            private System.Collections.Generic.List<int> fps = new System.Collections.Generic.List<int>();
            public CalcFPS()
            {
                SampleCount = 5;
            }
            public float _calcFPS2()
            {
                // The counter is incremented before the second-change check, so the first call in
                // a new second is counted in the finished second's total. If three calls land in
                // second 10 and the next lands in second 11, the sample pushed is 4.
                fps_count++;
                // Only the seconds field is compared, so two calls exactly a whole minute apart
                // with none between look like the same second.
                string now = DateTime.Now.ToString("ss");

                if (_last_sec != now)
                {
                    _last_sec = now;
                    last_fps = fps_count;
                    fps_count = 0;
                    lock (this)
                    {
                        fps.Add(last_fps);
                    }

                }

                float averageFPS = 0;
                lock (this)
                {
                    // Drops the oldest sample once the list has reached SampleCount, keeping at least one, before
                    // averaging. With SampleCount 5 the list grows to 5 and is cut back to 4, so
                    // the average covers at most SampleCount - 1 whole seconds.
                    if (fps.Count > 1 && !(fps.Count < SampleCount)) fps.RemoveAt(0);
                    averageFPS = (float)fps.Average();
                }

                return averageFPS;

            }

            /// <summary>
            /// Averages the stored samples without counting a call or trimming the list.
            /// </summary>
            public float GetFPS()
            {
                float averageFPS = 0;
                lock (this)
                {
                    averageFPS = (float)fps.Average();
                }
                return averageFPS;
            }
        }

    }
}
