/*
 * Shows a modal list of menu entries and reports the user's pick through Selection, SelectecItem
 * and DialogResult. The constructors build or take a list of ConfigurationMenuiItem. They keep the
 * whole list in _items and copy the visible entries into _odata, which the list box is bound to.
 * The header, title bar and close-button text are applied in the Loaded handler, so callers set
 * those properties after construction and before ShowDialog. Ctrl+A toggles whether hidden entries
 * show, and a Select click, double-click or Enter picks the selected entry, while menu-title rows
 * are shown bold but cannot be picked. GetExternalExeMenuItems separately loads a list of
 * ExternalExeMenuItem from an XML file.
 */
#region

using ValriRen.NVR.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

#endregion

namespace ValriRen.NVR.UI
{
    /// <summary>
    /// Interaction logic for SelectionMenu.xaml
    /// </summary>
    public partial class SelectionMenu : Window
    {

        
        #region Properties

        /// <summary>
        /// Set from the picked entry when the dialog closes with true. With the string-array
        /// constructor this is the entry's zero-based index, boxed as an int.
        /// </summary>
        public object Selection { get; set; }
        public bool ShowWindowTitle { get; set; }
        public string MenuHeader { get; set; }   
        public string CloseButtonText { get; set; }
        /// <summary>
        /// Read only in the Loaded handler. The default of -1 set in _SelectionMenu copies the
        /// close button's font size, a positive value is used directly, and 0 or any other negative
        /// leaves the header at its XAML size.
        /// </summary>
        public int MenuHeaderFontSize { get; set; }

        /// <summary>
        /// _odata holds only the entries visible now and is what the list box shows. _items holds
        /// every entry, hidden or not, in the caller's order, and is the source each time _odata is
        /// rebuilt.
        /// </summary>
        ObservableCollection<ConfigurationMenuiItem> _odata = new ObservableCollection<ConfigurationMenuiItem>();
        List<ConfigurationMenuiItem> _items = new List<ConfigurationMenuiItem>();
       
        public ConfigurationMenuiItem SelectecItem { get; set; }
        #endregion

        #region Constructor
        public SelectionMenu(List<ConfigurationMenuiItem> items, bool size_height_tocontents = false, string header="Menu")
        {
            InitializeComponent();
            _SelectionMenu(items, size_height_tocontents,header);

        }

        /// <summary>
        /// Each string becomes an entry whose Selection is its array index. For example, ("Pick",
        /// "Yes", "No") gives Yes=0 and No=1, and the height is sized to the entry count.
        /// </summary>
        public SelectionMenu(string header,params string[] menu_items)
        {
            InitializeComponent();
            List<ConfigurationMenuiItem> menu = new List<ConfigurationMenuiItem>();
            for (int i = 0; i < menu_items.Length; i++)
            {
                menu.Add(new ConfigurationMenuiItem(i, menu_items[i]));
            }
            _SelectionMenu(menu,true, header);
        }

        /// <summary>
        /// Shared by both constructors. It resets the display properties to their defaults, so a
        /// caller's own values must be assigned after construction. The list passed in is kept by
        /// reference, not copied, so ToggleHidden later acts on the caller's entry objects.
        /// </summary>
        private void _SelectionMenu(List<ConfigurationMenuiItem> items, bool size_height_tocontents,string menu_header)
        {
            CloseButtonText = "Close";
            MenuHeader = menu_header;
            ShowWindowTitle = true;
            MenuHeaderFontSize = -1;
            // The height is 150 plus 50 per entry, hidden entries included; 3 entries give 300.
            if (size_height_tocontents)
                this.Height = 150 + items.Count * 50;

            // ADD MENU ITEMS
            _items = items;
            for (int i = 0; i < items.Count; i++)
            {
                if(_items[i].MenuItemVisible == Visibility.Visible)
                    _odata.Add(items[i]);
            }
            listBoxMenuItems.DataContext = _odata;

            // Because the header, close text and title-bar settings are read in Loaded, they take
            // effect only if set before the window is shown.
            this.PreviewKeyDown += WindowConfiguration_PreviewKeyDown;
            this.Loaded += SelectionMenu_Loaded;
        }

        /// <summary>
        /// A null result from FromDisk becomes an empty list, so callers can iterate the result
        /// without a null check.
        /// </summary>
        public static List<ExternalExeMenuItem> GetExternalExeMenuItems()
        {
            ValriRen.Utilities.XML.Serialize ser = new ValriRen.Utilities.XML.Serialize();
            string filename = "MenuItems.xml";
            List<ExternalExeMenuItem> _odata = ser.FromDisk<List<ExternalExeMenuItem>>(filename);
           
            if (_odata == null) _odata = new List<ExternalExeMenuItem>();
            return _odata;
        }

        #endregion
        private void SelectionMenu_Loaded(object sender, RoutedEventArgs e)
        {
            if (!ShowWindowTitle)
                WindowStyle = WindowStyle.None;

            txtBlockMenuHeader.Text = MenuHeader;
            btnClose.Content = CloseButtonText;

            // A positive size and the -1 default are handled here; other values leave the font
            // size alone.
            if (MenuHeaderFontSize > 0)
                txtBlockMenuHeader.FontSize = MenuHeaderFontSize;

            if (MenuHeaderFontSize == -1)
                txtBlockMenuHeader.FontSize = this.btnClose.FontSize;
        }

        private void WindowConfiguration_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every entry's permission to hide is flipped, then _odata is rebuilt from _items.
            // Entries marked Hidden therefore appear or vanish while keeping their original order
            // among the visible ones.
            if (Utilities.General.IsCtrlAPressed())
            {
                foreach (ConfigurationMenuiItem item in _items)
                {
                    item.ToggleHidden();
                }
                _odata.Clear();
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].MenuItemVisible == Visibility.Visible)
                        _odata.Add(_items[i]);
                }

            }
        }

        /// <summary>
        /// Also reached from Enter and double-click with null event args, which this method never
        /// reads. When no row is selected, or the row is a menu title, nothing happens and the
        /// dialog stays open.
        /// </summary>
        private void MenuButtonSelect_Click(object sender, RoutedEventArgs e)
        {

            if (listBoxMenuItems.SelectedItem != null)
            {
                ConfigurationMenuiItem cmi = (ConfigurationMenuiItem)listBoxMenuItems.SelectedItem;
                if (!cmi.IsMenuTitle())
                {
                    Selection = cmi.Selection;
                    SelectecItem = cmi;
                    // Setting DialogResult closes the modal window and makes ShowDialog return
                    // true.
                    this.DialogResult = true;
                }
                
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Each row's element carries its entry as DataContext. Pressing the mouse on it makes that
        /// row the list box selection, so the Select action applies to it.
        /// </summary>
        private void btnItem_MouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            ConfigurationMenuiItem sel_item = (sender as FrameworkElement).DataContext as ConfigurationMenuiItem;
            if (sel_item != null)
                listBoxMenuItems.SelectedItem = sel_item;
        }

        private void listBoxMenuItems_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.MenuButtonSelect_Click(sender, null);
            }
        }

        private void listBoxMenuItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.MenuButtonSelect_Click(sender, null);
        }



        /// <summary>
        /// One menu entry. Selection is the value handed back to the caller, and it also decides
        /// whether the entry is a title row. Hidden marks entries that stay collapsed until
        /// ToggleHidden is called. The computed properties feed the row's font weight and
        /// visibility.
        /// </summary>
        public class ConfigurationMenuiItem : INotifyPropertyChanged
        {
            #region Properties
            public string SelectionDescription { get; set; }
            public object Selection { get; set; }
            public bool Hidden { get; set; }
            /// <summary>
            /// Starts true, so Hidden entries are collapsed. ToggleHidden flips it to reveal them.
            /// </summary>
            private bool _allow_hidden = true;

            public FontWeight SelectionFontWeight
            {
                get
                {
                    if (_IsMenuTitle(Selection))
                        return FontWeights.Bold;
                    else
                        return FontWeights.Normal;
                }
                set{}
            }

            /// <summary>
            /// Not Hidden gives Visible. Hidden with _allow_hidden true gives Collapsed. Hidden
            /// with _allow_hidden false gives Visible.
            /// </summary>
            public Visibility MenuItemVisible
            {
                get
                {
                    
                    if (Hidden == false) return Visibility.Visible;
                    else
                    {
                        if (_allow_hidden)
                            return Visibility.Collapsed;
                        else
                            return Visibility.Visible;
                    }
                }
                set{}
            }

            /// <summary>
            /// Collapsed for title rows and Visible for every other entry.
            /// </summary>
            public Visibility ButtonVisible
            {
                get
                {
                    if (!_IsMenuTitle(Selection))
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                set{}
            } 
            #endregion

            #region Construtors
            public ConfigurationMenuiItem()
            {
                this.Hidden = false;
            }
            public ConfigurationMenuiItem(object selection, string description)
            {
                this.Selection = selection;
                this.SelectionDescription = description;
                this.Hidden = false;
            }
            public ConfigurationMenuiItem(object selection, string description, bool hidden)
            {
                this.Selection = selection;
                this.SelectionDescription = description;
                this.Hidden = hidden;
            } 
            #endregion

            #region Functions
            /// <summary>
            /// Raises PropertyChanged for MenuItemVisible so a bound view refreshes. The window
            /// still rebuilds _odata, because collapsed entries are not in it.
            /// </summary>
            public void ToggleHidden()
            {
                _allow_hidden = (_allow_hidden) ? false : true;
                OnPropertyChanged("MenuItemVisible");                
            }

            /// <summary>
            /// A title row is one whose Selection is a string, or an enum value, whose lowercased
            /// text equals "menutitle". For example, "MenuTitle" or an enum member named MenuTitle
            /// match, while an int index never does.
            /// </summary>
            private bool _IsMenuTitle(object selection)
            {
                bool b = false;
                if (selection.GetType() == typeof(string))
                {
                    b = (((string)selection).ToLower() == "menutitle");
                }
                else
                {
                    System.Type type = selection.GetType();
                    if (type.IsEnum)
                    {
                        Enum num = (Enum)selection;
                        b = num.ToString().ToLower() == "menutitle";
                    }
                }

                return b;
            }

            public bool IsMenuTitle()
            {
                return _IsMenuTitle(this.Selection);
            } 
            #endregion

            #region INotifyPropertiyChanged Event
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string name)
            {
                // Copying the event to a local before the null check keeps the invoke from seeing
                // a handler list emptied in between.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
            #endregion
        }

        /// <summary>
        /// Record returned by GetExternalExeMenuItems. It has only public get/set properties and no
        /// behaviour.
        /// </summary>
        [Serializable]
        public class ExternalExeMenuItem
        {
            public string MenuTitle { get; set; }
            public string Filename { get; set; }
            public bool AllowTopMost { get; set; }
            public bool Enabled { get; set; }
            public int Section { get; set; }
        }
    }
}
