/*
 * Keeps one sample image per camera id as encoded bytes and turns stored or live bytes into WPF
 * bitmaps. UpdateSample stores the bytes, GetSample decodes them at a requested width, and
 * GetLiveImage fetches fresh bytes through the callback given to the constructor. Both decoders
 * fall back to a black "No Image" placeholder when there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using ValriRen.NVR.Utilities;
using System.Collections.Concurrent;
using System.Windows;
using ValriRen.WPF.Utilities;
using ValriRen.NVR.VideoCapture;


namespace ValriRen.NVR.VideoCapture
{
    public class SampleImageRenderer
    {
        /// <summary>
        /// Supplies live frame bytes for an id; it is invoked on every GetLiveImage call.
        /// </summary>
        Func<int, byte[]> _getlive_cb;
        Dictionary<int, DateTime> _last_updated = new Dictionary<int, DateTime>();
        /// <summary>
        /// A concurrent dictionary, so samples can be stored and read from different threads
        /// without extra locking.
        /// </summary>
        private ConcurrentDictionary<int, byte[]> _image_sample_data = new ConcurrentDictionary<int, byte[]>();

        public SampleImageRenderer(Func<int, byte[]> get_liveimage_cb)
        {
            _getlive_cb = get_liveimage_cb;
        }

        /// <summary>
        /// set_data ends true on both branches, so every call replaces the stored sample with a
        /// copy of the stream's bytes.
        /// </summary>
        public void UpdateSample(int id, MemoryStream msdata)
        {
            var set_data = false;
            if (_last_updated.ContainsKey(id) && DateTime.Now.Subtract(_last_updated[id]).TotalMinutes > 5)
            {
                set_data = true;

            }
            else set_data = true;

            if(set_data)
            {
                _image_sample_data[id] = msdata.ToArray();
            }
        }

        public System.Windows.Media.Imaging.BitmapSource GetSample(int id)
        {
            return GetSample(id, new System.Windows.Size(320, 240));
        }

        public System.Windows.Media.Imaging.BitmapSource GetSample(int id,System.Windows.Size image_size)
        {
            byte[] data = new byte[] { };
            BitmapSource result = null;
            if (_image_sample_data.TryGetValue(id, out data))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // Widths of 32767 or more, such as an infinite size, leave DecodePixelWidth unset
                // so the image decodes at full size; otherwise the height scales to keep the
                // aspect ratio.
                if (image_size.Width < Int16.MaxValue)
                {                    
                    image.DecodePixelWidth = (int)image_size.Width;                    
                }
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                result = image;
            }
            else
            {
                //create new image based on set image_size
                GraphicsHelper gh = new GraphicsHelper();
                // The placeholder takes the requested size, for example 320x240 from the
                // one-argument overload.
                result = gh.CreateImageSource(image_size, System.Windows.Media.Brushes.Black);
                var textcolor = System.Windows.Media.Brushes.White;
                result = gh.WriteOnBitmapSource(result, "No Image", new System.Windows.Point(10, 10), new System.Windows.Media.Typeface("Arial"), 12, textcolor);
            }            
            return result;
        }

        /// <summary>
        /// Returns null, not an empty array, when no sample exists, because TryGetValue overwrites
        /// the initial value.
        /// </summary>
        public byte[] GetSampleBytes(int id)
        {
            byte[] data = new byte[] { };
            _image_sample_data.TryGetValue(id, out data);
            return data;
        }

        public void Clear(int id)
        {
            byte[] empty = new byte[] { };
            _image_sample_data.TryRemove(id, out empty);            
            try { _last_updated.Remove(id); }catch(Exception ex){}
        }

        public void Clear()
        {
            _image_sample_data.Clear();            
            try { _last_updated.Clear(); } catch (Exception ex) { }
        }
        public System.Windows.Media.Imaging.BitmapSource GetLiveImage(int id,System.Windows.Size image_size)
        {
            BitmapSource result = null;
            byte[] data = _getlive_cb.Invoke(id);
            result = _ProcessImageData(data,image_size);
            return result;
        }

        private System.Windows.Media.Imaging.BitmapSource _ProcessImageData(byte[] data,System.Windows.Size image_size)
        {
            BitmapSource result = null;

            // Empty data gives the same placeholder that GetSample uses for a missing id.
            if (data.Length != 0)
            {
                var image = new BitmapImage();
                image.BeginInit();
                if (image_size.Width < Int16.MaxValue)
                {
                    image.DecodePixelWidth = (int)image_size.Width;
                }
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                result = image;
            }
            else
            {
                //create new image based on set image_size
                GraphicsHelper gh = new GraphicsHelper();
                result = gh.CreateImageSource(image_size, System.Windows.Media.Brushes.Black);
                var textcolor = System.Windows.Media.Brushes.White;
                result = gh.WriteOnBitmapSource(result,"No Image", new System.Windows.Point(10, 10), new System.Windows.Media.Typeface("Arial"), 12, textcolor);
            }
            return result;
        }
    }
}
