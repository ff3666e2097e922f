/*
 * Measures each camera key's frame rate and marks which frames are due for display, so that no key
 * is shown faster than MaximumDisplayFramerate. While the queue is within BufferLimit, each frame
 * gets its key's rate, the total rate and a "display" flag. Past that limit the frame is counted
 * as dropped and carries no flag, which DisplayImageFilter reads as false. Every frame, dropped or
 * not, is passed on to base.Execute.
 */
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class FPSFilter : ImageOperationBase
    {
        public int MaximumDisplayFramerate { get; set; }

        private Dictionary<int, DateTime> _last_frame = new Dictionary<int, DateTime>();
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();

        private Dictionary<int, long> _last_activity = new Dictionary<int, long>();

        /// <summary>
        /// Calculates the fps of the image source. Also determines what images need to be displayed.
        /// </summary>
        public FPSFilter()
        {
            FilterName = "FrequencyFilter";
            MaximumDisplayFramerate = 30;
        }

        protected override void Execute(ImageData image_data)
        {

            int buffer_Count = _GetQueueCount();
            if (buffer_Count <= BufferLimit)
            {
                float fps_calc=_fps_calc.LogActivity(image_data.ImageKey);
                image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS,fps_calc);
                image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS_ALL, _fps_calc.GetTotalFPS());

                image_data.Properties.Set("display", _DisplayImage(image_data, MaximumDisplayFramerate));               
            }
            else
                AddFrameDropped(image_data);


            base.Execute(image_data);
        }

        

        /// <summary>
        /// Only keys whose "fps" property exceeds the limit are throttled, and the first such frame
        /// is shown and starts the clock. At 30 fps the delay is 33 ms; a frame arriving 40 ms
        /// after the last shown one is displayed, and the clock is set 7 ms back, so the surplus
        /// counts toward the next interval.
        /// </summary>
        private bool _DisplayImage(ImageData image_data, float display_fps)
        {
            bool display = true;
            float source_fps = image_data.Properties.Get<float>("fps", 0);
            if (source_fps>display_fps)
            {
           
                if (!_last_activity.ContainsKey(image_data.ImageKey))
                {
                    _last_activity[image_data.ImageKey] = DateTime.Now.Ticks;
                }
                else
                {
                    

                    //please refer to frequencycalculator .blockactivity for more details
                    long delay = (long) ( 1000 / display_fps);

                    long timespan_Ms = (DateTime.Now.Ticks - _last_activity[image_data.ImageKey])/TimeSpan.TicksPerMillisecond;
                    display = timespan_Ms >= delay;

                    if (display)
                        _last_activity[image_data.ImageKey] = DateTime.Now.Ticks - ((timespan_Ms - delay) * TimeSpan.TicksPerMillisecond);
                }
            }

            return display;

        }
    }
}
