using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Media;

using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;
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
        /// Not a data member: encoded to and decoded from ImageData as BMP on each access, as VideoBookmark does.
        /// </summary>
        public ImageSource Snapshot
        {
            get { return _AsVideoBookmark().Snapshot; }
            set { ImageData = new VideoBookmark { Snapshot = value }.ImageData; }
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
        /// The caption lines the layout asks for, as VideoBookmark gives them (the site is DisplaySiteName).
        /// </summary>
        public string[] GetCaptionText()
        {
            return _AsVideoBookmark().GetCaptionText();
        }

        /// <summary>
        /// "[CAMn] name date [id].mp4", as VideoBookmark gives it.
        /// </summary>
        public string GetDefaulVideoFileName()
        {
            return _AsVideoBookmark().GetDefaulVideoFileName();
        }

        #endregion

        #region Private Methods

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The successor of this bookmark with the fields its snapshot, caption and file name come from.
        /// </summary>
        private VideoBookmark _AsVideoBookmark()
        {
            return new VideoBookmark
            {
                ID = ID, CameraName = CameraName, CameraNumber = CameraNumber, StartDate = StartDate, Notes = Notes,
                SiteName = DisplaySiteName, ImageData = ImageData, ImageLayoutData = _image_layout_data
            };
        }

        #endregion
    }
}
