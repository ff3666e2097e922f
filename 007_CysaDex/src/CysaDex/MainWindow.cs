using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ValriRen;
using ValriRen.NVR;
using ValriRen.NVR.Bookmarks;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.LogReader;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.UI.FileFolderBrowser;
using ValriRen.NVR.UI.ImageSourceSettings;
using ValriRen.NVR.UI.LiveView;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Utilities.UI;
using ValriRen.NVR.VideoDatabase;
using ValriRen.RemoteAccess;
using ValriRen.Utilities;
using ValriRen.Utilities.XML.Binary;
using ValriRen.WCF.Utilities;
using ValriRen.WPF.Utilities;
using AlraNia;
using CysaDex.Audio;
using System.Windows.Controls;
using System.ComponentModel;
using ToolBar = ValriRen.NVR.UI.LiveView.ToolBar;
using SelectionMenu = ValriRen.NVR.UI.SelectionMenu;
using WindowConfirmBookmark = ValriRen.NVR.UI.ClientServerCommon.WindowConfirmBookmark;
using ChannelParams = ValriRen.RemoteAccess.NVRClientMulti.ChannelParams;
using Timer = System.Threading.Timer;

namespace CysaDex
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	[GuidAttribute("424D793F-9510-4A16-9AB5-5259386FBE8E")]
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Modifier state kept by the hook handlers: KeyDown sets these and KeyUp clears them,
		/// because the hook reports each key on its own and combinations such as Alt+Tab can only
		/// be recognised by remembering that the modifier is still held.
		/// </summary>
		bool _altkey_down = false;
		bool _ctrlkey_down = false;

		/// <summary>
		/// Created in MainWindow_Loaded; it is null before then, so any handler that touches the
		/// grid relies on Loaded having run first.
		/// </summary>
		CameraGrid _camera_grid = null;
		ToolBar _toolbar = null;
		/// <summary>
		/// Built once in MainWindow_Loaded and attached to whichever grid container the user
		/// selects, in _camera_grid_ImageSelected; the header text "Live Audio" is also the key
		/// CheckMenuItem uses to set its tick.
		/// </summary>
		ImageContextMenu<ContextMenuEnums> _context_menu = null;
		/// <summary>
		/// Fires once a second on a thread-pool thread to refresh the date/time label;
		/// MainWindow_Closing stops it with Change(-1, -1) before the client is stopped.
		/// </summary>
		Timer _t_clock = null;
		/// <summary>
		/// Holds the most recently opened statistics window from the configuration menu;
		/// _camera_grid_ImageSelected forwards each new selection's content id to it while it is
		/// set.
		/// </summary>
		WindowCameraStatistics _window_camerastats = null;
		PTZController _ptzcontroller = null;
        RemoteBookmarkUIHelper _bookmark_uihelper = null;

        /// <summary>
        /// One audio player for one camera at a time: _DoLiveAudio discards and replaces it when
        /// the selection moves to another device, and ContentHolder_ContextMenuOpening reads it to
        /// decide the tick on "Live Audio".
        /// </summary>
        RemoteWavePlayer _audio_player = null;

		/// <summary>
		/// Both this flag and _hot_keys_enabled come from the general settings via
		/// _ApplyGeneralNonSaveOnExitSettings; until then both are true.
		/// </summary>
		bool _function_keys_enabled = true;
		/// <summary>
		/// Letters and digits typed through the keyboard hook accumulate here until Return sends
		/// the text to _JumpAction or Escape clears it.
		/// </summary>
		string _jumpstring = string.Empty;
		bool _hot_keys_enabled = true;

		/// <summary>
		/// _SwitchToSearchInterface creates the area-search helper only when the server version
		/// reported for the connection is at least this value; otherwise the search UI gets a null
		/// helper.
		/// </summary>
		double MIN_VERSION_FOR_AREASEARCH = 10.17D;

		Constants _constants = new Constants();
		/// <summary>
		/// Owns every server connection, the mapping from grid positions to devices, the display
		/// filter and the live stream; most methods start by asking it for the selected channel.
		/// </summary>
		NVRClientMulti _nvrclient = new NVRClientMulti();

		#region General Interface

		/// <summary>
		/// Handles F4 (find camera), F5 (toolbar), F6 (tabs), F7 (border) and F8 (full screen);
		/// each toggle reads the current state and sets the opposite, so states restored from saved
		/// settings are respected. The checks compare distinct keys, so at most one branch acts per
		/// key press, and nothing happens while function keys are disabled.
		/// </summary>
		private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_function_keys_enabled == false)
			{
				return;
			}

			// Find Camera
			if (e.Key == Key.F4)
			{
				_FindCamera();
			}

			// Toolbar visiblity
			if (e.Key == Key.F5)
			{
				if (_IsWindowToobarVisible())
				{
					_SetWindowToolbarVisibility(false);
				}
				else
				{
					_SetWindowToolbarVisibility(true);
				}
			}

			// Tabs visiblity
			if (e.Key == Key.F6)
			{
				if (_IsWindowsTabsVisible())
				{
					_SetWindowTabsVisibility(false);
				}
				else
				{
					_SetWindowTabsVisibility(true);
				}
			}

			// Border visiblity
			if (e.Key == Key.F7)
			{
				if (_IsWindowBorderVisible())
				{
					_SetWindowBorderVisiblilty(false);
				}
				else
				{
					_SetWindowBorderVisiblilty(true);
				}
			}

			// Full screen
			if (e.Key == Key.F8)
			{
				if (_IsWindowFullScreen())
				{
					_SetWindowFullScreen(false);
				}
				else
				{
					_SetWindowFullScreen(true);
				}
				return;
			}
		}

		/// <summary>
		/// Full screen means both Maximized and borderless; a maximised window that still has a
		/// border counts as not full screen, so F8 on it enters full screen rather than leaving it.
		/// </summary>
		private bool _IsWindowFullScreen()
		{
			return WindowState == System.Windows.WindowState.Maximized && WindowStyle == System.Windows.WindowStyle.None;
		}

		/// <summary>
		/// Entering full screen removes the border and sets Topmost before maximising, so the
		/// window is maximised in its borderless form; leaving it restores Normal state, clears
		/// Topmost and puts back a single border.
		/// </summary>
		private void _SetWindowFullScreen(bool full_screen)
		{
			if (full_screen == false)
			{
				WindowState = System.Windows.WindowState.Normal;
				Topmost = false;
				WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
				return;
			}

			WindowStyle = System.Windows.WindowStyle.None;
			Topmost = true;
			WindowState = System.Windows.WindowState.Maximized;
		}

		/// <summary>
		/// Hides or shows every tab header together with the status bar panel; because the status
		/// panel is set inside the loop, a tab control with no items leaves the status panel as it
		/// was.
		/// </summary>
		private void _SetWindowTabsVisibility(bool visible)
		{
			foreach (TabItem item in MainTabControl.Items)
			{
				if (visible == false)
				{
					item.Visibility = Visibility.Collapsed;
					StackPanelStatus.Visibility = Visibility.Collapsed;
				}
				else
				{
					item.Visibility = Visibility.Visible;
					StackPanelStatus.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Judges tab visibility by the first tab only, matching _SetWindowTabsVisibility which
		/// sets them all alike; with no tabs it reports hidden, so F6 would then try to show them.
		/// </summary>
		private bool _IsWindowsTabsVisible()
		{
			bool visible = false;
			if (MainTabControl.Items.Count > 0)
			{
				visible = ((TabItem)MainTabControl.Items[0]).Visibility == Visibility.Visible;
			}
			return visible;
		}

		/// <summary>
		/// Collapsed rather than Hidden, so the toolbar row gives its space back to the camera
		/// grid.
		/// </summary>
		private void _SetWindowToolbarVisibility(bool visible)
		{
			if (visible == true)
			{
				ToolBarGrid.Visibility = Visibility.Visible;
				return;
			}

			ToolBarGrid.Visibility = Visibility.Collapsed;
		}

		private bool _IsWindowToobarVisible()
		{
			return ToolBarGrid.Visibility == Visibility.Visible;
		}

		/// <summary>
		/// A visible border is the ToolWindow style and a hidden one is None;
		/// _IsWindowBorderVisible tests for ToolWindow exactly, so any other style reads as no
		/// border.
		/// </summary>
		private void _SetWindowBorderVisiblilty(bool visible)
		{
			if (visible == true)
			{
				WindowStyle = System.Windows.WindowStyle.ToolWindow;
				return;
			}
			WindowStyle = System.Windows.WindowStyle.None;
		}

		private bool _IsWindowBorderVisible()
		{
			return WindowStyle == System.Windows.WindowStyle.ToolWindow;
		}

		/// <summary>
		/// Restores a saved window placement. The width test skips the placeholder Rect(1, 1, 1, 1)
		/// that _ApplyAppearanceSettings uses when nothing was stored. For Normal the whole
		/// rectangle is applied; for Maximized only Top and Left are set before maximising, so the
		/// window maximises where that corner lies. Any other state, such as Minimized, is ignored.
		/// </summary>
		private void _SetWindowPosition(System.Windows.WindowState window_state, Rect r)
		{
			if (r.Width > 1)
			{
				if (window_state == System.Windows.WindowState.Normal)
				{
					Top = r.Top;
					Left = r.Left;
					Height = r.Height;
					Width = r.Width;
				}
				else if (window_state == System.Windows.WindowState.Maximized)
				{
					Top = r.Top;
					Left = r.Left;
					WindowState = window_state;
				}
			}
		}

		/// <summary>
		/// Counterpart of _SetWindowPosition used by _SaveAppearance; it reports the current
		/// WindowState with the Left, Top, Width and Height values as WPF gives them.
		/// </summary>
		private void _GetWindowPosition(out System.Windows.WindowState window_state, out Rect r)
		{
			window_state = WindowState;
			r = new Rect(Left, Top, Width, Height);
		}

		/// <summary>
		/// Clears the modifier flags for either the left or the right key, so releasing one Alt key
		/// ends an Alt combination.
		/// </summary>
		private void _kbhook_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// alt
			if (e.KeyCode == System.Windows.Forms.Keys.LMenu || e.KeyCode == System.Windows.Forms.Keys.RMenu)
			{
				_altkey_down = false;
			}

			// ctrl
			if (e.KeyCode == System.Windows.Forms.Keys.LControlKey || e.KeyCode == System.Windows.Forms.Keys.RControlKey)
			{
				_ctrlkey_down = false;
			}
		}

		/// <summary>
		/// Records modifier presses, then decides whether the hook should swallow the key: Alt+Tab,
		/// Ctrl+Tab, Alt+F4, either Windows key, and Ctrl+Escape are marked handled. Each later
		/// test runs only while Handled is still false, so the first match wins; for example
		/// holding Ctrl and pressing Escape sets Handled through the last test. A modifier pressed
		/// on its own is never swallowed.
		/// </summary>
		private void _kbhook_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// alt
			if (e.KeyCode == System.Windows.Forms.Keys.LMenu || e.KeyCode == System.Windows.Forms.Keys.RMenu)
			{
				_altkey_down = true;
			}

			// ctrl
			if (e.KeyCode == System.Windows.Forms.Keys.LControlKey || e.KeyCode == System.Windows.Forms.Keys.RControlKey)
			{
				_ctrlkey_down = true;
			}

			// suppress alt-tab/ctrl-tab select window behaviour
			e.Handled = _altkey_down == true && e.KeyCode == System.Windows.Forms.Keys.Tab;
			if (e.Handled == false)
			{
				e.Handled = _ctrlkey_down == true && e.KeyCode == System.Windows.Forms.Keys.Tab;
			}

			// suppress the alt-f4 close window
			if (e.Handled == false)
			{
				e.Handled = _altkey_down == true && e.KeyCode == System.Windows.Forms.Keys.F4;
			}

			// suppress the keydown windows/MENU selects
			if (e.Handled == false)
			{
				e.Handled = e.KeyCode == System.Windows.Forms.Keys.LWin || e.KeyCode == System.Windows.Forms.Keys.RWin;
			}

			// suppress ctrl-esc close window
			if (e.Handled == false)
			{
				e.Handled = _ctrlkey_down == true && e.KeyCode == System.Windows.Forms.Keys.Escape;
			}
		}

		/// <summary>
		/// Builds the jump string from the hook's characters: A–Z, a–z and 0–9 are appended, Escape
		/// (character 27) empties it, and Return sends a non-blank buffer to _JumpAction and then
		/// empties it. Typing "1", "6", Return sends "16"; any other character is ignored and stays
		/// out of the buffer.
		/// </summary>
		private void _kbhook_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if ((e.KeyChar >= "A".ToCharArray()[0] && e.KeyChar <= "Z".ToCharArray()[0]) ||
				(e.KeyChar >= "a".ToCharArray()[0] && e.KeyChar <= "z".ToCharArray()[0]) ||
				(e.KeyChar >= "0".ToCharArray()[0] && e.KeyChar <= "9".ToCharArray()[0]))
			{
				_jumpstring += e.KeyChar.ToString();
			}

			// clear jump buffer on escape
			if (e.KeyChar == 27)
			{
				_jumpstring = string.Empty;
			}

			if (e.KeyChar == Convert.ToChar(System.Windows.Forms.Keys.Return))
			{
				if (string.IsNullOrWhiteSpace(_jumpstring) == false)
				{
					// BeginInvoke queues _JumpAction on the window's dispatcher with the current
					// string; strings are immutable, so clearing _jumpstring on the next line does
					// not change the queued argument.
					Dispatcher.BeginInvoke(new _JumpActionDelegate(_JumpAction), _jumpstring);
				}
				_jumpstring = string.Empty;
			}
		}

		private delegate void _JumpActionDelegate(string text);
		/// <summary>
		/// Maps the typed text to a camera-grid split by exact match only; text such as "12" or
		/// "abc" matches nothing and changes nothing. Turning hot keys off in the general settings
		/// makes every jump a no-op.
		/// </summary>
		private void _JumpAction(string text)
		{
			if (_hot_keys_enabled == false)
			{
				return;
			}

			if (text == "1")
			{
				_camera_grid.SetSplit("1");
			}

			if (text == "4")
			{
				_camera_grid.SetSplit("4");
			}

			if (text == "6")
			{
				_camera_grid.SetSplit("6");
			}

			if (text == "9")
			{
				_camera_grid.SetSplit("9");
			}

			if (text == "10")
			{
				_camera_grid.SetSplit("10");
			}

			if (text == "16")
			{
				_camera_grid.SetSplit("16");
			}

			if (text == "32")
			{
				_camera_grid.SetSplit("36");
			}

			if (text == "36")
			{
				_camera_grid.SetSplit("36");
			}

			if (text == "64")
			{
				_camera_grid.SetSplit("64");
			}
		}

		/// <summary>
		/// Only appends the version to the title, centres the window and wires the Loaded, Closing
		/// and PreviewKeyDown handlers; the grid, toolbar, menus and connections are created later
		/// in MainWindow_Loaded.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			Title += " " + ValriRen.NVR.Utilities.Version.GetVersion();


			WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			Loaded += MainWindow_Loaded;
			Closing += MainWindow_Closing;
			this.PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);
		}

        private void ListDirectory(TreeView treeView, string path)
        {
            treeView.Items.Clear();
            var rootDirectoryInfo = new DirectoryInfo(path);
            treeView.Items.Add(CreateDirectoryNode(rootDirectoryInfo));
        }

        private static TreeViewItem CreateDirectoryNode(DirectoryInfo directoryInfo)
        {
            var directoryNode = new TreeViewItem { Header = directoryInfo.Name };
            foreach (var directory in directoryInfo.GetDirectories())
                directoryNode.Items.Add(CreateDirectoryNode(directory));
            foreach (var file in directoryInfo.GetFiles())
                directoryNode.Items.Add(new TreeViewItem { Header = file.Name });
            return directoryNode;
        }

		/// <summary>
		/// Stops the clock timer first so its callback does not keep invoking into a closing
		/// window, stops the client's streaming, and then stores the appearance, which still asks
		/// _nvrclient for the selected channel to find the connection key.
		/// </summary>
		void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_t_clock.Change(-1, -1);
			_nvrclient.Stop();

			_SaveAppearance();
		}

		/// <summary>
		/// Saves the window's look under one key: in single-site mode the selected channel's
		/// connection key, in multi-site mode the multi-site name. If single-site mode has no
		/// selected channel the key stays empty and nothing is written. All values use the same
		/// key, so _ApplyAppearanceSettings can read them back for the same connection or
		/// multi-site group.
		/// </summary>
		void _SaveAppearance()
		{
			var ac = new ValriRen.NVR.ApplicationConfigurationStorage<ConfigurationSections>();

			var site_name = string.Empty;
			var connection_key = string.Empty;
			if (_nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.SingleSite)
			{
				var channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					site_name = channel_info.Connection.SiteName;
					connection_key = channel_info.Connection.GetKey();
				}
			}
			else
			{
				site_name = _nvrclient.MultiSiteName;
				connection_key = _nvrclient.MultiSiteName;
			}


			if (string.IsNullOrEmpty(connection_key) == false)
			{
				// layout numbers
				ac.Set(ConfigurationSections.Appearance_IntDictionary, connection_key, _camera_grid.GetSplit());

				// tabs visible
				ac.Set(ConfigurationSections.Appearance_BoolDictionary, connection_key, _IsWindowsTabsVisible());

				// toolbar visible
				ac.Set(ConfigurationSections.Appearance_BoolDictionary2, connection_key, _IsWindowToobarVisible());

				// border visible
				ac.Set(ConfigurationSections.Appearance_BoolDictionary3, connection_key, _IsWindowBorderVisible());

				// full screen
				ac.Set(ConfigurationSections.Appearance_BoolDictionary4, connection_key, _IsWindowFullScreen());

				// window state
				WindowState window_state = WindowState.Normal;

				// window position
				Rect r = new Rect(1, 1, 1, 1);
				// The state and rectangle written here are what _SetWindowPosition later restores;
				// the Rect(1, 1, 1, 1) default on the reading side is skipped by its width test.
				_GetWindowPosition(out window_state, out r);

				ac.Set(ConfigurationSections.Appearance_WindowState, connection_key, window_state);
				ac.Set(ConfigurationSections.Appearance_RectDictionary, connection_key, r);

				// camera swaps positions
				ac.Set(ConfigurationSections.Appearance_KeyValuePairListDictionary, connection_key, _camera_grid.GetSwapChain());

				// commit it
				ac.Commit();
			}
		}

		/// <summary>
		/// Sets up the window in order: clock and SQLite logging, then the grid, toolbar and
		/// context menu, then hands the grid and toolbar to _nvrclient before any connection is
		/// started, then the bookmark and search interfaces. Last it reads the command line and
		/// starts the connections; if that yields no working connection the window closes at once.
		/// </summary>
		void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
            // The V2 bookmarks tab stays hidden until _StartConnections, on first start, shows
            // either it or the legacy bookmarks tab depending on the client's LegacyBookmarking
            // flag.
            tabItemBookmarksV2.Visibility = System.Windows.Visibility.Collapsed;

            // Placeholder labels; only a single-site login in _StartNewConnection replaces them,
            // so multi-site sessions keep them.
            LabelCurrentUser.Content = "? : Username";
            LabelCurrentSiteName.Content = "? : Sitename";

            // The first tick comes after 1000 ms and then every 1000 ms; the callback updates the
            // date/time label through the dispatcher.
            _t_clock = new Timer(new TimerCallback(_t_clock_cb), null, 1000, 1000);

			Log.EnableLog(true);
			Log.AddWriter(new ValriRen.NVR.Database.SQLiteLoggingDataAccess());

			// set up the grid
			_camera_grid = new CameraGrid(LiveViewGrid);
			// Starts with a single full-size cell; _StartConnections and _ApplyAppearanceSettings
			// set the working split once connected.
			_camera_grid.SetSplit("1");
			_camera_grid.SetGridThickness(1);
			_camera_grid.SetGridColour(Brushes.White);
			_camera_grid.ImageSelected += _camera_grid_ImageSelected;
			// Clears any image and empties each container's caption so nothing is shown before
			// streams arrive.
			_camera_grid.ClearDisplay(true);
			foreach (var container in _camera_grid.GetDisplayElements())
			{
				container.CaptionSurface.Content = string.Empty;
			}

			// set up the toolbar
			_toolbar = new ToolBar(ToolBarGrid, 45);
			// The toolbar's selection string is either a split name or a command, interpreted by
			// tb_SplitterBarSelection.
			_toolbar.SplitterBarSelection += tb_SplitterBarSelection;

			// create the context menu
			var menu_items = new List<ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader>();

			// audio submenu
			var menu_items_camera_settings = new List<ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader>();
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveAudio, "Live Audio"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveRecordNow, "Record Now"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(menu_items_camera_settings, "Audio"));

			// camera settings submenu
			menu_items_camera_settings = new List<ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader>();
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveMenuSetup, "View/Modify Camera Settings"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveMotionMenu, "Configure Motion Detection"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveMaskMenu, "Mask Areas"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveImageAdjustMenu, "Image Adjustment"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveResetCameraOrder, "Set Camera Positions To Default"));
			menu_items_camera_settings.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveAddToMultiSite, "Add To Multi-Site"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(menu_items_camera_settings, "Camera Settings"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.separator, "seperator"));

			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveFindCamera, "Find Camera"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveSaveSnapshot, "Save Snapshot"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveImageZoom, "Zoom Image"));

			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.separator, "seperator"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveSearchCamera, "Search This Camera"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveSearchCameraQuick, "Quick Search"));

			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.separator, "seperator"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveOptions, "Configuration Menu"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LivePTZControl, "PTZ Controller"));
			menu_items.Add(new ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader(ContextMenuEnums.LiveExit, "Exit"));

			_context_menu = new ImageContextMenu<ContextMenuEnums>(menu_items);
			_context_menu.MenuItemClicked += _context_menu_MenuItemClicked;

			// wire up the nvr client
			_nvrclient.CameraGrid = _camera_grid;
			_nvrclient.Toolbar = _toolbar;

			// taggging
			BookmarkUI.GoToDateTimeEvent += BookmarkUI_GoToDateTimeEvent;
			_bookmark_uihelper = new RemoteBookmarkUIHelper(this);
            _bookmark_uihelper.GoToDateTimeEvent += _bookmark_uihelper_GoToDateTimeEvent;
            BookmarkUIV2.BookmarkUIHelper = _bookmark_uihelper;

			// search interface
			SearchUIUniversal.Initialize();
			SearchUIUniversal.BookmarkClicked += SearchUI_BookmarkClicked;
			SearchUIUniversal.ShowMenu += SearchUI_ShowMenu;
            // An empty list from the command line makes _StartNewConnection fall back to the
            // interactive login.
            var list_test = _GetCommandLine();
            
            SearchUIUniversal.InformationButtonClicked += SearchUIUniversal_InformationButtonClicked;
            if (_StartNewConnection(list_test) == false)
            {
                Close();
            }
        }


        private void SearchUIUniversal_InformationButtonClicked(object sender, SearchInterface2.ImageInformationEventArgs e)
        {
        }

        /// <summary>
        /// Splits camera selections off a multi-site site name: the text after the last '^' is read
        /// as comma-separated ids and removed from SiteName. For "Depot^2,x,5" this returns [2, 5]
        /// (the non-numeric "x" is skipped) and leaves SiteName as "Depot"; for "A^B^3" it returns
        /// [3] and leaves "A^B". A name with no '^', or an empty name, returns an empty list and is
        /// left unchanged. The connection passed in is modified.
        /// </summary>
        private List<int> _MultiSiteCameraIDSelected(ConnectionInformation connection)
        {
            List<int> camera_ids = new List<int>();

            // the convention used to store the id number as part of the site name is always the last part of the site name string.  any multi sites with camera numbers are site name ^ 1,2,3... where 1 would be a camera for that site.  any site name without a ^ is a site name that does not have any cameras selected.  this convention is used to servce camera display and selection across the multiple sites.
            if (string.IsNullOrEmpty(connection.SiteName) == false)
            {
                var legacy_split = connection.SiteName.Split(new[] { '^' });
                if (legacy_split.Length >= 2)
                {
                    // get the second part of the string
                    var removed_split = legacy_split[legacy_split.Length - 1].Split(new[] { ',' }).ToList();
                    foreach (var sample_id in removed_split)
                    {
                        int id = 0;
                        if (int.TryParse(sample_id, out id))
                        {
                            camera_ids.Add(id);
                        }
                    }

                    // remove from the string after the ^
                    connection.SiteName = connection.SiteName.Replace("^" + legacy_split[legacy_split.Length - 1], string.Empty);
                }
            }
            
            return camera_ids;
        }

        /// <summary>
        /// Same path as BookmarkUI_GoToDateTimeEvent but for the V2 bookmark helper: picks the
        /// camera, keeps the search view from selecting a date on show, enters the search tab
        /// through the same handler a mouse click uses (with null event args), then seeks one
        /// millisecond before the bookmark, so 12:00:00.000 becomes 11:59:59.999.
        /// </summary>
        private void _bookmark_uihelper_GoToDateTimeEvent(object sender, RemoteBookmarkUIHelper.GoToDateTimeEventArgs e)
        {
            SearchUIUniversal.SelectedCameraID = e.CameraID;
            SearchUIUniversal.SelectDateOnShow = false;
            tabItemSearch_PreviewMouseLeftButtonDown(tabItemSearch, null);
            SearchUIUniversal.SelectTime(e.CameraID, e.GotoDateTime.Subtract(new TimeSpan(0, 0, 0, 0, 1)));
        }

        /// <summary>
        /// Handles the legacy bookmark view's go-to request; the steps and the one-millisecond
        /// offset match _bookmark_uihelper_GoToDateTimeEvent.
        /// </summary>
        private void BookmarkUI_GoToDateTimeEvent(object sender, BookmarkInterface.GoToDateTimeEventArgs e)
		{
			SearchUIUniversal.SelectedCameraID = e.CameraID;
			SearchUIUniversal.SelectDateOnShow = false;
			tabItemSearch_PreviewMouseLeftButtonDown(tabItemSearch, null);
			SearchUIUniversal.SelectTime(e.CameraID, e.GotoDateTime.Subtract(new TimeSpan(0, 0, 0, 0, 1)));
		}

		/// <summary>
		/// Logs in to each connection and starts the client. A null or empty list becomes a list
		/// holding one null entry, which _DoLogin treats as an interactive login. After each
		/// successful login the connection is added to _nvrclient, and the client is started when
		/// the last login succeeded or when there is more than one connection.
		/// </summary>
		private bool _StartNewConnection(List<ConnectionInformation> connections)
		{
			bool valid_connection = false;

			// skip some cleanups at startup (used by stop routines after connections)
			_camera_grid.ResetPositions();
            // The grid is reset and cleared first, because this method also runs from the
            // toolbar's "newconnection" command after the previous connections were terminated.
            _camera_grid.ClearDisplay(true);

            // if a single site is selected by command line then connections will be null
            if (connections == null || connections.Count == 0)
            {
                connections = new List<ConnectionInformation>();
                connections.Add(null);
            }

            // True for every case except a single connection given on the command line, i.e. for
            // the interactive login and for multi-site lists; those get fixed defaults here, while
            // a single connection gets its stored settings after login.
            if (connections.Count != 1 || connections[0] == null)
            {
                // dont support these single connection options in multi-site
				_nvrclient.UseM4VStreaming = false;
                _nvrclient.CommunicationLostTimeout = 30;
                _nvrclient.MonitorCPUandMemory = false;
            }
           
            foreach (ConnectionInformation sample_connection in connections)
            {
                ConnectionInformation connection_to_use = null;
                if (sample_connection != null)
                {
                    //Multi-Site Camera selection via SiteName
                    if (connections.Count > 1)
                    {
                        // With several connections each site name may carry camera ids after '^';
                        // they are stripped and registered with the client under the connection's
                        // key before the login uses the now plain site name.
                        var multi_site_camera_selection = _MultiSiteCameraIDSelected(sample_connection);
                        _nvrclient.AddMultiSiteCameraSelection(sample_connection.GetKey(), multi_site_camera_selection);
                    }
                    // The login works on the object returned by CloneObject, and it is that
                    // object, possibly replaced by _DoLogin, that is added to the client.
                    connection_to_use = (ConnectionInformation)new Serialize().CloneObject(sample_connection);
                }


                // do login
                valid_connection = _DoLogin(ref connection_to_use, connections.Count > 1);

                if (valid_connection)
                {
                    // this is needed when creating the remote procedures from the remote client and communication lost transmit condition
                    if (connections.Count == 1)
                    {
                        // communication lost timeout
                        var ac = new ValriRen.NVR.ApplicationConfigurationStorage<ConfigurationSections>();
                        var app_builtin_settings = ac.Get<ApplicationGeneralSettings>(ConfigurationSections.GeneralApplicationSettings, connection_to_use.GetKey(), new ApplicationGeneralSettings());

                        // A missing streaming method is defaulted to "Simple" and written straight
                        // back, so the general-settings dialog later shows a value.
                        if (string.IsNullOrWhiteSpace(app_builtin_settings.VideoStreamingMethod))
                        {
                            app_builtin_settings.VideoStreamingMethod = "Simple";
                            ac.Set(ConfigurationSections.GeneralApplicationSettings, connection_to_use.GetKey(), app_builtin_settings);
                        }
                        _nvrclient.UseM4VStreaming = app_builtin_settings.VideoStreamingMethod == "MPEG4" ? true : false;
						_nvrclient.UseM4VStreaming = false;
                        // A stored timeout of 0 is treated as unset and replaced by 30, the same
                        // default used for multi-site and interactive logins above.
                        _nvrclient.CommunicationLostTimeout = app_builtin_settings.CommunicationLostTimeout == 0 ? 30 : app_builtin_settings.CommunicationLostTimeout;


                        // set the name on the bottom of the remote client
                        LabelCurrentUser.Content = "Username : " + connection_to_use.User.Username;
                        LabelCurrentHost.Content = "Connected To : " + connection_to_use.Host;
                        LabelCurrentSiteName.Content = string.IsNullOrWhiteSpace(connection_to_use.SiteName) == false ? "Site : " + connection_to_use.SiteName: "? : Sitename";
                    }

                    // add to nvr client (multi)
                    _nvrclient.AddConnection(connection_to_use);
                }
            }

            // valid_connection holds only the last login's result, and with more than one site the
            // client is started and the result forced to true whatever the logins returned, so a
            // multi-site start never closes the window here.
            if (valid_connection || connections.Count > 1)
			{
				_StartConnections(true); // start regardless of success for multi-site to skip odd occurrances
				valid_connection = true; // force true after valid connection (multi-site)
			}

			return valid_connection;
		}

		/// <summary>
		/// Applies the stored look for one connection key: captions and site notes always; tabs,
		/// toolbar and border only when BorderAttributes is on (each defaulting to visible); full
		/// screen, and otherwise the saved state and rectangle, only when WindowLocation is on. The
		/// bottom labels follow the Show... flags each time.
		/// </summary>
		private void _ApplyAppearanceSettings(string connection_key, string site_name)
		{
			var ac = new ValriRen.NVR.ApplicationConfigurationStorage<ConfigurationSections>();

			var app_builtin_settings = ac.Get<ApplicationGeneralSettings>(ConfigurationSections.GeneralApplicationSettings, connection_key, new ApplicationGeneralSettings());

			// captions
			string notes = ac.Get<string>(ConfigurationSections.SiteNote, connection_key, String.Empty);
			var layout_params = ac.Get<ImageLayoutParameters>(ConfigurationSections.LiveCaptionParameters, connection_key, new ImageLayoutParameters());
			_nvrclient.UpdateCaptionLayout(layout_params, site_name, notes);

			// the main window
			if (app_builtin_settings.BorderAttributes == true)
			{
				_SetWindowTabsVisibility(ac.Get<bool>(ConfigurationSections.Appearance_BoolDictionary, connection_key, true));
				_SetWindowToolbarVisibility(ac.Get<bool>(ConfigurationSections.Appearance_BoolDictionary2, connection_key, true));
				_SetWindowBorderVisiblilty(ac.Get<bool>(ConfigurationSections.Appearance_BoolDictionary3, connection_key, true));
			}

			// window position
			if (app_builtin_settings.WindowLocation == true)
			{
				_SetWindowFullScreen(ac.Get<bool>(ConfigurationSections.Appearance_BoolDictionary4, connection_key, false));

				// The stored rectangle is skipped in full screen, since _SetWindowFullScreen has
				// already maximised the window.
				if (_IsWindowFullScreen() == false)
				{
					WindowState window_state = ac.Get<WindowState>(ConfigurationSections.Appearance_WindowState, connection_key, WindowState.Normal);
					Rect r = ac.Get<Rect>(ConfigurationSections.Appearance_RectDictionary, connection_key, new Rect(1, 1, 1, 1));
					_SetWindowPosition(window_state, r);
				}

			}

			// The 36 split is set before swaps are applied and remains in effect when ScreenSplit
			// is off, since only that setting replaces it below.
			_camera_grid.SetSplit("36");

			// camera swaps are stored per site (per site presets also store it)
			if (app_builtin_settings.CameraPositions == true && _nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.SingleSite)
			{
				_camera_grid.SwapPosition(ac.Get<List<KeyValuePair<int, int>>>(ConfigurationSections.Appearance_KeyValuePairListDictionary, connection_key, new List<KeyValuePair<int, int>>()));
			}

			// default to the last selected start up resolution, as the positions make it look like it is working via the front door.
			// screen split will override it if enabled in General Settings
			if (app_builtin_settings.ScreenSplit == true)
			{
				// The stored value is the split string saved by _SaveAppearance; "16" is used when
				// nothing has been saved for this key.
				_camera_grid.SetSplit(ac.Get<string>(ConfigurationSections.Appearance_IntDictionary, connection_key, "16"));
			}

			// bottom labels
			LabelCurrentUser.Visibility = app_builtin_settings.ShowCurrentUser ? Visibility.Visible : Visibility.Collapsed;
			LabelDateAndTime.Visibility = app_builtin_settings.ShowDateTime ? Visibility.Visible : Visibility.Collapsed;
			LabelCurrentHost.Visibility = app_builtin_settings.ShowConnection ? Visibility.Visible : Visibility.Collapsed;
			LabelCurrentSiteName.Visibility = app_builtin_settings.ShowSiteName ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Runs when a grid cell is selected. The event args are filled with the device's camera
		/// number and friendly name before SetMenu builds the menu from them, so the menu describes
		/// the selected camera; a cell with no device keeps the args as the grid set them.
		/// </summary>
		void _camera_grid_ImageSelected(object sender, CameraGrid.ImageSelectedEventArgs e)
		{
			// reuse the args as some of the return properties are set in the nvr client
			CaptureDevice selected_device = _nvrclient.GetDevice(e.Position);

			if (selected_device != null)
			{
				var channel_params = _nvrclient.GetSelectedChannelInformation();
				if (channel_params != null)
				{
					e.Camera = channel_params.CameraNumber;
				}

				e.CameraName = selected_device.FriendlyName; // override anyway
			}

			e.Container.ContentHolder.ContextMenu = _context_menu.SetMenu(e);

			// this is here incase the WCF connection is lost contact
			e.Container.ContentHolder.ContextMenuOpening -= ContentHolder_ContextMenuOpening;
			e.Container.ContentHolder.ContextMenuOpening += ContentHolder_ContextMenuOpening;

			// update the logging viewer
			if (_window_camerastats != null)
			{
				// The statistics window follows the grid selection while it is open, receiving the
				// container's content id as a string.
				_window_camerastats.SetCameraID(e.Container.ContentID.ToString());
			}

		}

		/// <summary>
		/// Sets the "Live Audio" tick when the menu opens: ticked only when an audio player exists
		/// and reports local audio on for the selected content id. No selection, an empty cell
		/// (ContentID -1) or no player gives an unticked item.
		/// </summary>
		void ContentHolder_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				_context_menu.CheckMenuItem("Live Audio", _audio_player != null ? _audio_player.IsLocalAudioOn(cte.ContentID) : false);
			}
			else
			{
				_context_menu.CheckMenuItem("Live Audio", false);
			}
		}

		/// <summary>
		/// Routes a context-menu click by the enum stored on the clicked header. Most items first
		/// call _UserAuthorization with the needed authority; its second argument is passed on to
		/// GetSelectedChannelInformation. Items without a check run straight away, and unknown
		/// values fall to the default branch, which does nothing.
		/// </summary>
		void _context_menu_MenuItemClicked(object sender, RoutedEventArgs e)
		{
			var context_menu_enum = ((ImageContextMenu<ContextMenuEnums>.ImageContextMenuItemHeader)sender).ContextMenuItem;

			switch (context_menu_enum)
			{
				case ContextMenuEnums.LiveMotionMenu:
					{
						if (_UserAuthorization(UserAuthority.TcpAdmin, false) == true)
						{
							_MotionSetup();
						}
						break;
					}
				case ContextMenuEnums.LiveMaskMenu:
					{
						if (_UserAuthorization(UserAuthority.TcpAdmin, false) == true)
						{
							_MaskArea();
						}
						break;
					}
				case ContextMenuEnums.LiveImageZoom:
					{
						_ZoomImage();
						break;
					}
				// The setup window is opened on the selected cell: its content id when a camera is
				// showing, otherwise the cell's index, and null when nothing is selected, in which
				// case _SetupCameras uses the selected channel instead.
				case ContextMenuEnums.LiveMenuSetup:
					{
						if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
						{
							int? cameraid = null;
							var cte = _camera_grid.GetSelected();
							if (cte != null && cte.ContentID != -1)
							{
								cameraid = cte.ContentID;
							}
							else if (cte != null)
							{
								cameraid = cte.Index;
							}
							_SetupCameras(cameraid);
						}
						break;
					}
				case ContextMenuEnums.LiveExit:
					{
						Close();
						break;
					}
				case ContextMenuEnums.LiveSaveSnapshot:
					{
						if (_UserAuthorization(UserAuthority.TcpBookmark, false) == true)
						{
							_SaveSnapshot();
						}
						break;
					}
				case ContextMenuEnums.LiveOptions:
					{
						_ShowLiveMenu(LiveMenuSelections.All);
						break;
					}
				// The grid's content id is local, so it is turned into the server's device id
				// before the search view is opened through the same tab handler a click uses; an
				// empty cell shows the invalid-selection message instead.
				case ContextMenuEnums.LiveSearchCamera:
					{
                        if (_UserAuthorization(UserAuthority.TcpSearch) == true)
                        {
                            SearchUIUniversal.SelectedCameraID = null;
                            var cte = _camera_grid.GetSelected();
                            if (cte != null && cte.ContentID != -1)
                            {
                                SearchUIUniversal.SelectedCameraID = _nvrclient.GetRemoteDeviceID(cte.ContentID);
                                tabItemSearch_PreviewMouseLeftButtonDown(tabItemSearch, null);
                            }
                            else
                            {
                                _ShowInvalidSelectionDialog();
                            }
                        }
						break;
					}
				// Needs a selected live cell whose content id maps to a server device id; either
				// failing shows the invalid-selection message.
				case ContextMenuEnums.LiveSearchCameraQuick:
					{
                        if (_UserAuthorization(UserAuthority.TcpSearch) == true)
                        {
                            SearchUIUniversal.SelectedCameraID = null;
                            var cte = _camera_grid.GetSelected();
                            if (cte != null && cte.ContentID != -1)
                            {
                                int? cameraid = _nvrclient.GetRemoteDeviceID(cte.ContentID);
                                if (cameraid.HasValue == true)
                                {
                                    _QuickSearch(cameraid.Value);
                                }
                                else
                                {
                                    _ShowInvalidSelectionDialog();
                                }
                            }
                            else
                            {
                                _ShowInvalidSelectionDialog();
                            }
                        }
						break;
					}
				case ContextMenuEnums.LiveResetCameraOrder:
					{
						_camera_grid.ResetPositions();
						break;
					}
				case ContextMenuEnums.LivePTZControl:
					{
						if (_UserAuthorization(UserAuthority.TcpPTZ) == true)
						{
							_ShowPTZController();
						}
						break;
					}
				// The tick follows the state _DoLiveAudio returns, so it is cleared when audio is
				// turned off or is not available.
				case ContextMenuEnums.LiveAudio:
					{
						_context_menu.CheckMenuItem("Live Audio", _DoLiveAudio());
						break;
					}
				case ContextMenuEnums.LiveRecordNow:
					{
						_ManualAuxillaryRecord();
						break;
					}
				case ContextMenuEnums.LiveAddToMultiSite:
					{
						_AddToMultiSite();
						break;
					}
				case ContextMenuEnums.LiveImageAdjustMenu:
					{
						if (_UserAuthorization(UserAuthority.TcpPTZ, false) == true)
						{
							_ImageAdjustment();
						}
						break;
					}
				case ContextMenuEnums.LiveFindCamera:
					{
						_FindCamera();
						break;
					}
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// Opens a modal search player for one camera, where cameraid is the server's device id.
		/// The player sees one slot (position 0) holding that camera, its properties and a copy of
		/// the connection's user. If the dialog closes with true and asks to switch tabs, the main
		/// search view is opened on the same camera. Nothing happens when no channel is selected.
		/// </summary>
		private void _QuickSearch(int cameraid)
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var player_window = new WindowPopupSearch();
				player_window.Owner = this;
				player_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				player_window.WindowStyle = WindowStyle.ToolWindow;
				player_window.ResizeMode = ResizeMode.CanResize;

				var devices = new Dictionary<int, BasicPropertyBag> {{cameraid, _nvrclient.GetDeviceProperties(channel_info.Connection, cameraid)}};

                var cameraids = new Dictionary<int, int>() { {0, cameraid } };

                player_window.Player = new RemotePlayerUIHelper(this, channel_info.Connection, devices, cameraids, new Dictionary<int, BitmapSource>());
				((RemotePlayerUIHelper)player_window.Player).CurrentUser = channel_info.Connection.User.Copy();
				((RemotePlayerUIHelper)player_window.Player).SingleCameraDisplay = cameraid;

				player_window.SelectedCameraID = cameraid;
				player_window.Width = 600;
				player_window.Height = 570;

				if (player_window.ShowDialog().Value == true)
				{
					if (player_window.SwitchToSearchTab == true)
					{
						SearchUIUniversal.SelectedCameraID = cameraid;
						tabItemSearch_PreviewMouseLeftButtonDown(tabItemSearch, null);
					}
				}
			}
		}

		/// <summary>
		/// Opens the image-settings dialog for the selected channel; the helper first loads the
		/// settings from the server, and only when that succeeds is the dialog shown, otherwise the
		/// user is pointed to the camera's web interface.
		/// </summary>
		private void _ImageAdjustment()
		{
			ChannelParams channel_params = _nvrclient.GetSelectedChannelInformation();

			if (channel_params != null)
			{
				var image_properties_ui = new WindowImageProperties();
				image_properties_ui.Title = "Image Settings - " + channel_params.CameraName;
				image_properties_ui.ImageSourceSettingsUIHelper = new RemoteImageSourceSettingsUIhelper(this, channel_params.DeviceID, channel_params.Connection);
				image_properties_ui.Owner = this;
				image_properties_ui.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				// cancel shows dialog if job fails
				if (((RemoteImageSourceSettingsUIhelper)image_properties_ui.ImageSourceSettingsUIHelper).LoadSettings() == true)
				{
					image_properties_ui.ShowDialog();
				}
				else
				{
					SelectionMenuHelper.ShowDialogOk(this, "Selected camera not supported, use cameras web interface instead.");
				}
			}
		}

		/// <summary>
		/// Opens the multi-site group manager for the selected channel, giving it one-element
		/// arrays: the latest sample image for the local channel, the device id, the camera name
		/// and the site name.
		/// </summary>
		private void _AddToMultiSite()
		{
			ChannelParams channel = _nvrclient.GetSelectedChannelInformation();
			if (channel != null)
			{
				var multi = new ValriRen.WPF.UI.WindowMultiSiteMgrGrps();
				multi.SnapShot = new ImageSource[] { _nvrclient.DisplayFilter.SampleImages.GetSample(channel.Channel) };
				multi.CameraNumber = new int[] { channel.DeviceID };
				multi.CameraName = new string[] { channel.CameraName };
				multi.SiteName = channel.Connection.SiteName;
				multi.Owner = this;
				multi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				multi.ShowDialog();
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Toggles auxiliary recording for the selected camera. The server is asked whether it is
		/// already recording, so the prompt offers to stop a recording started by any client and to
		/// start one otherwise. Only a dialog result of 0, the "Yes" button, acts; "No" or
		/// cancelling leaves the recording as it was.
		/// </summary>
		private void _ManualAuxillaryRecord()
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					var aar = new AuxillaryAudioRecorder(new RemoteProcedureCalls(this, channel_info.Connection));

					if (aar.IsAuxRecording(channel_info.DeviceID) == true)
					{
						// intiated from another client
						if (SelectionMenuHelper.ShowDialogA(this, "Auxillary recording in progress.\r\nStop ?", -1, "Cancel", new string[] { "Yes", "No" }) == 0)
						{
							aar.StopAuxRecording(channel_info.DeviceID);
						}
					}
					else
					{
						// intiate from this client
						if (SelectionMenuHelper.ShowDialogA(this, "Start Auxillary recording ?", -1, "Cancel", new string[] { "Yes", "No" }) == 0)
						{
							aar.StartAuxRecording(channel_info.DeviceID);
						}
					}
				}
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Toggles live audio for the selected camera and returns the new state. A player for
		/// another device is turned off and dropped first; for example, with audio on camera 3 and
		/// camera 5 now selected, the camera 3 player is silenced and a new one is made for camera
		/// 5. A camera that cannot do live audio loses its player and the user is told. The result
		/// is false whenever nothing is toggled on.
		/// </summary>
		private bool _DoLiveAudio()
		{
			bool audio = false;
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					// The RPC object is built on every call but is used only when a new player has
					// to be created below.
					var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
					if (_audio_player != null && _audio_player.CameraID != channel_info.DeviceID)
					{
						_audio_player.TurnOffLocalAudio();
						_audio_player = null;
					}

					if (_audio_player == null)
					{
						_audio_player = new RemoteWavePlayer(rpc, channel_info.DeviceID);
					}

					if (_audio_player.CanSupportLiveAudio() == true)
					{
						audio = _audio_player.ToggleAudio();
						if (audio == true)
						{
							_audio_player.TurnOnLocalAudio();
						}
						else
						{
							_audio_player.TurnOffLocalAudio();
						}
					}
					else
					{
						_audio_player = null;
						SelectionMenuHelper.ShowDialogA(this, "Live audio not available for this camera type.", -1, "Ok");
					}
				}
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
			return audio;
		}

		private void _ShowInvalidSelectionDialog()
		{
			SelectionMenuHelper.ShowDialogA(this, "Invalid Selection." + "\r\n" + "Please select an active camera.", -1, "Ok");
		}

		/// <summary>
		/// Opens the PTZ controller for the selected camera. A device whose PTZ property is missing
		/// or equal to the "none" protocol gets an error message instead. A fresh controller
		/// replaces any earlier one, is given a remote helper for the connection, has its presets
		/// loaded from the server, and is then shown as an owned, non-modal window.
		/// </summary>
		private void _ShowPTZController()
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					var device = _nvrclient.GetDevice(cte.ContentID);

					if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE) != _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE)
					{
						_ptzcontroller = new PTZController(device);
						_ptzcontroller.PTZControllerUIHelper = new RemotePTZControllerUIHelper(this, channel_info.Connection);

						var presets = _ptzcontroller.PTZControllerUIHelper.LoadPresets(device);
						_ptzcontroller.UpdatePresets(presets);

						_ptzcontroller.Show(this);
					}
					else
					{
						SelectionMenuHelper.ShowDialogA(this, "Error." + "\r\n" + "Not configured for PTZ control.", -1, "Ok");
					}
				}

			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Saves the selected cell's current frame through the bookmark save dialog. The bookmark
		/// describes a single instant (start and end both now) with the camera's name, number (0 if
		/// unset), user and site. The last saved snapshot layout is applied when one exists, and a
		/// successful save stores the layout used, so the next snapshot starts from it.
		/// </summary>
		private void _SaveSnapshot()
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				CaptureDevice device = _nvrclient.GetDevice(cte.ContentID);
				ConnectionInformation connection = _nvrclient.GetConnection(cte.ContentID);

				if (device != null && connection != null)
				{
					var bm = new VideoBookmark();
					bm.CameraID = cte.ContentID;
					bm.CameraName = device.FriendlyName;
					bm.CameraNumber = device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, 0);
					bm.CreatedbyUsername = connection.User.Username;
					bm.EndDate = DateTime.Now;
					bm.SiteName = connection.SiteName;
					bm.StartDate = DateTime.Now;

					var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
					if (ac.Exists(ConfigurationSections.SnapshotImageLayoutParameters) == true)
					{
						bm.SetImageLayoutParameters(ac.Get<ImageLayoutParameters>(ConfigurationSections.SnapshotImageLayoutParameters, new ImageLayoutParameters()));
					}

					// cancel shows dialog if job fails, success determined on bookmark save name
					if (SaveUIZoomableImage.PromptAndSave(this, bm, cte.DisplaySurface.Source, null, null, null) == true)
					{
						ac.Set(ConfigurationSections.SnapshotImageLayoutParameters, bm.GetImageLayoutParameters());
					}
				}
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Shows a modal zoom window on the selected camera. ImageSourceLoaded is subscribed before
		/// ShowDialog so the window's image can be hooked to the live feed; once the dialog closes,
		/// the hook for that content id is removed again.
		/// </summary>
		private void _ZoomImage()
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				var zoom = new WindowLiveZoom();
				zoom.ZoomableImageSaveRequested += zoom_ZoomableImageSaveRequested;

				zoom.Owner = this;
				zoom.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				zoom.ImageSourceLoaded += zoom_ImageSourceLoaded;
				zoom.ShowDialog();
				_nvrclient.DisplayFilter.RemoveHookedImageDisplaySurface(cte.ContentID);
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Hooks the zoom window's image to the live stream of the selected cell; it relies on the
		/// selection not changing while the modal zoom window is open.
		/// </summary>
		void zoom_ImageSourceLoaded(object sender, EventArgs e)
		{
			var cte = _camera_grid.GetSelected();
			_nvrclient.DisplayFilter.HookImageDisplaySurface(cte.ContentID, sender as System.Windows.Controls.Image);
		}

		/// <summary>
		/// Saves the zoomed view, following the same steps as _SaveSnapshot but passing the zoom
		/// slider and scroll viewer with the zoomed image; with no live selection it does nothing
		/// and shows no message.
		/// </summary>
		void zoom_ZoomableImageSaveRequested(object sender, WindowLiveZoom.ZoomableImageSaveRequestedEventArgs e)
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				CaptureDevice device = _nvrclient.GetDevice(cte.ContentID);
				ConnectionInformation connection = _nvrclient.GetConnection(cte.ContentID);

				if (device != null && connection != null)
				{
					var bm = new VideoBookmark();
					bm.CameraID = cte.ContentID;
					bm.CameraName = device.FriendlyName;
					bm.CameraNumber = device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, 0);
					bm.CreatedbyUsername = connection.User.Username;
					bm.EndDate = DateTime.Now;
					bm.SiteName = connection.SiteName;
					bm.StartDate = DateTime.Now;

					var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
					if (ac.Exists(ConfigurationSections.SnapshotImageLayoutParameters) == true)
					{
						bm.SetImageLayoutParameters(ac.Get<ImageLayoutParameters>(ConfigurationSections.SnapshotImageLayoutParameters, new ImageLayoutParameters()));
					}

					// cancel shows dialog if job fails, success determined on bookmark save name
					if (SaveUIZoomableImage.PromptAndSave(this, bm, e.ZoomedImage, null, e.ZoomingSlider, e.ZoomingScrollViewer) == true)
					{
						ac.Set(ConfigurationSections.SnapshotImageLayoutParameters, bm.GetImageLayoutParameters());
					}
				}
			}
		}

		/// <summary>
		/// Starts streaming and then, on the UI thread, rebuilds the grid and applies settings. The
		/// flag arrives as an object and must be a bool. With true (from _StartNewConnection) the
		/// general and appearance settings and the bookmarks-tab choice are applied; with false
		/// (from the live tab) only the split rebuild and the transmit resolution run, so returning
		/// to live does not move or restyle the window.
		/// </summary>
		private void _StartConnections(object state)
		{
			var connection_first_start = (bool)state;
			_nvrclient.StartAsync(this);

			// gets running when the successful connection is made
			Dispatcher.Invoke(new Action(() =>
				{
					// force the control to rebuild the render surfaces re-splitting
					var split = _camera_grid.GetSplit();
					// Going to "1" and back to the saved split makes the grid rebuild its render
					// surfaces without changing the split the user sees.
					_camera_grid.SetSplit("1");
					_camera_grid.SetSplit(split);

					// determine the site connection mode name
					string site_name = string.Empty;
					string connection_key = string.Empty;
					if (_nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.SingleSite)
					{
						var channel_info = _nvrclient.GetSelectedChannelInformation();
						site_name = channel_info.Connection.SiteName;
						connection_key = channel_info.Connection.GetKey();
					}
					else
					{
						site_name = _nvrclient.MultiSiteName;
						connection_key = _nvrclient.MultiSiteName;
					}

					var ac = new ApplicationConfigurationStorage<ConfigurationSections>();

					// set the output resolution
					_nvrclient.ChangeTransmitResolution(ac.Get<int>(ConfigurationSections.Live_Resolution_IntDictionary, connection_key, 3));

					// apply the site name appearance only when first connection connects, not on the reconnections (multi-sites "site" mode)
					if (string.IsNullOrEmpty(connection_key) == false & connection_first_start == true)
					{
						var app_builtin_settings = ac.Get<ApplicationGeneralSettings>(ConfigurationSections.GeneralApplicationSettings, connection_key, new ApplicationGeneralSettings());

						_ApplyGeneralNonSaveOnExitSettings(app_builtin_settings);
						_ApplyAppearanceSettings(connection_key, site_name);

						// Exactly one of the two bookmark tabs is shown, chosen by the client's
						// LegacyBookmarking flag.
						tabItemBookmarks.Visibility = _nvrclient.LegacyBookmarking == true ? Visibility.Visible : Visibility.Collapsed;
                        tabItemBookmarksV2.Visibility = _nvrclient.LegacyBookmarking == true ? Visibility.Collapsed : Visibility.Visible;
					}
				}));
		}

		/// <summary>
		/// Runs on a timer thread, so the label is updated through Dispatcher.Invoke; any
		/// exception, for example when the dispatcher is shutting down as the window closes, is
		/// swallowed so the timer thread is not brought down.
		/// </summary>
		private void _t_clock_cb(object state)
		{
			try
			{
				Dispatcher.Invoke(new Action(() =>
					{
						this.LabelDateAndTime.Content = DateTime.Now.ToLongDateString() + ", " + DateTime.Now.ToLongTimeString();
					}));
			}
			catch (Exception) { }
		}

		#endregion

		#region Select Server Connection

        /// <summary>
        /// This function determines what options the command line has been sent and with which arguments.
        /// The function returns the list of NVR Connection Information based on the options and arguments.
        /// </summary>
        /// <returns></returns>
		private List<ConnectionInformation> _GetCommandLine()
		{
			// Two forms are accepted. With host, user and pass present one connection is built,
			// using the default port and an empty site name when those are absent. Otherwise
			// "multi" with "site" reads groups of five values. If neither form matches, the list
			// is empty and the caller falls back to the interactive login. The host form wins when
			// both are present.
			List<ConnectionInformation> connections = new List<ConnectionInformation>();

			// allowed command-line options in syntax checker
			string site = "site";
			string host = "host";
			string port = "port";
			string user = "user";
			string pass = "pass";
			string multi = "multi";

			ConnectionInformation connection = null;

            Commandline cl = new Commandline();

            // check if a network connection
            if ((cl.Arguments.ContainsKey(host)) &&
                (cl.Arguments.ContainsKey(user)) &&
                (cl.Arguments.ContainsKey(pass)))
			{
				connection = new ConnectionInformation();
				connection.Host = cl.GetArgument(host, string.Empty);
				connection.Port = cl.GetArgument(port, _constants.APPLICATION.WCFSERVICE.DEFAULT_NETWORK_PORT);
				connection.SiteName = cl.GetArgument(site, string.Empty);
				connection.User.Username = cl.GetArgument(user, string.Empty); // base64 strings
				connection.User.Password = cl.GetArgument(pass, string.Empty); // base64 strings
				connections.Add(connection);
			}
			else if ((cl.Arguments.ContainsKey(multi)) && cl.Arguments[multi].Count > 0 && cl.Arguments.ContainsKey(site))
			{
				// multi sites are passed in using 5 arguments per site with multi identifier
				// -multi <sitename> <host> <port> <user> <pass> <sitename> <host> <port> <user> <pass> ...

				int odd = 0;
				// Only a count that is a multiple of five is used; for example 10 values give two
				// groups read at i = 0 and i = 5, while 7 values give no connections, though the
				// multi-site name below is still set.
				System.Math.DivRem(cl.Arguments[multi].Count, 5, out odd);
				if (odd == 0)
				{
					// validate the hostname and port number
					for (int i = 0; i < cl.Arguments[multi].Count; i += 5)
					{
						connection = new ConnectionInformation();
						connection.SiteName = cl.Arguments[multi][i + 0];
						connection.Host = cl.Arguments[multi][i + 1];
						int port_value = 0;
						// A group whose port is not an integer is skipped entirely, so the other
						// groups still connect.
						if (int.TryParse(cl.Arguments[multi][i + 2], out port_value) == true)
						{
							connection.Port = port_value;
							connection.User.Username = cl.Arguments[multi][i + 3];
							connection.User.Password = cl.Arguments[multi][i + 4];
							connections.Add(connection);
						}
					}
				}

				// site name for tabs, settings and save on exit/start control
				_nvrclient.MultiSiteName = cl.GetArgument(site, string.Empty);
				// A blank site argument becomes "NOT SET", which then serves as the multi-site
				// name and the key for saved appearance and settings.
				if (string.IsNullOrWhiteSpace(_nvrclient.MultiSiteName))
				{
					_nvrclient.MultiSiteName = "NOT SET";
				}
			}

			return connections;
		}

        /// <summary>
        /// This function determines if the user has been logged in through the MainWindow Start Up.
        /// The user logs in if there were no connections passed to the function.
        /// </summary>
        /// <param name="connection_info"></param>
        /// <param name="multisite"></param>
        /// <returns></returns>
		private bool _DoLogin(ref ConnectionInformation connection_info, bool multisite)
		{
			bool success = false;

            // single site command line determines connection as null
			if (connection_info == null)
			{
				var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
				bool remember_last = ac.Get<bool>(ConfigurationSections.Login_CameraLogin_BoolDictionary, false);
				connection_info = ac.Get<ConnectionInformation>(ConfigurationSections.Login_CameraLogin, null);

				// whether or not login details are remembered (overriden after login as status)
				if (remember_last == false && connection_info != null)
				{
					// When details are not remembered, the pre-filled connection keeps its host
					// and site but loses its user, so the dialog asks for credentials again.
					connection_info.User = null;
				}

				var previous = ac.Get<Dictionary<string, ConnectionInformation>>(ConfigurationSections.Login_PreviousLogins, new Dictionary<string, ConnectionInformation>());

				// do the login
				connection_info = LoginHelper.DoLogin(this, ref remember_last, connection_info, previous, null, false, false);

				// save login details
				ac.Set(ConfigurationSections.Login_CameraLogin_BoolDictionary, remember_last);

				if (connection_info != null)
				{
					ac.Set(ConfigurationSections.Login_CameraLogin, connection_info);
				}

				// save previous logins
				if (connection_info != null)
				{
					// Previous logins are keyed by GetKeyNoPortIfDefault, so logging in again to
					// the same server replaces its entry instead of adding a duplicate.
					previous[connection_info.GetKeyNoPortIfDefault()] = connection_info;

					// store the login with or without user details
					var session_user_store = connection_info.User;
					if (remember_last == false)
					{
						connection_info.User = null;
					}
					ac.Set(ConfigurationSections.Login_PreviousLogins, previous);
					connection_info.User = session_user_store;
				}

				success = connection_info != null;
			}
			else
			{
				bool dummy_save = false;
				// The remember flag is discarded for command-line logins, so they never change the
				// stored login preferences.
				connection_info = LoginHelper.DoLogin(this, ref dummy_save, connection_info, null, null, true, multisite);
				success = connection_info != null;
			}

			return success;
		}

        /// <summary>
        /// The toolbar reports a string: "setup" opens the configuration menu, "newconnection" asks
        /// for confirmation, terminates every connection and runs the interactive login (closing
        /// the window if it fails), and any other string is handed to the grid as a split name.
        /// </summary>
        private void tb_SplitterBarSelection(object sender, ToolBar.ToolBarSelectionEventArgs e)
        {
            if (e.Action == "setup")
            {
                _ShowLiveMenu(LiveMenuSelections.All);
            }
            else if (e.Action == "newconnection")
            {
                if (SelectionMenuHelper.ShowDialogA(this, "Start A New Connection ?", -1, "Cancel", new string[] { "Yes", "No" }) == 0)
                {
                    _nvrclient.Terminate();
                    if (_StartNewConnection(null) == false)
                    {
                        Close();
                    }
                }
            }
            else
            {
                _camera_grid.SetSplit(e.Action);
            }
        }

        /// <summary>
        /// This function displays the Live Menu based on the Current Selection.
        /// </summary>
        /// <param name="selection"></param>
        /// <param name="custom_addon"></param>
        private void _ShowLiveMenu(LiveMenuSelections selection, string custom_addon = "")
        {
            // external executable menu items
            var exe_menu_items = SelectionMenu.GetExternalExeMenuItems();
            ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
            bool go = selection != LiveMenuSelections.All && channel_info != null;
            ApplicationGeneralSettings app_builtin_settings = channel_info != null ? new ApplicationConfigurationStorage<ConfigurationSections>().Get<ApplicationGeneralSettings>(ConfigurationSections.GeneralApplicationSettings, channel_info.Connection.GetKey(), new ApplicationGeneralSettings()) : new ApplicationGeneralSettings();

            // the configuration menu
            var menu_items = new List<SelectionMenu.ConfigurationMenuiItem>();

            // live and playback interface
            if (custom_addon == "search_view")
            {
                menu_items.Add(new SelectionMenu.ConfigurationMenuiItem("menutitle", "Selected Camera"));
                menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ViewServerCameraPositions, "View Camera Settings"));
                menu_items.Add(new SelectionMenu.ConfigurationMenuiItem("menutitle", "Main Menu"));
            }

            // remote client settings menu
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Users, "User Management"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.NameCameras, "Name Cameras"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Resolution, "Remote Client View Resolution"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.RemoteSettings, "Remote Client Settings"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.QuickSetup, "Quick Camera Setup"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.LiveSetupCaptions, "Customize Remote Client Captions"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.AuxRecording, "Auxillary Recording"));

            // custom addons
            foreach (var menu_selection in exe_menu_items)
            {
                if (menu_selection.Section == 0 && menu_selection.Enabled == true)
                {
                    menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ExternalExe, menu_selection.MenuTitle));
                }
            }

            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Exit, "Close Remote Client"));

            // remote client advanced operations
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem("menutitle", "Advanced Options"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Setup, "Camera Setup"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Server, "Server Settings"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ServerCameraPositions, "Server Camera Positions"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.UploadFile, "Upload A File", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.DownloadFile, "Download A File", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.VNC, "Connect With VNC", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.LogsOnServerApplication, "View System Logs On Server"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.DBManagement, "Database Management", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ServerCaptions, "Server Captions"));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.LocalChannelStats, "Local Channel Stats", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.RemoteChannelStats, "Remote Channel Stats", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.LogsOnServerDebug, "View Debug Logs On Server", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.LogsOnClientDebug, "View Client Debug Logs", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.Restart, "Restart Server Software", app_builtin_settings.AlwaysShowAdvancedOptions == false));
            menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ReverseVNC, "Request VNC Callback", app_builtin_settings.AlwaysShowAdvancedOptions == false));

            // custom addons
            foreach (var menu_selection in exe_menu_items)
            {
                if (menu_selection.Section == 2 && menu_selection.Enabled == true)
                {
                    menu_items.Add(new SelectionMenu.ConfigurationMenuiItem(LiveMenuSelections.ExternalExe, menu_selection.MenuTitle));
                }
            }

            // create the live menu
            var menu = new SelectionMenu(menu_items, false, "Menu");

            // show the menu
            if (go == false)
            {
                menu.Owner = this;
                menu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                go = menu.ShowDialog().Value;
                if (go == true)
                {
                    // The dialog's selection is cast to the menu enum, which the switch below acts
                    // on.
                    selection = (LiveMenuSelections)menu.Selection;
                }
            }

            // menu selection
            if (go == true)
            {
                switch (selection)
                {
                    case LiveMenuSelections.Setup:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _SetupCameras(null);
                            }
                            break;
                        }
                    // The search view's selected id is the server device id; GetChannel turns it
                    // into the local channel that _SetupCameras expects, and with nothing selected
                    // the user is asked to choose a camera.
                    case LiveMenuSelections.ViewServerCameraPositions:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                // for the camera grid (position is in the local context in selected item)
                                var cte = SearchUIUniversal.SelectedCameraID;
                                if (cte != null && channel_info != null)
                                {
                                    // get the DeviceID via the position
                                    _SetupCameras(_nvrclient.GetChannel(channel_info.Connection, cte.Value));
                                }
                                else
                                {
                                    SelectionMenuHelper.ShowDialogOk(this, "Select A Camera");
                                }
                            }
                            break;
                        }
                    case LiveMenuSelections.Users:
                        {
                            if (_UserAuthorization(UserAuthority.TcpUserManager, true) == true)
                            {
                                _UserManagement();
                            }
                            break;
                        }
                    case LiveMenuSelections.MotionEditor:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, false) == true)
                            {
                                _MotionSetup();
                            }
                            break;
                        }
                    case LiveMenuSelections.Resolution:
                        {
                            _ChangeResolution();
                            break;
                        }
                    case LiveMenuSelections.UploadFile:
                        {
                            if (_UserAuthorization(UserAuthority.TcpUserManager, true) == true)
                            {
                                _FileUpload();
                            }
                            break;
                        }
                    case LiveMenuSelections.RemoteSettings:
                        {
                            _GeneralSettings();
                            break;
                        }
                    case LiveMenuSelections.Exit:
                        {
                            Close();
                            break;
                        }
                    case LiveMenuSelections.LiveSetupCaptions:
                        {
                            _SetupCaptions();
                            break;
                        }
                    case LiveMenuSelections.Server:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _ServerSettings();
                            }
                            break;
                        }
                    case LiveMenuSelections.ServerCaptions:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _SetupServerCaptions();
                            }
                            break;
                        }
                    // Lists local statistics with camera names keyed by local channel number; this
                    // entry has no authority check and needs no selection.
                    case LiveMenuSelections.LocalChannelStats:
                        {
                            var channel_infos = _nvrclient.GetChannels();
                            var names = new Dictionary<int, string>();
                            foreach (var channel in channel_infos)
                            {
                                names[channel.Channel] = channel.CameraName;
                            }

                            _window_camerastats = new WindowCameraStatistics();
                            _window_camerastats.Owner = this;
                            _window_camerastats.ChannelStatisticsUIHelper = new LocalCameraStatisticsUIHelper();
                            ((LocalCameraStatisticsUIHelper)_window_camerastats.ChannelStatisticsUIHelper).CameraNames = names;
                            _window_camerastats.SetCameraID("logging");
                            _window_camerastats.Title = "LOCAL " + _window_camerastats.Title;
                            _window_camerastats.Show();
                            break;
                        }
                    // Remote statistics are first fetched after one second and then every five
                    // seconds; the window is non-modal and kept in _window_camerastats so grid
                    // selections update it.
                    case LiveMenuSelections.RemoteChannelStats:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _window_camerastats = new WindowCameraStatistics();
                                _window_camerastats.Owner = this;
                                _window_camerastats.ChannelStatisticsUIHelper = new RemoteCameraStatisticsUIHelper(null, channel_info.Connection);
                                _window_camerastats.SetCameraID("logging");
                                _window_camerastats.UpdateStart = new TimeSpan(0, 0, 1);
                                _window_camerastats.UpdateInterval = new TimeSpan(0, 0, 5);
                                _window_camerastats.Title = "REMOTE " + _window_camerastats.Title;
                                _window_camerastats.Show();
                            }
                            break;
                        }
                    case LiveMenuSelections.QuickSetup:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _SetupCamerasQuick();
                            }
                            break;
                        }
                    case LiveMenuSelections.NameCameras:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, false) == true)
                            {
                                _NameCameras();
                            }
                            break;
                        }
                    // The clicked entry is identified by its title, so _StartExternalExeMenuItem
                    // launches the first configured program with that title.
                    case LiveMenuSelections.ExternalExe:
                        {
                            _StartExternalExeMenuItem(menu.SelectecItem.SelectionDescription, exe_menu_items);
                            break;
                        }
                    case LiveMenuSelections.LogsOnServerDebug:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _ViewServerLogsDebug();
                            }
                            break;
                        }
                    case LiveMenuSelections.LogsOnClientDebug:
                        {
                            _ViewClientLogsDebug();
                            break;
                        }
                    case LiveMenuSelections.LogsOnServerApplication:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _ViewServerLogsApplication();
                            }
                            break;
                        }
                    case LiveMenuSelections.Restart:
                        {
                            if (_UserAuthorization(UserAuthority.TcpShutdownRestart, true) == true)
                            {
                                _ShowRestartOptions();
                            }
                            break;
                        }
                    case LiveMenuSelections.ServerCameraPositions:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, false) == true)
                            {
                                _SetServerCameraPositions();
                            }
                            break;
                        }
                    case LiveMenuSelections.DBManagement:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _ManageDatabase();
                            }
                            break;
                        }
                    case LiveMenuSelections.VNC:
                        {
                            _VNC();
                            break;
                        }
                    case LiveMenuSelections.DownloadFile:
                        {
                            _FileManager();
                            break;
                        }
                    case LiveMenuSelections.ReverseVNC:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _ReverseVNC();
                            }
                            break;
                        }
                    case LiveMenuSelections.AuxRecording:
                        {
                            if (_UserAuthorization(UserAuthority.TcpSearch, true) == true)
                            {
                                _AuxillaryRecordingFileManager();
                            }
                            break;
                        }
                    case LiveMenuSelections.Schedule:
                        {
                            if (_UserAuthorization(UserAuthority.TcpAdmin, true) == true)
                            {
                                _Scheduling();
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        private void _Scheduling()
        {
            var channel_info = _nvrclient.GetSelectedChannelInformation();
            if (channel_info != null)
            {
                var sched = new WindowScheduleManager();
                sched.ScheduleManagerUIHelper = new RemoteScheduleManagerUIHelper(this, channel_info.Connection);
                sched.Owner = this;
                sched.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                sched.Title = "Schedule Manager";
                sched.ShowDialog();
            }
        }


        /// <summary>
        /// Opens a modal dialog that gets the selected channel's connection for a reverse VNC
        /// request; nothing happens without a selection.
        /// </summary>
        private void _ReverseVNC()
        {
            var channel_info = _nvrclient.GetSelectedChannelInformation();
            if (channel_info != null)
            {
                var reverse_vnc = new WindowReverseVNC();
                reverse_vnc.Connection = channel_info.Connection;
                reverse_vnc.Owner = this;
                reverse_vnc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                reverse_vnc.ShowDialog();
            }
        }

		/// <summary>
		/// Lets the user pick a file on the server and downloads it as a download-only transfer
		/// job. A minimal bookmark carries the remote path, the local folder and the output name
		/// taken from the path (for example "D:\logs\x.log" gives "x.log"), which also serves as
		/// its label. The connection is attached as a private property for the transfer job.
		/// </summary>
		private void _FileManager()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var file_browser = new WindowFileBrowser();
				file_browser.Owner = this;
				file_browser.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				file_browser.FileBrowserUIHelper = new RemoteFileBrowserUIHelper(this, channel_info.Connection);
				file_browser.UserButtonText = "Download";

				if (file_browser.ShowDialog().Value == true)
				{
					var fb = file_browser.SelectedItem;

					var b = new VideoBookmark();
					b.Properties.Set("downloadonly", true);
					b.Properties.Set("localpath", "c:\\wcflog");
					b.Properties.Set("remotefilename", fb.Path);
					b.OutputFilename = Path.GetFileName(fb.Path);
					b.CameraName = b.OutputFilename; // use the filename as a label
					b.Properties.SetPrivate("connection", channel_info.Connection); // used when selecting filename for download transfer job

					var dm = new BookmarkTransferManager();
					dm.InitiateTransferManager(b, this);
				}
			}
		}

		/// <summary>
		/// Same download flow as _FileManager, but the browser starts in the server's
		/// auxiliary-recording folder, shows only "*.mp4" files, allows deleting and renaming but
		/// not creating folders, and hides the navigate-back control.
		/// </summary>
		private void _AuxillaryRecordingFileManager()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var file_browser = new WindowFileBrowser();
				file_browser.Title = "Auxillary Recordings On Server.";
				file_browser.Owner = this;
				file_browser.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				file_browser.FileBrowserUIHelper = new RemoteFileBrowserUIHelper(this, channel_info.Connection);
				file_browser.UserButtonText = "Download";
				file_browser.ShowCreateFolderButton = false;
				file_browser.ShowDeleteButton = true;
				file_browser.ShowRenameButton = true;
				file_browser.DisplayMode = FileBrowserDisplayItemType.FilesWithExetensionPattern;
				
				var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				file_browser.InitialPath = new AuxillaryAudioRecorder(rpc).GetAuxillaryRecordingFolder();
				file_browser.FileBrowserUIHelper.Pattern = "*.mp4";
                
                file_browser.FileBrowserUIHelper.HideNavigateBack = true;
				if (file_browser.ShowDialog().Value == true)
				{
					var fb = file_browser.SelectedItem;

					var b = new VideoBookmark();
					b.Properties.Set("downloadonly", true);
					b.Properties.Set("localpath", "c:\\wcflog");
					b.Properties.Set("remotefilename", fb.Path);
					b.OutputFilename = Path.GetFileName(fb.Path);
					b.CameraName = b.OutputFilename; // use the filename as a label
					b.Properties.SetPrivate("connection", channel_info.Connection); // used when selecting filename for download transfer job

					var dm = new BookmarkTransferManager();
					dm.InitiateTransferManager(b, this);
				}
			}
		}

		/// <summary>
		/// Opens the database management dialog bound to the selected channel's server; nothing
		/// happens without a selection.
		/// </summary>
		private void _ManageDatabase()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var dbman = new ValriRen.NVR.UI.ClientServerCommon.DatabaseInterface();
				dbman.DatabaseManagementUIHelper = new RemoteDatabaseManagementUIHelper(this, channel_info.Connection);
				dbman.Owner = this;
				dbman.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dbman.ShowDialog();
			}
		}

		/// <summary>
		/// Asks the selected channel's server, through a remote call, to set up a VNC connection;
		/// with no selection a message asks for an active camera.
		/// </summary>
		private void _VNC()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				rpc.TightVNCConnection(1001);
			}
			else
			{
				MessageBox.Show("Select An Active Camera");
			}
		}

		/// <summary>
		/// Lets the user copy the client's camera order to the server or reset the server's order.
		/// "Set as start-up default" is applied afterwards in either case, and also when neither
		/// position option was chosen.
		/// </summary>
		private void _SetServerCameraPositions()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				WindowServerCameraPositions window_positions = new WindowServerCameraPositions();
				window_positions.Owner = this;
				window_positions.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				if (window_positions.ShowDialog().Value == true)
				{
					if (window_positions.PositionSelection == WindowServerCameraPositions.CameraPositionSelection.MatchClient)
					{
						_SwapServerCameraPositions();
					}
					else if (window_positions.PositionSelection == WindowServerCameraPositions.CameraPositionSelection.Reset)
					{
						_ResetServerCameraPositions();
					}

					if (window_positions.SetAsStartUpDefault == true)
					{
						_ServerCameraPositionsSetAsDefault(channel_info);
					}
				}
			}
			else
			{
				MessageBox.Show("Select An Active Camera");
			}
		}

		/// <summary>
		/// Reads the server settings, sets UseCurrentCameraOrder and writes them back; if the
		/// settings cannot be read (null) nothing is sent.
		/// </summary>
		private void _ServerCameraPositionsSetAsDefault(ChannelParams channel_info)
		{
			if (channel_info != null)
			{
				var rpc = new RemoteProcedureCalls(this, channel_info.Connection);

				ServerGeneralSettings ssp = rpc.GetServerSettings();
				if (ssp != null)
				{
					ssp.UseCurrentCameraOrder = true;
					rpc.SetServerSettings(ssp);
				}
			}
		}

		/// <summary>
		/// Sends the client's camera arrangement to the server. The client map is inverted and
		/// entries with a negative value are dropped; for example {0:5, 1:-1, 2:3} becomes {5:0,
		/// 3:2}. The current split is saved in the server settings as well.
		/// </summary>
		private void _SwapServerCameraPositions()
		{
			var client_context_cameraID_positions = _nvrclient.GetCameraIDPositions();

			// swap positions is a collection of <key=server position number, value=client ID position>
			var camera_positions = new Dictionary<int, int>();
			foreach (var kvp in client_context_cameraID_positions)
			{
				if (kvp.Value > -1)
				{
					camera_positions[kvp.Value] = kvp.Key;
				}
			}

			// An empty map is never sent here, since _ResetServerCameraPositions uses an empty map
			// to restore the server's default order.
			if (camera_positions.Count > 0)
			{
				var channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
					rpc.SwapCameraPositions(camera_positions);

					ServerGeneralSettings ssp = rpc.GetServerSettings();
					if (ssp != null)
					{
						ssp.ScreenSplit = _camera_grid.GetSplit();
						rpc.SetServerSettings(ssp);
					}
				}
			}
		}

		/// <summary>
		/// Passing an empty map asks the selected server to go back to its default camera order.
		/// </summary>
		private void _ResetServerCameraPositions()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				rpc.SwapCameraPositions(new Dictionary<int, int>()); // call an empty array to restore defaults
			}

		}

		/// <summary>
		/// Launches a configured external program, found by its menu title. The working directory
		/// is set to the program's folder. A failure to start is shown in a message box rather than
		/// thrown.
		/// </summary>
		private void _StartExternalExeMenuItem(string title, List<SelectionMenu.ExternalExeMenuItem> exe_menu_items)
		{
			SelectionMenu.ExternalExeMenuItem selected = null;
			foreach (var menu_item in exe_menu_items)
			{
				if (menu_item.MenuTitle == title)
				{
					selected = menu_item;
					break;
				}
			}

			if (selected != null)
			{
				// always oncall, not just if setup to topmost
				if (selected.AllowTopMost == true && _IsWindowFullScreen() == true)
				{
					_SetWindowFullScreen(false);
					WindowState = System.Windows.WindowState.Maximized;
				}

				try
				{
					var p = new System.Diagnostics.Process();
					p.StartInfo.FileName = selected.Filename;
					p.StartInfo.WorkingDirectory = Path.GetDirectoryName(p.StartInfo.FileName);
					p.Start();
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, "Error");
				}
			}
		}

		/// <summary>
		/// Edits the client-side caption layout for the selected connection. A placeholder bookmark
		/// with a dummy camera name and number, the stored site notes and the site name is shown
		/// over the first live camera image, or over a 640×480 light-coral fill when no camera is
		/// running. On OK the layout and notes are stored under the connection key and applied to
		/// the live view at once.
		/// </summary>
		private void _SetupCaptions()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
				var b = new VideoBookmark();

				b.CameraID = 0;
				b.CameraName = "Camera Name";
				b.CameraNumber = 1;
				b.EndDate = DateTime.Now;
				b.Notes = ac.Get<string>(ConfigurationSections.SiteNote, channel_info.Connection.GetKey(), string.Empty);
				b.SiteName = channel_info.Connection.SiteName;
				b.SkippedFrames = 0;
				b.StartDate = DateTime.Now;
				b.CreatedbyUsername = string.Empty;

				var snapshot = _nvrclient.GetFirstAvailableCameraImage();
				if (snapshot != null)
				{
					b.Snapshot = snapshot;
				}
				else
				{
					// if no cameras are running at all a default is used
					var gh = new GraphicsHelper();
					b.Snapshot = gh.CreateImageSource(new System.Windows.Size(640, 480), Brushes.LightCoral);
				}

				// get current settings
				var ilp = ac.Get<ImageLayoutParameters>(ConfigurationSections.LiveCaptionParameters, channel_info.Connection.GetKey(), new ImageLayoutParameters());
				b.SetImageLayoutParameters(ilp);

				// open browser, always closed with the 'OK button' so
				var ilc = new ImageLayoutConfiguration();

				ilc.ShowSaveAsDialog = false;
				ilc.ShowSpecialTab = false;
				ilc.AllowHeaderFooter = false;
				ilc.AllowQuality = false;
				ilc.AllowResolution = false;
				ilc.Bookmark = b;
				ilc.Owner = this;
				ilc.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				if (ilc.ShowDialog().Value)
				{
					// save to registry
					ilp = ilc.Bookmark.GetImageLayoutParameters();
					ac.Set(ConfigurationSections.LiveCaptionParameters, channel_info.Connection.GetKey(), ilp);
					ac.Set(ConfigurationSections.SiteNote, channel_info.Connection.GetKey(), ilc.Bookmark.Notes);

					// update the remote client
					_nvrclient.UpdateCaptionLayout(ilp, channel_info.Connection.SiteName, ilc.Bookmark.Notes);
				}
			}
			else
			{
				MessageBox.Show("Failed to get connection");
			}
		}

		/// <summary>
		/// Edits the caption layout stored on the server: it uses the same placeholder bookmark and
		/// snapshot fallback as _SetupCaptions, but reads the current notes and layout from the
		/// server and, on OK, sends the edited bookmark back; nothing is stored locally.
		/// </summary>
		private void _SetupServerCaptions()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var b = new VideoBookmark();

				b.CameraID = 0;
				b.CameraName = "Camera Name";
				b.CameraNumber = 1;
				b.EndDate = DateTime.Now;
				b.SiteName = channel_info.Connection.SiteName;
				b.SkippedFrames = 0;
				b.StartDate = DateTime.Now;
				b.CreatedbyUsername = string.Empty;

				var snapshot = _nvrclient.GetFirstAvailableCameraImage();
				if (snapshot != null)
				{
					b.Snapshot = snapshot;
				}
				else
				{
					// if no cameras are running at all a default is used
					var gh = new GraphicsHelper();
					b.Snapshot = gh.CreateImageSource(new System.Windows.Size(640, 480), Brushes.LightCoral);
				}

				RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);

				// get current settings
				var b2 = rpc.GetLiveViewCaptionLayout();

				b.Notes = b2.Notes;
				b.SetImageLayoutParameters(b2.GetImageLayoutParameters());

				// open browser, always closed with the 'OK button' so
				var ilc = new ImageLayoutConfiguration();

				ilc.ShowSaveAsDialog = false;
				ilc.ShowSpecialTab = false;
				ilc.AllowHeaderFooter = false;
				ilc.AllowQuality = false;
				ilc.AllowResolution = false;
				ilc.Bookmark = b;
				ilc.Owner = this;
				ilc.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				if (ilc.ShowDialog().Value)
				{
					// save to server
					rpc.SetLiveViewCaptionLayout(ilc.Bookmark);
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Failed to get connection");
			}

		}

		/// <summary>
		/// Edits the general client settings under the same key _SaveAppearance uses (connection
		/// key for a single site, multi-site name otherwise). A stored timeout of 0 is shown as 30.
		/// On OK the settings are stored and the ones that apply immediately are applied; the
		/// appearance flags take effect at the next first start.
		/// </summary>
		private void _GeneralSettings()
		{
			string connection_key = string.Empty;
			if (_nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.SingleSite)
			{
				var channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{
					connection_key = channel_info.Connection.GetKey();
				}
			}
			else
			{
				connection_key = _nvrclient.MultiSiteName;
			}


			if (string.IsNullOrWhiteSpace(connection_key) == false)
			{
				var prefs = new WindowPropertyGrid();
				prefs.Owner = this;
				prefs.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
				prefs.ApplicationSettings = ac.Get<ApplicationGeneralSettings>(ConfigurationSections.GeneralApplicationSettings, connection_key, new ApplicationGeneralSettings());
				if (prefs.ApplicationSettings == null)
				{
					prefs.ApplicationSettings = new ApplicationGeneralSettings();
				}
				if (((ApplicationGeneralSettings)prefs.ApplicationSettings).CommunicationLostTimeout == 0)
				{
					((ApplicationGeneralSettings)prefs.ApplicationSettings).CommunicationLostTimeout = 30;
				}

				if (prefs.ShowDialog().Value)
				{
					ac.Set(ConfigurationSections.GeneralApplicationSettings, connection_key, prefs.ApplicationSettings);
					_ApplyGeneralNonSaveOnExitSettings((ApplicationGeneralSettings)prefs.ApplicationSettings);
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Failed to get connection");
			}
		}

		/// <summary>
		/// Shows the local debug log through a SQLite reader, matching the SQLite writer added to
		/// the log in MainWindow_Loaded.
		/// </summary>
		private void _ViewClientLogsDebug()
		{
			var lvi = new WindowSQLLogViewer();
			lvi.LogSqlReader = new LocalLogSQLiteReaderUIHelper();
			lvi.Owner = this;
			lvi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			lvi.ShowDialog();
		}

		/// <summary>
		/// Browses the server's debug and application log folders, including subfolders, through a
		/// remote folder reader.
		/// </summary>
		private void _ViewServerLogsDebug()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var lvi = new WindowLogViewer();
				lvi.LogFolderStructureReaderUIHelper = new RemoteLogFolderStructureReaderUIhelper(lvi, channel_info.Connection);
				lvi.GetDebugLogFolders = true;
				lvi.GetApplicationLogFolders = true;
				lvi.Owner = this;
				lvi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				lvi.AllowSubFolderQuery = true;
				lvi.ShowDialog();
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Failed to get connection");
			}
		}

		/// <summary>
		/// Browses only the server's application log folders, with the column changes the inline
		/// comments describe.
		/// </summary>
		private void _ViewServerLogsApplication()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var lvi = new WindowLogViewer();
				lvi.LogFolderStructureReaderUIHelper = new RemoteLogFolderStructureReaderUIhelper(lvi, channel_info.Connection);
				lvi.Title = "Application Logs";
				lvi.ColumnHeaders[3] = "Category"; // replace Servicename - nvrclient.exe, ptzservice.exe, nvrservice.exe
				lvi.HiddenColumns.AddRange(new int[] { 0, 2 }); // thread, function
				lvi.GetDebugLogFolders = false;
				lvi.GetApplicationLogFolders = true;
				lvi.Owner = this;
				lvi.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				lvi.AllowSubFolderQuery = true;
				lvi.ShowDialog();
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Failed to get connection");
			}
		}

		/// <summary>
		/// Edits the server's settings in a property grid. The settings object is marked as edited
		/// from a remote client and given a property bag holding a remote file browser helper and
		/// this window as owner. On OK it is sent back as ServerGeneralSettings; if reading fails
		/// the user sees a connection failure.
		/// </summary>
		private void _ServerSettings()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				var prefs = new WindowPropertyGrid();
				prefs.Owner = this;
				prefs.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				var ssp = rpc.GetServerSettings();

				if (ssp != null)
				{
					prefs.ApplicationSettings = ssp;
					if (prefs.ApplicationSettings == null)
					{
						prefs.ApplicationSettings = new ApplicationGeneralSettings();
					}
					prefs.ApplicationSettings.IsConfigurationOnRemoteClient = true;
					prefs.ApplicationSettings.TypeEditorPropertyBag = new BasicPropertyBag();
					prefs.ApplicationSettings.TypeEditorPropertyBag.Set("filefolderbrowseruihelper", new RemoteFileBrowserUIHelper(this, channel_info.Connection));
					prefs.ApplicationSettings.TypeEditorPropertyBag.Set("owner", this);

					if (prefs.ShowDialog().Value)
					{
						rpc.SetServerSettings(prefs.ApplicationSettings as ServerGeneralSettings);
					}
				}
				else
				{
					MessageBox.Show("Connection Failure.");
				}
			}
			else
			{
				MessageBox.Show("Connection Failure.");
			}
		}

		/// <summary>
		/// Asks which restart to perform and issues the matching remote call: the NVR software, the
		/// capture devices (given an empty device list), or the server machine; cancelling does
		/// nothing.
		/// </summary>
		private void _ShowRestartOptions()
		{
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				var srestart = new WindowServerRestartOptions();
				srestart.Owner = this;
				srestart.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				if (srestart.ShowDialog().Value)
				{
					switch (srestart.RestartMethod)
					{
						case WindowServerRestartOptions.ServerRestartMethod.RestartNVRSoftware:
							{
								rpc.RestartNVRSoftware();
								break;
							}
						case WindowServerRestartOptions.ServerRestartMethod.RestartDevices:
							{
								rpc.RestartCapture(new List<int>());
								break;
							}
						case WindowServerRestartOptions.ServerRestartMethod.RestartServer:
							{
								rpc.RestartNVRMachine();
								break;
							}
						default:
							break;
					}
				}
			}
		}

		/// <summary>
		/// Applies the settings that take effect at once: hot keys, function keys, debug log age
		/// and enable flag (an age of 60 minutes keeps an hour of archives), the bottom labels, and
		/// automatic resolution control. When automatic control is off, the stored resolution for
		/// the selected connection is sent, defaulting to 2. Last, it sets whether the grid keeps
		/// the last image of each camera.
		/// </summary>
		private void _ApplyGeneralNonSaveOnExitSettings(ApplicationGeneralSettings app_settings)
		{
			// hot keys
			_hot_keys_enabled = app_settings.HotKeys;

			// function keys
			_function_keys_enabled = app_settings.FunctionKeys;

			// debug log on local instance
			Log.SetOldestLogFileArchiveTime(new TimeSpan(0, app_settings.DebugLogAgeMinutes, 0));
			Log.EnableLog(app_settings.EnableDebugLog);

			// bottom labels
			LabelCurrentUser.Visibility = app_settings.ShowCurrentUser ? Visibility.Visible : Visibility.Collapsed;
			LabelDateAndTime.Visibility = app_settings.ShowDateTime ? Visibility.Visible : Visibility.Collapsed;
			LabelCurrentHost.Visibility = app_settings.ShowConnection ? Visibility.Visible : Visibility.Collapsed;
			LabelCurrentSiteName.Visibility = app_settings.ShowSiteName ? Visibility.Visible : Visibility.Collapsed;

			// apply the remote adjustment settings
			_nvrclient.UpdateAutoResolutionControl(app_settings.AutomaticResolutionControl,
				app_settings.AutomaticResolutionControlSplit,
				app_settings.AutomaticResolutionControlValue);

			// if not automatic reset to the value in memory
			if (app_settings.AutomaticResolutionControl == false)
			{
				var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
				var channel_info = _nvrclient.GetSelectedChannelInformation();

				if (channel_info != null)
				{
					_nvrclient.ChangeTransmitResolution(ac.Get<int>(ConfigurationSections.Live_Resolution_IntDictionary, channel_info.Connection.GetKey(), 2));
				}
			}

			_nvrclient.CacheLastImageInCameraGrid = app_settings.CacheLastImageInCameraGrid;
		}

		/// <summary>
		/// Shows a picker of the server's active cameras and makes the chosen one fill the grid.
		/// The server is queried inside a progress dialog; the lambda fills active_cameras and
		/// camera_names, which are read only after ShowDialog returns. Each key is a server device
		/// id mapped to a local channel for its sample image, with a 640×480 black image when there
		/// is no sample.
		/// </summary>
		private void _FindCamera()
		{
			ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var wcs = new WindowCameraSelection();
				wcs.Owner = this;
				wcs.SingleClickSelection = true;						// quick return
				wcs.Height = wcs.Owner.ActualHeight / 2;				// match main window
				wcs.WindowStyle = System.Windows.WindowStyle.ToolWindow;
				wcs.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				var active_cameras = new Dictionary<int, int>();
				var camera_names = new Dictionary<int, string>();

				AsyncProgressDialog.ShowDialog(this, new ProgressCallbackDelegate((state, async_cb) =>
				{
					async_cb.Invoke("One Moment...");

					var rpc = new RemoteProcedureCalls(null, channel_info.Connection);

					active_cameras = rpc.GetActiveDevicess();
					camera_names = rpc.GetCameraNames("CAMERAIDS");

					return true;
				}), null);

				// build the list of camerasources for selection and camera names for display and ids in the local mapping
				foreach (var kvp in active_cameras)
				{
                    var camera_sample = _nvrclient.GetChannel(channel_info.Connection, kvp.Key);
					var camerasource = camera_sample.HasValue == true ? _nvrclient.DisplayFilter.SampleImages.GetSample(camera_sample.Value) : null;

					var gh = new GraphicsHelper();
					if (camerasource == null)
					{
						// black background
						var w = 640;
						var h = 480;
						camerasource = gh.CreateImageSource(new System.Windows.Size(w, h), Brushes.Black);
					}

					wcs.AddSampleImage(kvp.Key, camerasource, camera_names.ContainsKey(kvp.Key) ? camera_names[kvp.Key] : string.Empty, false);
				}

				if (wcs.ShowDialog().Value == true)
				{
					// The picker returns the server's device id, so it is mapped back to a local
					// channel; an id with no channel on this connection gives an error message.
					var c = _nvrclient.GetChannel(channel_info.Connection, wcs.SelectedImageID); // id is deviceid from remote rpc

                    if (c.HasValue == true)
					{
						_SetCameraFullScreen(c.Value);
					}
					else
					{
						SelectionMenuHelper.ShowDialogOk(this, "Error Selecting Camera");
					}
				}
			}
			else
			{
				SelectionMenuHelper.ShowDialogOk(this, "No Active Connections");
			}
		}

		/// <summary>
		/// Fills the grid with the camera at a local content position. The grid is first set to 36
		/// so that position's container exists; when it is found it is selected and the split
		/// becomes "1", otherwise the earlier split is restored. Starting on "9" with the camera at
		/// position 20, for example, the container is found under 36 and the grid ends on "1"
		/// showing it.
		/// </summary>
		void _SetCameraFullScreen(int position)
		{
            // backup
			var current_split = _camera_grid.GetSplit();

			// go to max resolution to select the container by contentid (prevent accidental trapping of an inactive container)
			_camera_grid.SetSplit("36");
			var container = _camera_grid.GetDisplayElementFromContentID(position);
			if (container != null)
			{
				// change the user selection surface
				_camera_grid.SetSelectedByPosition(container.Index);

				// set the max resolution (of the child windows)
				_camera_grid.SetSplit("1");
			}
			else
			{
				_camera_grid.SetSplit(current_split);
			}
		}

		/// <summary>
		/// Hands the selected channel's connection to the transfer manager, which runs the file
		/// upload; without a selection the user is asked to select a camera.
		/// </summary>
		void _FileUpload()
		{
			ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				var rpc = new BookmarkTransferManager();
				rpc.FileUpload(channel_info.Connection, this);
			}
			else
			{
				MessageBox.Show("Select a camera to upload the file.");
			}
		}

		/// <summary>
		/// Opens at most one non-modal resolution window. The new window counts itself in
		/// _AlreadyOpen, so only a second match means one is already open. The window starts at the
		/// resolution stored for the connection, falling back to the client's current value, and
		/// each change is applied and stored through wres_ResolutionValueChanged.
		/// </summary>
		void _ChangeResolution()
		{
			var wres = new WindowAdjustLiveResolution();
			if (_AlreadyOpen(wres.Title) == false)
			{
				int res = _nvrclient.GetTransmitResolution();
				var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
				var channel_info = _nvrclient.GetSelectedChannelInformation();

				if (channel_info != null)
				{
					res = ac.Get<int>(ConfigurationSections.Live_Resolution_IntDictionary, channel_info.Connection.GetKey(), res);

					wres.Owner = this;
					wres.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					wres.Resolution = res;
					wres.ResolutionValueChanged += wres_ResolutionValueChanged;
					wres.Show();
				}
			}
		}

		/// <summary>
		/// Each change is sent to the client at once and stored under the selected connection's
		/// key; with no selected channel it is applied but not stored.
		/// </summary>
		void wres_ResolutionValueChanged(object sender, WindowAdjustLiveResolution.ResolutionEventArgs e)
		{
			_nvrclient.ChangeTransmitResolution(e.Resolution);
			var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
			var channel_info = _nvrclient.GetSelectedChannelInformation();

			if (channel_info != null)
			{
				ac.Set(ConfigurationSections.Live_Resolution_IntDictionary, channel_info.Connection.GetKey(), e.Resolution);
			}
		}

		/// <summary>
		/// Edits motion regions for the selected channel, or another region as the inline comment
		/// says. Points are read from the server with the read flag set, and written back after the
		/// dialog with the flag cleared. Cancelling sends null as the points.
		/// </summary>
		void _MotionSetup()
		{
            ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation(false); // selected or any region
			if (channel_info != null)
			{
				WindowMotion wmotion = new WindowMotion();
				wmotion.Owner = this;
				wmotion.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
				wmotion.RPC = rpc;
				wmotion.MotionPoints = rpc.MotionConfiguration(channel_info.DeviceID, true, null);
				wmotion.CameraNumber = channel_info.DeviceID;

				List<System.Windows.Point> new_motion_points = null;
				if (wmotion.ShowDialog().Value == true)
				{
					new_motion_points = wmotion.MotionPoints;
				}

				// update server's motion points
				rpc.MotionConfiguration(channel_info.DeviceID, false, new_motion_points);
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		/// <summary>
		/// Edits mask rectangles for the selected live camera. The selector's ID is the local
		/// channel, which the image hook uses, while the masks are read from and saved to the
		/// server by device id. The pre-mask hook is removed after the dialog, whether or not it
		/// was accepted.
		/// </summary>
		void _MaskArea()
		{
			var cte = _camera_grid.GetSelected();
			if (cte != null && cte.ContentID != -1)
			{
				ChannelParams channel_info = _nvrclient.GetSelectedChannelInformation();
				if (channel_info != null)
				{

                    WindowAreaSelector wmaskarea = new WindowAreaSelector();
					wmaskarea.Owner = this;
					wmaskarea.WindowStartupLocation = WindowStartupLocation.CenterOwner;
					wmaskarea.ID = channel_info.Channel;
					wmaskarea.AllowMultipleRectangles = true;
					wmaskarea.RectangleFillColour = Brushes.Black;
					wmaskarea.ShowText = false;
					wmaskarea.ImageSourceLoaded += areaselect_MaskAreaSelector_ImageSourceLoaded;

					var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
					wmaskarea.MultiRectangleCommand = rpc.GetMaskAreas(channel_info.DeviceID);

					if (wmaskarea.ShowDialog().Value == true)
					{
						rpc.SetMaskAreas(channel_info.DeviceID, wmaskarea.MultiRectangleCommand);
					}

					_nvrclient.DisplayFilter.RemoveHookedImageDisplaySurface(channel_info.Channel);
				}
			}
			else
			{
				_ShowInvalidSelectionDialog();
			}
		}

		void areaselect_MaskAreaSelector_ImageSourceLoaded(object sender, EventArgs e)
		{
			// The image's Tag must hold the channel number as an int; it selects which channel's
			// pre-mask frames are drawn into the selector.
			_nvrclient.DisplayFilter.HookPreMaskedImageDisplaySurface((int)((System.Windows.Controls.Image)sender).Tag, sender as System.Windows.Controls.Image);
		}

		bool _progresscb(object state, ProgressUIUpdateCallbackDelegate async_cb)
		{
			async_cb.Invoke("Starting...");
			System.Threading.Thread.Sleep(3000);
			async_cb.Invoke("Done!");
			return false;
		}

		/// <summary>
		/// Counts open windows whose title contains the given text and reports true only for two or
		/// more matches; a blank title always gives false.
		/// </summary>
		bool _AlreadyOpen(string title)
		{
			int count = 0;
			if (string.IsNullOrWhiteSpace(title) == false)
			{
				foreach (var window in Application.Current.Windows)
				{
					if (((Window)window).Title.Contains(title))
					{
						count++;
					}
				}
			}
			return count > 1;
		}

        /// <summary>
        /// Opens the camera setup window on the right server. Single-site with no position uses the
        /// selected channel; a given position uses that grid position's channel, falling back to
        /// the selected channel; multi-site with no position uses the selected channel. Devices are
        /// loaded from the server, and after OK the saved devices are sent, modified devices
        /// restarted and deleted ones stopped. A missing channel shows the invalid-selection
        /// message; unreadable server settings end the method without a message.
        /// </summary>
        private void _SetupCameras(int? selected_position)
        {
            ChannelParams channel_info = null;
            if (_nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.SingleSite && selected_position.HasValue == false)
            {
                // this is the single connection mode
                channel_info = _nvrclient.GetSelectedChannelInformation();
            }
            else if (selected_position.HasValue == true)
            {
                // this is the single position passed as a context menu multi site command.  or multi site not init
                channel_info = _nvrclient.GetChannelInformation(selected_position.Value); // top right
                if (channel_info == null)
                {
                    // if not initialized the GetChannelInformation will fail (but is expected to use) so use the multi site findport fallback to get the right connection (this works but is 'lazy')
                    channel_info = _nvrclient.GetSelectedChannelInformation();
                }
            }
            else if (_nvrclient.SiteConnectionMode == NVRClientMulti.ConnectionMode.MultiSite)
            {
                // this is the multi site context menu launched from an image sample passing the absent selected_position
                channel_info = _nvrclient.GetSelectedChannelInformation();
            }

            if (channel_info != null)
            {
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);
                var wsetup = new WindowCameraSetup();
                var server_settings = rpc.GetServerSettings();
                if (server_settings != null)
                {
                    wsetup.Owner = this;
                    wsetup.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    // load the devices directly from the server to be sure
                    wsetup.DevicesToEdit = rpc.LoadDevices();

                    // load sample images into the device list
                    foreach (var device in wsetup.DevicesToEdit)
                    {
                        // Only active devices with a local channel get a snapshot, taken from the
                        // display filter's latest sample for that channel.
                        if (device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false) == true)
                        {
                            var camera_id = _nvrclient.GetChannel(channel_info.Connection, device.ID);
                            if (camera_id.HasValue == true)
                            {
                                device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.SNAPSHOT, _nvrclient.DisplayFilter.SampleImages.GetSample(camera_id.Value));
                            }
                        }
                    }

                    // The server's show flags are inverted into the window's hide flags, so a
                    // resolution column appears only when the server enables it.
                    wsetup.HideDecodeResolution = server_settings.ShowDecodeResolution == false;
                    wsetup.HideDisplayResolution = server_settings.ShowDisplayResolution == false;
                    wsetup.HideRecordResolution = server_settings.ShowRecordResolution == false;

                    // set the selected item
                    int? localid = selected_position;
                    // The grid position is converted to the server's device id so the window can
                    // preselect that camera; a position with no channel is passed on unchanged.
                    if (localid.HasValue == true && _nvrclient.GetChannelInformation(localid.Value) != null)
                    {
                        localid = _nvrclient.GetChannelInformation(localid.Value).DeviceID; // contextual position to device id
                    }
                    wsetup.SelectedCameraNumberOrID = localid; // if selected

                    wsetup.MaximumSupportedCameras = rpc.GetMaximumSupportedCameras();
                    // The handlers are removed and added again so each is subscribed once.
                    wsetup.VirtualCameraParamsRequested -= wsetup_VirtualCameraParamsRequested;
                    wsetup.VirtualCameraParamsRequested += wsetup_VirtualCameraParamsRequested;
                    wsetup.RemoteNVRParamsRequested -= wsetup_RemoteNVRParamsRequested;
                    wsetup.RemoteNVRParamsRequested += wsetup_RemoteNVRParamsRequested;

                    wsetup.DeviceDiscoveryUIHelper = new DiscoveryUIHelper(rpc);
                    if (wsetup.ShowDialog().Value)
                    {
                        rpc.SaveDevices(wsetup.DevicesToSave);

                        var changes = wsetup.GetModifiedDevices();
                        var deletes = wsetup.GetDeletedDevices();

                        if (changes.Count > 0 || deletes.Count > 0)
                        {
                            if (changes.Count > 0)
                            {
                                rpc.RestartCapture(changes);
                            }

                            if (deletes.Count > 0)
                            {
                                rpc.StopCapture(deletes);
                            }
                        }
                    }
                }
            }
            else
            {
                _ShowInvalidSelectionDialog();
            }
        }

        /// <summary>
        /// Logs in to another NVR through the selected server and collects its cameras for the
        /// setup window. All queries go through the selected server's Routed calls inside a
        /// progress dialog. The request is cancelled when the login fails, there is no selection,
        /// the remote server reports no active cameras, or its settings cannot be read. Otherwise
        /// the cameras, names, one sample image each, serial number and site name are returned in
        /// RemoteNVRParams.
        /// </summary>
        void wsetup_RemoteNVRParamsRequested(object sender, WindowCameraSetup.RemoteNVRParamsEventArgs e)
        {
            var channel_info = _nvrclient.GetSelectedChannelInformation();
            if (channel_info != null)
            {
                e.Connection = _DoRemoteNVRLogin((Window)sender, e.Connection);
            }
            else
            {
                e.Connection = null;
            }

            if (e.Connection != null)
            {
                AsyncProgressDialog.ShowDialog(this, new ProgressCallbackDelegate((state, async_cb) =>
                {
                    async_cb.Invoke("Getting Active Devices From " + e.Connection.Host);

                    var rpc = new RemoteProcedureCalls(null, channel_info.Connection);

                    // devices to display in the window
                    var activecameras = rpc.RoutedGetActiveDevices(e.Connection);
                    async_cb.Invoke("Getting Camera Names From " + e.Connection.Host);
                    var cameranames = rpc.RoutedGetCameraNames(e.Connection);
                    var samples = new List<SampleImageSource>();
                    async_cb.Invoke("Getting Server Info From " + e.Connection.Host);
                    var settings = rpc.RoutedGetServerSettings(e.Connection);

                    e.Cancel = activecameras.Count() == 0;
                    if (e.Cancel == false)
                    {
                        e.Cancel = settings == null;
                    }

                    if (e.Cancel == false)
                    {
                        e.Cancel = samples == null;
                    }


                    if (cameranames == null)
                    {
                        cameranames = new Dictionary<int, string>();
                    }

                    if (e.Cancel == false)
                    {
                        int count = 1;
                        foreach (var activedevice in activecameras)
                        {
                            async_cb.Invoke("Getting " + count.ToString() + " of " + activecameras.Count.ToString() + " Sample Images From " + e.Connection.Host);
                            var d = new SampleImageSource(rpc.RoutedGetSampleImage(e.Connection, activedevice.Key, 4));
                            d.ID = activedevice.Key;
                            d.CameraNumber = activedevice.Value;
                            // Cameras without a name are labelled from their zero-based number, so
                            // camera number 0 becomes "Camera # 1".
                            d.Name = cameranames.ContainsKey(activedevice.Key) ? cameranames[activedevice.Key] : "Camera # " + (d.CameraNumber + 1).ToString();
                            samples.Add(d);

                            count++;
                        }

                        e.RemoteNVRParams["activecameras"] = activecameras;
                        e.RemoteNVRParams["cameranames"] = cameranames;
                        e.RemoteNVRParams["sampleimages"] = samples;
                        e.RemoteNVRParams["serialnumber"] = settings.SerialNumber;
                        e.RemoteNVRParams["sitename"] = settings.SiteName;
                    }
                    else
                    {
                        async_cb.Invoke("Error Getting Info From " + e.Connection.Host);
                    }

                    // The progress callback returns true only when the data was gathered;
                    // e.Cancel, set inside the lambda, is what the setup window reads afterwards.
                    return !e.Cancel;
                }), null);
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs the routed login for a remote NVR using its own stored set of remember flag, last
        /// connection and previous logins, kept in one dictionary under the "remember",
        /// "lastconnection" and "previous" keys. A connection passed in means an earlier link was
        /// disconnected and is re-logged; with none and remember on, the last connection is
        /// offered. After a successful login the flag and previous logins are saved, and the last
        /// connection only when remembering. A failed or cancelled login stores nothing and returns
        /// null.
        /// </summary>
        private ConnectionInformation _DoRemoteNVRLogin(Window owner, ConnectionInformation connection)
        {
            var remember = @"remember";
            var lastconnection = "lastconnection";
            var previous = "previous";

            var ac = new ApplicationConfigurationStorage<ConfigurationSections>();
            var general_settings = ac.Get<Dictionary<string, object>>(ConfigurationSections.Remote_Server_Login_General_Settings, new Dictionary<string, object>());

            bool bremember = false;
            if (general_settings.ContainsKey(remember) == true)
            {
                bremember = (bool)general_settings[remember];
            }

            ConnectionInformation last_connection = null;
            if (bremember == true && general_settings.ContainsKey(lastconnection) == true)
            {
                last_connection = (ConnectionInformation)general_settings[lastconnection];
            }

            Dictionary<string, ConnectionInformation> previous_logins = new Dictionary<string, ConnectionInformation>();
            if (general_settings.ContainsKey(previous) == true)
            {
                previous_logins = (Dictionary<string, ConnectionInformation>)general_settings[previous];
            }

            bool is_controldisconnected = (connection != null);
            if (bremember == true && connection == null)
            {
                connection = last_connection;
            }

            var channel_info = _nvrclient.GetSelectedChannelInformation();
            var rpc = new RemoteProcedureCalls(this, channel_info.Connection);
            var di = new DiscoveryUIHelper(rpc);
            var rl = new RoutedLoginUIHelper(rpc);

            // remember is a ref in this call
            connection = ValriRen.RemoteAccess.LoginHelper.DoLogin(owner, ref bremember, connection, previous_logins, rl, is_controldisconnected, false, di);

            if (connection != null)
            {
                general_settings[remember] = bremember;

                if (connection != null)
                {
                    // backup
                    var username = connection.User;

                    // store the connection in the credentials
                    previous_logins[connection.GetKeyNoPortIfDefault()] = connection;

                    // The user is removed only while the settings are saved and restored
                    // afterwards, so the returned connection keeps its credentials.
                    if (bremember == false)
                    {
                        connection.User = null;
                    }
                    else
                    {
                        general_settings[lastconnection] = connection;
                    }

                    general_settings[previous] = previous_logins;

                    // backup, save and restore
                    ac.Set(ConfigurationSections.Remote_Server_Login_General_Settings, general_settings);
                    connection.User = username;
                }
            }

            return connection;
        }

        /// <summary>
        /// Local and Server Camera Name Selection.
        /// </summary>
        private void _NameCameras()
        {
            var channel_info = _nvrclient.GetSelectedChannelInformation();
            if (channel_info != null)
            {
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);
                var wcamname = new WindowCameraNames();
                wcamname.Owner = this;
                wcamname.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool atleast1camera = false;

                var devices = rpc.LoadDevices();

                foreach (var device in devices)
                {
                    if (device.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false) == true)
                    {
                        var camera_number = device.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1);
                        var camera_id = _nvrclient.GetChannel(channel_info.Connection, device.ID);
                        if (camera_id.HasValue == true)
                        {
                            atleast1camera = true;
                            wcamname.AddCameraImage(device.ID, _nvrclient.DisplayFilter.SampleImages.GetSample(camera_id.Value), device.FriendlyName, "Camera # " + (camera_number + 1).ToString());
                        }
                    }
                }

                // With no active camera that has a local channel the dialog is not shown at all.
                if (atleast1camera == true)
                {
                    if (wcamname.ShowDialog().Value)
                    {
                        // track changes
                        List<int> changes = new List<int>();

                        // store to original device objects (friendlyname)
                        foreach (var device in devices)
                        {
                            if (wcamname.Names.ContainsKey(device.ID) == true && device.FriendlyName != wcamname.Names[device.ID])
                            {
                                changes.Add(device.ID);
                                device.FriendlyName = wcamname.Names[device.ID];
                                if (string.IsNullOrEmpty(device.FriendlyName) == false)
                                {
                                    device.FriendlyName = device.FriendlyName.Trim();
                                }
                            }
                        }

                        if (changes.Count > 0)
                        {
                            // save server
                            rpc.SaveDevices(devices); // save all

                            // dynamically change client after save to server
                            rpc.RestartCapture(changes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user choose one of the client's devices as the source for a virtual camera,
        /// then pick an area on it; the command from _SelectImageArea is returned through the event
        /// args, and cancelling the picker leaves VirtualCommand untouched.
        /// </summary>
        void wsetup_VirtualCameraParamsRequested(object sender, WindowCameraSetup.VirtualCameraParamsEventArgs e)
        {
            var wcs = new WindowCameraSelection();
            wcs.Owner = this;
            wcs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var devices = _nvrclient.GetDevices(); // from local nvr client context
            foreach (var device in devices)
            {
                wcs.AddSampleImage(device.ID, _nvrclient.DisplayFilter.SampleImages.GetSample(device.ID), device.FriendlyName, false);
            }

            if (wcs.ShowDialog().Value)
            {
                e.VirtualCommand = _SelectImageArea(wcs.SelectedImageID);
            }
        }

        /// <summary>
        /// Lets the user select an area on one camera and returns the selector's command. An id of
        /// -1 means the grid's current selection. Null is returned when the dialog is cancelled or
        /// there is no live content; the image hook is removed after the dialog either way.
        /// </summary>
        private Uri _SelectImageArea(int id)
        {
            var cte = (id != -1 ? _camera_grid.GetDisplayElementFromContentID(id) : _camera_grid.GetSelected());
            Uri cmd = null;
            if (cte != null && cte.ContentID != -1)
            {
                var wareasel = new WindowAreaSelector();
                wareasel.Owner = this;
                wareasel.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wareasel.ID = cte.ContentID;
                wareasel.ImageSourceLoaded += areaselect_ImageSourceLoaded;
                if (wareasel.ShowDialog().Value)
                {
                    cmd = wareasel.Command;
                }
                _nvrclient.DisplayFilter.RemoveHookedImageDisplaySurface(cte.ContentID);
            }
            return cmd;
        }

        /// <summary>
        /// Connects the area selector's image to a live stream: the grid selection when the image
        /// has no Tag, otherwise the content id held in Tag as an int.
        /// </summary>
        void areaselect_ImageSourceLoaded(object sender, EventArgs e)
        {
            if (((System.Windows.Controls.Image)sender).Tag == null)
            {
                // default into the live camera grid selection
                var cte = _camera_grid.GetSelected();
                _nvrclient.DisplayFilter.HookImageDisplaySurface(cte.ContentID, sender as System.Windows.Controls.Image);
            }
            else
            {
                // called at least once when set up
                _nvrclient.DisplayFilter.HookImageDisplaySurface((int)((System.Windows.Controls.Image)sender).Tag, sender as System.Windows.Controls.Image);
            }
        }

        /// <summary>
        /// Runs the quick camera setup on the selected server. The window gets the existing
        /// devices, the "encoder" and "rtsp" templates, the camera limit and a discovery helper.
        /// After OK the devices are saved, then deleted ones stopped and modified ones restarted,
        /// with both lists sent as returned.
        /// </summary>
        void _SetupCamerasQuick()
        {
            var channel_info = _nvrclient.GetSelectedChannelInformation();
            if (channel_info != null)
            {
                RemoteProcedureCalls rpc = new RemoteProcedureCalls(this, channel_info.Connection);
                var window_auto = new WindowQuickCameraSetup();
                window_auto.ExistingDevices = rpc.LoadDevices();
                var templates = rpc.GetQuickSetupTemplates();
                window_auto.QuickSetupConfigEncoder = templates["encoder"];
                window_auto.QuickSetupConfigRTSPCamera = templates["rtsp"];
                window_auto.MaximumSupportedCameras = rpc.GetMaximumSupportedCameras();
                window_auto.Owner = this;
                window_auto.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window_auto.DeviceDiscoveryUIHelper = new DiscoveryUIHelper(rpc);

                window_auto.FindDevicesOfType = 2;

                if (window_auto.ShowDialog().Value)
                {
                    rpc.SaveDevices(window_auto.DevicesToSave);
                    List<int> changes = window_auto.GetModifiedDevices();
                    List<int> deletes = window_auto.GetDeletedDevices();

                    rpc.StopCapture(deletes);
                    rpc.RestartCapture(changes);
                }
            }
        }

        /// <summary>
        /// Opens the user manager bound to the selected channel's server; the window object is
        /// created first but shown only when a channel is selected.
        /// </summary>
        private void _UserManagement()
		{
			var wuser = new ValriRen.NVR.UI.ClientServerCommon.UserInterface();
			var channel_info = _nvrclient.GetSelectedChannelInformation();
			if (channel_info != null)
			{
				wuser.UserManagerUIHelper = new RemoteUserManagerUIHelper(this, channel_info.Connection);
				wuser.Owner = this;
				wuser.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				wuser.ShowDialog();
			}
		}

		/// <summary>
		/// Returns whether the selected channel's user holds the authority; the second argument is
		/// passed to GetSelectedChannelInformation. With no channel the result is false. When
		/// dialogs are on, a missing channel shows "Please select an active camera" and then the
		/// "not authorized" message as well, so the user sees both in turn.
		/// </summary>
		bool _UserAuthorization(UserAuthority authority, bool any_channel_info_on_null_if_singlesite = false, bool show_reject_dialog = true)
		{
			bool user_authorized = false;
			var channel_info = _nvrclient.GetSelectedChannelInformation(any_channel_info_on_null_if_singlesite);
			if (channel_info != null)
			{
				user_authorized = channel_info.Connection.User.IsAuthorized(authority);
			}
			else if (show_reject_dialog == true)
			{
				MessageBox.Show("Please select an active camera", "Nothing Selected");
			}

			if (user_authorized == false && show_reject_dialog == true)
			{
				MessageBox.Show("User is not authorized to use this feature.", "No Access");
			}
			return user_authorized;
		}

		private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			
		}

		// to preserve the previous configuration when switching modes
		// interfaces are created on first entry to avoid loading these resources on startup
		void _TurnOfffSearchInterface()
		{
			SearchUIUniversal.SetSearchInterfaceVisible = false;
			SearchUIUniversal.StopPlay();

			if (SearchUIUniversal.Player != null)
			{
				// save the timings as there is no de-init function for search ui player on terminate
				((RemotePlayerUIHelper)SearchUIUniversal.Player).SaveTimeCache();
			}
		}

		/// <summary>
		/// Enters the search view for the selected channel's server when the user holds search
		/// authority. Live streaming is stopped first. The live samples are remapped from local ids
		/// to server device ids as the player's loading images. A new player is created on each
		/// entry and the search starts at the current time. Both bookmark interfaces are given the
		/// user and an RPC object for the same connection.
		/// </summary>
		private bool _SwitchToSearchInterface()
		{
			bool valid = false;

			var channel_info = _nvrclient.GetSelectedChannelInformation();
			valid = channel_info != null;

			if (valid == true)
			{
				valid = _UserAuthorization(UserAuthority.TcpSearch, true, true);
			}

			if (valid == true)
			{
				// stop live interface
				_nvrclient.Stop();

				ConnectionInformation connection = channel_info.Connection;
				var channel_camera_position = _nvrclient.GetCameraIDPositions();

				// make up the device sample image mapping for the initial loading screen
				Dictionary<int, BitmapSource> sample_images = new Dictionary<int, BitmapSource>();
				// Devices with no server id are skipped, so the map holds only cameras the server
				// can play back.
				foreach (var device in _nvrclient.GetDevices(channel_info))
				{
                    var remote_camera_id = _nvrclient.GetRemoteDeviceID(device.ID);
                    int? postion_camera_id = device.ID;
					if (remote_camera_id.HasValue == true)
					{
						sample_images[remote_camera_id.Value] = _nvrclient.DisplayFilter.SampleImages.GetSample(postion_camera_id.Value);
					}
				}

				SearchUIUniversal.LocalSearchInterface = false;

				// search interface is created and loaded when used to save resources
				SearchUIUniversal.Player = new RemotePlayerUIHelper(this, connection, _nvrclient.GetDeviceProperties(connection), channel_camera_position, sample_images);

				SearchUIUniversal.AreaSearchUIHelper = (_nvrclient.GetServerVersion(connection) >= MIN_VERSION_FOR_AREASEARCH ? new AreaSearchRemoteUIHelper(this, connection) : null);

				SearchUIUniversal.InitSearch(DateTime.Now); // current time on start (passed through)

				BookmarkUI.CurrentUser = connection.User;
				BookmarkUI.RPC = new RemoteProcedureCalls(this, connection);

				_bookmark_uihelper.CurrentUser = channel_info.Connection.User;
				_bookmark_uihelper.RPC = new RemoteProcedureCalls(this, channel_info.Connection);

				_bookmark_uihelper.Devices = _nvrclient.GetDevices();
				foreach (var device in _bookmark_uihelper.Devices)
				{
					_bookmark_uihelper.SampleImages[device.ID] = _nvrclient.DisplayFilter.SampleImages.GetSample(device.ID);
				}

				SearchUIUniversal.SetSearchInterfaceVisible = true; // must be last after setting up the interface instance
			}

			return valid;
		}

		/// <summary>
		/// Enters the legacy bookmark view after a bookmark-authority check; search playback and
		/// live streaming are stopped first, then the view gets the user and an RPC object for the
		/// selected connection.
		/// </summary>
		private bool _SwitchToBookmarkInterface()
		{
			bool valid = false;

			var channel_info = _nvrclient.GetSelectedChannelInformation();
			valid = channel_info != null;

			if (valid == true)
			{
				valid = _UserAuthorization(UserAuthority.TcpBookmark, true, true);
			}

			if (valid == true)
			{
				_TurnOfffSearchInterface();

				_nvrclient.Stop();
				BookmarkUI.CurrentUser = channel_info.Connection.User;
				BookmarkUI.RPC = new RemoteProcedureCalls(this, channel_info.Connection);
			}

			return valid;
		}

        /// <summary>
        /// Same as _SwitchToBookmarkInterface for the V2 view, which also receives the client's
        /// device list and the latest sample image of each device.
        /// </summary>
        private bool _SwitchToV2BookmarkInterface()
        {
            bool valid = false;

            var channel_info = _nvrclient.GetSelectedChannelInformation();
            valid = channel_info != null;

            if (valid == true)
            {
                valid = _UserAuthorization(UserAuthority.TcpBookmark, true, true);
            }

            if (valid == true)
            {
                _TurnOfffSearchInterface();

                _nvrclient.Stop();
                _bookmark_uihelper.CurrentUser = channel_info.Connection.User;
                _bookmark_uihelper.RPC = new RemoteProcedureCalls(this, channel_info.Connection);


                _bookmark_uihelper.Devices = _nvrclient.GetDevices();
                foreach (var device in _bookmark_uihelper.Devices)
                {
                    _bookmark_uihelper.SampleImages[device.ID] = _nvrclient.DisplayFilter.SampleImages.GetSample(device.ID);
                }
            }

            return valid;
        }


        /// <summary>
        /// Always succeeds: it stops the search view and restarts streaming without the first-start
        /// flag, so the stored window appearance is not applied again.
        /// </summary>
        private bool _SwitchToLiveViewInterface()
		{
			bool valid = true;

			// stop search interface
			_TurnOfffSearchInterface();

			// restart live interface
			_StartConnections(false);

			return valid;
		}

		/// <summary>
		/// A new TabCancellationHelper is made for each press and raises
		/// TabCancellationHelperEvent, so the tab switch can be refused before the tab changes.
		/// Other methods call this handler directly with null event args to enter the search view.
		/// </summary>
		private void tabItemSearch_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var tab_cancel_helber = new AlraNia.Utilities.TabCancellationHelper();
			tab_cancel_helber.TabCancellationHelperEvent += tab_cancel_helber_TabCancellationHelperEvent;
			tab_cancel_helber.ProcessPreviewMouseLeftButtonDown(sender, e);
		}

		/// <summary>
		/// Chooses the switch by tab name; a failed search or bookmark switch sets CancelSelection
		/// so the current tab stays selected, while the live tab is never refused.
		/// </summary>
		void tab_cancel_helber_TabCancellationHelperEvent(object sender, AlraNia.Utilities.TabCancellationHelper.TabCancellationHelperEventArgs e)
		{
			if (e.TabName == this.tabItemSearch.Name)
			{
				e.CancelSelection = !_SwitchToSearchInterface();
			}

			if (e.TabName == this.tabItemBookmarks.Name)
			{
				e.CancelSelection = !_SwitchToBookmarkInterface();
			}

            if (e.TabName == this.tabItemBookmarksV2.Name)
            {
                e.CancelSelection = !_SwitchToV2BookmarkInterface();
            }
            if (e.TabName == this.tabItemLive.Name)
			{
				_SwitchToLiveViewInterface();
			}
		}

		private void tabItemBookmarks_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var tab_cancel_helber = new AlraNia.Utilities.TabCancellationHelper();
			tab_cancel_helber.TabCancellationHelperEvent += tab_cancel_helber_TabCancellationHelperEvent;
			tab_cancel_helber.ProcessPreviewMouseLeftButtonDown(sender, e);
		}

		/// <summary>
		/// BeginInvoke lets the search view finish its event before the modal configuration menu
		/// opens in its search-view form.
		/// </summary>
		void SearchUI_ShowMenu(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
				{
					_ShowLiveMenu(LiveMenuSelections.All, "search_view");
				}));
		}

		/// <summary>
		/// Adds a bookmark raised by the search view. With legacy bookmarking a confirmation window
		/// is shown, whose end-time button is enabled only when the bookmark can serve as an end
		/// time. The second AddBookmark argument is true when the user chose not to create a new
		/// bookmark. Otherwise the V2 helper shows its own dialog.
		/// </summary>
		void SearchUI_BookmarkClicked(object sender, BookmarkEventArgs e)
		{
			if (_nvrclient.LegacyBookmarking == true)
			{
				var window_confirmbookmark = new WindowConfirmBookmark();
				window_confirmbookmark.Bookmark = e.Bookmark;
				window_confirmbookmark.Owner = this;
				window_confirmbookmark.WindowStartupLocation = WindowStartupLocation.CenterOwner;

				// just for marking as end time capture
				window_confirmbookmark.EnableEndTimeButton = BookmarkUI.CanUseAsEndTimeBookmark(e.Bookmark);

				bool result = window_confirmbookmark.ShowDialog().Value;
				if (result)
				{
					BookmarkUI.AddBookmark(window_confirmbookmark.Bookmark, window_confirmbookmark.CreateNewBookmark == false);
				}
			}
			else
			{
				_bookmark_uihelper.AddBookmarkDialog(e.Bookmark);
			}
		}

		private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			// Opens the link in a separate process and marks the event handled, so the Hyperlink
			// does not try to navigate itself.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}
        
        private async Task<int> AsyncLongRunnintMethod(int number)
        {
            return await Task.Run(() => LongRunnintMethod(number));
        }

        private async Task<double> AsyncLongRunnintMethod2(int number)
        {
            return await Task.Run(() => LongRunnintMethod(number));
        }

		private int LongRunnintMethod(int number)
		{
			System.Threading.Thread.Sleep(2000);
			return number * 2;
		}
		#endregion
	}
}
