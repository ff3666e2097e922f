/*
 * Builds and manages a WPF right-click menu for a camera image from a list of
 * ImageContextMenuItemHeader entries, each carrying a payload of type T. _BuildImageContextMenu
 * runs from the constructor and again from RebuildImageContextMenu. It clears the single
 * ContextMenu instance and fills it with a camera-info item, a separator and then the entries,
 * grouping entries that have sub-items under a top-level item found by header text. SetMenu is
 * meant to run before each display: it rewrites the info item for the selected camera and stamps
 * the camera number into each top-level item's Tag. Clicks on entry items are forwarded through
 * MenuItemClicked with the clicked entry as sender, and CheckMenuItem and IsMenuItemChecked find
 * items by displayed header text, one submenu level deep.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.LiveView
{
    public class ImageContextMenu<T>
    {
        #region Properties

        /// <summary>
        /// Raised from item_Click with the clicked ImageContextMenuItemHeader, not the MenuItem, as
        /// the sender.
        /// </summary>
        public event RoutedEventHandler MenuItemClicked;

        public static string SelectionAdjustImage { get; set; }
        public static string SelectionSearch { get; set; }
        public static string SelectionPTZ { get; set; }
        public static string SelectionResetCameraOrder { get; set; }
        public static string SelectionExit { get; set; }
        public static string SelectionSnapshot { get; set; }
        public static string SelectionZoom { get; set; }
        public static string SelectionMultiSite { get; set; }
        public static string SelectionMultiSiteAll { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// The one menu instance reused across rebuilds and returned by every SetMenu call; each
        /// build puts the camera-info item at index 0.
        /// </summary>
        private ContextMenu _image_context_menu = new ContextMenu();
        /// <summary>
        /// Kept unchanged as a pattern: N# is the name slot, C# the camera number and P# the
        /// position. A freshly built menu shows it raw until SetMenu fills a copy.
        /// </summary>
        private string _camera_info_template = "Name : N#" + @"" + "\r" + "Camera C#, Position P#";

        #endregion

        #region Constructor

        public ImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            _BuildImageContextMenu(items);
        }

        #endregion

        #region Private

        private void _BuildImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            // Clearing first makes a rebuild replace the whole menu instead of appending to it.
            _image_context_menu.Items.Clear();

            // The info item has a string header and no Click handler, so it never raises
            // MenuItemClicked; SetMenu relies on it sitting at index 0.
            MenuItem menuitem = new MenuItem();
            menuitem.Header = _camera_info_template;
            _image_context_menu.Items.Add(menuitem);

            _image_context_menu.Items.Add(new Separator()); //after first menu item

            for (int i = 0; i < items.Count; i++)
            {
                // An entry whose header text is "seperator" in any letter case becomes a divider
                // rather than a clickable item; a null HeaderText would throw here.
                if (items[i].HeaderText.Equals("seperator", StringComparison.CurrentCultureIgnoreCase))
                {
                    _image_context_menu.Items.Add(new Separator());
                }
                else if (items[i].ContextMenuItems.Count > 0)//has sub items
                {
                    //check if the header exists
                    MenuItem parent_item = GetMenuItem(items[i].HeaderText);

                    //new sub context menu item with items
                    if (parent_item == null)
                    {
                        // Parents get a plain string header and no Click handler. Two entries with
                        // the same HeaderText therefore share one parent, and their sub-items are
                        // appended in order.
                        parent_item = new MenuItem();
                        parent_item.Header = items[i].HeaderText;
                        _image_context_menu.Items.Add(parent_item);
                    }

                    //Context menu inside context menu
                    foreach (ImageContextMenuItemHeader subitem in items[i].ContextMenuItems)
                    {
                        menuitem = new MenuItem();
                        // The header is the entry object itself, so WPF shows its ToString
                        // (HeaderText), and item_Click can pass the object with its T payload to
                        // MenuItemClicked.
                        menuitem.Header = subitem;
                        parent_item.Items.Add(menuitem);
                        menuitem.Click += new RoutedEventHandler(item_Click);
                    }
                }
                else
                {
                    // Entries without sub-items become top-level items in the same way, with the
                    // entry object as header.
                    menuitem = new MenuItem();
                    menuitem.Header = items[i];
                    _image_context_menu.Items.Add(menuitem);
                    menuitem.Click += new RoutedEventHandler(item_Click);
                }
            }
        }
        private void _AddMenuItem()
        {

        }

        /// <summary>
        /// Scans top-level items only and compares the header as a string. Entry-object headers
        /// never match because the as-cast yields null. With duplicates the last match wins, since
        /// the loop does not stop early; returns null when nothing matches.
        /// </summary>
        private MenuItem GetMenuItem(string header)
        {
            MenuItem result_item = null;
            foreach (Object t_item in _image_context_menu.Items)
            {
                if (t_item is MenuItem)
                {
                    if (((MenuItem)t_item).Header as string == header)
                        result_item = (MenuItem)t_item;
                }
            }
            return result_item;
        }

        #endregion

        #region Public

        /// <summary>
        /// Rebuild the image context menu. Use this call when the context menu needs to be changed.
        /// </summary>
        /// <param name="items">List of context menu items</param>
        public void RebuildImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            // Same build as the constructor's. The ContextMenu instance stays the same, so a
            // caller holding the menu from SetMenu sees the new items.
            _BuildImageContextMenu(items);
        }

        #endregion

        #region Events

        private void item_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is raised when there is no subscriber, or when the header is a string (the
            // info item or a submenu parent).
            if (MenuItemClicked != null)
            {
                if (!(((MenuItem)sender).Header is string))
                    MenuItemClicked(((MenuItem)sender).Header, e);
            }
        }

        /// <summary>
        /// Check your context menu item.
        /// </summary>
        /// <param name="header_text">The Header Text of your context menu item.</param>
        /// <param name="ischecked">Your checked state.</param>
        public void CheckMenuItem(string header_text, bool ischecked)
        {
            // Matches on Header.ToString(), which is HeaderText for entry items and the current
            // text for the info item. Every match at the top level and one submenu level down is
            // set, not just the first; deeper levels are not searched.
            for (int i = 0; i < _image_context_menu.Items.Count; i++)
            {
                if (_image_context_menu.Items[i] is MenuItem)
                {
                    if (((MenuItem)_image_context_menu.Items[i]).Header.ToString() == header_text)
                    {
                        ((MenuItem)_image_context_menu.Items[i]).IsChecked = ischecked;
                    }
                    else if (((MenuItem)_image_context_menu.Items[i]).Items.Count > 0)
                    {
                        // The foreach casts each sub-item to MenuItem; the builder only places
                        // MenuItems inside submenus, so this holds for menus built here.
                        foreach (MenuItem submenu in ((MenuItem)_image_context_menu.Items[i]).Items)
                        {
                            if (submenu.Header.ToString() == header_text)
                                submenu.IsChecked = ischecked;
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Searches the same way as CheckMenuItem and returns false when nothing matches.
        /// </summary>
        public bool IsMenuItemChecked(string header_text)
        {
            bool isChecked = false;
            for (int i = 0; i < _image_context_menu.Items.Count; i++)
            {
                if (_image_context_menu.Items[i] is MenuItem)
                {
                    if (((MenuItem)_image_context_menu.Items[i]).Header.ToString() == header_text)
                    {
                        isChecked = ((MenuItem)_image_context_menu.Items[i]).IsChecked;
                        // This break ends the outer loop at the first top-level match.
                        break;
                    }
                    else if (((MenuItem)_image_context_menu.Items[i]).Items.Count > 0)
                    {
                        foreach (MenuItem submenu in ((MenuItem)_image_context_menu.Items[i]).Items)
                        {
                            if (submenu.Header.ToString() == header_text)
                            {
                                isChecked = submenu.IsChecked;
                                // This break only leaves the inner foreach, so the scan continues
                                // and a later matching item replaces the value found here.
                                break;
                            }
                        }
                    }
                }
            }
            return isChecked;
        }

        /// <summary>
        /// Temporarily change the context menu that is activated when the image is right clicked
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public ContextMenu SetMenu(ValriRen.NVR.UI.LiveView.CameraGrid.ImageSelectedEventArgs e)
        {
            // Works on a copy: string.Replace returns new strings, so _camera_info_template keeps
            // its placeholders for the next call.
            string display_info = _camera_info_template;

            // Camera and position are shown one-based. The name is substituted last, so a name
            // containing "C#" or "P#" is not rewritten. Example: Camera 0, Position 2, name Gate
            // gives "Name : ", a line break, Gate, then after the carriage return "Camera 1,
            // Position 3". With no name the N# simply disappears.
            display_info = display_info.Replace("C#", (e.Camera + 1).ToString());
            display_info = display_info.Replace("P#", (e.Position + 1).ToString());
            if (!String.IsNullOrEmpty(e.CameraName))
                display_info = display_info.Replace("N#", Environment.NewLine + e.CameraName);
            else
                display_info = display_info.Replace("N#", string.Empty);

            // Relies on the info item being at index 0, where every build puts it.
            MenuItem menuitem = (MenuItem)_image_context_menu.Items[0];
            menuitem.Header = display_info;

            // Only top-level items get the zero-based camera number in Tag; items inside submenus
            // do not.
            for (int i = 0; i < _image_context_menu.Items.Count; i++)
            {
                if (_image_context_menu.Items[i] is MenuItem)
                    ((MenuItem)_image_context_menu.Items[i]).Tag = e.Camera;// set the camera number
            }
            
            // Returns the shared instance, so later rebuilds and CheckMenuItem calls affect what
            // the caller shows.
            return _image_context_menu;
        }


        #endregion

        #region ImageContextMenuItemHeader

        /// <summary>
        /// One menu entry: display text plus either a T payload or a list of sub-entries. The list
        /// constructor leaves ContextMenuItem at default(T).
        /// </summary>
        public class ImageContextMenuItemHeader
        {
            public T ContextMenuItem { get; set; }
            public string HeaderText { get; set; }

            /// <summary>
            /// used for submenues
            /// </summary>
            public List<ImageContextMenuItemHeader> ContextMenuItems { get; set; }

            public ImageContextMenuItemHeader(T context_menu_item, string header_text)
            {
                this.ContextMenuItem = context_menu_item;
                this.HeaderText = header_text;
                // Starts as an empty list rather than null, so the builder's Count check treats
                // this entry as a plain item.
                this.ContextMenuItems = new List<ImageContextMenuItemHeader>();
            }

            public ImageContextMenuItemHeader(List<ImageContextMenuItemHeader> context_menu_item, string header_text)
            {
                this.HeaderText = header_text;
                // Stored as given; a null list would make the builder's Count check throw.
                this.ContextMenuItems = context_menu_item;
            }

            /// <summary>
            /// WPF renders a non-visual header through ToString, so this is the text shown in the
            /// menu and the value CheckMenuItem and IsMenuItemChecked compare.
            /// </summary>
            public override string ToString()
            {
                return HeaderText;
            }
        }
        #endregion
    }
}
