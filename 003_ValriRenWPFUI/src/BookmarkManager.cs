/*
 * Keeps an in-memory list of bookmarks bound to a WPF ListBox and acts on the buttons inside each
 * list item: delete, get clip or still image, goto and download. Adding a bookmark is moved onto
 * the list box's dispatcher thread. A remembered last-added id lets the next bookmark close the
 * earlier one by setting its end time, instead of being added as a new entry. Clip requests go to
 * a WCF service named "WPFCLIENT"; if that fails, an external downloader process is started and
 * the send is retried once. AttachToListBox must run before adding, refreshing or handling
 * buttons, because those steps use the attached list box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows;
using VideoClipBuilder.Common;
using ValriRen.WPF.Utilities;

using System.ServiceModel;
using ValriRen.WCF.Utilities;
using ValriRen.WPFClient;
using System.Diagnostics;
using Microsoft.Win32;

namespace ValriRen.WPF.UI
{
	public class BookmarkManager
	{
		public Window Parent { get; set; }
		public Label BookmarkCountLabel { get; set; }
		/// <summary>
		/// Starts the downloader through the shell and returns what Process.Start reported. Any
		/// exception is shown with the executable path and gives false.
		/// </summary>
		private bool StartDownloader(Window parent)
		{
			bool ret_value=false;
			// Prepare the process to run
			string filename=@"C:\Users\devuser\Documents\Visual Studio 2008\Projects\ValriRen.Applications\wpfClientDownloader\wpfClientDownloader\bin\Debug\wpfClientDownloader.exe";

			try
			{
				// Start the process and give it a moment to come up.
				Process exe = new Process();
				exe.StartInfo.FileName= filename;
				exe.StartInfo.UseShellExecute = true;

				ret_value= exe.Start();
				if(ret_value)
				{
					// WaitForExit(3000) returns when the process exits or after 3000 ms, whichever
					// comes first, which gives the started downloader time to come up.
					exe.WaitForExit(3000);
				}
			}
			catch(Exception ex)
			{
				MessageBoxValriren.Show(parent, ex.Message+Environment.NewLine+filename,"Downloader",MessageBoxButton.OK,MessageBoxImage.Hand);
			}
			return ret_value;
		}

		/// <summary>
		/// Tries the service first and starts the downloader only when that send fails; the single
		/// retry's result is not checked.
		/// </summary>
		public void DownloadBookMark(Window parent, BookmarkDetails b)
		{	
			if(!SendBookmarkToDownloader(parent,b))
			{
				if(StartDownloader(parent))
				{
					SendBookmarkToDownloader(parent, b);
				}
				else
				{
					MessageBoxValriren.Show(Parent,"Failed to start Download Manager");
				}
			}
		}
	
		/// <summary>
		/// Returns false without a message when Connect fails. When StartProcessing throws or
		/// returns false, it shows the helper's ErrorMessage. The client is closed in every case
		/// after a successful connect.
		/// </summary>
		private bool SendBookmarkToDownloader(Window parent, BookmarkDetails b)
		{	

			WCFClientHelper<IBookmarkTransfer> wch=new WCFClientHelper<IBookmarkTransfer>();
			wch.ServiceName="WPFCLIENT";
			bool result=wch.Connect();
			if(result)
			{
				try
				{
					try
					{
						result=wch.TheService.StartProcessing(b);
					}
					catch(Exception ex)
					{
						// The exception is turned into a false result, and its text is stored so
						// the one message box below reports it.
						result=false;
						wch.ErrorMessage=ex.Message;
					}
				}
				finally
				{
					wch.Close();
				}
				if(!result)MessageBoxValriren.Show(parent,wch.ErrorMessage);
			}
			return result;				
		}

		/// <summary>
		/// The dialog starts from the current output filename or the bookmark's default name, and
		/// the filter is chosen by extension. For example, "clip.MP4" gives ".mp4", selecting
		/// filter 1, while "clip" has no extension, becomes ".*" and selects filter 2.
		/// OutputFilename changes only when the user confirms.
		/// </summary>
		public bool GetSaveAsFilename(BookmarkDetails bookmark)
		{
			bool result=false;
			SaveFileDialog dlg=new SaveFileDialog();
			dlg.CheckFileExists=false;
			dlg.CheckPathExists=false;
			dlg.FileName = string.IsNullOrEmpty(bookmark.BuildParameters.OutputFilename)?bookmark.GetDefaulVideoFileName():bookmark.BuildParameters.OutputFilename;

			string ext=System.IO.Path.GetExtension(dlg.FileName);
			if(string.IsNullOrEmpty(ext))ext=".*";
			ext=ext.ToLower();
			if(ext.Contains("mp4"))
			{
				dlg.DefaultExt = "*.mp4";
				dlg.FilterIndex=1;
			}
			else
			{
				dlg.DefaultExt = "*.*";
				dlg.FilterIndex=2;
			}

			dlg.Filter = "MPEG4 Video Files (.mp4)|*.mp4|All Files (.*)|*.*";

			dlg.OverwritePrompt =true;

			if(dlg.ShowDialog()==true)
			{
				bookmark.BuildParameters.OutputFilename = dlg.FileName;
				result=true;
			}
			return result;
		}

		#region Show Image
		/// <summary>
		/// Shows the snapshot in a modal window centred on Parent; when there is no snapshot, a
		/// message is shown instead.
		/// </summary>
		private void GetStillImage(BookmarkDetails bookmark)
		{
			
			if(bookmark.Snapshot!=null)
			{
				WindowStillImage dlg=new WindowStillImage();
				dlg.Owner=Parent;
				dlg.WindowStartupLocation=WindowStartupLocation.CenterOwner;
				dlg.Bookmark=bookmark;
				dlg.ShowDialog();

			}
			else MessageBoxValriren.Show(Parent,"No Image Selected.");
		}
		#endregion


		public int MaximumClipHours { get; set; }
		public bool AllowOverwrite { get; set; }
		/// <summary>
		/// This list instance is the list box's DataContext. A List raises no change notifications,
		/// so every change must be followed by Refresh.
		/// </summary>
		private List<BookmarkDetails> _data = new List<BookmarkDetails>();
		/// <summary>
		/// Id of the bookmark that the next added bookmark may close by supplying its end time;
		/// empty means there is none.
		/// </summary>
		private string _last_bookmark_id=string.Empty;


		#region Contruction
		private ListBox _listbox = null;
		public BookmarkManager()
		{

			MaximumClipHours = 24;
			AllowOverwrite = false;
			ServerPresent = false;
		}
		#endregion

		#region Public Methods

		public bool Exists(string bookmark_id)
		{
			return GetBookmark(bookmark_id)!=null;
		}

		public void Clear()
		{
			_data.Clear();
			Refresh();
		}


		/// <summary>
		/// Returns a new list holding the same item references, so editing the list leaves _data
		/// untouched, while editing an item does not.
		/// </summary>
		public List<BookmarkDetails> GetBookmarks()
		{
			List<BookmarkDetails> bmds = new List<BookmarkDetails>();
			foreach(BookmarkDetails bmd in _data)bmds.Add(bmd);
			return bmds;
		}

		private delegate void _AddBookmarkDelegate(BookmarkDetails bookmark, bool prompt_on_add);

		/// <summary>
		/// When called from another thread, it queues itself on the list box's dispatcher with
		/// BeginInvoke and returns at once, so the add happens later on the UI thread.
		/// </summary>
		public void AddBookmark(BookmarkDetails bookmark, bool prompt_on_add)
		{
			if(!_listbox.Dispatcher.CheckAccess())
			{
				_listbox.Dispatcher.BeginInvoke(new _AddBookmarkDelegate(AddBookmark),new object[]{bookmark,prompt_on_add});
				return;
			}
			_AddBookmark(bookmark,prompt_on_add);
		}

		private void _AddBookmark(BookmarkDetails bookmark, bool prompt_on_add)
		{
			// A missing snapshot is replaced by a 177x100 black image.
			if(bookmark.Snapshot==null)// Shouldn't happen
			{
				GraphicsHelper gh=new GraphicsHelper();
				bookmark.Snapshot=(ImageSource)gh.CreateImageSource(new Size(177,100), Brushes.Black);
			}

			// serveral checks

			BookmarkDetails bmd_exit=null;
			bmd_exit=GetBookmark(bookmark.ID);

			// With a duplicate id, AllowOverwrite replaces the old entry, which moves it to the
			// end of the list; otherwise the new one is dropped. Neither case prompts or touches
			// the marker.
			if(bmd_exit!=null && AllowOverwrite)
			{
				_data.Remove(bmd_exit);
				_data.Add(bookmark);
				this.Refresh();
				return;
			}
			else if(bmd_exit!=null && !AllowOverwrite)
			{
				return;
			}

			bmd_exit = null;
			// The marked bookmark becomes the candidate to close only if it still exists and
			// starts strictly earlier than the new one.
			if(!string.IsNullOrEmpty(_last_bookmark_id))
			{
				bmd_exit=GetBookmark(_last_bookmark_id);
				if(bmd_exit!=null)
				{
					if(bmd_exit.StartDate>=bookmark.StartDate) bmd_exit=null;// same time as last one
				}
			}

			WBookmarkConfirm dlg=new WBookmarkConfirm();
			dlg.Owner = Parent;
			dlg.Bookmark=bookmark;
			dlg.WindowStartupLocation=WindowStartupLocation.CenterOwner;
			bool? result=true;

			if(bmd_exit!=null)
			{
				dlg.EnableEndTimeButton=IsWithinValidRange(bmd_exit,bookmark);
				// Without a prompt, result stays true, and the dialog's CreateNewBookmark value as
				// constructed decides the branch.
				if(prompt_on_add) result= dlg.ShowDialog();

				if(result == true)
				{
					if(!dlg.CreateNewBookmark)
					{
						// The earlier bookmark ends where the new one starts and gains its notes;
						// the new one is not stored. The marker is cleared so a third bookmark
						// cannot close the same entry again.
						bmd_exit.EndDate = bookmark.StartDate;
						if(!string.IsNullOrEmpty(bookmark.Notes))
						{
							bmd_exit.Notes+=" "+bookmark.Notes;
						}
						_last_bookmark_id=string.Empty;
					}
					else
					{
						_data.Add(bookmark);
						_last_bookmark_id=bookmark.ID;
					}
				}
			}
			else
			{
				// With no candidate, closing is impossible, so the bookmark is added unless the
				// user cancels, and it becomes the new marker.
				dlg.EnableEndTimeButton=false;
				if(prompt_on_add) result= dlg.ShowDialog();

				if(result==true)
				{
					_data.Add(bookmark);
					_last_bookmark_id=bookmark.ID;
				}
			}
			
			this.Refresh();
		}

		public void ClearAddEndTimeIndicator()
		{
			_last_bookmark_id=string.Empty;
		}

		/// <summary>
		/// The cameras must match and the start gap must be at most MaximumClipHours. For example,
		/// with the limit at 24, starts at 10:00 and 09:00 the next day are 23 hours apart, which
		/// passes.
		/// </summary>
		private bool IsWithinValidRange(BookmarkDetails bmd_existing, BookmarkDetails bmd_new)
		{
			bool valid_to_add=false;

			if(bmd_existing.CameraNumber==bmd_new.CameraNumber)// same camera
			{
				if(bmd_new.StartDate.Subtract(bmd_existing.StartDate).TotalHours <=MaximumClipHours)
					valid_to_add=true;
			}
			return valid_to_add;
		}

		#region from server
		/// <summary>
		/// Returns false when ServerInfo is unset or Reload fails. Progress events are relayed only
		/// while Reload runs, and unsubscribing with a new delegate works because delegates compare
		/// by target and method.
		/// </summary>
		public bool GetExistingServerBookmarks()
		{
			bool result=false;
			if(ServerInfo!=null)
			{
				ExistingServerBookmarks bookmarks_exist=new ExistingServerBookmarks();

				bookmarks_exist.BookmarkRetreivedFromSever+=new ExistingServerBookmarks.BookmarkRetreivedFromSeverDelegate(bookmarks_exist_BookmarkRetreivedFromSever);

				result=bookmarks_exist.Reload(ServerInfo);
				if(result)
				{
					result=true;
					Dictionary<string, BookmarkDetails> bmds=bookmarks_exist.GetBookmarks();
					foreach (BookmarkDetails bmd in bmds.Values)
					{
						// Adding without a prompt and then clearing the open marker after each
						// item keeps server bookmarks from closing one another. Off the UI thread,
						// each add and its marker clear are queued together to the UI thread.
						if(_listbox.Dispatcher.CheckAccess())
							AddServerBookmark(bmd);
						else
							_listbox.Dispatcher.BeginInvoke(new Action<BookmarkDetails>(AddServerBookmark),new object[]{bmd});
					}
				}
				bookmarks_exist.BookmarkRetreivedFromSever-=new ExistingServerBookmarks.BookmarkRetreivedFromSeverDelegate(bookmarks_exist_BookmarkRetreivedFromSever);
			}
			return result;
		}

		/// <summary>
		/// Adds without a prompt, then clears the marker.
		/// </summary>
		private void AddServerBookmark(BookmarkDetails bookmark)
		{
			AddBookmark(bookmark,false);
			ClearAddEndTimeIndicator();
		}

		public event ExistingServerBookmarks.BookmarkRetreivedFromSeverDelegate BookmarkRetreivedFromSever;



		/// <summary>
		/// Re-raises the progress with this manager as the sender.
		/// </summary>
		void bookmarks_exist_BookmarkRetreivedFromSever(object sender, ExistingServerBookmarks.BookmarkRetreivedFromServerEventArgs e)
		{
			if(this.BookmarkRetreivedFromSever!=null)
			{
				this.BookmarkRetreivedFromSever(this,new ExistingServerBookmarks.BookmarkRetreivedFromServerEventArgs(e.Count,e.Total,e.Message));
			}
		}


		#endregion

		/// <summary>
		/// Linear search that returns the first entry with an equal ID, or null.
		/// </summary>
		public BookmarkDetails GetBookmark(string id)
		{
			BookmarkDetails result = null;
			foreach (BookmarkDetails bmd in _data)
			{
				if (bmd.ID == id)
				{
					result=bmd;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Sets the end time of the first matching entry and refreshes; an unknown id does nothing.
		/// </summary>
		public void AddBookmarkEndtime(string id, DateTime end_time)
		{
			foreach (BookmarkDetails bmd in _data)
			{
				if (bmd.ID == id)
				{
					bmd.EndDate = end_time;
					this.Refresh();
					break;
				}
			}
		}

		#region Private Methods
		public void AttachToListBox(ListBox listbox)
		{
			_listbox=listbox;
			_listbox.DataContext=_data;
			this.Refresh();
		}

		/// <summary>
		/// Selects the item whose template element was pressed.
		/// </summary>
		public void DoElementMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			BookmarkDetails bd= (sender as FrameworkElement).DataContext as BookmarkDetails;

			if(bd!=null)_listbox.SelectedItem=bd;
		}

		/// <summary>
		/// Writes progress and mode only when they differ; an unknown id is ignored, and no Refresh
		/// follows.
		/// </summary>
		public void UpdateProgress(string id, string message, int percentage_done)
		{
			BookmarkDetails bmd=GetBookmark(id);
			if(bmd!=null)
			{
				if(bmd.RequestProgress!=percentage_done)
				{
					bmd.RequestProgress = percentage_done;
				}

				if(bmd.RequestMode!=message)
				{
					bmd.RequestMode = message;
				}

			}
		}

		/// <summary>
		/// Chooses the action by the clicked button's Name; buttons whose DataContext is not a
		/// bookmark are ignored.
		/// </summary>
		public void DoButtonClicked(object sender, RoutedEventArgs e)
		{
			BookmarkDetails bd= (sender as Button).DataContext as BookmarkDetails;
			if(bd!=null)
			{
				if((sender as Button).Name=="Delete")
				{
					if(MessageBoxValriren.Show(Parent,"Delete Bookmark ? "+Environment.NewLine+bd.DisplayCameraname+Environment.NewLine+bd.DisplayStartDate,"Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question)==MessageBoxResult.Yes)
					{	
						// The server delete is issued only when a server is present and known, but
						// the local entry is removed in either case.
						if(this.ServerInfo!=null && ServerPresent)
						{
							AsynchronousDeleteServerBookmarks ab=new AsynchronousDeleteServerBookmarks();
							ab.DeleteBookmarks(Parent,this.ServerInfo,bd);
						}
						
						_data.Remove(bd);
						Refresh();
					}
				}
				else if((sender as Button).Name == "GetClip")
				{
					// Equal start and end times mark a single still image rather than a clip.
					if(bd.StartDate==bd.EndDate)
					{
						GetStillImage(bd);
					}
					else
					{
						if(ServerPresent)
						{
							if(GetSaveAsFilename(bd))
							{
								// During the send, the connection IP is blanked and carried as the
								// overlay address. Afterwards the IP is restored, the overlay is
								// cleared, and logging and interface display are turned off.
								string ip_tmp=bd.ConnectionInformation.IPAddress;
								
								bd.ConnectionInformation.IPAddress=string.Empty;
								bd.SetOverlayIPAddress(ip_tmp);
								
								DownloadBookMark(Parent, bd);
								
								bd.ConnectionInformation.IPAddress=ip_tmp;
								bd.SetOverlayIPAddress(string.Empty);
								bd.BuildParameters.EnableLogging = false;
								bd.BuildParameters.ShowInterface = false;
							}
						}
						else
							MessageBoxValriren.Show(Parent,"The dvr does not support this function.","Not Supported",MessageBoxButton.OK,MessageBoxImage.Hand);
					}
				}
				else if((sender as Button).Name == "Goto")
				{
					// Raised only with subscribers, carrying the bookmark's camera and start time.
					if(this.GotoImage!=null)
					{
						GotoImageEventArgs args=new GotoImageEventArgs();
						args.Camera = bd.CameraNumber;
						args.Date = bd.StartDate;
						GotoImage(this,args);
					}
				}
				else if((sender as Button).Name == "Download")
				{
					if(this.DownloadRequested!=null)
					{
						DownloadRequested(this,new DownloadRequestedEventArgs(bd));
					}
				}
			}
		}



		public bool ServerPresent { get; set; }
		public ValriRen.Server.Divis.DivisHighLevelAPI.ConnectionParameters.VideoClipServerInfo ServerInfo { get; set; }

		/// <summary>
		/// Re-reads the items and shows their count in the label when one is set.
		/// </summary>
		public void Refresh()
		{			
			_listbox.Items.Refresh();
			if(this.BookmarkCountLabel!=null)this.BookmarkCountLabel.Content = _listbox.Items.Count;
		}		
		#endregion

		public class GotoImageEventArgs:EventArgs
		{
			
			public DateTime Date {get;set;}
			public int Camera {get;set;}
		}
		public delegate void GotoImageDelegate(object sender, GotoImageEventArgs e);
		public event GotoImageDelegate GotoImage;

		public class DownloadRequestedEventArgs : EventArgs
		{
			public BookmarkDetails Bookmark { get; set; }
			public DownloadRequestedEventArgs()
			{ }
			public DownloadRequestedEventArgs(BookmarkDetails bookmark)
			{
				this.Bookmark = bookmark;
			}
		}
		public delegate void DownloadRequestedDelegate(object sender, DownloadRequestedEventArgs e);
		public event DownloadRequestedDelegate DownloadRequested;
		#endregion
	}
}
