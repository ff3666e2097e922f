/*
 * Polls an HTTP or HTTPS URL for still images and feeds each downloaded frame into the capture
 * queue inherited from ImageCaptureBase. Start reads the selected media stream's FrameGrabberType
 * settings, builds the WebClient and issues the first request. After that, each completed download
 * schedules the next one through _StartImageDownload, so at most one request is started at a time
 * and requests are paced to the configured frame rate. A one-shot timer covers the case where a
 * response arrives before the frame interval has passed. Stop detaches the completion handler,
 * cancels the request and discards the client.
 */
using System;
using System.Linq;
using System.Net;
using System.Drawing;
using System.IO;
using ValriRen.NVR.DeviceDiscovery;
using System.Diagnostics;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class FrameGrabber : ImageCaptureBase
    {
        /// <summary>
        /// Request URL taken from the stream settings with the scheme forced to http or https; it
        /// keeps its placeholders, which _DoDownload replaces on a copy for each request.
        /// </summary>
        private Uri _uri = null;
        private WebClient _webclient = null;
        /// <summary>
        /// Minimum time between the starts of two requests; 500 ms (2 frames per second) unless the
        /// stream sets FPS.
        /// </summary>
        private long _fps_delay_ms = 500;
        /// <summary>
        /// Measures time since the last request was started; created on the first download and
        /// restarted before every request.
        /// </summary>
        private Stopwatch _sw = null;
        /// <summary>
        /// Value substituted for "[uniqueconnectid]"; it is generated on the first request after
        /// Start and kept for the rest of the session.
        /// </summary>
        private string _unique_connectionid = string.Empty;
        /// <summary>
        /// Target size for resizing downloaded frames; a width of 0 means frames are queued as
        /// downloaded.
        /// </summary>
        private Size _decode_resolution = new Size(0, 0);

        /// <summary>
        /// Returns false without starting any download when the device has no selected media
        /// stream.
        /// </summary>
        public override bool Start()
        {
            System.Diagnostics.Debug.WriteLine("start called FRAMEGRABBER");
            base.Start();

            bool result = false;

            // Clearing the resolution lets the first frame of this session compute it again in the
            // completion handler.
            this.SourceResolution = string.Empty;

            this._unique_connectionid = string.Empty;

        // Created without a due time, so it stays idle until _StartImageDownload arms it with
        // Change.
        this._t_download_delay = new System.Threading.Timer(_t_cb);
        

            _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "FrameCapture Started. arg : " + this.Device.DeviceURI.ToString());

            DeviceMediaStream stream = this.Device.GetSelectedMediaStream();

            result = stream != null;

            if (result)
            {
                InitialReconnectTimeoutSeconds = ((FrameGrabberType)stream.CaptureType).InitialReconnectTimeoutSeconds;
                ReconnectTimeoutSeconds = ((FrameGrabberType)stream.CaptureType).ReconnectTimeoutSeconds;

                // The current 0x0 value is passed as the fallback, so an unparseable setting
                // leaves resizing disabled.
                this._decode_resolution = Utilities.General.ParseResolution(((FrameGrabberType)stream.CaptureType).Resolution, this._decode_resolution);

                this._uri = ((FrameGrabberType)stream.CaptureType).GetUri();

                UriBuilder b = new UriBuilder(this._uri);

                //Force to http unless https is configured, FrameGrabber uses http or https.
                if (!string.Equals(b.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
                    b.Scheme = "http";

                this._uri = b.Uri;

                // Example: FPS 4 gives 1000/4 = 250 ms, and FPS 3 gives 333.33, which
                // Convert.ToInt64 rounds to 333 ms. An FPS of 0 or less keeps the existing delay.
                if (((FrameGrabberType)stream.CaptureType).FPS > 0)
                    this._fps_delay_ms = Convert.ToInt64((1000.0 / ((FrameGrabberType)stream.CaptureType).FPS));

                string username = Device.Properties.Get<string>("username", string.Empty);
                string password = Device.Properties.Get<string>("password", string.Empty);

                _webclient = new WebClient();

                // Credentials are attached only when both username and password are non-empty;
                // otherwise requests go out without authentication.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    _webclient.Credentials = new NetworkCredential(username, password);
                }

                // Queues a frame with no image data so that the connecting message is shown before
                // the first download completes.
                CapturedData data = new CapturedData();
                data.Data = null;
                base._UpdateConnectingMessage(data);
                this.Enqueue(data);

                // Removing before adding keeps exactly one subscription of the handler on this
                // client.
                _webclient.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);
                _webclient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);

                //Ensure total maximum connections are "sufficently large", .NET tends to quite small (2) by default which will result in failure
                ServicePointManager.DefaultConnectionLimit = 1000;

                // Starts the download loop. On this first call _sw is created if it does not exist
                // yet, and the request goes out at once.
                _StartImageDownload(_webclient, _uri);
            }

            return result;
        }

        /// <summary>
        /// Starts a request immediately when the frame interval has passed since the previous
        /// request began; otherwise it arms _t_download_delay for the remainder.
        /// </summary>
        private void _StartImageDownload(WebClient web_client, Uri uri)
        {
            bool download = false;

            if (_sw == null)
            {
                _sw = new Stopwatch();
                _sw.Start();

                download = true;
            }
            else
            {
                // Example: with a 500 ms interval and a response after 180 ms, delay is 320 and
                // the timer fires 320 ms later. A response after 600 ms gives -100, and the next
                // request is sent immediately.
                int delay = Convert.ToInt32(this._fps_delay_ms - _sw.ElapsedMilliseconds);

                //Too soon - delay
                if (delay > 0)
                {
                    download = false;

                    // Due time is the remaining delay and the period is -1, so the timer fires
                    // once per arming.
                    _t_download_delay.Change(delay, -1);
                }
                else
                    download = true;
            }

            if (download)
            {
                // Restarting before the request means the interval is measured from request start
                // to request start, and the download time counts toward it.
                _sw.Restart();

                _DoDownload(uri);
            }
        }

        private Timer _t_download_delay;

        /// <summary>
        /// Fires after the delay that _StartImageDownload computed. It always requests the stored
        /// _uri, not the argument given to _StartImageDownload.
        /// </summary>
        private void _t_cb(object state)
        {
            this._sw.Restart();

            _DoDownload(_uri);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="uri"></param>
        private void _DoDownload(Uri uri)
        {
            // "[uniqueconnectid]" receives one value per session; "[uniquerequestid]" receives a
            // new value on every request.
            string timestamp = "[uniqueconnectid]";
            string random = "[uniquerequestid]";

            string unique = string.Empty;

            if (uri.ToString().Contains(timestamp))
            {
                if (string.IsNullOrEmpty(this._unique_connectionid))
                {
                    this._unique_connectionid = Stopwatch.GetTimestamp().ToString();
                }
                // The replacement is applied to the local uri only, so _uri keeps both
                // placeholders for later requests.
                uri = new Uri(uri.ToString().Replace(timestamp, this._unique_connectionid));
            }

            if (uri.ToString().Contains(random))
            {
                unique = Stopwatch.GetTimestamp().ToString();
                uri = new Uri(uri.ToString().Replace(random, unique));
            }

            try
            {
                // Stop sets _webclient to null; a delay timer that is already armed may still call
                // in, and then no request is started.
                if (_webclient != null)
                    _webclient.DownloadDataAsync(uri);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs when the WebClient request finishes. Any completion that was not cancelled,
        /// including one with an error, leads to the next request, so failures are logged and
        /// polling continues.
        /// </summary>
        private void _webclient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, this.CaptureEngineKey.ToString(), e.Error.Message);
                }
                else
                {
                    // An empty response body is skipped and no frame is queued for it.
                    if (e.Result.Length > 0)
                    {
                        byte[] data = e.Result;

                        Size result_resolution = new Size(0, 0);

                        if (this._decode_resolution.Width > 0)
                        {
                            data = Utilities.General.ResizeImage(e.Result, this._decode_resolution, false, out result_resolution, true);
                        }

                        MemoryStream stream = new MemoryStream(data);

                        CapturedData result = new CapturedData();

                        result.Data = stream;
                        // The frame size records the byte length after any resizing.
                        result.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, data.Length);

                        this.Enqueue(result);

                        // The resolution is set only once per session. If _CalcImageResolution
                        // cannot decode the image it returns an empty string, and the next frame
                        // tries again.
                        if (string.IsNullOrEmpty(this.SourceResolution))
                        {
                            this.SourceResolution = result_resolution.Width > 0 ? result_resolution.Width.ToString() + "x" + result_resolution.Height.ToString() : _CalcImageResolution(data);
                            this.DecodedResolution = this.SourceResolution;
                        }
                    }
                }
            }

            // A cancelled request ends the polling loop; only a new Start begins it again.
            if (!e.Cancelled)
            {
                _StartImageDownload((WebClient)sender, _uri);
            }
            else
                _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "_webclient_DownloadDataCompleted, Cancelled.");
        }

        /// <summary>
        /// Decodes the image with WPF's BitmapImage and returns "WIDTHxHEIGHT", e.g. "640x480", or
        /// an empty string when the bytes cannot be decoded.
        /// </summary>
        private string _CalcImageResolution(byte[] data)
        {
            string resolution_str = string.Empty;

            try
            {
                var bitmap = new System.Windows.Media.Imaging.BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(data);
                bitmap.EndInit();
                System.Windows.Media.Imaging.BitmapSource frame = bitmap;

                resolution_str = frame.PixelWidth + "x" + frame.PixelHeight;
            }
            catch (Exception)
            {
                resolution_str = string.Empty;
            }

            return resolution_str;
        }

        /// <summary>
        /// Base Stop runs first. Exceptions raised while cancelling or disposing the client are
        /// caught and ignored.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (_webclient != null)
            {
                try
                {
                    // The handler is detached before CancelAsync, so the cancelled completion from
                    // this client never reaches _webclient_DownloadDataCompleted.
                    this._webclient.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(_webclient_DownloadDataCompleted);
                    this._webclient.CancelAsync();
                    this._webclient.Dispose();
                    _WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "Stop(), HTTP Requests Cancelled.");
                    _webclient = null;
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
