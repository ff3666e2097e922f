/*
 * This user control lists the signed-in user's video bookmarks and lets the user add them, create
 * or cancel video clips, delete them, jump to their time, edit their image layout and mark them
 * private. Loading starts on a pool thread when the control is loaded, but only if CurrentUser is
 * set by then. A timer polls clip progress through RPC every three seconds and writes it into the
 * displayed items. The bookmark collection is shared by the timer thread and the UI handlers and
 * is guarded by _sync_bookmarks. AddBookmark pairs consecutive calls, so a later bookmark on the
 * same camera can close the remembered one's time span.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static ValriRen.NVR.LoggingBase;
using ValriRen.NVR.Networking;
using ValriRen.WPF.Utilities;
using ValriRen.WCF.Utilities;
using ValriRen.RemoteAccess;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.LogReader;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;
using ValriRen.NVR;
using ValriRen.NVR.Utilities.UI;
using System.Diagnostics;
using AlraNia;


namespace CysaDex
{
	/// <summary>
	/// Interaction logic for BookmarkInterface.xaml
	/// </summary>
	public partial class BookmarkInterface : UserControl
	{		
		
		/// <summary>
		/// Bound to the list box. Each add, remove and loop over it happens inside a lock on
		/// _sync_bookmarks, because the timer callback reads it from a pool thread.
		/// </summary>
		private ObservableCollection<BookmarkDisplay> _bookmarks = new ObservableCollection<BookmarkDisplay>();
        private object _sync_bookmarks = new object();
        
		/// <summary>
		/// The bookmark most recently saved as a start by AddBookmark. It stays pending while
		/// _cancheck_last_added_bookmark is true, so a later call can set its EndDate.
		/// </summary>
		private VideoBookmark _last_added_bookmark;
		private bool _cancheck_last_added_bookmark;
        /// <summary>
        /// The first tick comes 5000 ms after construction and later ticks every 3000 ms. The timer
        /// is never stopped in this class.
        /// </summary>
        private System.Threading.Timer _t_progress_check;
        /// <summary>
        /// Holds 0 or 1 and is switched with Interlocked, so only one progress check runs at a
        /// time.
        /// </summary>
        private int _is_busy;
        private string _ffmpeg_exe = string.Empty;

        /// <summary>
        /// IDs of bookmarks whose transfer was started since the last full load. For these, the
        /// local Properties may not yet know about the output file, so the server is asked again.
        /// </summary>
        List<string> _extractions_since_last_load = new List<string>();

		public IORequestGroup DatabaseIORequestGroup { get; set; }
		public ValriRen.NVR.UserAccess.UserInformation CurrentUser { get; set; }
		public ValriRen.RemoteAccess.RemoteProcedureCalls RPC { get; set; }

		/// <summary>
		/// Raised only by the BtnGoTo button, with the selected bookmark's camera ID and start
		/// time.
		/// </summary>
		public event EventHandler<GoToDateTimeEventArgs> GoToDateTimeEvent;

		public class GoToDateTimeEventArgs : EventArgs
		{
			public Int32 CameraID { get; set; }
			public DateTime GotoDateTime { get; set; }
		}

		public BookmarkInterface()
		{
			InitializeComponent();
			
			listBoxBookmarks.DataContext = this._bookmarks;
            // The timer starts here, before CurrentUser and RPC are assigned. Until CurrentUser is
            // set, the callback does nothing.
            _t_progress_check = new Timer(_t_progress_check_cb, null, 5000, 3000);

			this.Loaded += BookmarkInterface_Loaded;			
		}

        private void _t_progress_check_cb(object state)
        {
            // Sets the flag to 1 only if it was 0. If a slow earlier tick is still inside its RPC
            // calls, this tick returns at once instead of stacking up.
            if (Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
            {
              try
              {
                if (this.CurrentUser != null)
                {
                    // The lock is held for the whole loop, including one RPC round trip per
                    // bookmark. UI handlers that add or remove items wait until polling ends.
                    lock (this._sync_bookmarks)
                    {
                        foreach (var b in this._bookmarks)
                        {
                            var bp = RPC.GetBookmarkProgress(b.ID);
                                
                            // Only a reply with a non-blank ID updates the item. A null or empty
                            // reply leaves the last shown status, progress and schedule flag as
                            // they were.
                            if ((bp != null) && (!string.IsNullOrWhiteSpace(bp.ID)))
                            {
                                b.CreateStatus   = bp.StatusMessage;
                                b.CreateProgress = bp.Progress;
                                b.IsScheduled    = bp.IsScheduled;
                            }
                        }
                    }
                }

              }
              catch (Exception)
              {
              }
              finally
              {
                // Cleared in finally, so an exception (swallowed above) can't leave the flag stuck
                // at 1 and stop all later polling.
                this._is_busy = 0;
              }
            }
        }

		/// <summary>
		/// Returns true only when a start bookmark is pending, the new one is on the same camera,
		/// and it starts strictly after the pending EndDate. Example: pending on camera 3 ending
		/// 10:00:00, new on camera 3 starting 10:05:00 gives true. A new start of exactly 10:00:00
		/// gives false.
		/// </summary>
		public bool CanUseAsEndTimeBookmark(VideoBookmark bookmark)
		{
			Boolean canEnd = false;
			if( _cancheck_last_added_bookmark )
			{
				if( bookmark.CameraID == _last_added_bookmark.CameraID  &&
					bookmark.StartDate > _last_added_bookmark.EndDate)
				{
					canEnd = true;
				}
			}
			return canEnd;
		}

		/// <summary>
		/// With use_as_endtime and a valid pair, the pending bookmark's EndDate is moved to the new
		/// StartDate and the pending bookmark is saved. The new bookmark itself is not saved. The
		/// flag is cleared, so a third call can't extend the span again. In every other case the
		/// new bookmark gets the global layout, becomes the pending one and is saved.
		/// </summary>
		public void AddBookmark(VideoBookmark bookmark, Boolean use_as_endtime)
		{
			if (use_as_endtime &&
				CanUseAsEndTimeBookmark(bookmark))
			{
				_last_added_bookmark.EndDate = bookmark.StartDate;
				_cancheck_last_added_bookmark = false;
				_SaveBookmark(_last_added_bookmark);
			}
			else
			{
				// Reads the global layout from local configuration. A fresh ImageLayoutParameters
				// is the fallback when none is stored.
				ApplicationConfigurationStorage<ConfigurationSections> storage = new ApplicationConfigurationStorage<ConfigurationSections>();
				
				ImageLayoutParameters defaultLayoutParameters = storage.Get<ImageLayoutParameters>(
						ConfigurationSections.BookmarkInterface_GlobalImageLayoutParameters,
						new ImageLayoutParameters());
				bookmark.SetImageLayoutParameters(defaultLayoutParameters);

				_last_added_bookmark = bookmark;
				_cancheck_last_added_bookmark = true;
				_SaveBookmark(bookmark);
			}
		}

		private void _SaveBookmark(VideoBookmark bookmark)
		{
			RPC.SaveBookmark(bookmark);
		}

		/// <summary>
		/// Runs on a pool thread, but the whole body is marshalled to the UI thread. So the
		/// GetBookmarks RPC call blocks the UI while it runs. The list is cleared before the call,
		/// then rebuilt from the server's data.
		/// </summary>
		private void _LoadBookmarks(object state)
		{
			this.Dispatcher.Invoke((Action)(() =>
			{
                lock (this._sync_bookmarks)
                {
                    this._bookmarks.Clear();
                }

				
				List<VideoBookmark> bookmarks = RPC.GetBookmarks(CurrentUser.Username);
				
				lock (this._sync_bookmarks)
				{
					foreach (VideoBookmark b in bookmarks)
					{
						this._bookmarks.Add(new BookmarkDisplay(b));
					}
				}

				_UpdateCountLabel();
				// Freshly loaded bookmarks carry the server's current properties, so the list of
				// extractions made in this session starts over.
				_extractions_since_last_load.Clear();
			}));
		}

		/// <summary>
		/// Wraps the update in Dispatcher.Invoke, so the count label can be refreshed from any
		/// thread.
		/// </summary>
		private void _UpdateCountLabel()
		{
			this.Dispatcher.Invoke((Action)(() =>
			{
				labelBookmarkCount.Content = _bookmarks.Count.ToString();
			}));
		}

		private void BookmarkInterface_Loaded(object sender, RoutedEventArgs e)
		{
			if (CurrentUser != null)
			{
				ThreadPool.QueueUserWorkItem(_LoadBookmarks);
			}
		}


		private void btnItem_MouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			DoElementMouseButtonDown(sender, e);
		}

		/// <summary>
		/// Selects the row whose template element was pressed. The button handlers act on
		/// SelectedItem, so they then target that row.
		/// </summary>
		public void DoElementMouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			BookmarkDisplay display = ((FrameworkElement)sender).DataContext as BookmarkDisplay;
			if (display != null)
			{
				listBoxBookmarks.SelectedItem = display;
			}
		}
		
		/// <summary>
		/// Does nothing when no row is selected. Otherwise the action is chosen by the clicked
		/// button's Name.
		/// </summary>
		private void btnGetClick_Clicked(object sender, RoutedEventArgs e)
		{
			Button btncallback = (Button)sender;
			
			if (listBoxBookmarks.SelectedItem != null)
			{
				BookmarkDisplay display = (BookmarkDisplay)listBoxBookmarks.SelectedItem;

                if (btncallback.Name == "BtnCreateClip")
                {
                    // One button serves both create and cancel. Its current Content text is
                    // compared with the item's two captions to tell which action is meant.
                    if ((string)btncallback.Content == display.ActionButtonTextCreateClip)
                    {
                        bool okToClipVideo = true;

                        // For a clip started in this session, asks the server for the file on
                        // disk, since the local Properties have not heard about it.
                        if (_extractions_since_last_load.Contains(display.ID))
                        {
                            string full_file_name_0 = RPC.GetBookmarkFilenameOnDisk(display.ID);

                            if (!string.IsNullOrWhiteSpace(full_file_name_0))
                            {
                                display.Bookmark.Properties.Set("fileondisk", full_file_name_0);
                            }
                        }

                        // A recorded output file makes the user choose overwrite, create a copy,
                        // download the existing file, or cancel.
                        if (display.Bookmark.Properties.Exists("fileondisk"))
                        {
                            WindowFileExists w = new WindowFileExists();
                            w.Owner = this.GetTopParent();

                            w.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            okToClipVideo = w.ShowDialog().Value;

                            if (okToClipVideo)
                            {
                                var ws = w.SelectedOption;

                                if (ws == WindowFileExists.FileExistsOption.Overwrite)
                                {
                                    // Clearing downloadonly makes the transfer build the clip
                                    // again.
                                    display.Bookmark.Properties.Set("downloadonly", false);
                                    okToClipVideo = true;
                                }
                                else if (ws == WindowFileExists.FileExistsOption.CreateNew)
                                {
                                    // Deep clone through serialization. It takes a fresh ID from a
                                    // new VideoBookmark and a default output file name, and
                                    // removes fileondisk so the copy looks never extracted. The
                                    // copy is only added to the list and saved. No clip starts
                                    // now, because okToClipVideo is set false.
                                    var copy_bm_a = (VideoBookmark)new ValriRen.Utilities.XML.Binary.Serialize().CloneObject(display.Bookmark);
                                    var copy_bm_b = new VideoBookmark();

                                    copy_bm_a.ID             = copy_bm_b.ID;
                                    copy_bm_a.OutputFilename = copy_bm_a.GetDefaulVideoFileName();

                                    copy_bm_a.Properties.Set("outputfilename", copy_bm_a.OutputFilename);
                                    copy_bm_a.Notes = "Copy Of, " + copy_bm_a.Notes;
                                    copy_bm_a.Properties.Remove("fileondisk");
                                    copy_bm_a.SetImageLayoutParameters(display.Bookmark.GetImageLayoutParameters());

                                    var copy_bmd = new BookmarkDisplay(copy_bm_a);

                                    lock (this._sync_bookmarks)
                                    {
                                        this._bookmarks.Add(copy_bmd);
                                    }

                                    System.Windows.Forms.MessageBox.Show("A copy of the bookmark has been added to the list.", "Alert", System.Windows.Forms.MessageBoxButtons.OK);

                                    _SaveBookmark(copy_bm_a);

                                    okToClipVideo = false;
                                }
                                else if (ws == WindowFileExists.FileExistsOption.DownloadExisting)
                                {
                                    // The transfer fetches the existing file instead of creating a
                                    // new clip. The "Starting..." status is not shown for this
                                    // case (see below).
                                    display.Bookmark.Properties.Set("downloadonly", true);
                                    okToClipVideo = true;
                                }
                                else if (ws == WindowFileExists.FileExistsOption.Cancel)
                                {
                                    okToClipVideo = false;
                                }
                                else
                                {
                                    okToClipVideo = false;
                                }
                            }
                        }

                        if (okToClipVideo)
                        {
                            // A bookmark without a custom layout takes the current global layout
                            // at clip time. Changes made with the global appearance dialog
                            // therefore apply to its next clip.
                            if (!display.Bookmark.UseCustomImageLayout)
                            {
                                ApplicationConfigurationStorage<ConfigurationSections> storage = new ApplicationConfigurationStorage<ConfigurationSections>();

                                ImageLayoutParameters defaultLayoutParameters = storage.Get<ImageLayoutParameters>(
                                        ConfigurationSections.BookmarkInterface_GlobalImageLayoutParameters,
                                        new ImageLayoutParameters());
                                display.Bookmark.SetImageLayoutParameters(defaultLayoutParameters);
                            }

                            // Saved before the transfer begins, so the server has the layout and
                            // the downloadonly flag that the transfer will use.
                            _SaveBookmark(display.Bookmark);

                            BookmarkTransferManager btm = new BookmarkTransferManager();

                            // The ID is recorded only when the transfer manager reports that it
                            // started.
                            if (btm.InitiateTransferManager(display.Bookmark, this.GetTopParent(), RPC))
                            {                                
                                _extractions_since_last_load.Add(display.ID);

                                // The status is shown only for real clip creation. The timer later
                                // replaces it with the server's status.
                                if (!display.Bookmark.Properties.Get<bool>("downloadonly", false))
                                {
                                    display.CreateStatus = "Starting...";
                                }
                            }
                        }
                    }
                    else if ((string)btncallback.Content == display.ActionButtonTextCancelCreateClip)
                    {
                        string msg = "Cancel Video Clip In Progress ?";

                        // The confirmation text depends on whether the clip is scheduled or
                        // running.
                        if (display.IsScheduled)
                        {
                            msg = "Cancel Scheduled Video Clip";
                        }

                        if (System.Windows.Forms.MessageBox.Show(msg, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            RPC.CancelClipCreate(display.ID);
                        }
                    }
                }

                if (btncallback.Name == "BtnDelete")
				{
                    var okToDelete = true;

                    // For a clip in progress, a first confirmation must be answered Yes or the
                    // delete is dropped. A second prompt then confirms the delete itself.
                    if (display.InProgress())
                    {
                        string msg = "Cancel Video Clip In Progress ?";

                        if (display.IsScheduled)
                        {
                            msg = "Cancel Scheduled Video Clip";
                        }

                        okToDelete = System.Windows.Forms.MessageBox.Show(msg, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
                    }

                    if (okToDelete)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Delete the selected Bookmark ?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                        {
                            lock (this._sync_bookmarks)
                            {
                                // Removed from the list before the server delete call, under the
                                // shared lock.
                                this._bookmarks.Remove(display);
                            }

                            RPC.DeleteBookmark(display.ID);

                            _UpdateCountLabel();
                        }
                    }
				}

				// Does nothing if no handler is attached. The handler is copied to a local first
				// so the null check and the call see the same delegate.
				if (btncallback.Name == "BtnGoTo")
				{
					var handler = GoToDateTimeEvent;
					if (handler != null)
					{
						GoToDateTimeEventArgs args = new GoToDateTimeEventArgs();

                        args.CameraID     = display.Bookmark.CameraID;
                        args.GotoDateTime = display.Bookmark.StartDate;
						
						handler(this, args);
					}
				}
			}
		}

		/// <summary>
		/// Acts only on bookmarks whose clip is not in progress. The MenuItem's Name picks the
		/// action.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			BookmarkDisplay display = ((MenuItem)sender).DataContext as BookmarkDisplay;
			if (display != null)
			{
				if (!display.InProgress())
				{
					if (((MenuItem)sender).Name == "Player")
                    {
                        if(File.Exists(display.Bookmark.OutputFilename))
                        {
                            _OpenPlayer(display.Bookmark.OutputFilename);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("File Not Found.", "Error", System.Windows.Forms.MessageBoxButtons.OK);
                        }
					}

					if (((MenuItem)sender).Name == "DefaultPlayer")
                    {
                        if (File.Exists(display.Bookmark.OutputFilename))
                        {
                            _OpenAssociatedProgram(display.Bookmark.OutputFilename);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("File Not Found.", "Error", System.Windows.Forms.MessageBoxButtons.OK);
                        }
					}

					// No file check here: the helper falls back to the containing folder when the
					// file is missing.
					if (((MenuItem)sender).Name == "Folder")
					{
						_OpenFolderAndSelectFileIfExists(display.Bookmark.OutputFilename);
					}
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Video Clip Not Completed", "Error", System.Windows.Forms.MessageBoxButtons.OK);
				}
			}
		}

				
		/// <summary>
		/// Edits the global default layout, using a preview bookmark. The setting is written only
		/// when the dialog returns true. Bookmarks with UseCustomImageLayout keep their own layout.
		/// </summary>
		private void buttonChangeClipAppearance_Click(object sender, RoutedEventArgs e)
		{
			// Create the local config file
			ApplicationConfigurationStorage<ConfigurationSections> storage = new ApplicationConfigurationStorage<ConfigurationSections>();
			
			// Get the layout parameters that are loaded from the local settings
			ImageLayoutParameters defaultLayoutParameters = storage.Get<ImageLayoutParameters>(
					ConfigurationSections.BookmarkInterface_GlobalImageLayoutParameters,
					new ImageLayoutParameters());			

			// Get a bookmark to display as a sample when the layout dialog is displayed
			VideoBookmark bookmark = _GetBookmarkToDisplay();			
			bookmark.SetImageLayoutParameters(defaultLayoutParameters);
			
			// Create the layout dialog
			ImageLayoutConfiguration config = new ImageLayoutConfiguration();
			config.ShowSaveAsDialog = false;
			config.ShowSpecialTab = true;	
			config.Bookmark = bookmark;
						
			config.Owner = GetTopParent();
			config.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if (config.ShowDialog().Value)
			{
				storage.Set(
					ConfigurationSections.BookmarkInterface_GlobalImageLayoutParameters,
					config.Bookmark.GetImageLayoutParameters());
			}
		}

		/// <summary>
		/// Returns a preview bookmark that is never added to the list. With an empty list it builds
		/// sample values and a 640x480 light coral snapshot. Otherwise it deep-clones the first
		/// bookmark, so dialog edits don't touch the listed one.
		/// </summary>
		public VideoBookmark _GetBookmarkToDisplay()
		{
			VideoBookmark bookmark = new VideoBookmark();

            Int32 bookmarkCount = 0;
            lock (this._sync_bookmarks)
            {
                bookmarkCount = this._bookmarks.Count;
            }

			if (bookmarkCount == 0)
			{
				bookmark.CameraID = 12345;
				bookmark.CameraName = "Sample Camera";
				bookmark.CameraNumber = 1;
				bookmark.EndDate = DateTime.Now.AddMinutes(1);
				bookmark.ID = "abcdef";
				bookmark.Notes = "This is a sample image.";
				bookmark.SiteName = "ValriRen";
				bookmark.SkippedFrames = 0;
				bookmark.StartDate = DateTime.Now;

				GraphicsHelper graph = new GraphicsHelper();
				var img = graph.CreateImageSource(new System.Windows.Size(640, 480), Brushes.LightCoral);

				bookmark.Snapshot = img;
			}
			else
			{
                lock (this._sync_bookmarks)
                {
                    // The clone is made inside the lock, so the first item can't be removed by
                    // another thread while it is copied.
                    bookmark = (VideoBookmark)new ValriRen.Utilities.XML.Binary.Serialize().CloneObject(this._bookmarks[0].Bookmark);
                    bookmark.SkippedFrames = 0;
                }
			}

			return bookmark;
		}

		/// <summary>
		/// Starts at this control's Parent and climbs logical parents until an element whose direct
		/// base type is Window. So it matches a class derived from Window, not a plain Window.
		/// </summary>
		private Window GetTopParent()
		{
            DependencyObject target = (DependencyObject)this.Parent;

            do
            {
                target = LogicalTreeHelper.GetParent(target);
            }
            while (target.GetType().BaseType != typeof(Window));

            return target as Window;
		}

		/// <summary>
		/// Assumes a row is selected. A bookmark without layout parameters starts from the global
		/// ones. On OK, the edited layout is copied back, marked custom and saved.
		/// </summary>
		private void CustomLayout_Click(object sender, RoutedEventArgs e)
		{
			BookmarkDisplay bookmark = (BookmarkDisplay)listBoxBookmarks.SelectedItem;

			if (bookmark.Bookmark.GetImageLayoutParameters() == null)
			{
				ApplicationConfigurationStorage<ConfigurationSections> storage = new ApplicationConfigurationStorage<ConfigurationSections>();

				ImageLayoutParameters defaultLayoutParameters = storage.Get<ImageLayoutParameters>(
						ConfigurationSections.BookmarkInterface_GlobalImageLayoutParameters,
						new ImageLayoutParameters());
				bookmark.Bookmark.SetImageLayoutParameters(defaultLayoutParameters);
			}

			ImageLayoutConfiguration config = new ImageLayoutConfiguration();
			config.ShowSaveAsDialog = false;
			config.ShowSpecialTab = true;
			config.Bookmark = bookmark.Bookmark;
			config.Owner = GetTopParent();
			config.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if (config.ShowDialog().Value)
			{
				bookmark.Bookmark.SetImageLayoutParameters(config.Bookmark.GetImageLayoutParameters());
				bookmark.Bookmark.UseCustomImageLayout = true;
				_SaveBookmark(bookmark.Bookmark);
			}
		}

		private void _OpenPlayer(String filename)
        {
			Process process = new Process();
			// The player executable is looked for next to the running program's main module.
			process.StartInfo.FileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "GarvoDor.exe");
            if (File.Exists(process.StartInfo.FileName))
			{
				// The path is quoted so that file names with spaces reach the player as one
				// argument.
				process.StartInfo.Arguments = "/file \"" + filename + "\"";
				process.Start();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("ValriRen Player Not Found", "Error", System.Windows.Forms.MessageBoxButtons.OK);
			}
		}

		/// <summary>
		/// If the file exists, explorer.exe is started with /select to show it highlighted.
		/// Otherwise the containing directory path itself is started, with no arguments. Any start
		/// failure is ignored.
		/// </summary>
		private void _OpenFolderAndSelectFileIfExists(String filename)
		{
			try
			{
				string arg = "";
				if (!File.Exists(filename))
				{
					filename  = Path.GetDirectoryName(filename);
                    arg       = "";
				}
				else
				{
					arg = "/select, \"" + filename + "\"";					
                    filename = "explorer.exe";
				}
				Process process = new Process();
				process.StartInfo.FileName = filename;
				process.StartInfo.Arguments = arg;
				process.Start();
			}
			catch (Exception)
			{

			}
		}

        /// <summary>
        /// Starts the file path itself, so the program linked to its type opens it. Any start
        /// failure is ignored.
        /// </summary>
        private void _OpenAssociatedProgram(String filename)
        {
            try
            {                
                Process process = new Process();

                process.StartInfo.FileName = filename;
                process.Start();
            }
            catch (Exception)
            {

            }
        }

		/// <summary>
		/// Assumes a row is selected. Copies the checkbox state into PrivateView and saves right
		/// away.
		/// </summary>
		private void CheckBoxPrivate_Click(object sender, RoutedEventArgs e)
		{
			BookmarkDisplay bookmark = (BookmarkDisplay)listBoxBookmarks.SelectedItem;
			bookmark.Bookmark.PrivateView = ((CheckBox)sender).IsChecked.Value;
			_SaveBookmark(bookmark.Bookmark);
		}

		private void checkBoxCustomLayout_Click(object sender, RoutedEventArgs e)
		{
			// Only unchecking is handled. In this class, UseCustomImageLayout is set to true only
			// when CustomLayout_Click's dialog is accepted.
			if (((CheckBox)sender).IsChecked.Value == false)
			{
				BookmarkDisplay bookmark = (BookmarkDisplay)listBoxBookmarks.SelectedItem;
				bookmark.Bookmark.UseCustomImageLayout = false;
				_SaveBookmark(bookmark.Bookmark);
			}
		}
	}
}
