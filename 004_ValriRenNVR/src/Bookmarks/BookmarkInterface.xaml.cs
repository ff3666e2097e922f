/*
 * Keeps a WPF list of bookmarks in step with the bookmark helper by polling it on a thread-pool
 * timer. The timer fires one second after construction and then every three seconds. Each tick
 * compares the helper's ID list with the displayed items and fetches new bookmarks and progress
 * records off the UI thread. It then marshals removals, insertions and progress updates onto the
 * dispatcher. A CompareExchange flag stops ticks from overlapping, and the first tick that finds a
 * signed-in user hides the wait overlay. Click handlers select the clicked row and pass option,
 * action and camera-selection commands to the helper by bookmark ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.Bookmarks.Adorners;
using System.Threading;
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using System.Linq;
using ValriRen.NVR.DeviceDiscovery;
using System.Windows.Input;

namespace ValriRen.NVR.Bookmarks
{
    public partial class BookmarkInterface : UserControl
    {
        /// <summary>
        /// Supplies bookmark IDs, bookmarks, progress and commands; while it is null the timer
        /// empties the list and the wait overlay stays up.
        /// </summary>
        public IBookmarkUIHelper BookmarkUIHelper { get; set; }

        /// <summary>
        /// Bound as the list box's DataContext; it is changed only inside the dispatcher callback,
        /// because ObservableCollection change notifications must be raised on the UI thread.
        /// </summary>
        private ObservableCollection<BookmarkDisplay> _bookmarks = new ObservableCollection<BookmarkDisplay>();
        /// <summary>
        /// Held by the timer callback for a whole pass, including the blocking Dispatcher.Invoke,
        /// so reading IDs and updating the list happen as one unit.
        /// </summary>
        private object _sync_bookmarks = new object();

        /// <summary>
        /// Reference point for CanUseAsEndTimeBookmark; it starts as a default VideoBookmark.
        /// </summary>
        private VideoBookmark _last_added_bookmark = new VideoBookmark();

        private Timer _t_progress_check = null;

        /// <summary>
        /// 0 when idle and 1 while a timer pass runs; a slow pass makes later ticks return at once
        /// instead of piling up.
        /// </summary>
        private int _is_busy = 0;

        /// <summary>
        /// Stays true until a pass sees a helper with a current user, so the please-wait overlay is
        /// hidden only once.
        /// </summary>
        private bool _first_query = true;

        public BookmarkInterface()
        {
            InitializeComponent();
            // Binding before the first tick means items added later show up through the
            // collection's change notifications.
            listBoxBookmarks.DataContext = _bookmarks;

            // System.Threading.Timer calls back on a thread-pool thread, first after 1000 ms and
            // then every 3000 ms, so all UI work in the callback goes through the dispatcher.
            _t_progress_check = new Timer(_t_progress_check_cb, null, 1000, 3000);

            this.Loaded += new RoutedEventHandler(BookmarkInterface_Loaded);
        }

        /// <summary>
        /// Starts one level above Parent and climbs the logical tree until it reaches an ancestor
        /// whose immediate base type is Window, which is a class derived directly from Window.
        /// </summary>
        private Window GetTopParent()
        {
            DependencyObject parent = Parent;
            do
            {
                parent = LogicalTreeHelper.GetParent(parent);
            } while (parent.GetType().BaseType != typeof(Window));

            return parent as Window;
        }

        /// <summary>
        /// Clearing and then resetting DataContext makes every binding in the list re-evaluate
        /// against the same collection.
        /// </summary>
        public void RefreshBinding()
        {
            listBoxBookmarks.DataContext = null;
            listBoxBookmarks.DataContext = _bookmarks;
        }

        private void _t_progress_check_cb(object state)
        {
            // Atomically flips 0 to 1; if a pass already holds the flag, this tick does nothing.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                try
                {
                lock (_sync_bookmarks)
                {
                    List<string> ids_ui = new List<string>();
                    if (BookmarkUIHelper != null)
                        ids_ui = BookmarkUIHelper.GetBookmarkIDs();

                    // When the helper reports no IDs and the list is empty there is nothing to
                    // add, remove or update, so the dispatcher call is skipped.
                    if (ids_ui.Count > 0 || _bookmarks.Count > 0)
                    {
                        // Construct a list of ID's we currently have in the list
                        List<string> ids_exist = _bookmarks.Select(b => b.ID).ToList();

                        // Items which are in the UI but not in the existing list
                        // which means these items are new
                        // Create a new BookmarkDisplay object for each
                        List<string> ids_delta_new = ids_ui.Except(ids_exist).ToList();

                        // Items which are in the Existing list but not in the UI
                        // which means these items are stale
                        // delete them from the Bookmarks Observable Collection
                        List<string> ids_delta_stale = ids_exist.Except(ids_ui).ToList();

                        // Create new display objects for each new item
                        List<BookmarkDisplay> new_bookmarks = new List<BookmarkDisplay>();
                        // Bookmarks are fetched on the timer thread; an ID whose bookmark comes
                        // back null is not added, stays absent from the list, and is tried again
                        // next tick.
                        foreach (var id in ids_delta_new)
                        {
                            VideoBookmark bookmark = BookmarkUIHelper.GetBookmark(id);
                            if (bookmark != null)
                            {
                                new_bookmarks.Add(new BookmarkDisplay(bookmark));
                            }
                        }

                        // Update all the progress items
                        Dictionary<string, BookmarkProgress> progresses = new Dictionary<string, BookmarkProgress>();
                        // Progress is read for every ID the helper reports; once stale items are
                        // removed, every displayed item's ID is a key here.
                        foreach (var id in ids_ui)
                        {
                            progresses[id] = BookmarkUIHelper.GetBookmarkProgress(id);
                        }

                        // Invoke blocks the timer thread until the UI work is done, with the lock
                        // still held.
                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            // delete the stale items
                            foreach (var id in ids_delta_stale)
                            {
                                var item = _bookmarks.Where(b => b.ID == id).FirstOrDefault();
                                if (item != null)
                                    _bookmarks.Remove(item);
                            }

                            // Add the new ones
                            foreach (var item in new_bookmarks)
                            {
                                _bookmarks.Add(item);
                            }

                            // Update progress of each item
                            foreach (var item in _bookmarks)
                            {
                                // A null progress record leaves the item's earlier progress values
                                // unchanged.
                                if (progresses[item.ID] != null)
                                {
                                    item.CreateProgress = progresses[item.ID].Progress;
                                    item.CreateStatus = progresses[item.ID].StatusMessage;
                                    item.IsBusy = progresses[item.ID].IsBusy;
                                    item.IsComplete = progresses[item.ID].IsCompleted;
                                    item.TriggerPropertyChanged();
                                }

                                // Each item carrying a freespace property overwrites the label, so
                                // the last such item wins: items showing 10 GB and then 8 GB leave
                                // 8 GB. N/A is the default passed to Get.
                                if (item.Bookmark.Properties.Exists("freespace"))
                                {
                                    labelFreeSpace.Text = item.Bookmark.Properties.Get<string>("freespace", "N/A");
                                }
                            }
                        }));
                    }
                }

                // Checked outside the lock, so the overlay is hidden on the first pass with a
                // current user even when there are no bookmarks.
                if (_first_query && BookmarkUIHelper != null && BookmarkUIHelper.CurrentUser != null)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        dialogPleaseWait.Visibility = Visibility.Hidden;
                    }));
                    _first_query = false;
                }

                }
                catch (Exception)
                {
                    // A failed pass is dropped; the next tick tries again.
                }
                finally
                {
                // Reset in finally, so an exception in one pass never locks out later ticks.
                _is_busy = 0;
                }
            }
        }

        /// <summary>
        /// True only for a bookmark on the same camera as _last_added_bookmark that starts strictly
        /// after that bookmark ends; a start equal to the end gives false.
        /// </summary>
        public bool CanUseAsEndTimeBookmark(VideoBookmark bookmark)
        {
            bool ret_val = false;

            if (bookmark.CameraID == _last_added_bookmark.CameraID &&
                bookmark.StartDate > _last_added_bookmark.EndDate)
                ret_val = true;

            return ret_val;
        }

        /// <summary>
        /// Dispatcher.Invoke lets this run from either the timer thread or the UI thread.
        /// </summary>
        private void _UpdateCountLabel()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                labelBookmarkCount.Text = _bookmarks.Count.ToString();
            }));
        }

        //********* EVENTS *********//
        #region Interface Events
        private void BookmarkInterface_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden rather than collapsed, so the button keeps its layout space; without a helper
            // it keeps its XAML visibility.
            if (BookmarkUIHelper != null)
                buttonChangeClipAppearance.Visibility = BookmarkUIHelper.ShowChangeClipAppearanceButton() ? Visibility.Visible : Visibility.Hidden;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Selects the row first so the context menu is bound to the same item as the selection;
        /// the menu opens only for the button named btnOptions and only once a row is selected.
        /// </summary>
        private void btnItem_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoElementMouseButtonDown(sender, e);

            if (sender is Button)
            {
                if (((Button)sender).Name == "btnOptions")
                {
                    if (listBoxBookmarks.SelectedItem != null)
                    {
                        (sender as Button).ContextMenu.IsEnabled = true;
                        (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
                        (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                        (sender as Button).ContextMenu.IsOpen = true;
                        (sender as Button).ContextMenu.DataContext = ((Button)sender).DataContext;
                    }
                }
            }
        }

        /// <summary>
        /// Public so any row element whose DataContext is a BookmarkDisplay can select its row;
        /// elements bound to anything else leave the selection as it is.
        /// </summary>
        public void DoElementMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            BookmarkDisplay item = ((FrameworkElement)sender).DataContext as BookmarkDisplay;
            if (item != null)
                listBoxBookmarks.SelectedItem = item;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item inherits the bookmark as DataContext, and its Tag string names the
            // option sent to the helper along with the bookmark ID.
            BookmarkDisplay item = ((MenuItem)sender).DataContext as BookmarkDisplay;
            if (item != null)
                BookmarkUIHelper.CommandOptions(item.ID, ((MenuItem)sender).Tag as string);
        }

        private void buttonChangeClipAppearance_Click(object sender, RoutedEventArgs e)
        {
            BookmarkUIHelper.ShowChangeClipAppearanceDialog(string.Empty);
        }

        private void CustomLayout_Click(object sender, RoutedEventArgs e)
        {
            BookmarkDisplay item = (BookmarkDisplay)listBoxBookmarks.SelectedItem;
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            BookmarkDisplay item = (BookmarkDisplay)listBoxBookmarks.SelectedItem;
            if (item != null)
            {
                // The status text is set locally at once; the next timer pass overwrites it if the
                // helper returns a progress record for this ID.
                item.CreateStatus = "Request Sent...";
                BookmarkUIHelper.CommandAction(item.ID);
            }
        }

        private void btnChangeCamera_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Textbox Events
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DoElementMouseButtonDown(sender, e);
            // SelectedItem is read after the selection update, so it is the clicked row.
            BookmarkDisplay item = (BookmarkDisplay)listBoxBookmarks.SelectedItem;
            if (item != null)
            {
                var window = new UI.ClientServerCommon.WindowCameraSelection();
                window.MultiSelect = true;
                window.Owner = BookmarkUIHelper.OwnerWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.SelectedImageIDs = item.GetMultiSelectedCameraIDList().ToList();

                //force populating the window with at least one camera
                if (window.SelectedImageIDs.Count == 0)
                    window.SelectedImageIDs = new List<int>() { item.Bookmark.CameraID };

                var devices = BookmarkUIHelper.GetDevices();
                foreach (CaptureDevice device in devices)
                {
                    window.AddSampleImage(device.ID, BookmarkUIHelper.GetSampleImage(device.ID), device.FriendlyName);
                }

                // ShowDialog returns a nullable bool; only a true result with at least one camera
                // chosen updates the item, so an empty choice leaves it unchanged.
                if (window.ShowDialog().Value)
                {
                    if (window.SelectedImageIDs.Count > 0)
                    {
                        item.UpdateMultiSelectedCameraIDList(window.SelectedImageIDs, devices);
                    }
                }
            }
        }
        #endregion
    }
}
