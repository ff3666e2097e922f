/*
 * Wraps a VideoBookmark in a WPF-bindable view model that turns its dates, camera numbers and
 * property-bag flags into display strings and booleans, and adds a one-item collection of sample
 * data for designers. Most display properties read from the wrapped bookmark or its Properties bag
 * on every get, and many setters are empty, so writes through them are discarded. The object
 * shares state with the bookmark: writes to Snapshot, ID, SiteName, Notes, PrivateView,
 * UseCustomLayout, CameraNumber and ExportType, and the multi-camera methods, change the bookmark
 * itself. Change notifications are raised by hand from selected setters and methods, and
 * TriggerPropertyChanged refreshes every binding at once.
 */
using ValriRen.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities.StringManipulation;


namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Collection holding one sample BookmarkDisplay, built the same way live items are, so a
    /// designer sees populated fields.
    /// </summary>
    public class BookMarkDesignTimeData : System.Collections.ObjectModel.ObservableCollection<BookmarkDisplay>
    {
        public BookMarkDesignTimeData()
        {
            // CameraNumber -1 puts the sample in multiple-camera mode, so CameraName shows
            // "[Multiple Cameras]" and CameraNumber reads the empty camera list as an empty
            // string; the 245-second span makes AllowAction true.
            VideoDatabase.VideoBookmark v = new VideoDatabase.VideoBookmark();
            v.CameraName = "Front Door";
            v.CameraNumber = -1;
            v.StartDate = System.DateTime.Now;
            v.EndDate = System.DateTime.Now.AddSeconds(245);
            v.ID = "123456";
            v.SiteName = "My House";
            v.Notes = "Sample notes for this clip.";
            BookmarkDisplay b = new BookmarkDisplay(v);


            GraphicsHelper gh = new GraphicsHelper();

            // Supplies a 320x240 image source made from a solid brush so the snapshot area is not
            // blank.
            b.Snapshot = gh.CreateImageSource(new System.Windows.Size(320, 240), System.Windows.Media.Brushes.IndianRed as System.Windows.Media.Brush);

            b.CreateStatus = "Status Message";
            b.CreateProgress = 40;

            Add(b);
        }
    }



    [Serializable]
    public class BookmarkDisplay : INotifyPropertyChanged
    {
        public VideoDatabase.VideoBookmark Bookmark
        {
            get
            {
                return _bookmark;
            }
            set
            {
                _bookmark = value;
            }
        }



        private bool _AllowDownload = false;
        /// <summary>
        /// True only when the clip ends after it starts; equal or reversed times disable actions.
        /// The setter ignores its value.
        /// </summary>
        public bool AllowAction
        {
            get
            {
                return _bookmark.EndDate > _bookmark.StartDate;
            }
            set
            {
                ;
            }
        }

        public Boolean AllowGotoIncident
        {
            get
            {

               // Falls back to true when the bookmark carries no such key, unlike the view-player
               // flags below, which fall back to false.
               return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_GOTO_INCIDENT,true);
            }
            set
            {

            }
        }
        public Boolean AllowViewWithGarvoDor
        {

            get
            {

                return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER,false);
            }
            set
            {

            }

        }
        public Boolean AllowViewWithDefaultPlayer
        {
            get
            {

                return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER,false);
            }
            set
            {

            }

        }
        public Boolean AllowViewContainingFolder
        {
            get
            {

                return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER,false);
            }
            set
            {

            }

        }

        public Boolean CanBeDownloaded
        {
            get
            {
                return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED,false);
                }
            set
            {

            }

        }
        public Boolean AllowDownload
        {
            get
            {
                return _AllowDownload;
            }
            // The requested value is kept only when CanBeDownloaded is true; otherwise the field
            // is forced to false. No change notification is raised here.
            set
            {
                Boolean can_d = false;
                if (CanBeDownloaded) can_d = value;
                _AllowDownload = can_d;
            }

        }
        public Boolean AllowCopyToMemoryStick
        {
            get
            {
                // Like AllowGotoIncident, this falls back to true when the key is absent.
                return Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_COPY_TO, true);
            }
            set
            {

            }
        }
        public bool IsComplete
        {
            get
            {


                return _IsComplete;
            }
           set
            {

                _IsComplete = value;

            }

        }
        private bool _IsComplete = false;

        public ImageSource Snapshot
        {
            get
            {
                return _bookmark.Snapshot;
            }
            set
            {
                _bookmark.Snapshot = value;
            }
        }
        public string ClipType
        {
            get
            {
                // The handler type falls back to "normal" and is title-cased for display, giving
                // "Normal".
                return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(_bookmark.Properties.Get<string>(_constants.BOOKMARKING.HANDLER_TYPE, "normal"));
            }
            set
            {

            }
        }
        public string ClipTypeToolTip
        {
            get
            {
                return ClipType;
            }
            set
            {

            }
        }
        public string CameraName
        {
            get
            {
                // -1 marks a multiple-camera bookmark; any other value shows the single stored
                // name.
                if (_bookmark.CameraNumber == -1) return "[Multiple Cameras]";
                else
                return _bookmark.CameraName;
                    }
            set
            {

            }

        }
        public string CameraNameToolTip { get; set; }

        public string SiteNameToolTip { get; set; }

        public string CreateStatusToolTip { get; set; }       

        public string CameraNumber
        {
            get
            {
                
                string temp = string.Empty;
                if (_bookmark.CameraNumber == -1)
                {                    
                    // In multiple-camera mode the text comes from the list stored by
                    // UpdateMultiSelectedCameraIDList, not from the bookmark's own number. An
                    // absent or empty list yields an empty string.
                    List<int> ids = _bookmark.Properties.Get<List<int>>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, new List<int>());
                    if (ids.Count == 0)
                    {
                        
                    }
                    else temp = string.Join(", ", ids.Select(cn => { if (cn < 999) return (cn + 1).ToString();else return "DB" + (cn-999).ToString(); }  ));
                }
                else temp = (_bookmark.CameraNumber + 1).ToString();

                return temp;
            }
            set
            {
                // -2 is the never-set marker, so only the first assignment records the prior
                // number.
                if (_original_camera_number == -2) _original_camera_number = _bookmark.CameraNumber;
                // The setter expects the zero-based stored number as text, not the one-based text
                // the getter returns; non-numeric text throws from Convert.ToInt32.
                _bookmark.CameraNumber =Convert.ToInt32( value);

                // The tooltip and name both derive from the camera number, so all three bindings
                // are refreshed.
                NotifyPropertyChanged("CameraNumber");
                NotifyPropertyChanged("CameraNumberToolTip");
                NotifyPropertyChanged("CameraName");


            }
        }
        public string CameraNumberToolTip
        {

            get
            {
                return CameraNumber;
                
            }
            set
            {

            }
        }
        public string StartDate
        {
            get
            {
                // Culture-formatted as abbreviated weekday, abbreviated month, two-digit day and
                // four-digit year; EndDate uses the same pattern.
                return _bookmark.StartDate.ToString("ddd, MMM dd, yyyy");
            }
            set
            {

            }
        }
        public string EndDate
        {
            get
            {
                return _bookmark.EndDate.ToString("ddd, MMM dd, yyyy");
            }
            set
            {

            }
        }
        public string StartTime
        {
            get
            {
                // 24-hour time with milliseconds, for example 14:05:09.250.
                return _bookmark.StartDate.ToString("HH:mm:ss.fff");
            }
            set
            {

            }
        }
        public string EndTime
        {
            get
            {
                return _bookmark.EndDate.ToString("HH:mm:ss.fff");
            }
            set
            {

            }
        }

        public string Duration
        {
            get
            {
                // Convert.ToInt32 rounds the seconds to nearest, ties to even, so 245.5 becomes
                // 246 and 244.5 becomes 244 before formatting.
                return (Convert.ToInt32(_bookmark.EndDate.Subtract(_bookmark.StartDate).TotalSeconds)).SecondsToString();
            }
            set
            {

            }
        }
        public string ID
        {
            get
            {
                return _bookmark.ID;
            }
            set
            {
                _bookmark.ID = value;
            }
        }

        public string SiteName
        {
            get
            {
                return _bookmark.SiteName;
            }
            set
            {
                _bookmark.SiteName = value;
            }
        }
        public string Notes
        {
            get
            {
                return _bookmark.Notes;
            }
            set
            {
                _bookmark.Notes = value;
            }

        }
        public Boolean PrivateView
        {
            get
            {
                return _bookmark.PrivateView;
            }
            set
            {
                _bookmark.PrivateView = value;
            }
        }

        private bool _IsScheduled = false;
        public bool IsScheduled
        {
            get
            {
                return _IsScheduled;
            }
            set
            {
                // Raises ActionButtonText only; IsScheduled itself has no notification.
                _IsScheduled = value;

                NotifyPropertyChanged("ActionButtonText");
            }

        }

        public bool UseCustomLayout
        {
            get
            {
                return _bookmark.UseCustomImageLayout;
            }
            set
            {
                _bookmark.UseCustomImageLayout = value;
            }
        }

        private string _CreateStatus = String.Empty;
        public string CreateStatus
        {
            get
            {
                return _CreateStatus;
            }
            set
            {
                // The tooltip mirrors the status text and both are notified together.
                _CreateStatus = value;
                CreateStatusToolTip = _CreateStatus;
                NotifyPropertyChanged("CreateStatus");
                NotifyPropertyChanged("CreateStatusToolTip");
            }

        }
        private int _CreateProgress = 0;
        public int CreateProgress
        {
            get
            {
                return _CreateProgress;
            }
            set
            {
                // No range is enforced; the design-time sample uses 40.
                _CreateProgress = value;
                NotifyPropertyChanged("CreateProgress");

            }
        }
        public string CreatedBy
        {
            get
            {
                return _bookmark.CreatedbyUsername;
            }
            private set
            {

            }
        }

        /// <summary>
        /// Builds a new list on each get, one title-cased handler type per adorner in the order
        /// AddAdorner received them, duplicates included.
        /// </summary>
        public List<string> ExportTypes
        {
            get
            {
                List<string> tp = new List<string>();
                foreach (Adorners.BookmarkAdorner ba in _adorners)
                {
                    tp.Add( System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(ba.HandlerType));
                }                
                return tp;
            }
            set
            {

            }
        }

        public string ExportType
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(_bookmark.GetHandlerType());
            }
            set
            {
                // Stored lower-case so that "Motion" and "motion" match; a null value throws at
                // ToLower.
                _bookmark.Properties.Set(_constants.BOOKMARKING.HANDLER_TYPE, value.ToLower());

            }

        }


        public string ActionButtonText
        {
            get
            {
                // While busy the button offers cancel text; otherwise the bookmark may supply its
                // own start text, falling back to the get-clip text.
                return IsBusy ? _constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL : Bookmark.Properties.Get<string>(_constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE, _constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_GETCLIP);
            }
        }

        

        public Boolean AllowMultipleCameras
        {
            get
            {
                Boolean bn = Bookmark.Properties.Get<Boolean>(_constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, false);
                return bn;
            }
            set
            {

            }
        }
        private Boolean _IsUpload()
        {

            Boolean tr = false;
            if (_bookmark.Properties != null)
            {
                tr = _bookmark.Properties.Exists("uploadfilename");
            }
            return tr;
        }
        public Boolean IsBusy
        {
            get
            {
                return _IsBusy;

            }
            set
            {
                // NotBusy and ActionButtonText are computed from IsBusy, so they are notified with
                // it.
                _IsBusy = value;
                NotifyPropertyChanged("IsBusy");
                NotifyPropertyChanged("NotBusy");


                NotifyPropertyChanged("ActionButtonText");
            }
        }
        private Boolean _IsBusy = false;
        public Boolean NotBusy
        {
            get
            {
                return !IsBusy;
            }
            private set
            {

            }
        }

        public String ClipSize
        {
            get
            {
                // Shows "N/A" until a size is stored on the bookmark.
                return _bookmark.Properties.Get<String>("size", "N/A");
            }
            private set
            {

            }
        }
        private VideoDatabase.VideoBookmark _bookmark = null;
        private Constants _constants = new Constants();
        private List<Bookmarks.Adorners.BookmarkAdorner> _adorners = new List<Bookmarks.Adorners.BookmarkAdorner>();
        /// <summary>
        /// A null bookmark throws at the first line that reads it.
        /// </summary>
        public BookmarkDisplay(VideoDatabase.VideoBookmark bookmark)
        {
            // Must come first: every property used below reads or writes through _bookmark.
            _bookmark = bookmark;
            // Only the Snapshot, CameraNumber, ID and SiteName assignments reach the bookmark; the
            // rest hit empty setters. The CameraNumber assignment also records the starting number
            // as _original_camera_number.
            Snapshot = bookmark.Snapshot;
            CameraName = bookmark.CameraName;
            CameraNumber = bookmark.CameraNumber.ToString();
            StartDate = bookmark.StartDate.ToString("ddd, MMM dd, yyyy");
            StartTime = bookmark.StartDate.ToString("HH:mm:ss.fff");
            EndDate = bookmark.EndDate.ToString("ddd, MMM dd, yyyy");
            EndTime = bookmark.EndDate.ToString("HH:mm:ss.fff");
            ID = bookmark.ID;
            // A blank site name is replaced on the wrapped bookmark itself, not just in the
            // display.
            if (String.IsNullOrWhiteSpace(SiteName)) SiteName = "N/A";
            _CreateProgress = 0;
            _CreateStatus = String.Empty;
            _IsScheduled = false;
        }

        private string _hash = String.Empty;

        /// <summary>
        /// Keeps the event's delegate field out of binary serialization, so subscribed listeners
        /// are not serialized with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }

        }


        //check for the properties that determine if things are busy
        public Boolean InProgress()
        {
            // Broader than IsBusy: a scheduled but not yet running item also counts as in
            // progress.
            return IsBusy || _IsScheduled;
        }


        public void AddAdorner(Adorners.BookmarkAdorner adorner)
        {
            // Duplicates are allowed; list order decides ExportTypes order and which default
            // adorner ClearMultiSelectedCameraIDList applies.
            _adorners.Add(adorner);
        }
        private int _original_camera_number = -2;

        public void UpdateMultiSelectedCameraIDList(List<int> selected_ids, List<CaptureDevice> devices)
        {
            //we need to store the selected camera IDs which we use for exports
            //we also need to store the camera numbers which we use for email naming and any other place naming is concerned
            //first thing is, are these cameras in the list of devices
            //so we need a list of camera ids, a list of camera numbers from the ids, and a single list of camera numbers that have matched with the current camera id
            
            
            if (selected_ids.Count > 0)
            {
                // An empty selection changes nothing; the stored lists and camera number stay as
                // they were.
                Bookmark.Properties.Set(_constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, selected_ids);

                List<int> camera_numbers = new List<int>();
                foreach (int id in selected_ids)
                {
                    int cameranumber = -1;
                    // Each ID is matched against devices; duplicate IDs each add an entry.
                    CaptureDevice dev = devices.FirstOrDefault(d => d.ID == id);
                    if (dev != null)
                    {
                        cameranumber = dev.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                    }

                    if (cameranumber == -1)
                    {
                        // IDs with no matching device, or a device lacking a camera number, are
                        // stored as 999 plus the ID: ID 4 becomes 1003, which the CameraNumber
                        // getter shows as "DB4".
                        camera_numbers.Add(999+id);
                    }
                    else
                    camera_numbers.Add( cameranumber);
                }
                Bookmark.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, camera_numbers);
                
                // For a single selection, the single-camera fields are only updated when a device
                // matching the selected ID is in devices.
                if (selected_ids.Count == 1 && camera_numbers.Count == 1)
                {
                    // The device lookup is repeated because the loop above does not keep it.
                    CaptureDevice dev = devices.FirstOrDefault(d => d.ID == selected_ids[0]);
                    if (dev != null)
                    {
                        Bookmark.CameraID = selected_ids[0];
                        Bookmark.CameraNumber = camera_numbers[0];
                        // Goes through the setter so the first-change record and tooltip
                        // notification happen; the explicit notifications below repeat two of
                        // them.
                        CameraNumber = camera_numbers[0].ToString();
                        Bookmark.CameraName = dev.FriendlyName;
                        NotifyPropertyChanged("CameraNumber");
                        NotifyPropertyChanged("CameraName");
                    }
                }
                else CameraNumber = "-1";
            }
        }

        public List<int> GetMultiSelectedCameraIDList()
        {
            // Returns a new empty list when no selection is stored, for example after
            // ClearMultiSelectedCameraIDList.
            return Bookmark.Properties.Get<List<int>>(_constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>());
        }

        public void ClearMultiSelectedCameraIDList(Boolean reset_adorner_to_default)
        {
            // Only the property bag is cleared; Bookmark.CameraNumber and bindings are left alone,
            // so a bookmark still at -1 then shows an empty camera number.
            Bookmark.Properties.Remove(_constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST);
            Bookmark.Properties.Remove(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER);

            // When requested, resets the handler type to that of the default adorner. If several adorners are
            // default, the last one in the list wins.
            if (reset_adorner_to_default) foreach (Adorners.BookmarkAdorner a in _adorners)
            {
                if (a.IsDefault) Bookmark.Properties.Set(_constants.BOOKMARKING.HANDLER_TYPE, a.HandlerType.ToLower());                
            }
                        


        }

        public void SetHandlerType(Adorners.BookmarkAdorner adorner)
        {
            Bookmark.SetHandlerType(adorner);
            // When the new handler forbids layout changes, any custom layout is switched off, so
            // that flag never outlives a handler that disallows it.
            if (!adorner.AllowImageLayoutChange) UseCustomLayout = false;
            // These displays depend on the handler type, so they are refreshed after it changes.
            NotifyPropertyChanged("CameraNumber");
            NotifyPropertyChanged("AllowMultipleCameras");
            NotifyPropertyChanged("CameraName");
            NotifyPropertyChanged("ClipType");
            
        }
        public void TriggerPropertyChanged()
        {
            //this will update all properties
            NotifyPropertyChanged(String.Empty);
        }
    }
}
