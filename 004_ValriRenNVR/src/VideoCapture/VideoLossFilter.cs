/*
 * A pipeline stage that decides the connection state of each image key and replaces frames with
 * message images when a source is not delivering live video. Execute reads the "connecting",
 * "disconnected" and "reconnecting" flags on incoming frames, records when real frames last
 * arrived, and swaps in a caption or video-loss image. A one-second timer injects video-loss
 * frames for keys that have been silent for longer than Timeout. VideoLoss events are raised only
 * when a key's loss state changes; a ReconnectionAttempts event is raised for every frame. The
 * per-key dictionaries are shared between the timer thread and pipeline threads and are accessed
 * under _sync.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using ValriRen.Utilities.UI;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Rules for setting "no video", "video loss", "reconnecting" , "connecting .." messages etc.
    /// </summary>
    public class VideoLossFilter : ImageOperationBase
    {
        /// <summary>
        /// Checks for silent sources once per second; it is started in the constructor.
        /// </summary>
        private System.Threading.Timer _t = null;
        private object _sync = new object();
        private byte[] _vdeo_loss_image = null;
        /// <summary>
        /// Time of the last normal frame per image key. A key only enters this map once a normal
        /// frame or a disconnect has been seen.
        /// </summary>
        private Dictionary<int, DateTime> _last_activity = new Dictionary<int, DateTime>();
        private Dictionary<string, int> _connect_attempts = new Dictionary<string, int>();
        private int _Timeout = 5;
        private string _video_loss_mesage = "Video Loss";
        private Color _Background = Color.Blue;
        private Color _Foreground = Color.White;
        /// <summary>
        /// Disconnect message per key; while a key is present, its normal frames are shown as
        /// disconnected.
        /// </summary>
        private Dictionary<int, string> _disconnected_keys = new Dictionary<int, string>();
        /// <summary>
        /// Last VideoLoss state reported per key, used so that only changes raise events.
        /// </summary>
        private Dictionary<int, bool> _previous_videoloss = new Dictionary<int, bool>();
        /// <summary>
        /// Optional background image per key for caption frames, supplied through SetMessageImage.
        /// </summary>
        private Dictionary<int, byte[]> _message_image = new Dictionary<int, byte[]>();

        /// <summary>
        /// Get/Set default message to display on video loss
        /// </summary>
        public string DisplayMessage
        {
            get { return _video_loss_mesage; }
            set 
            { 
                // The setters rebuild the cached image immediately, outside _sync.
                _video_loss_mesage = value;
                _vdeo_loss_image = _CreateVideoLossImage(_video_loss_mesage);
            }
        }

        /// <summary>
        /// Get/Set video loss image background color
        /// </summary>
        public Color Background
        {
            get { return _Background; }
            set 
            { 
                _Background = value;
                _vdeo_loss_image = _CreateVideoLossImage(_video_loss_mesage);
            }
        }

        /// <summary>
        /// Get/Set video loss image foreground color
        /// </summary>
        public Color Foreground
        {
            get { return _Foreground; }
            set 
            { 
                _Foreground = value;
                _vdeo_loss_image = _CreateVideoLossImage(_video_loss_mesage);
            }
        }

        /// <summary>
        /// Get/Set time in seconds before we decide we have video loss
        /// </summary>
        public int Timeout
        {
            // Locked because _t_cb reads _Timeout under the same lock on the timer thread.
            get 
            {
                int timeout = 0;

                lock (_sync)
                {
                    timeout = _Timeout; 
                }

                return timeout;
            }
            set 
            {
                lock (_sync)
                {
                    _Timeout = value;
                }
            }
        }

        public VideoLossFilter()
        {
            this.FilterName = "VideoLossFilter";            

            _vdeo_loss_image = _CreateVideoLossImage(_video_loss_mesage);

            // First check after 1 s, then every 1 s, so loss is detected between Timeout and about
            // Timeout + 1 seconds after the last frame.
            _t = new System.Threading.Timer(_t_cb, null, 1000, 1000);
        }

        private byte[] _CreateVideoLossImage(string message)
        {
            return Utilities.General.CreateVideoLossImage(message); 
        }

        /// <summary>
        /// Push a video loss image for every source with no activity within the timeout
        /// </summary>
        private void _t_cb(object state)
        {
            // Produces a video-loss frame each second for every key silent for more than Timeout
            // seconds, until real frames arrive again.
            lock (_sync)
            {
                foreach (int key in _last_activity.Keys)
                {
                    // The comparison is strictly greater. Example: with Timeout 5, a key last seen
                    // 5.4 s ago gets a frame and one seen 4.9 s ago does not. Disconnected keys
                    // hold a time 99 years ahead, so their difference is negative and they never
                    // match.
                    if (DateTime.Now.Subtract(_last_activity[key]).TotalSeconds > _Timeout)
                    {                        
                        ImageData image = new ImageData();

                        image.ImageKey = key;
                        image.TimeReceived = DateTime.Now;
                        image.Data = new MemoryStream(_vdeo_loss_image);
                        image.Properties.Set("framesremaining", 0);
                        image.Properties.Set("connectionstate", _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS);

                        // Raises the VideoLoss event only on the first tick of a loss; later ticks
                        // for the same key find the state unchanged.
                        this._DoVideoLossEventNotification(image.ImageKey, true);

                        // Calls the base Execute directly, bypassing this class's override, so the
                        // injected frame does not refresh activity or go through the state rules.
                        base.Execute(image);
                    }
                }
            }
        }

        /// <summary>
        /// Triggered by the previous stage in the pipeline to 
        /// do something with the image data
        /// </summary>
        /// <param name="image_data"></param>
        protected override void Execute(ImageData image_data)
        {
            // Order matters: the first block can add "disconnected" to a normal frame, and the
            // later "disconnected" block then replaces its image.
            lock (_sync)
            {
                // Only a normal frame passes: none of the three flags is set and the frame is not
                // already in the video-loss state.
                if (!image_data.Properties.Exists("connecting")
                    && !image_data.Properties.Exists("disconnected")
                    && !image_data.Properties.Exists("reconnecting")
                    && image_data.Properties.Get<string>("connectionstate", string.Empty) != _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS)
                {
                    // A key that was disconnected stays so for normal frames until a "connecting"
                    // frame clears it.
                    if (this._disconnected_keys.ContainsKey(image_data.ImageKey))
                    {
                        image_data.Properties.Set("disconnected", _disconnected_keys[image_data.ImageKey]);
                    }
                    else
                    {
                        //Update timestamp to indicate we are still getting yimages
                        //So we are probably not in a video loss state
                        _last_activity[image_data.ImageKey] = DateTime.Now;

                        image_data.Properties.Set("connectionstate", "connected");
                    }
                }

                // A reconnecting frame shows the video-loss image at 320x240 and is marked as
                // video loss.
                if (image_data.Properties.Exists("reconnecting"))
                {
                    image_data.Data = new MemoryStream(_vdeo_loss_image);
                    image_data.Properties.Set("resolution_decoded", "320x240");
                    image_data.Properties.Set("framesremaining", 0);
                    image_data.Properties.Set("connectionstate", _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS);
                    this._WriteToLog(LogActivityType.DebugData, image_data.ImageKey.ToString(), "Reconnecting...");
                }

                if (image_data.Properties.Exists("connecting"))
                {
                    // Clearing the disconnect record lets the next normal frames count as activity
                    // again.
                    _disconnected_keys.Remove(image_data.ImageKey);
                    // The "connecting" value is used as the caption text; "NOT_SET" appears only
                    // if the property holds no string.
                    image_data.Data = _SetMessageImage(image_data.ImageKey, image_data.Properties.Get<string>("connecting", "NOT_SET"));
                    image_data.Properties.Set("resolution_decoded", "320x240");
                    this._WriteToLog(LogActivityType.DebugData, image_data.ImageKey.ToString(), "Connecting...");
                }

                if (image_data.Properties.Exists("disconnected"))
                {
                    image_data.Data = _SetMessageImage(image_data.ImageKey, image_data.Properties.Get<string>("disconnected", "NOT_SET"));
                    image_data.Properties.Set("resolution_decoded", "320x240");
                    image_data.Properties.Set("connectionstate", "disconnected");
                    // Pushing the activity time 99 years ahead stops _t_cb from reporting video
                    // loss for a deliberately disconnected key.
                    _last_activity[image_data.ImageKey] = DateTime.Now.AddYears(99);
                    _disconnected_keys[image_data.ImageKey] = image_data.Properties.Get<string>("disconnected", "NOT_SET");
                    this._WriteToLog(LogActivityType.DebugData, image_data.ImageKey.ToString(), "Disconnected...");
                }
            }           

            //Do event notifications
            lock (_sync)
            {
                // Loss is true only when connectionstate equals VIDEOLOSS. Connected, connecting
                // and disconnected frames therefore report no loss, and a change in either
                // direction raises an event.
                this._DoVideoLossEventNotification(image_data.ImageKey, image_data.Properties.Get<string>("connectionstate", string.Empty) == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS);
            }
            // Queued for every frame, including a count of 0 when the property is missing. This
            // runs outside _sync, because PipelineEvents has its own lock.
            this._DoConnectionAtemptsEventNotification(image_data.ImageKey, image_data.Properties.Get<int>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_SINCELAST, 0));

            // Passes the frame, possibly with its image replaced, to the next stage.
            base.Execute(image_data);
        }

        /// <summary>
        /// Set an image to display in the event of a "waiting for device .." or "rediscovering device" notices
        /// </summary>
        public void SetMessageImage(int id, byte[] data)
        {
            // Stored per key; null or empty data makes _SetMessageImage fall back to a black
            // image.
            lock (_sync)
            {
                _message_image[id] = data;
            }
        }

        /// <summary>
        /// Set the message image to be displayed
        /// </summary>
        private System.IO.MemoryStream _SetMessageImage(int id, string message)
        {
            // Builds a JPEG caption frame: the key's stored image if there is one, otherwise a
            // 320x240 black bitmap, with the message centered in white.
            Bitmap bitmap = null;
            MemoryStream source = null;

            //If thumbnail has been set, get this Bitmap
            lock (_sync)
            {
                // Decoding happens under the lock so that SetMessageImage cannot replace the bytes
                // while they are read.
                if (_message_image.ContainsKey(id)
                    && _message_image[id] != null
                    && _message_image[id].Length > 0)
                {
                    ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
                    source = new MemoryStream(_message_image[id]);
                    bitmap = new Bitmap(source);
                }
            }

            //if image still none, create a stock all back black one
            if (bitmap == null)
            {
                ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();

                bitmap = g.CreateSimpleBitmap(320,240, Color.Black);
            }

            ValriRen.Utilities.UI.Graphics.ImageCaptioning caption = new ValriRen.Utilities.UI.Graphics.ImageCaptioning();

            // One caption line per text line, with empty lines dropped. Example: "Connecting" +
            // NewLine + NewLine + "Camera 3" gives two lines.
            string[] lines = message.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            caption.CaptionParameters.CaptionAndTextPositioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning.CaptionPosition.MiddleMiddle;
            caption.CaptionParameters.EnableTextBackgroud = false;
            caption.CaptionParameters.TextColour = Color.White;
            caption.CaptionParameters.TextPadding = new System.Windows.Forms.Padding(4);
            // The caption is sized automatically by the 0.25 factor, not given a fixed font size.
            caption.CaptionParameters.AutoSizeCaption = 0.25f;
            caption.IgnoreTextPaddingInCalculations = true;

            caption.CaptionOverlay(bitmap, lines);

            MemoryStream stream = new MemoryStream();

            // Encoded as JPEG whatever the format of the stored background image.
            bitmap.Save(stream, ImageFormat.Jpeg);

            // The bitmap is disposed before its source stream, because a Bitmap built from a
            // stream reads from that stream while it is in use.
            bitmap.Dispose();
            if (source != null)
                source.Dispose();

            return stream;
        }
       
        /// <summary>
        /// Callers hold _sync. A key seen for the first time counts as not in loss, so its first
        /// normal frame raises nothing, while a first loss frame raises a true event.
        /// </summary>
        private void _DoVideoLossEventNotification(int image_key, bool videoloss)
        {
            if (!this._previous_videoloss.ContainsKey(image_key))
                this._previous_videoloss[image_key] = false;

            if (videoloss != _previous_videoloss[image_key])
            {
                this._previous_videoloss[image_key] = videoloss;
                KeyValuePair<int, bool> state = new KeyValuePair<int, bool>(image_key, videoloss);
                // The event State is a KeyValuePair of image key and loss flag, e.g. (3, true)
                // when key 3 loses video.
                Pipeline.PipelineEvents.AddEvent(new Pipeline.PipelineEvent(Pipeline.PipelineEventType.VideoLoss, state));
            }            
        }

        private void _DoConnectionAtemptsEventNotification(int image_key, int attempts)
        {
            // The event State is a KeyValuePair of image key and attempt count; one event is
            // queued per call, even when the count does not change.
            KeyValuePair<int, int> state = new KeyValuePair<int, int>(image_key, attempts);
            Pipeline.PipelineEvents.AddEvent(new Pipeline.PipelineEvent(Pipeline.PipelineEventType.ReconnectionAttempts, state));
        }
    }
}
