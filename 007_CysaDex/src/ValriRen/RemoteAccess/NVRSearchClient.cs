/*
 * Steps through recorded video on a remote NVR search service and hands each JPEG frame to
 * GotFrame handlers. Callers fetch a start image, then play forward, reverse, single steps or
 * stop. Play and GetStartImage queue their work on the thread pool. Continuous play is a repeating
 * timer whose callback issues single steps, and the _is_busy flag drops any request that starts
 * while another is still running. The connection id returned with the start image and the tracked
 * packet id are sent with later requests. Stop, speed and continuous-play flags each have their
 * own lock because caller, pool and timer threads all touch them.
 */
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities.UI;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace ValriRen.RemoteAccess
{
  
    public class NVRSearchClient
    {
        /// <summary>
        /// Timer period in milliseconds between continuous-play steps; Change(1, 100) fires the
        /// first step after 1 ms and then every 100 ms.
        /// </summary>
        int _continous_play_timer_interval = 100;
        /// <summary>
        /// Created lazily on the first _Play; its callback reads _continous_play_state, so that
        /// state is stored before the timer is started.
        /// </summary>
        Timer _timer_continous_play;
        object _continous_play_state;
        public WCFClientHelper<IDataRequest> Client { get; set; }

        ValriRen.NVR.FFMPEG.FrameDecoder _decoder = new ValriRen.NVR.FFMPEG.FrameDecoder();

        /// <summary>
        /// Stays -1 until a start-image reply supplies an id; every request sends it.
        /// </summary>
        int _connection_id = -1;
        private int _camera_number = -1;

        object _sync_speed = new object();
        object _sync_stop = new object();
        object _sync_continous_play = new object();
        bool _is_continous_play = false;

        /// <summary>
        /// The constructor overwrites this with -2; _Decode moves it to -1 and then 0 from the
        /// packet ids of encoded replies, and encoded requests send it back.
        /// </summary>
        int _last_packetid = -99;

        public bool EncodeMode { get; set; }

        /// <summary>
        /// 0 when idle, 1 while a step or start-image request runs; it is claimed with
        /// Interlocked.CompareExchange, so overlapping requests are skipped, not queued.
        /// </summary>
        int _is_busy = 0;
        /// <summary>
        /// JPEG placeholders built once: the loading frame follows a stop with show_loading_image,
        /// and the blank frame replaces empty start images.
        /// </summary>
        byte[] _loading_image = null;
        byte[] _blank_image = null;

        bool _stop_requested = false;
        /// <summary>
        /// Positive values are capped at 30 by SetPlaySpeed; negative values are sent to the
        /// service as 0 and instead add a delay after each continuous step.
        /// </summary>
        int _speed = 0;

        public event EventHandler<SearchFrameInformationArgs> GotFrame;
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;

        /// <summary>
        /// Most recent frame passed to GotFrame; cleared when new playback or a new start image
        /// begins.
        /// </summary>
        SearchImage _last_image_data = null;

        public NVRSearchClient()
        {
            this.EncodeMode = false;
            _last_packetid = -2;

            // The blank JPEG is encoded before the caption is drawn onto the same bitmap, so one
            // 320x240 black image yields both placeholders.
            ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
            Bitmap timage = g.CreateImage(new Size(320, 240), Color.Black);
            _blank_image = g.BitmapToJpegToBuffer(timage);
            g.WriteOnImage(timage, "Loading....", new Point(10, 210), Color.White);
            _loading_image = g.BitmapToJpegToBuffer(timage);
        }

        public int GetConnectionID()
        {
            return _connection_id;
        }

        /// <summary>
        /// Only the upper bound is applied here: 45 becomes 30, while -45 stays -45 and is clamped
        /// per step in _DoPlaySingleStep.
        /// </summary>
        public void SetPlaySpeed(int speed)
        {
            lock (_sync_speed)
            {
                _speed = speed;
                if (_speed > 30)
                {
                    _speed = 30;
                }
            }
        }

        private int _GetPlaySpeed()
        {
            int res = 0;
            lock (_sync_speed)
            {
                res = _speed;
            }
            return res;
        }

        /// <summary>
        /// The stop flag is set on the caller's thread before queuing, so a Stop blocks frame
        /// delivery from a step already in flight straight away.
        /// </summary>
        public void Play(FramePlayer.PlayDirection direction)
        {
            _SetStopRequested(direction == FramePlayer.PlayDirection.Stop);
            if (direction != FramePlayer.PlayDirection.Stop)
            {
                _last_image_data = null;

            }
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["direction"] = direction;
            ThreadPool.QueueUserWorkItem(this._Play, state);

        }

        private void _Play(object state )
        {
            Dictionary<string, object> dstate = (Dictionary<string, object>)state;
            _Play((FramePlayer.PlayDirection)dstate["direction"]);

        }
        private void _SetStopRequested(bool stop)
        {
            lock (_sync_stop)
            {
                _stop_requested = stop;
            }
        }

        private bool _GetStopRequested()
        {
            bool res = false;
            lock (_sync_stop)
            {
                res = _stop_requested;
            }
            return res;
        }

        /// <summary>
        /// Any running timer is halted first, which includes a 300 ms pause, then the stop flag is
        /// cleared for every non-stop direction. Forward and Reverse start the repeating timer,
        /// while the single directions run one step on this pool thread.
        /// </summary>
        private void _Play(FramePlayer.PlayDirection direction)
        {
            if (_timer_continous_play == null)
            {
                _timer_continous_play = new System.Threading.Timer(_timer_continous_play_cb);
            }
            this._StopPlay(false);

            Dictionary<string, object> state = new Dictionary<string, object>();

            if (direction != FramePlayer.PlayDirection.Stop)
            {
                this._SetStopRequested(false);
            }

            switch (direction)
            {
                case FramePlayer.PlayDirection.Forward:
                    state["direction"] = direction;
                    _continous_play_state = state;
                    _SetIsPlayingContinously(true);
                    _timer_continous_play.Change(1, _continous_play_timer_interval);
                    break;

                case FramePlayer.PlayDirection.Reverse:
                    state["direction"] = direction;
                    _continous_play_state = state;
                    _SetIsPlayingContinously(true);
                    _timer_continous_play.Change(1, _continous_play_timer_interval);
                    break;

                case FramePlayer.PlayDirection.SingleForward:
                    _DoPlaySingleStep(direction);
                    break;

                case FramePlayer.PlayDirection.SingleReverse:
                    _DoPlaySingleStep(direction);

                    break;

                case FramePlayer.PlayDirection.Stop:

                    _StopPlay(false);

                    break;

                default:
                    break;
            }
        }

        private void _SetIsPlayingContinously(bool enable)
        {
            lock (_sync_continous_play)
            {
                _is_continous_play = enable;
            }
        }

        public bool IsPlaying()
        {
            bool res = false;
            lock (_sync_continous_play)
            {
                res = _is_continous_play;
            }
            return res;
        }

        /// <summary>
        /// While a stop is requested only IS_LOADING frames pass, which lets the loading
        /// placeholder from _StopPlay(true) through after that method has set the stop flag.
        /// </summary>
        private void _DoGotFrameEvent(SearchImage image_data)
        {
            
                if (!_GetStopRequested() || (image_data.State == ImageState.IS_LOADING) )
                {
                    _last_image_data = image_data;
                    // GotFrame is raised only when a handler is attached.
                    if (this.GotFrame != null) this.GotFrame(this, new SearchFrameInformationArgs(image_data) { CameraNumber = this._camera_number});
                }
           
        }

        /// <summary>
        /// Never returns null: with no frame held it returns a new IS_EMPTY image with no data
        /// assigned.
        /// </summary>
        public SearchImage LastImage()
        {
            if (_last_image_data != null)
            {
                return _last_image_data;
            }
            return new SearchImage() { State = ImageState.IS_EMPTY };

        }

        /// <summary>
        /// The stop flag is set first so frame delivery is blocked, then Change(-1, -1) disables
        /// the timer; a 300 ms pause, three timer periods, comes before the continuous-play flag is
        /// cleared.
        /// </summary>
        private void _StopPlay(bool show_loading_image)
        {
            this._SetStopRequested(true);
            if (_timer_continous_play != null)
            {
                _timer_continous_play.Change(-1, -1);
            }

            Thread.Sleep(300);
            lock (_sync_stop)
            {
                _SetIsPlayingContinously(false);
            }
            if (show_loading_image)
            {
                SearchImage image_data = new SearchImage();
                image_data.Data = _loading_image;
                image_data.Time = DateTime.Now;
                image_data.State = ImageState.IS_LOADING;

                _DoGotFrameEvent(image_data);
            }
            // send message over to before got frame, to ensure any pending 
            // frames are discareded
            _DoBeforeGotFrame(null);
        }

        /// <summary>
        /// If the busy flag is already taken the step is dropped, so timer ticks that arrive during
        /// a slow reply are lost rather than piled up. A failed attempt is retried once, only when
        /// the client still reports a connection, and exceptions thrown by that retry are
        /// swallowed.
        /// </summary>
        private void _DoPlaySingleStep(FramePlayer.PlayDirection direction)
        {
            
            {
                if (Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
                {
                    // try connection as is
                    if (!this._DoPlaySingleStepConnection(direction))
                    {
                        try
                        {
                            if (this.Client.IsConnected())
                            {
                                this._DoPlaySingleStepConnection(direction);
                            }
                        }
                        catch (System.Exception)
                        {
                            ;
                        }
                    }


                    // During continuous play a negative speed waits 30 ms per unit, clamped at
                    // -30: speed -10 waits 300 ms and -50 waits 900 ms, on top of the 100 ms timer
                    // period.
                    if (this.IsPlaying() == true)
                    {
                        int speed = this._GetPlaySpeed();
                        if (speed < 0)
                        {
                            if (speed < -30)
                            {
                                speed = -30;
                            }
                            Thread.Sleep(Math.Abs(speed) * 30);
                        }

                    }

                    this._is_busy = 0;
                }
            }
        }

        /// <summary>
        /// Returns false only when something throws; a reply with empty data still counts as
        /// success and raises no GotFrame.
        /// </summary>
        private bool _DoPlaySingleStepConnection(FramePlayer.PlayDirection direction)
        {
            bool res = false;
            
            SearchImage image_data =  new SearchImage ();

            try
            {
                int speed = this._GetPlaySpeed();
                if (speed < 0)
                {
                    speed = 0;
                }
                // Handlers learn a request is starting, with this client as sender, unlike the
                // null sender used on stop.
                this._DoBeforeGotFrame(this);

            
                if (direction == FramePlayer.PlayDirection.SingleForward)
                {
                   image_data = this.EncodeMode ? this.Client.TheService.PlaySingleForwardEncode(this._connection_id, speed, this._last_packetid) : this.Client.TheService.PlaySingleForward(this._connection_id, speed);
                }
                else
                {
                    
                    image_data = this.EncodeMode ? this.Client.TheService.PlaySingleReverseEncode(this._connection_id, speed, this._last_packetid) : this.Client.TheService.PlaySingleReverse(this._connection_id, speed);
                }
                if (this.EncodeMode)
                {
                    this._Decode(image_data);
                }
                res = true;
                if (image_data.Data.Length > 0)
                {
                    this._DoGotFrameEvent(image_data);
                }

                // An IS_START reply ends continuous play through _StopPlay, with no loading image.
                if (image_data.State == ImageState.IS_START)
                {
                    this._StopPlay(false);
                }
            }
            catch (System.Exception)
            {
                res = false;
            }
            return res;
         
            
            


        }
        private void _DoBeforeGotFrame(object sender)
        {

            // Raised with null event args, only when a BeforeGotFrame handler is attached.
            if (this.BeforeGotFrame != null) this.BeforeGotFrame(sender, null);
            
        }

        /// <summary>
        /// Playback is stopped on the caller's thread, which blocks for the 300 ms stop pause and
        /// shows the loading placeholder, before the fetch is queued.
        /// </summary>
        public void GetStartImage(int camera_number, DateTime date)
        {
            _last_image_data = null;
            this._StopPlay(true);
            Dictionary<string, object> state = new Dictionary<string, object>();
            state["cameranumber"] = camera_number;
            state["date"] = date;
            ThreadPool.QueueUserWorkItem(this._GetStartImage, state);
          

        }

        /// <summary>
        /// The stop flag is cleared so the fetched frame can pass _DoGotFrameEvent. If another
        /// request holds the busy flag the fetch is skipped entirely; any exception is swallowed
        /// and the flag is released in every case.
        /// </summary>
        private void _GetStartImage(object state)
        {
            this._SetStopRequested(false);

            Dictionary<string, object> dstate = (Dictionary<string, object>)state;


            if (Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
            {
                try
                {
                    this._GetStartImage((int)dstate["cameranumber"], (DateTime)dstate["date"]);
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    this._is_busy = 0;
                }
            }

        }

        /// <summary>
        /// Retries once when the first attempt failed but the client still reports a connection;
        /// the camera number is recorded whatever the outcome.
        /// </summary>
        private void _GetStartImage(int camera_number, DateTime date)
        {

            if (!this._GetStartImageConnection(camera_number, date))
            {
                if (this.Client.IsConnected())
                {
                    this._GetStartImageConnection(camera_number, date);
                }
            }
            _camera_number = camera_number;
            
            
        }

        /// <summary>
        /// The frame event is raised even after a failed call, and a reply with no data is shown as
        /// the blank black JPEG marked IS_EMPTY.
        /// </summary>
        private bool _GetStartImageConnection(int camera_number, DateTime date)
        {
            bool res = false;
            SearchImage image_data = new SearchImage();
            this._DoBeforeGotFrame(this);
            try
            {

                image_data = this.EncodeMode ? this.Client.TheService.GetStartImageEncode(this._connection_id, camera_number, date, this._last_packetid) : this.Client.TheService.GetStartImage(this._connection_id, camera_number, date);
                if (this.EncodeMode)
                {
                    this._Decode(image_data);
                }

               
                
                // The id returned here is the one later step requests send.
                this._connection_id = image_data.ConnectionID;

                this._camera_number = camera_number;
                
                res = true;
            }
            catch (System.Exception)
            {
                res = false;
            }
            if (image_data.Data.Length == 0)
            {
                image_data.Data = _blank_image;
                image_data.State = ImageState.IS_EMPTY;
            }
            this._DoGotFrameEvent(image_data);
            return res;
        }

        /// <summary>
        /// Acts only on replies with a positive connection id: packet id -2 sets the tracked id to
        /// -1, packet id -1 sets it to 0, and any other packet id leaves it unchanged.
        /// </summary>
        private void _Decode(SearchImage image_data)
        {

            if (image_data.ConnectionID > 0)
            {
                if (image_data.PacketID == -2)
                {
                    _last_packetid = -1;

                }
                if (image_data.PacketID == -1)
                {
                    _last_packetid = 0;
                }
                byte[] t = new byte[0];
                
                image_data.Data = t;

            }
        }



        /// <summary>
        /// Runs on a timer thread each period and turns Forward into one SingleForward step and
        /// Reverse into one SingleReverse step; any other stored direction does nothing.
        /// </summary>
        private void _timer_continous_play_cb(object state)
        {
           
            ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection direction = (ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection)((Dictionary<string, object>)_continous_play_state)["direction"];
            
            if (direction == ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.Forward)
            {
                this._DoPlaySingleStep(ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.SingleForward);
            }
            if (direction == ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.Reverse)
            {
                this._DoPlaySingleStep(ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.SingleReverse);
            }
            
        }




    }
}
