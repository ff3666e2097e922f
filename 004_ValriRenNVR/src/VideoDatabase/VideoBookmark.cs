using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.File;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WPF.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Bookmark sent by data contract. The Dictionary and List known types let those types travel
    /// inside object-typed members such as the property bag.
    /// </summary>
    [Serializable]
    [DataContract()]
    [KnownType(typeof(Dictionary<string, string>))]
    [KnownType(typeof(List<int>))]
    public class VideoBookmark
    {
        #region Constants
        private const string TIME_FORMAT = "HH:mm:ss.fff";

        private const string OTHER_DATA_DOWNLOAD_CONCURRENT = "downloadconcurrent";
        private const string OTHER_DATA_SKIPFRAMES = "skipframes";
        private const string OTHER_DATA_USECUSTOMLAYOUT = "usercustomlayout";
        private const string OTHER_DATA_OVERLAY_IPADDRESS = "overipaddr";
        #endregion
        #region Private Variables
        private BasicPropertyBag _Properties;

        #endregion
        #region Public Properties
        [DataMember()]
        public string ID { get; set; }

        [DataMember()]
        public string CreatedbyUsername { get; set; }

        [DataMember()]
        public bool PrivateView { get; set; }

        [DataMember()]
        public MemoryStream ImageData { get; set; } //stream of image in BMP format

        /// <summary>
        /// Not a data member; it is encoded to and decoded from ImageData as BMP on every access,
        /// so each get returns a new image.
        /// </summary>
        public ImageSource Snapshot
        {
            get { return Load(ImageData); }
            set { ImageData = Save((BitmapSource)value); }
        }

        [DataMember()]
        public string CameraName { get; set; }

        [DataMember()]
        public int CameraNumber { get; set; }

        [DataMember()]
        public DateTime StartDate { get; set; }

        [DataMember()]
        public string Notes { get; set; }

        [DataMember()]
        public DateTime EndDate { get; set; }

        [DataMember()]
        public string SiteName { get; set; }

        [DataMember()]
        public int CameraID { get; set; }

        [DataMember()]
        public int SkippedFrames { get; set; }

        [DataMember()]
        public byte[] ImageLayoutData { get; set; }

        [DataMember()]
        public bool UseCustomImageLayout { get; set; }

        [DataMember()]
        public string OutputFilename { get; set; }

        [DataMember()]
        public BasicPropertyBag Properties
        {
            get { return _Properties; }
            set
            {
                _Properties = value;
            }
        }
        #endregion
        #region Constructor
        public VideoBookmark()
        {
            // Setting null goes through Save, which leaves ImageData null.
            Snapshot = null;
            CameraName = string.Empty;
            CameraNumber = 0;
            CameraID = 0;
            StartDate = DateTime.Now;
            EndDate = DateTime.Now;
            ImageLayoutData = new byte[0];
            ImageLayoutParameters ilp = new ImageLayoutParameters();
            // Default layout parameters are stored so GetImageLayoutParameters does not return
            // null for a new bookmark.
            SetImageLayoutParameters(ilp);
            SiteName = string.Empty;

            ID = Guid.NewGuid().ToString();
            SkippedFrames = 0;
            PrivateView = false;
            CreatedbyUsername = string.Empty;

            UseCustomImageLayout = false;
            _Properties = new BasicPropertyBag();
        }
        #endregion
        #region Public Methods
        public TimeSpan GetDuration()
        {
            return EndDate.Subtract(StartDate);
        }

        /// <summary>
        /// Only a point bookmark (start equals end) for the same camera can take a later bookmark's
        /// start as its end.
        /// </summary>
        public bool CanUseAsEndTime(VideoBookmark bookmark)
        {
            return (bookmark != null
                    && StartDate == EndDate
                    && bookmark.StartDate > StartDate
                    && CameraID == bookmark.CameraID);
        }

        public void UseAsEndTime(VideoBookmark bookmark)
        {
            //Please use CanUseAsEndTime first.
            if (CanUseAsEndTime(bookmark))
            {
                EndDate = bookmark.StartDate;
            }
        }

        /// <summary>
        /// If a particular scheduled date time is stored in this bookmark then it will return a nullable datetime (if not returns null).
        /// A scheduled date time is where we have scheduled the system to create the bookmark at a later time (a date time which is in the future!).
        /// </summary>
        /// <returns></returns>
        public DateTime? IsScheduled()
        {
            DateTime? result = null;
            Constants c = new Constants();
            if (Properties.Exists(c.BOOKMARKING.CREATE_DELAY))
            {
                // A stored delay that is not in the future counts as unscheduled, though the
                // property stays in place.
                if (Properties.Get<DateTime>(c.BOOKMARKING.CREATE_DELAY, DateTime.Now) > DateTime.Now)
                {
                    result = Properties.Get<DateTime>(c.BOOKMARKING.CREATE_DELAY, DateTime.Now);
                }
            }
            return result;
        }
        /// <summary>
        /// Removes any delay time, therefore the bookmark is no longer scheduled (but may be scheduled as an end bookmark).
        /// </summary>
        public void ClearSchedule()
        {
            Constants c = new Constants();
            if (Properties.Exists(c.BOOKMARKING.CREATE_DELAY))
            {
                Properties.Remove(c.BOOKMARKING.CREATE_DELAY);
            }
        }

        /// <summary>
        /// Gets the caption string used by other applications such as video exporter, on this instance of VideoBookmark and its settings.
        /// </summary>
        /// <returns></returns>
        public string[] GetCaptionText()
        {
            // Null if ImageLayoutData was emptied, which would throw below.
            ImageLayoutParameters ilp = GetImageLayoutParameters();

            List<string> result = new List<string>();

            string site_text = string.Empty;
            if (ilp.ShowSiteName) site_text = SiteName;
            // Unlike the file name, the camera number is shown as it is stored, without adding
            // one.
            string camera_number_text = "Cam#" + CameraNumber.ToString();
            string camera_name_text = CameraName;
            string line_1_text = string.Empty;

            line_1_text = (((ilp.ShowCameraName) ? camera_name_text : string.Empty)
                            + (((ilp.ShowCameraName && ilp.ShowSiteName)) ? ", " : string.Empty)
                            + (ilp.ShowSiteName ? site_text : string.Empty));

            if (ilp.ShowCameraNumber)
            {
                line_1_text = camera_number_text +
                    ((!string.IsNullOrEmpty(line_1_text)) ? ", " : string.Empty) +
                    line_1_text;
            }

            result.Add(line_1_text);
            result.Add(StartDate.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

            if (!string.IsNullOrEmpty(Notes) && ilp.ShowNotes)
            {
                result.Add(Notes);
            }

            string[] ret = new string[result.Count];
            result.CopyTo(ret);

            //no matter what, line 2 will always include date/time if we are using at this point
            if (!ilp.ShowDateTime) ret[1] = string.Empty;

            List<string> clean_list = new List<string>();
            for (int i = 0; i < ret.Length; i++)
            {
                if (!string.IsNullOrEmpty(ret[i])) clean_list.Add(ret[i]);
            }
            // Pad back to the original count so blanks sit at the end, then drop at most one blank
            // from position 1 or 2.
            for (int i = clean_list.Count; i < ret.Length; i++)
            {
                clean_list.Add(string.Empty);
            }

            if (clean_list.Count > 2)
            {
                if (string.IsNullOrEmpty(clean_list[1]))
                    clean_list.RemoveAt(1);
                else if (string.IsNullOrEmpty(clean_list[2]))
                    clean_list.RemoveAt(2);
            }

            ret = new string[clean_list.Count];
            clean_list.CopyTo(ret);

            return ret;
        }

        /// <summary>
        /// Returns the Image Layout Parameters from this instance.
        /// </summary>
        /// <returns></returns>
        public ImageLayoutParameters GetImageLayoutParameters()
        {
            ImageLayoutParameters result = null;
            if (ImageLayoutData.Length != 0)
            {
                Serialize s = new Serialize();
                result = (ImageLayoutParameters)s.FromArray(ImageLayoutData);
            }
            return result;
        }
        /// <summary>
        /// Sets the Image Layout Parameters to this instance.
        /// </summary>
        /// <param name="ilp"></param>
        public void SetImageLayoutParameters(ImageLayoutParameters ilp)
        {
            Serialize s = new Serialize();
            ImageLayoutData = s.ToArray(ilp);
        }
        #endregion
        #region Private Methods
        private MemoryStream Save(BitmapSource bitmapSource)
        {
            // A null source gives a null stream, which clears the snapshot.
            MemoryStream result = null;
            if (bitmapSource != null)
            {

                result = new MemoryStream();

                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                encoder.Save(result);
                result.Flush();
            }
            return result;
        }

        private BitmapSource Load(MemoryStream ms)
        {
            BitmapImage result = null;
            if (ms != null)
            {
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                result = new BitmapImage();
                // OnLoad reads the stream in full during EndInit, so the image does not hold on to
                // the stream afterwards.
                result.CacheOption = BitmapCacheOption.OnLoad;
                // Rewind, since Save leaves the position at the end of the stream.
                ms.Seek(0, SeekOrigin.Begin);
                result.BeginInit();
                result.StreamSource = ms;
                result.EndInit();
            }
            return result;
        }
        #endregion
        // Not sure if the following methods fit here...

        #region Public Method
        /// <summary>
        /// Gets the default video file name.
        /// </summary>
        /// <returns></returns>
        public string GetDefaulVideoFileName()
        {
            Constants c = new Constants();
            string cn = CameraName;
            string result =
                        "[CAM" + (CameraNumber + 1).ToString() + "] " +
                        ((string.IsNullOrEmpty(cn)) ? string.Empty : ((cn.Length > 25) ? cn.Substring(0, 25) : cn)) +
                        " " +
                        StartDate.ToString(c.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) +
                        " [" + ID.Substring(0, 8) + "].mp4";
            // The display date format may hold characters that are invalid in file names; they are
            // stripped here.
            return FileTools.RemoveInvalidFileNameChars(result);
        }

        /// <summary>
        /// Gets the bookmark handler type.
        /// </summary>
        /// <returns></returns>
        public string GetHandlerType()
        {
            return Properties.Get<string>(new Constants().BOOKMARKING.HANDLER_TYPE, string.Empty);
        }

        /// <summary>
        /// Gets the OnCompleted handler that will launch a separate thread.
        /// </summary>
        /// <returns></returns>
        public string GetOnCompletedHandlerType()
        {
            return Properties.Get<string>(new Constants().BOOKMARKING.ONCOMPLETED_HANDLER_TYPE, string.Empty);
        }

        /// <summary>
        /// Removes the OnCompleted handler once the asynchronous threaded code has been called.
        /// </summary>
        public void RemoveOnCompletedHandler()
        {
            Properties.Remove(new Constants().BOOKMARKING.ONCOMPLETED_HANDLER_TYPE);
        }

        /// <summary>
        /// Sets the handler type.
        /// </summary>
        /// <param name="adorner"></param>
        public void SetHandlerType(BookmarkAdorner adorner)
        {
            Properties.Set(new Constants().BOOKMARKING.HANDLER_TYPE, adorner.HandlerType);
            // The handler type is stored before the adorner is applied to this bookmark.
            adorner.SetAdorment(this);
        }

        /// <summary>
        /// Creates the sample bookmark.
        /// </summary>
        /// <param name="adorner">The adorner.</param>
        /// <param name="image_colour"></param>
        /// <returns></returns>
        public static VideoBookmark CreateSampleBookmark(BookmarkAdorner adorner, Brush image_colour)
        {
            VideoBookmark result = new VideoBookmark();
            GraphicsHelper gh = new GraphicsHelper();

            // Camera ID 1 is used because the tests need a value other than 0.
            result.CameraID = 1; //1 - not 0, because we need something here to satisfy some tests
            result.CameraName = "Sameple Camera";
            result.CameraNumber = 1;
            result.StartDate = new DateTime(2016, 10, 7, 0, 0, 0);
            result.EndDate = new DateTime(2016, 10, 7, 23, 0, 0);
            result.Notes = "Sample Bookmark";
            result.SiteName = "ValriRen";
            result.SkippedFrames = 0;
            result.OutputFilename = string.Empty;
            // Stored lowercase here, unlike SetHandlerType, which stores the adorner's type
            // unchanged.
            result.Properties.Set(new Constants().BOOKMARKING.HANDLER_TYPE, adorner.HandlerType.ToLower());
            result.Snapshot = gh.CreateImageSource(new System.Windows.Size(640, 480), image_colour);

            return result;
        }

        /// <summary>
        /// Returns true if it is a Version 2 bookmark (down converted or bookmark created in 1.2). False, if it is a new v3 bookmark.
        /// </summary>
        /// <returns></returns>
        public bool IsVersion2Bookmark()
        {
            bool result = false;
            result = _Properties.Get<string>(new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_KEY, string.Empty) == new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_VALUE;
            return result;
        }

        /// <summary>
        /// Please use this function when down converting a BookmarkV3 into a Bookmark2 as part of the conversion process.
        /// </summary>
        public void SetAsV2Bookmark()
        {
            _Properties.Set(new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_KEY, new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_VALUE);
        }
        #endregion
    }
}
