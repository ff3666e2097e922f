/*
 * Hosts a search interface that plays either a single file or a folder. A file or folder can come
 * from drag and drop, from the Filename and Folder properties or the file command-line argument at
 * load time, or from the open menu. Each load makes a player helper, assigns it to
 * SearchUI.Player, refills the shared bookmark list from it and starts the search at its first
 * day. The event handlers hooked once in _ShowSearch cast whatever SearchUI.Player holds when they
 * fire to the action interfaces. They use it to save bookmarks, fetch minute images, show and edit
 * extended data, and extract clips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ValriRen.NVR.UI.ClientServerCommon;
using System.Windows.Forms;
using ValriRen.NVR.VideoDatabase;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using static GarvoDor.LocalSearchFilePlayer;
using ValriRen.NVR.UserAccess;
using System.Windows.Input;
using System.IO;
using GarvoDor.Properties;
using ValriRen.Utilities;
using System.Reflection;
using Microsoft.Win32;
using ValriRen.NVR.UI;
using ValriRen.NVR.Utilities;

namespace GarvoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// When set before the window loads, this file is opened in MainWindow_Loaded. When it is
        /// empty, the file command-line argument is tried instead. A drop of a non-folder also
        /// records its path here.
        /// </summary>
        public string Filename { get; set; }
        /// <summary>
        /// Opened in MainWindow_Loaded only when no file name was set or found on the command line.
        /// </summary>
        public string Folder { get; set; }

        
        /// <summary>
        /// One list shared by reference with the bookmarks window, so edits made there are seen
        /// here. Each load clears and refills it rather than replacing it, and each save writes the
        /// whole list back through the player.
        /// </summary>
        private ObservableCollection<InFileBookmark> _bookmarks = new ObservableCollection<InFileBookmark>();

        /// <summary>
        /// Last folder used to open an MP4 or data file. Empty means the dialog starts in the
        /// server My Documents folder. The clip save dialog also starts here.
        /// </summary>
        private string _last_filesfolder = string.Empty;
        /// <summary>
        /// Last folder chosen in the folder browser. Empty means it starts in the server My
        /// Documents folder.
        /// </summary>
        private string _last_folderfolder = string.Empty;
        /// <summary>
        /// One-based filter index of the open dialog, where 1 is MP4 and 2 is data files. It is
        /// kept so the next open starts on the same choice.
        /// </summary>
        private int _last_filter = 1;

        public MainWindow()
        {
            InitializeComponent();
            Title = "ValriRen Player v10.0";

            this.AllowDrop = true;
            this.Drop += new System.Windows.DragEventHandler(MainWindow_Drop);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.Closed += new EventHandler(MainWindow_Closed);
        }

        void MainWindow_Closed(object sender, EventArgs e)
        {
            // Player is first assigned in _ShowSearch during Loaded, so it can still be null if
            // the window closes before that.
            if (SearchUI.Player != null)
            {
                SearchUI.Player.Play(FramePlayer.PlayDirection.Stop);
            }
        }

        private void MainWindow_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                // Only the first dropped item is used. A folder goes to _LoadFolder, which picks a
                // database or plain folder helper; anything else is loaded as a file.
                if (files.Length > 0)
                {
                    if (ValriRen.Utilities.Folder.IsFolder(files[0]))
                    {
                        Folder = files[0];
                        _LoadFolder(Folder);
                    }
                    else
                    {
                        Filename = files[0];
                        _LoadFile(Filename);
                    }
                }
            }
        }

        /// <summary>
        /// set window icon and show the search ui to play local file frames
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                // The first manifest resource whose name ends in sg.ico becomes the window icon.
                // With no match, the default icon stays.
                if (name.EndsWith("sg.ico"))
                {
                    Stream iconStream = assembly.GetManifestResourceStream(name);
                    Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconStream);
                    break;
                }
            }
            // The search UI is set up and its events hooked before any load, because loads replace
            // SearchUI.Player and call InitSearch on it.
            _ShowSearch();
            if (string.IsNullOrEmpty(Filename))
            {
                // A file name set by the caller wins; the command line is read only when Filename
                // is still empty.
                string arg_key_file = "file";
                Commandline cmd = new Commandline();
                if (cmd.Arguments.ContainsKey(arg_key_file))
                {
                    Filename = cmd.GetArgument(arg_key_file, string.Empty);
                }
            }
            // A file takes precedence over a folder when both are set.
            if (!string.IsNullOrEmpty(Filename))
            {
                _LoadFile(Filename);
            }
            else if (!string.IsNullOrEmpty(Folder))
            {
                _LoadFolder(Folder);
            }
        }

        /// <summary>
        /// Initializes this UI
        /// </summary>
        private void _ShowSearch()
        {
            // Starts with an empty file helper, so the handlers have a player to cast even before
            // anything is loaded.
            SearchUI.Player = new FilePlayerUIHelper();
            SearchUI.Initialize();

            // the the local search interface and initialize with only the camera for the file and all other data already loaded
            SearchUI.LocalSearchInterface = true;
            SearchUI.Player.CurrentUser = null;
            // Starts the search at the current time until a load supplies a real first day.
            SearchUI.InitSearch(DateTime.Now);

            // set ui to visible
            SearchUI.SetSearchInterfaceVisible = true;
            SearchUI.ShowOpenFileButton = true;
            SearchUI.ShowInfileBookmarksPanel = true;
            SearchUI.ShowSelectCameraButton = false;
            SearchUI.ShowSetupButton = false;
            SearchUI.SliderEnabled = true;
            SearchUI.ShowInfoButton = true;
            SearchUI.ShowCreateClipButton = false;

            // and handle open file click
            SearchUI.OpenFile += new EventHandler<EventArgs>(SearchUI_OpenFile);

            // handle search data player
            SearchUI.BookmarkClicked += new EventHandler<BookmarkEventArgs>(SearchUI_BookmarkClicked);
            // These handlers are attached only here. Later loads only swap the player, so every
            // handler reads SearchUI.Player at the moment its event fires.
            SearchUI.ViewInFileBookmarks += new EventHandler<EventArgs>(SearchUI_ViewInFileBookmarks);
            SearchUI.SecondsSliderValueChanged += new EventHandler<SearchInterface2.SecondsSliderValueChangedEventArgs>(SearchUI_SecondsSliderValueChanged);
            SearchUI.InformationButtonClicked += new EventHandler<SearchInterface2.ImageInformationEventArgs>(SearchUI_InformationButtonClicked);
            SearchUI.CreateClipButtonClicked += new EventHandler<SearchInterface2.ImageInformationEventArgs>(SearchUI_CreateClipButtonClicked);
        }

        private void SearchUI_CreateClipButtonClicked(object sender, SearchInterface2.ImageInformationEventArgs e)
        {
            // Builds a clip request from the selected time and camera. e.Time must have a value
            // here, because Nullable.Value throws when it is empty.
            var bookmark = new VideoBookmark();
            bookmark.StartDate = e.Time.Value;
            bookmark.CameraID = e.CameraID;
            bookmark.Snapshot = e.Snapshot;
            // FilePlayer tells the dialog whether the current player is the single-file helper
            // rather than one of the folder helpers.
            var win = new WindowCreateClip() { Bookmark = bookmark, Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner, FilePlayer = (SearchUI.Player is FilePlayerUIHelper)?true:false };
            var res = win.ShowDialog();
            // Nothing is extracted unless both the clip dialog and the save dialog are confirmed.
            if (res.Value)
            {
                // now get the output file name for the clip
                var save_file_dialog = new Microsoft.Win32.SaveFileDialog();
                // Shares the remembered file folder with the open dialog.
                save_file_dialog.InitialDirectory = string.IsNullOrEmpty(_last_filesfolder) ? ValriRen.NVR.Utilities.General.GetServerMyDocumentsFolder() : _last_filesfolder;
                save_file_dialog.Filter = "MP4 files (*.mp4)|*.mp4";
                save_file_dialog.FileName = bookmark.GetDefaulVideoFileName();
                save_file_dialog.CheckPathExists = true;
                var result = save_file_dialog.ShowDialog();
                if (result.Value)
                {
                    // ExtractClip receives the bookmark with the chosen output path, and this
                    // window as the owner.
                    bookmark.OutputFilename = save_file_dialog.FileName;
                    ((IFileOrFolderPlayerActions)SearchUI.Player).ExtractClip(this, bookmark);
                }
            }
        }

        /// <summary>
        /// called when the information button is clicked - get extended data from database and show it in window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUI_InformationButtonClicked(object sender, SearchInterface2.ImageInformationEventArgs e)
        {
            // The selected time is added only when the player returned some extended data.
            var data = ((IFileOrFolderPlayerActions)SearchUI.Player).GetExtendedData();
            if (e.Time.HasValue && data.Count > 0)
            {
                data["Selected Time"] = e.Time.Value.ToString("yyyy MMM dd, HH:mm:ss.fff");
            }
            // The notespopup key is always written, even when its value is empty, so the details
            // window can show and edit it. _DoNotesPopup reads the same key after each load.
            data["notespopup"] = ((IFileOrFolderPlayerActions)SearchUI.Player).GetExtendedData("notespopup");
            var win = new SystemDetailsView(){Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner};
            win.AddDetails(data);
            win.ShowDialog();
            // Only keys that the details window reports as modified are written back, with one
            // SetExtendedData call per key.
            if (win.ModifiedData.Count > 0)
            {
                foreach (var key in win.ModifiedData.Keys)
                {
                    ((IFileOrFolderPlayerActions)SearchUI.Player).SetExtendedData(key, win.ModifiedData[key]);
                }
            }
        }

        /// <summary>
        /// Fired when the seconds sliders value changes - used to update selected images
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUI_SecondsSliderValueChanged(object sender, SearchInterface2.SecondsSliderValueChangedEventArgs e)
        {
            // A minute image is requested only when the player reports GotLastMinuteImage. The
            // slider's Tag must hold the on-screen camera id as a boxed int for the cast below.
            if (((IFileOrFolderPlayerActions)SearchUI.Player).GotLastMinuteImage())
            {
                int camera_onscreen_id = (int)((System.Windows.Controls.Slider)sender).Tag;
                ((IFileOrFolderPlayerActions)SearchUI.Player).GetMinuteImage(camera_onscreen_id, e.Time, Convert.ToInt32(e.SecondsSliderValue));
            }
        }

        /// <summary>
        /// Creates the list of in file bookmark information and displays
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUI_ViewInFileBookmarks(object sender, EventArgs e)
        {
            // Reuses an already open bookmarks window if one exists, and points its Bookmarks at
            // the shared list again.
            var win = this.IsWindowOpen<WindowViewInFileBookmarks>();
            if (win == null)
            {
                win = new WindowViewInFileBookmarks();
            }
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.Bookmarks = _bookmarks;
            win.Show();

            // Removing the handlers before adding them keeps each one attached exactly once, even
            // when the same window is reused on repeated clicks.
            win.GotoBookmark -= b_GotoBookmark;
            win.BookmarkModified -= b_BookmarkModified;
            win.GotoBookmark += b_GotoBookmark;
            win.BookmarkModified += b_BookmarkModified;
        }

        /// <summary>
        /// Returns the first open application window of type T, optionally also requiring an exact
        /// Name match. It returns null when none matches.
        /// </summary>
        private T IsWindowOpen<T>(string name = null) where T : Window
        {
            var windows = System.Windows.Application.Current.Windows.OfType<T>();
            if (!string.IsNullOrEmpty(name))
            {
                return windows.FirstOrDefault(w => w.Name.Equals(name));
            }

            return windows.FirstOrDefault();
        }
        /// <summary>
        /// Saves the whole shared list through the current player, not only the bookmark that
        /// changed.
        /// </summary>
        private void b_BookmarkModified(object sender, EventArgs e)
        {
            ((IFileOrFolderPlayerActions)SearchUI.Player).SaveBookmarks(_bookmarks.ToList());
        }

        private void b_GotoBookmark(object sender, EventArgs e)
        {
            // The sender must be the bookmarks window, and it must have a selected bookmark. The
            // view then jumps to that bookmark's camera and frame time.
            var win = sender as WindowViewInFileBookmarks;
            var Bookmark = win.SelectedBookmark;
            SearchUI.SelectTime(Bookmark.CameraID, Bookmark.FrameInformation.Time);
        }

        /// <summary>
        /// Adds a persistent bookmark at the time of the frame (within a second)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUI_BookmarkClicked(object sender, BookmarkEventArgs e)
        {
            // The player builds the bookmark from its current position. A null result means
            // nothing is added or saved.
            var bookmark = ((IFileOrFolderPlayerActions)SearchUI.Player).GetBookmarkFromCurrentPotition();
            if (bookmark != null)
            {
                _bookmarks.Add(bookmark);
                ((IFileOrFolderPlayerActions)SearchUI.Player).SaveBookmarks(_bookmarks.ToList());
            }
        }

        /// <summary>
        /// Open a file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchUI_OpenFile(object sender, EventArgs e)
        {
                // show a menu of options
                List<SelectionMenu.ConfigurationMenuiItem> items = new List<SelectionMenu.ConfigurationMenuiItem>();
                // The keys file and folder are the values the branches below compare Selection
                // against.
                items.Add(new SelectionMenu.ConfigurationMenuiItem("file", "Open ValriRen MP4 File"));
                items.Add(new SelectionMenu.ConfigurationMenuiItem("folder", "Open ValriRen Database Backup"));
                SelectionMenu wndw = new SelectionMenu(items, false, "Menu");
                wndw.Owner = this;
                wndw.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                wndw.Height = 300;
                wndw.Width = 400;
                wndw.Title = "ValriRen Player - Open Video";
                var res = wndw.ShowDialog();
                if (res.Value)
                {
                    var selection = (string)wndw.Selection;
                    if (selection == "file")
                    {
                        System.Windows.Forms.OpenFileDialog od = new System.Windows.Forms.OpenFileDialog();
                        od.InitialDirectory = string.IsNullOrEmpty(_last_filesfolder) ? ValriRen.NVR.Utilities.General.GetServerMyDocumentsFolder() : _last_filesfolder;
                        od.Filter = "MP4 files (*.mp4)|*.mp4|Data files (*.data)|*.data";
                        od.FilterIndex = _last_filter;
                        var result = od.ShowDialog();
                        // The folder and the filter index are remembered only after the dialog
                        // returns OK.
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // load the file
                            _last_filesfolder = System.IO.Path.GetDirectoryName(od.FileName);
                            _last_filter = od.FilterIndex;
                            _LoadFile(od.FileName);
                            // Set after _LoadFile, which hides the button, so a file opened from
                            // this menu shows the create-clip button while a dropped or
                            // command-line file does not.
                            SearchUI.ShowCreateClipButton = true;
                        }
                    }
                    else if (selection == "folder")
                    {
                        var fd = new System.Windows.Forms.FolderBrowserDialog();
                        fd.SelectedPath = string.IsNullOrEmpty(_last_folderfolder) ? ValriRen.NVR.Utilities.General.GetServerMyDocumentsFolder() : _last_folderfolder;
                        var result = fd.ShowDialog();
                        // Any result other than Cancel loads the selected path.
                        if (result != System.Windows.Forms.DialogResult.Cancel)
                        {
                            // load the folder
                            SearchUI.ShowCreateClipButton = true;
                            _last_folderfolder = fd.SelectedPath;
                            _LoadFolder(fd.SelectedPath);
                        }
                    }
                }
        }

        /// <summary>
        /// Loads a file and refreshes the screen. If no file is loaded, method returns.
        /// </summary>
        /// <param name="filename"></param>
        private void _LoadFile(string filename)
        {
            // A new file helper replaces the player on every call, before loading is tried, so a
            // failed load still leaves this new helper assigned.
            SearchUI.Player = new FilePlayerUIHelper();
            SearchUI.ShowOpenFileButton = true;
            SearchUI.ShowInfileBookmarksPanel = true;
            SearchUI.ShowSelectCameraButton = false;
            SearchUI.ShowSetupButton = false;
            SearchUI.SliderEnabled = true;
            SearchUI.ShowInfoButton = true;
            SearchUI.ShowCreateClipButton = false;

            // try to load the file
            if (((FilePlayerUIHelper)SearchUI.Player).LoadFile(this,filename))
            {
                // get the bookmarks
                _bookmarks.Clear();
                // The bookmarks are copied into the existing collection, so an open bookmarks
                // window keeps seeing the same list.
                List<InFileBookmark> file_bookmarks = ((FilePlayerUIHelper)SearchUI.Player).GetBookmarks();
                foreach (InFileBookmark bookmark in file_bookmarks)
                {
                    _bookmarks.Add(bookmark);
                }

                // The file helper's own GetFirstDay returns only a date, and the search starts
                // there on camera 0.
                DateTime date = ((FilePlayerUIHelper)SearchUI.Player).GetFirstDay();

                SearchUI.InitSearch(date, 0);

                // Runs after InitSearch, so the notes appear over an interface that is already
                // showing the loaded data.
                _DoNotesPopup();
            }
            else
            {
                // otherwise clear the ui
                _ClearInterface();
            }
        }

        /// <summary>
        /// if the file contains an extended header, read it and pop up a window
        /// </summary>
        private void _DoNotesPopup()
        {
            // The popup appears only when notespopup is exactly "true". It then shows the first
            // non-blank value of notes or Notes, with the lowercase key checked first.
            string popup = ((IFileOrFolderPlayerActions)SearchUI.Player).GetExtendedData("notespopup");
            if (!string.IsNullOrEmpty(popup) && popup == "true")
            {
                var info = ((IFileOrFolderPlayerActions)SearchUI.Player).GetExtendedData();
                var keys = new List<string> { "notes", "Notes" };
                foreach (var key in keys)
                {
                    if (info.ContainsKey(key) && !string.IsNullOrWhiteSpace(info[key]))
                    {
                        var win = new WindowAlert() { Notes = info[key], Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        win.ShowDialog();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads a PC backup folder
        /// 
        /// found a solution to folder logic...made a new interface and have 2 different objects.. maybe not ideal but controller code doesn't need a folder or a db, just an interface to use.
        /// </summary>
        /// <param name="folder"></param>
        private void _LoadFolder(string folder)
        {
            // A DAYTABLES subfolder marks a database backup; any other folder goes to the plain
            // folder helper.
            if (Directory.Exists(System.IO.Path.Combine(folder, "DAYTABLES")))
            {
                _LoadFolder(folder, new DatabaseFolderPlayerUIHelper());       
            }
            else
            {
                _LoadFolder(folder, new FolderPlayerUIHelper());
            }
        }
        private void _LoadFolder(string folder, IPlayerUIHelper player_uihelper)
        {
            // Unlike _LoadFile, this replaces SearchUI.Player only after LoadFolder succeeds. On
            // failure the interface is cleared, but the previous player stays assigned.
            if (((IFolderPlayerUIHelperActions)player_uihelper).LoadFolder(this,folder))
            {
                SearchUI.Player = player_uihelper;
                // set ui to visible
                SearchUI.SetSearchInterfaceVisible = true;
                SearchUI.ShowOpenFileButton = true;
                SearchUI.ShowInfileBookmarksPanel = true;
                SearchUI.ShowSelectCameraButton = false;
                SearchUI.ShowSetupButton = false;
                // Folders differ from files here: the seconds slider is disabled and the
                // create-clip button is shown.
                SearchUI.SliderEnabled = false;
                SearchUI.ShowInfoButton = true;
                SearchUI.ShowCreateClipButton = true;
                
                // get the bookmarks
                _bookmarks.Clear();
                List<InFileBookmark> file_bookmarks = ((IFolderPlayerUIHelperActions)player_uihelper).GetBookmarks();
                foreach (InFileBookmark bookmark in file_bookmarks)
                {
                    _bookmarks.Add(bookmark);
                }

                // initialize the interface with the data from the player
                KeyValuePair<DateTime, List<int>> first_day = (player_uihelper as IFolderPlayerUIHelperActions).GetFirstDay();
                
                {
                    // Starts on the first camera listed for the first day, or on camera 0 when the
                    // list is empty. For example, cameras [3, 5] start the search on camera 3.
                    var pt = first_day.Value.Count > 0 ? first_day.Value[0] : 0;

                    SearchUI.InitSearch(first_day.Key, pt);
                }
                _DoNotesPopup();
            }
            else
            {
                // otherwise clear the ui
                _ClearInterface();
            }
        }

        /// <summary>
        /// Clears the interface (this is done when opening a file fails
        /// </summary>
        private void _ClearInterface()
        {
            // Called whenever a file or folder fails to load.
            SearchUI.ClearInterface();
        }
    }
}
