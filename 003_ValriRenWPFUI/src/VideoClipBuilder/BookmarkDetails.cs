using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ValriRen.NVR.Utilities;
using ValriRen.Utilities.File;
using ValriRen.Utilities.XML.Binary;
using static ValriRen.Server.Divis.DivisHighLevelAPI;

namespace VideoClipBuilder.Common
{
    /// <summary>
    /// A bookmark of the older DVR client: a camera, a time span, notes and a snapshot, with the site it
    /// came from. Crosses WCF to the clip server and the downloader; extra settings go in OtherData.
    /// </summary>
    [DataContract]
    public class BookmarkDetails : INotifyPropertyChanged
    {
        #region Nested Types

        /// <summary>
        /// How the clip of the bookmark is built.
        /// </summary>
        [DataContract]
        public class ClipBuildParameters
        {
            [DataMember]
            public string OutputFilename { get; set; }

            [DataMember]
            public bool EnableLogging { get; set; }

            [DataMember]
            public bool ShowInterface { get; set; }
        }

        #endregion

        #region Constants

        private const string OTHER_DATA_SKIPFRAMES = "skipframes";
        private const string OTHER_DATA_OVERLAY_IPADDRESS = "overipaddr";

        #endregion

        #region Fields

        [DataMember]
        private byte[] _image_layout_data;

        private int _request_progress;
        private string _request_mode;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string CameraName { get; set; }

        [DataMember]
        public int CameraNumber { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public ConnectionParameters ConnectionInformation { get; set; }

        [DataMember]
        public Hashtable OtherData { get; set; }

        /// <summary>
        /// The snapshot as BMP.
        /// </summary>
        [DataMember]
        public MemoryStream ImageData { get; set; }

        [DataMember]
        public ClipBuildParameters BuildParameters { get; set; }

        /// <summary>
        /// Not a data member: encoded to and decoded from ImageData as BMP on each access.
        /// </summary>
        public ImageSource Snapshot
        {
            get { return Load(ImageData); }
            set { ImageData = Save((BitmapSource)value); }
        }

        /// <summary>
        /// The percentage done of the clip request, shown in the bookmark list.
        /// </summary>
        public int RequestProgress
        {
            get { return _request_progress; }
            set
            {
                _request_progress = value;
                OnPropertyChanged("RequestProgress");
            }
        }

        /// <summary>
        /// What the clip request is doing, shown in the bookmark list.
        /// </summary>
        public string RequestMode
        {
            get { return _request_mode; }
            set
            {
                _request_mode = value;
                OnPropertyChanged("RequestMode");
            }
        }

        public string DisplayCameraname
        {
            get { return CameraName ?? string.Empty; }
        }

        /// <summary>
        /// One-based, as in the default file name.
        /// </summary>
        public string DisplayCameraNumber
        {
            get { return (CameraNumber + 1).ToString(); }
        }

        public string DisplayStartDate
        {
            get { return StartDate.ToString(new ValriRen.NVR.Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING); }
        }

        public string DisplaySiteName
        {
            get { return (ConnectionInformation == null || ConnectionInformation.SiteName == null) ? string.Empty : ConnectionInformation.SiteName; }
        }

        #endregion

        #region Constructor

        public BookmarkDetails()
        {
            ID = Guid.NewGuid().ToString();
            CameraName = string.Empty;
            Notes = string.Empty;
            StartDate = DateTime.Now;
            EndDate = StartDate;
            OtherData = new Hashtable();
            BuildParameters = new ClipBuildParameters();
            RequestMode = string.Empty;
            SetImageLayoutParameters(new ImageLayoutParameters());
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The address the clip's overlay shows instead of the connection's.
        /// </summary>
        public void SetOverlayIPAddress(string ip_address)
        {
            OtherData[OTHER_DATA_OVERLAY_IPADDRESS] = ip_address;
        }

        /// <summary>
        /// The frames skipped between the frames of the clip; 0 when none is set.
        /// </summary>
        public int GetSkipFrames()
        {
            return (OtherData != null && OtherData[OTHER_DATA_SKIPFRAMES] is int) ? (int)OtherData[OTHER_DATA_SKIPFRAMES] : 0;
        }

        public void SetSkipFrames(int skip_frames)
        {
            OtherData[OTHER_DATA_SKIPFRAMES] = skip_frames;
        }

        public ImageLayoutParameters GetImageLayoutParameters()
        {
            ImageLayoutParameters result = null;
            if (_image_layout_data != null && _image_layout_data.Length != 0)
            {
                result = (ImageLayoutParameters)new Serialize().FromArray(_image_layout_data);
            }
            return result;
        }

        public void SetImageLayoutParameters(ImageLayoutParameters ilp)
        {
            _image_layout_data = new Serialize().ToArray(ilp);
        }

        /// <summary>
        /// The caption lines the layout asks for: camera number, name and site; date and time; notes.
        /// Blank lines move to the end and at most one of them is dropped.
        /// </summary>
        public string[] GetCaptionText()
        {
            ImageLayoutParameters ilp = GetImageLayoutParameters();
            List<string> result = new List<string>();

            string line_1_text = ((ilp.ShowCameraName) ? CameraName : string.Empty)
                            + ((ilp.ShowCameraName && ilp.ShowSiteName) ? ", " : string.Empty)
                            + (ilp.ShowSiteName ? DisplaySiteName : string.Empty);
            if (ilp.ShowCameraNumber)
            {
                line_1_text = "Cam#" + CameraNumber.ToString() + ((!string.IsNullOrEmpty(line_1_text)) ? ", " : string.Empty) + line_1_text;
            }
            result.Add(line_1_text);
            result.Add(ilp.ShowDateTime ? DisplayStartDate : string.Empty);
            if (!string.IsNullOrEmpty(Notes) && ilp.ShowNotes)
            {
                result.Add(Notes);
            }

            List<string> clean_list = result.FindAll(line => !string.IsNullOrEmpty(line));
            while (clean_list.Count < result.Count)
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
            return clean_list.ToArray();
        }

        /// <summary>
        /// "[CAMn] name date [id].mp4", the camera one-based, the name cut at 25 characters and the first
        /// 8 characters of the ID; characters invalid in a file name are removed.
        /// </summary>
        public string GetDefaulVideoFileName()
        {
            string cn = CameraName;
            string result = "[CAM" + (CameraNumber + 1).ToString() + "] " +
                        ((string.IsNullOrEmpty(cn)) ? string.Empty : ((cn.Length > 25) ? cn.Substring(0, 25) : cn)) +
                        " " + DisplayStartDate +
                        " [" + ID.Substring(0, Math.Min(8, ID.Length)) + "].mp4";
            return FileTools.RemoveInvalidFileNameChars(result);
        }

        #endregion

        #region Private Methods

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private MemoryStream Save(BitmapSource bitmap_source)
        {
            MemoryStream result = null;
            if (bitmap_source != null)
            {
                result = new MemoryStream();
                BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap_source));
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
                result = new BitmapImage();
                result.CacheOption = BitmapCacheOption.OnLoad;
                ms.Seek(0, SeekOrigin.Begin);
                result.BeginInit();
                result.StreamSource = ms;
                result.EndInit();
            }
            return result;
        }

        #endregion
    }
}
