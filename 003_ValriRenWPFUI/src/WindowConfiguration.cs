using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ValriRen.WPF.UI
{
	/// <summary>
	/// Interaction logic for WindowConfiguration.xaml
	/// </summary>
	public partial class WindowConfiguration : Window
	{
		private BookmarkManager _bookmarks = new BookmarkManager();

		/// <summary>
		/// This structure is used to denote some sort of menu item.
		/// The description appears in the display, and the selection value
		/// is a value indicating what was selected.
		/// 
		/// This class supports the data binding framework by implementing
		/// the INotifyPropertyChanged interface.  When _allow_hidden has changed,
		/// various properties are provided which combine in some way with the Hidden flag
		/// of the object to determine whether the menu item should be seen.
		/// 
		/// The selection value may be an enum.  In this case, a special value in the enum
		/// that is named MenuTitle will be used to separate sections of the menu from each
		/// other.
		/// </summary>
		public class ConfigurationMenuiItem : INotifyPropertyChanged
		{

			#region INTERFACES

			// INotifyPropertyChanged

			public event PropertyChangedEventHandler PropertyChanged;

			protected void OnPropertyChanged(string name)
			{

				PropertyChangedEventHandler handler = PropertyChanged;

				if (handler != null)
				{
					handler(this, new PropertyChangedEventArgs(name));
				}
			}

			#endregion

			#region PROPERTIES

			public string SelectionDescription { get; set; }
			public object Selection { get; set; }

			/// <summary>
			/// Bind to MenuItemVisible rather than to this.
			/// </summary>
			public bool Hidden { get; set; }

			// When Selection refers to a label item, this will be bold.
			public FontWeight SelectionFontWeight
			{
				get {
					if( _IsMenuTitle( Selection ) )
						return FontWeights.Bold;
					return FontWeights.Normal;
				}
				set { }
			}
			/// <summary>
			/// Hidden entries are collapsed while _allow_hidden is true, which is its starting
			/// value. Once ToggleHidden flips it, they show like any other entry.
			/// </summary>
			public Visibility MenuItemVisible
			{
				get
				{
					if (!Hidden)
						return Visibility.Visible;

					if (_allow_hidden)
						return Visibility.Collapsed;

					return Visibility.Visible;
				}
				set
				{
				}
			}

			/// <summary>
			/// Titles get no button, so they cannot be clicked. The template shows a plain bold
			/// TextBlock for them instead.
			/// </summary>
			public Visibility ButtonVisible
			{
				get
				{
					if (!_IsMenuTitle(Selection))
						return Visibility.Visible;

					return Visibility.Collapsed;
				}
				set
				{
				}
			}

			private bool _allow_hidden = true;
			#endregion


			#region PUBLIC METHODS

			public ConfigurationMenuiItem()
			{
				Hidden = false;
			}
			public ConfigurationMenuiItem(object selection, string description)
			{
				this.Selection = selection;
				this.SelectionDescription = description;
				Hidden = false;
			}
			public ConfigurationMenuiItem(object selection, string description, bool hidden)
			{
				this.Selection = selection;
				this.SelectionDescription = description;
				this.Hidden = hidden;
			}

			public void ToggleHidden()
			{
				// This flips on every call, so repeated presses alternate between revealing and
				// collapsing hidden entries. Only MenuItemVisible depends on this flag, so it is
				// the only property notified.
				_allow_hidden = !_allow_hidden;
				OnPropertyChanged("MenuItemVisible");
			}

			/// <summary>
			/// A title is a string or enum member named MenuTitle, matched in any case. Any other
			/// type is never a title. Selection must not be null, since the font weight and button
			/// bindings call this.
			/// </summary>
			private bool _IsMenuTitle(object selection)
			{
				var ret = false;
				if (selection.GetType() == typeof(string))
				{
					ret = ((string)selection).ToLower() == "menutitle";
				}
				else
				{
					var type = selection.GetType();
					if (type.IsEnum)
						ret = ((Enum)selection).ToString().ToLower() == "menutitle";

				}
				return ret;
			}
			public bool IsMenuTitle()
			{
				return _IsMenuTitle(Selection);
			}
			#endregion
		}

		#region Properties

		// Used by the selection process
		public object Selection
		{
			get;
			set;
		}


		/// <summary>
		/// Items are copied into _odata, so later changes to the passed list are not shown. The
		/// items list must not be null.
		/// </summary>
		public WindowConfiguration(List<ConfigurationMenuiItem> items  )
		{
			InitializeComponent();


			for( int i=0; i < items.Count; i++ )
			{
				_odata.Add( items[i] );
			}

			listBoxMenuItems.DataContext = _odata;

			this.Loaded += new RoutedEventHandler(WindowBookmarkTEST_Loaded);
			PreviewKeyDown += WindowConfiguration_PreviewKeyDown;
			
		}

		void WindowConfiguration_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (General.IsCtrlAPressed())
			{
				foreach (var x in _odata)
				{
					x.ToggleHidden();
				}
			}
		}

		void WindowBookmarkTEST_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

		#endregion

		ObservableCollection<ConfigurationMenuiItem> _odata = new ObservableCollection<ConfigurationMenuiItem>();

		private void MenuButtonSelect_Click(object sender, RoutedEventArgs e)
		{
			if (listBoxMenuItems.SelectedItem != null)
			{
				ConfigurationMenuiItem item = (ConfigurationMenuiItem)listBoxMenuItems.SelectedItem;
				// Title rows leave the dialog open. Selection is set before DialogResult because
				// setting DialogResult closes the window, and the caller reads Selection
				// afterwards.
				if (!item.IsMenuTitle())
				{
					Selection = item.Selection;
					DialogResult = true;
				}
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}


		// Handles a click-down on an item by setting the selected index the
		// item below the mouse.  This seems more intuitive when the mouse is
		// used.
		private void btnItem_MouseButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The button pointed to has the context.
			ConfigurationMenuiItem item = (sender as FrameworkElement).DataContext as ConfigurationMenuiItem;
			// The Click handler reads SelectedItem, and the button handles the mouse press itself.
			// Without this, the row under the pointer would not become selected.
			if (item != null)
				listBoxMenuItems.SelectedItem = item;
			
		}

		// Takes an "Enter" from the keyboard to select the current item.
		private void listBoxMenuItems_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				MenuButtonSelect_Click(sender, null);
			}
		}

		private void listBoxMenuItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			MenuButtonSelect_Click(sender, null);
		}
	}
}
