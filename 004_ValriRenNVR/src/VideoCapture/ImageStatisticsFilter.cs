/*
 * Collects per-frame statistics into a table log keyed by image key and keeps running totals
 * across all keys. Every frame first records this filter's queue length as a property. While that
 * length is 100 or less, optional system counters are merged in, the key's log is cleared and
 * rewritten with every property, and per-key sums of buffer counts, dropped frames, bitrate and
 * motion are stored so that totals over all keys can be logged with each frame. Exceptions in the
 * logging step are swallowed, and every frame is passed on to base.Execute.
 */
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.StringManipulation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageStatisticsFilter : ImageOperationBase
    {
        private string KEY_CPUUSAGE_SYSTEM = "CPUUsage_system";
        private string KEY_MEMORYUSAGE = "MemoryUsage";

        /// <summary>
        /// Counters and their last samples, created on the first due refresh; each value is
        /// computed from the previous sample to the new one.
        /// </summary>
        private Dictionary<string, PerformanceCounter> _performance = null;
        private Dictionary<string, CounterSample> _performance_sample = null;
        /// <summary>
        /// Starts 100 seconds in the past so the first call to _GetSystemPerformance is already
        /// due.
        /// </summary>
        private DateTime _last_performance_check = DateTime.Now.AddSeconds(-100);
        /// <summary>
        /// Reused for every frame, so between refreshes each frame receives the values from the
        /// last refresh again.
        /// </summary>
        private BasicPropertyBag _performance_bag = new BasicPropertyBag();

        public bool MonitorPerformance { get; set; }

        /// <summary>
        /// Latest figures per key; the "_all" totals sum these, so a key that stops sending frames
        /// keeps its last figures in the totals.
        /// </summary>
        private Dictionary<int, double> _bitrate_total = new Dictionary<int, double>();
        private Dictionary<int, int> _buffercount_total = new Dictionary<int, int>();
        private Dictionary<int, int> _framesdropped_total = new Dictionary<int, int>();
        /// <summary>
        /// Last motion flag seen per key; a key counts as in motion until a frame carries the flag
        /// as false.
        /// </summary>
        private Dictionary<int, bool> _camerasinmotion_total = new Dictionary<int, bool>();

        public ImageStatisticsFilter()
            : base()
        {
            FilterName = "StatisticsFilter";
            MonitorPerformance = false;
        }

        protected override void Execute(ImageData image_data)
        {
            int buffer_Count = _GetQueueCount();
            image_data.Properties.Set("buffercount_" + FilterName, buffer_Count);

            // Uses a fixed threshold of 100 rather than BufferLimit; above it the frame only gets
            // its buffer count.
            if (buffer_Count <= 100)
            {


                if (MonitorPerformance)
                {
                    _GetSystemPerformance(_performance_bag);
                    image_data.Properties.Add(_performance_bag);
                }

                try
                {
                    // Clearing first makes the key's log show exactly this frame's properties,
                    // with nothing left over from earlier frames.
                    _ClearTableLog(image_data.ImageKey.ToString());

                    List<string> keys = image_data.Properties.GetNames();
                    int buffercount = 0;
                    int framesdropped = 0;
                    double bitrate_ffmpeg = 0;
                    foreach (string key in keys)
                    {
                        _WriteToTableLog(image_data.ImageKey.ToString(), key, image_data.Properties.Get(key));

                        #region totalok
                        // Keys are matched in lowercase, so every "buffercount" entry, including
                        // the one this filter just set, adds into the total; dropped-frame counts
                        // whose key mentions ffmpeg are left out.
                        if (key.ToLower().StartsWith("buffercount"))
                            buffercount += image_data.Properties.Get<int>(key, 0);
                        else if (key.ToLower().StartsWith("framesdropped") && !key.ToLower().Contains("ffmpeg"))
                            framesdropped += image_data.Properties.Get<int>(key, 0);
                        else if (key.ToLower() == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG)
                        {
                            // Keeps only digits and dots before parsing, then divides by 1000 and
                            // rounds to two places: "1234.5kbits/s" becomes 1234.5 and adds 1.23.
                            // Text containing two dots fails to parse and adds nothing.
                            string input = image_data.Properties.Get<string>(key, "0");
                            string output = new string(input.Where(c => char.IsDigit(c) || c == '.').ToArray());
                            double found = 0;
                            if (double.TryParse(output, out found))
                            {
                                if (found > 0)
                                    bitrate_ffmpeg += Math.Round(found / 1000, 2);
                            }
                        }
                        else if(key.ToLower()==_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED)
                        {
                            _camerasinmotion_total[image_data.ImageKey] = image_data.Properties.Get<bool>(key, false);
                        }
                        #endregion
                    }

                    #region biterate_fullframe
                    // Without an ffmpeg bitrate, the rate is estimated as fps × frame size in
                    // bytes × 8 / 1000. At 25 fps and 50000 bytes that is 10000, logged with
                    // "kbits/s", and 10 is added to the key's total.
                    if (keys.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE) &&
                        !keys.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG) &&
                        keys.Contains(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS))
                    {
                        double full_frame_bitrate = (double)image_data.Properties.Get<float>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, 0f) *
                                               image_data.Properties.Get<int>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, 0) * 8d / 1000d;
                        if (full_frame_bitrate > 0)
                        {
                            _WriteToTableLog(image_data.ImageKey.ToString(), "bitrate_fullframes", Math.Round(full_frame_bitrate, 1).ToString() + "kbits/s");
                            bitrate_ffmpeg += Math.Round(full_frame_bitrate / 1000, 2);
                        }
                    }
                    #endregion

                    _WriteToTableLog(image_data.ImageKey.ToString(), "buffercount_total", buffercount);
                    _WriteToTableLog(image_data.ImageKey.ToString(), "framesdropped_total", framesdropped);

                    _bitrate_total[image_data.ImageKey] = bitrate_ffmpeg;
                    _buffercount_total[image_data.ImageKey] = buffercount;
                    _framesdropped_total[image_data.ImageKey] = framesdropped;

                    // These totals cover every key seen so far, not only the key of this frame,
                    // and are written into this key's log.
                    _WriteToTableLog(image_data.ImageKey.ToString(), "bitrate_allmbps", (Math.Round(_bitrate_total.Values.Sum(), 1)).ToString() + "mbits/s");
                    _WriteToTableLog(image_data.ImageKey.ToString(), "framesdropped_all", _framesdropped_total.Values.Sum());
                    _WriteToTableLog(image_data.ImageKey.ToString(), "buffercount_all", _buffercount_total.Values.Sum());

                    // Counts the keys whose last motion flag was true.
                    _WriteToTableLog(image_data.ImageKey.ToString(), "motion_cameracount", _camerasinmotion_total.Count(m=>m.Value));


                }
                catch (Exception ex)
                {

                }
            }
            base.Execute(image_data);
        }

        /// <summary>
        /// Runs at most once every 5 seconds. The first due call only creates the counters and
        /// takes baseline samples, without setting values or moving the check time, so the next
        /// call computes at once. Later calls compute each counter from its previous sample and
        /// keep the new sample as the next baseline.
        /// </summary>
        private void _GetSystemPerformance(BasicPropertyBag propertybag)
        {
            if (DateTime.Now.Subtract(_last_performance_check).TotalSeconds > 5)
            {

                string hardware = string.Empty;
                if (_performance == null)
                {
                    try
                    {
                        _performance = new Dictionary<string, PerformanceCounter>();
                        // System-wide processor time over all processors, and the private working
                        // set of this process, found by its process name.
                        _performance[KEY_CPUUSAGE_SYSTEM] = new PerformanceCounter("Processor Information", "% Processor Time", "_Total");
                        _performance[KEY_MEMORYUSAGE] = new PerformanceCounter("Process", "Working Set - Private", System.Diagnostics.Process.GetCurrentProcess().ProcessName);

                        _performance_sample = new Dictionary<string, CounterSample>();
                        foreach (string key in _performance.Keys)
                        {
                            _performance_sample[key] = _performance[key].NextSample();
                        }
                    }
                    catch (Exception ex)
                    {
                        hardware = "ERROR : " + ex.Message;

                        // The check time moves 10 minutes ahead, so with the 5-second rule no new
                        // attempt happens for about 10 minutes and 5 seconds.
                        _last_performance_check = DateTime.Now.AddMinutes(10); //blocks future access
                    }
                }
                else
                {
                    try
                    {
                        foreach (string key in _performance.Keys)
                        {
                            CounterSample system_JackUpCounterSample = _performance[key].NextSample();
                            // CounterSample.Calculate turns the two samples into the counter's
                            // value over the interval between them.
                            propertybag.Set(key, CounterSample.Calculate(_performance_sample[key], system_JackUpCounterSample));
                            if (key == KEY_MEMORYUSAGE)
                            {
                                // The memory figure, in bytes, is replaced by its text form from
                                // FileSizeToString.
                                propertybag.Set(KEY_MEMORYUSAGE, SizeMeasurementToStringConversions.FileSizeToString(propertybag.Get<float>(KEY_MEMORYUSAGE, 0)));
                            }
                            _performance_sample[key] = system_JackUpCounterSample;
                        }
                    }
                    catch (Exception ex)
                    {
                        hardware = "ERROR : " + ex.Message;
                    }

                    _last_performance_check = DateTime.Now;
                }

                // On an error, both keys get the same "ERROR : " message instead of numbers.
                if (!string.IsNullOrEmpty(hardware))
                {
                    propertybag.Set(KEY_CPUUSAGE_SYSTEM, hardware);
                    propertybag.Set(KEY_MEMORYUSAGE, hardware);
                }
            }
        }
    }
}
