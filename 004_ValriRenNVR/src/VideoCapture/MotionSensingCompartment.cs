/*
 * Runs motion detection on frames passing through an image-processing compartment and tags each
 * frame with the result. ProcessImage decodes a captured frame and shrinks it to at most 320
 * pixels wide. It feeds the frame to the nested MotionSensor's AForge detector and decides motion
 * from any grid cell at or over the trigger amount, or only from consumer-chosen trigger cells
 * once those are set. The result sets frame properties for motion and saving, raises a pipeline
 * event when the motion state flips, and, with highlighting on, queues a highlighted copy and
 * caches it for GetHighlightedImage. LastMotionCheckResult limits how often detection runs when
 * per-frame checking is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Vision;
using AForge.Vision.Motion;
using ValriRen.NVR.Utilities;
using System.IO;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace ValriRen.NVR.VideoCapture
{
    public class MotionSensingCompartment : ImageProcessingCompartmentBase
    {
        #region public class/enum 

        /// <summary>
        /// Wraps an AForge two-frame-difference detector with grid area processing, and holds the
        /// consumer trigger cells and threshold under _sync so they can be updated on one thread
        /// while frames are checked on another.
        /// </summary>
        public class MotionSensor
        {
            public AForge.Vision.Motion.MotionDetector MotionDetector { get; set; }       
            public GridMotionAreaProcessing MotionArea { get; set; }
            public TwoFramesDifferenceDetector DetectorType { get; set; }              
            /// <summary>
            /// Grid cells, as (first index, second index) of the motion grid, that must move for
            /// motion to count; an empty list means any cell counts.
            /// </summary>
            private List<Point> _motion_trigger_points = new List<Point>();
            private object _sync = new object();
            /// <summary>
            /// Fraction of a grid cell that must change, from 0 to 1, for the cell to count as
            /// moving; 0.06 means 6 percent of the cell.
            /// </summary>
            private float _motion_trigger_amount = 0.06f;
          
          
            /// <summary>
            /// The grid splits each processed frame into Width by Height cells, and with
            /// highlighting on AForge paints cells at or over MotionAmountToHighlight in red on the
            /// processed bitmap.
            /// </summary>
            public MotionSensor(Size grid_dimension)
            {
                MotionArea = new AForge.Vision.Motion.GridMotionAreaProcessing();                
                MotionArea.GridHeight = grid_dimension.Height;
                MotionArea.GridWidth = grid_dimension.Width;
                MotionArea.HighlightMotionGrid = true;
                MotionArea.MotionAmountToHighlight = _motion_trigger_amount;
                MotionArea.HighlightColor = Color.Red;

                DetectorType = new AForge.Vision.Motion.TwoFramesDifferenceDetector();
                DetectorType.SuppressNoise = true;

                MotionDetector = new AForge.Vision.Motion.MotionDetector(DetectorType, MotionArea);                
            }

            /// <summary>
            /// Replaces the trigger cells and threshold together under the lock, so a concurrent
            /// check never sees new points with an old amount; the points are copied, so later
            /// changes to the caller's list have no effect.
            /// </summary>
            public void UpdateMotionTriggerPoints(List<Point> points, float motion_trigger_amount)
            {
                lock (_sync)
                {
                    _motion_trigger_points.Clear();
                    foreach (var point in points)
                    {
                        _motion_trigger_points.Add(new Point(point.X, point.Y));
                    }
                    _motion_trigger_amount = motion_trigger_amount;
                }
            }

            /// <summary>
            /// Returns a fresh copy so callers can enumerate it without holding the lock.
            /// </summary>
            public List<Point> GetMotionTriggerPoints()
            {
                var copy = new List<Point>();
                lock (_sync)
                {
                    foreach(var point in _motion_trigger_points)
                    {
                        copy.Add(new Point(point.X, point.Y));
                    }                    
                }
                return copy;
            }
                /// <summary>
                /// ProcessImage uses this to choose between trigger-cell checking and whole-grid
                /// checking.
                /// </summary>
                public bool IsMotionTriggerPointsSet()
                {
                    bool result = false;
                    if (_motion_trigger_points != null)
                    {
                        result = _motion_trigger_points.Count > 0;
                    }
                    return result;
                }
            
            public float GetMotionTriggerAmount()
            {
                float result = 0.0f;
                lock (_sync)
                {
                    result = _motion_trigger_amount;
                }
                return result;
            }

            /// <summary>
            /// Stops at the first cell that reaches the threshold; with threshold 0.06, a grid
            /// whose highest cell is 0.05 gives false, and an empty grid gives false.
            /// </summary>
            public bool GridHasMotion(float[,] grid)
            {
                var result = false;
                for (var x = 0; x < grid.GetLength(0); x++)
                {
                    for (var y = 0; y < grid.GetLength(1); y++)
                    {
                        result = grid[x, y] >= _motion_trigger_amount;
                        if (result) { break; }
                    }
                    if (result) { break; }
                }
                
                return result;
            }

            /// <summary>
            /// Reads the trigger cells and threshold under one lock so both come from the same
            /// update.
            /// </summary>
            public bool GridContainsTriggerPoints(float[,] grid)
            {
                var result = false;
                lock(_sync)
                {
                    result = _GridContainsTriggerPoints(grid, _motion_trigger_points, _motion_trigger_amount);
                }               
                
                return result;
            }

            /// <summary>
            /// Compares every cell with every trigger point and returns true when a matching cell
            /// reaches the threshold, so the work grows with cells times points.
            /// </summary>
            private bool _GridContainsTriggerPoints3(float[,] grid, List<Point> points, float trigger_motion_amount)
            {
                var result = false;
                if (points.Count>0)
                {
                    for (var x = 0; x < grid.GetLength(0); x++)
                    {
                        for (var y = 0; y < grid.GetLength(1); y++)
                        {                            
                            foreach(var point in points)
                            {
                                if(point.X == x && point.Y == y)
                                {
                                    result = grid[x, y] >= trigger_motion_amount;
                                }                                
                                if (result) { break; }
                            }                                                       
                            if (result) { break; }
                        }
                        if (result) { break; }
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns true when some cell at or over the threshold is one of the trigger points.
            /// Example: points {(3,4)}, threshold 0.06; grid[3,4] = 0.10 gives true, while motion
            /// only at (5,5) gives false. An empty point list gives false.
            /// </summary>
            private bool _GridContainsTriggerPoints(float[,] grid, List<Point> points, float trigger_motion_amount)
            {
                var result = false;
                if (points.Count > 0)
                {
                    for (var x = 0; x < grid.GetLength(0); x++)
                    {
                        for (var y = 0; y < grid.GetLength(1); y++)
                        {
                            //Trigger point in the grid must achieve the trigger motion amount 
                            if (grid[x, y] >= trigger_motion_amount)
                                result = points.Contains(new Point(x,y));//point only needs to be equal to a value inside the points list
                            
                            if (result) { break; }
                        }
                        if (result) { break; }
                    }
                }
                return result;
            }
            //This method checks to see if the trigger points just contains at least 1 of the trigger points in the grid
            private bool _GridContainsTriggerPoints2(float[,] grid, List<Point> points, float trigger_motion_amount)
            {
                var result = false;

                var grid_points = new List<Point>();
                if (points.Count > 0)
                {
                    for (var x = 0; x < grid.GetLength(0); x++)
                    {
                        for (var y = 0; y < grid.GetLength(1); y++)
                        {
                            if (grid[x,y] >= trigger_motion_amount )
                            {
                                grid_points.Add(new Point(x, y));
                            }
                            
                        }
                    }
                    // Removing the trigger points from the set of moving cells shrinks it only if
                    // they share a cell, so differing counts mean at least one moving cell is a
                    // trigger point.
                    result = !(grid_points.Except(points).ToList().Count == grid_points.Count);
                }
                return result;
            }
        }

        // This class is used to store the state of the last motion check and
        // allow checks even if there was no resultant change with in a set period of time
        private class LastMotionCheckResult
        {
            public int MotionCheckIntervalMilliseconds { get; set; }//how often at maximum to check
            public bool MotionDetected { get; set; }
            public DateTime TimeChecked { get; set; }
            /// <summary>
            /// Seconds, unlike PreRecordMilliseconds; IsTimeToCheckAgain multiplies it by 1000
            /// before adding the two.
            /// </summary>
            public int PostRecordSeconds { get; set; }
            public int PreRecordMilliseconds { get; set; }                       

            public bool CheckEveryFrameForMotion { get; set; } = true;

            public LastMotionCheckResult(bool motion_detected, DateTime time)
            {
                MotionDetected = motion_detected;
                TimeChecked = time;
                CheckEveryFrameForMotion = true;
            }
            /// <summary>
            /// The default TimeChecked is DateTime.MinValue, so the first IsTimeToCheckAgain sees a
            /// huge elapsed time and returns true.
            /// </summary>
            public LastMotionCheckResult()
            {
                CheckEveryFrameForMotion = true;
                MotionDetected = false;
                TimeChecked = new DateTime();
            }

            /// <summary>
            /// Always true when per-frame checking is on. Otherwise the wait is
            /// MotionCheckIntervalMilliseconds after a no-motion result, or pre-record plus
            /// post-record time after a motion result, falling back to the interval when both are
            /// zero. Example: motion seen, PreRecordMilliseconds 2000 and PostRecordSeconds 5 give
            /// 2000 + 5000 = 7000 ms.
            /// </summary>
            public bool IsTimeToCheckAgain()
            {
                bool result = true;
                if (!CheckEveryFrameForMotion)
                {
                    //if no motion has been detected then check after the set interval otherwise wait for the pre and post record period
                    int period = MotionDetected ? ((PreRecordMilliseconds + PostRecordSeconds == 0) ? MotionCheckIntervalMilliseconds : PreRecordMilliseconds + (PostRecordSeconds * 1000)) : MotionCheckIntervalMilliseconds;
                    result = DateTime.Now.Subtract(TimeChecked).TotalMilliseconds >= period;
                }
                return result;
            }
        }
        #endregion
        #region public properties

        public int PreRecordMilliseconds { get; set; }
        public int PostRecordSeconds { get; set; }
        public bool CheckEveryFrameForMotion
        {
            get
            {
                return _CheckEveryFrameForMotion;
            }
            set
            {
                _CheckEveryFrameForMotion = value;
            }
        }

        /// <summary>
        /// Setting it also resets the detector, so the next frame starts a fresh comparison instead
        /// of differencing against the previous frame.
        /// </summary>
        public MotionFilter.ImageSaveType ImageSaveSetting
        {
            get
            {
                var result = MotionFilter.ImageSaveType.SaveOnMotion;
                lock (_sync)
                {
                    result = _image_savesetting;
                }
                return result;
            }
            set
            {
                lock (_sync)
                {
                    _image_savesetting = value;
                    _motion_sensor.MotionDetector.Reset();
                }
            }
        }

        public bool HighLightMotion
        {
            get
            {
                return _motion_sensor.MotionArea.HighlightMotionGrid;
            }
            set
            {
                //change here and update the last captured highlighted image shown on livestream
                _motion_sensor.MotionArea.HighlightMotionGrid = value;
                lock (_sync_last_highlighted_image)
                {
                    // 0 and -1 never match, so the next GetHighlightedImage call rebuilds its
                    // resized copy instead of serving one made under the old setting.
                    _last_highlighted_image_id = 0;
                    _last_highlighted_image_resized_id = -1;
                }
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Created in the constructor and not replaced afterwards, so the grid size is fixed for
        /// each instance.
        /// </summary>
        private MotionSensor _motion_sensor;        

        /// <summary>
        /// Throttling state shared across frames; ProcessImage copies the current public settings
        /// into it before each check.
        /// </summary>
        private LastMotionCheckResult _last_result = new LastMotionCheckResult { };

        private MotionFilter.ImageSaveType _image_savesetting = MotionFilter.ImageSaveType.SaveOnMotion;

        private Size MotionGridDimension = new Size(32, 32);
        private object _sync = new object();

        private bool _CheckEveryFrameForMotion = true;

        //This will store the last memory stream of the highlighted image, this will be used to show up live.
        private bool _previous_motion_state = false;
        private MemoryStream _last_highlighted_image = null;
        private byte[] _last_highlighted_image_resized = new byte[0];
        private object _sync_last_highlighted_image = new object();

        /// <summary>
        /// Incremented each time a new highlighted image is cached; GetHighlightedImage compares it
        /// with _last_highlighted_image_resized_id to tell whether its resized copy is current.
        /// </summary>
        private int _last_highlighted_image_id = 0;
        private int _last_highlighted_image_resized_id = -1;

        private Constants _constants = new Constants();
        #endregion

        #region public methods
        public MotionSensingCompartment(Size motion_grid_dimension)
        {            
            _motion_sensor = new MotionSensor(motion_grid_dimension);
        }

        /// <summary>
        /// Once the list is non-empty, motion is judged only on those cells, using the given amount
        /// as the threshold.
        /// </summary>
        public void UpdateMotionTriggers(List<Point> points, float motion_amount)
        {
            _motion_sensor.UpdateMotionTriggerPoints(points, motion_amount);
        }
 
        #endregion

        #region protected methods        

        /// <summary>
        /// Every frame ends up in OutputQueue, whether detection ran, failed or was skipped.
        /// Detection runs only for captured images while at most 10 frames wait in InputQueue, so
        /// under a backlog frames pass through untested instead of falling further behind.
        /// </summary>
        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_motionsensingcompartmentINPUT", InputQueue.Count);

            if (_last_result == null) _last_result = new LastMotionCheckResult();
            if (image_data.IsCapturedImage() && InputQueue.Count <= 10)
            {
                try
                {
                    //always check motion detection in case we need to highlight the last image set.
                    _last_result.MotionCheckIntervalMilliseconds = 1000;
                    _last_result.PostRecordSeconds = PostRecordSeconds;
                    _last_result.PreRecordMilliseconds = PreRecordMilliseconds;
                    _last_result.CheckEveryFrameForMotion = CheckEveryFrameForMotion;
                    // With highlighting on, detection runs on every frame regardless of
                    // throttling, because each highlighted image needs a fresh grid.
                    if (_last_result.IsTimeToCheckAgain() || _motion_sensor.MotionArea.HighlightMotionGrid)
                    {
                        MemoryStream ms = new MemoryStream(image_data.Data.ToArray());
                        Bitmap bitmap = new Bitmap(ms);
                        //peform motion detection here
                        int resizeWidth = 320;
                        // Detection runs on a copy at most 320 pixels wide. Example: 1280x720
                        // gives scale 4.0 and a 320x180 bitmap; a frame 320 wide or smaller is
                        // used as it is.
                        if (bitmap.Width > resizeWidth)
                        {
                            ValriRen.Utilities.UI.Graphics _graph_stuff = new ValriRen.Utilities.UI.Graphics();                            
                            double scale = (double)bitmap.Width / (double)resizeWidth;
                            int resizeHeight = System.Convert.ToInt32(Math.Round((double)bitmap.Height / scale));
                            Bitmap resized_bitmap = _graph_stuff.ResizeImage(bitmap, new Size(resizeWidth, resizeHeight));
                            // The original is disposed here because the variable now refers only
                            // to the resized bitmap.
                            bitmap.Dispose();
                            bitmap = resized_bitmap;
                        }
                        // ProcessFrame fills MotionArea.MotionGrid with per-cell motion amounts
                        // for this frame and, with highlighting on, draws onto this bitmap; the
                        // grid checks below read that result.
                        var motion_amount = _motion_sensor.MotionDetector.ProcessFrame(bitmap);
                        
                        image_data.Properties.Set("motion_amount", motion_amount);

                        bool means_motion_detected = false;                        
                        if (_motion_sensor.IsMotionTriggerPointsSet())
                        {
                            //this is doing a motion check and confirming if the motion areas correspond with the consumer set trigger points
                            means_motion_detected = _motion_sensor.GridContainsTriggerPoints(_motion_sensor.MotionArea.MotionGrid);
                        }
                        else
                        {
                            image_data.Properties.Set("motion_level", _motion_sensor.DetectorType.MotionLevel);
                            means_motion_detected = _motion_sensor.GridHasMotion(_motion_sensor.MotionArea.MotionGrid);
                        }
                        // Stored for IsTimeToCheckAgain, which uses the result and the time to
                        // choose how long to wait before the next check.
                        _last_result.MotionDetected = means_motion_detected;
                        _last_result.TimeChecked = DateTime.Now;
                        image_data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED, means_motion_detected);

                        _DoMotionEventNotification(image_data.ImageKey, means_motion_detected);

                        //do the set details here for image saving
                        string save_key = "save_image";
                        // SaveOnMotion copies the motion flag just set, defaulting to false; a
                        // value outside the three cases leaves save_image unset.
                        switch (ImageSaveSetting)
                        {
                            case MotionFilter.ImageSaveType.SaveOnMotion:
                                image_data.Properties.Set(save_key, image_data.Properties.Get(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.MOTION_DETECTED, false));
                                break;
                            case MotionFilter.ImageSaveType.SaveContinously:
                                image_data.Properties.Set(save_key, true);
                                break;
                            case MotionFilter.ImageSaveType.SaveNever:
                                image_data.Properties.Set(save_key, false);
                                break;
                        }       
                        //Create the highlighted grid image here and pass it to the live stream highlighted image thing.

                        if(_motion_sensor.MotionArea.HighlightMotionGrid)
                        {
                            //only create the highlighted motion image if required
                            ImageFormat format = ImageFormat.Jpeg;
                            // The highlighted copy is encoded as JPEG unless the bitmap reports
                            // BMP as its raw format.
                            if (bitmap.RawFormat.Equals(ImageFormat.Bmp))
                                format = ImageFormat.Bmp;     

                            MemoryStream ms_highlgithed_image = new MemoryStream();
                            bitmap.Save(ms_highlgithed_image, format);

                            ImageData highlighted_image_data = new ImageData();
                            highlighted_image_data.Data = ms_highlgithed_image;
                            highlighted_image_data.ImageKey = image_data.ImageKey;
                            // The highlighted frame carries the same key, time and properties as
                            // its source frame, plus highlightedmotion and its resolution, so
                            // consumers can tell the two apart.
                            highlighted_image_data.Properties.Add(image_data.Properties);
                            highlighted_image_data.TimeReceived = image_data.TimeReceived;
                            highlighted_image_data.Properties.Set("highlightedmotion", true);
                            highlighted_image_data.Properties.Set("resolution_highlightedimage",bitmap.Width.ToString() + "x" +bitmap.Height.ToString());
                            lock (_sync_last_highlighted_image)
                            {
                                // A separate copy is cached so the queued stream and the cached
                                // one do not share a position or lifetime.
                                _last_highlighted_image = new MemoryStream(ms_highlgithed_image.ToArray());//pass it over so just contains the most recent motion detected image
                                _last_highlighted_image_id += 1;
                            }
                        
                            // The highlighted frame is queued ahead of the source frame it was
                            // built from.
                            OutputQueue.Enqueue(highlighted_image_data);
                        }
                        bitmap.Dispose();
                        ms.Dispose();

                        
                    }
                } 
                catch (Exception ex)
                {
                    //something went wrong during processing doesnt matter move on
                }
            }
            else
            {
                //reset so next image captured will be checked for motion if the image was not a captured image
                if (!image_data.IsCapturedImage()) _last_result.TimeChecked = new DateTime();
            }

            //send the curent image 
            OutputQueue.Enqueue(image_data);
            image_data.Properties.Set("buffercount_motionsensingcompartmentOUTPUT", OutputQueue.Count);
        }

        /// <summary>
        /// Returns an empty array when highlighting is off or no highlighted frame has been cached
        /// yet; otherwise it resizes the latest cached image to 320x240 and records which image id
        /// that copy came from.
        /// </summary>
        public byte[] GetHighlightedImage(){            
            var result = new byte[] { };
            if(_motion_sensor.MotionArea.HighlightMotionGrid)
            {
                lock(_sync_last_highlighted_image)
                {
                    //check for the resized image
                    if (result.Length != 0 && _last_highlighted_image_resized_id == _last_highlighted_image_id)
                    {
                        result = _last_highlighted_image_resized;
                    }
                    else
                    {
                        if (_last_highlighted_image != null)
                        {
                            //resize here to a hard coded liveview image
                            result = ValriRen.NVR.Utilities.General.ResizeImage(_last_highlighted_image, new Size(320, 240));
                            _last_highlighted_image_resized_id =  _last_highlighted_image_id;
                        }
                    }
                }

            }
            return result;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Raises a MotionDetection pipeline event carrying the frame key and the new state only on
        /// a change, so a run of motion frames gives one event at its start and one at its end.
        /// Because the state starts false, no-motion frames before any motion raise nothing.
        /// </summary>
        private void _DoMotionEventNotification(int image_key, bool motion_detected)
        {
            if(_previous_motion_state != motion_detected)
            {
                _previous_motion_state = motion_detected;
                var data = new KeyValuePair<int, bool>(image_key, motion_detected);
                Pipeline.PipelineEvents.AddEvent(new Pipeline.PipelineEvent(Pipeline.PipelineEventType.MotionDetection, data));
            }
        }       
    }
    #endregion
}
