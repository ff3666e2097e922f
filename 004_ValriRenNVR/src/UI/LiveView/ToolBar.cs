using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.LiveView
{
    /// <summary>
    /// A row of text buttons under the live view, one per split plus setup and new connection;
    /// clicking one raises SplitterBarSelection with that button's action.
    /// </summary>
    public class ToolBar
    {
        #region Nested Types
        public class ToolBarSelectionEventArgs : EventArgs
        {
            public string Action { get; set; }
        }
        #endregion

        #region Events
        public event EventHandler<ToolBarSelectionEventArgs> SplitterBarSelection;
        #endregion

        #region Fields
        private Grid _main_grid;
        private Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        #endregion

        #region Constructor
        public ToolBar(Grid grid, int row_height)
        {
            _main_grid = grid;
            _main_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(row_height) });

            _Add("1", "1", "Single Camera View");
            _Add("4", "4", "Four Camera View");
            _Add("6", "6", "Six Camera View");
            _Add("9", "9", "Nine Camera View");
            _Add("10", "10", "Ten Camera View");
            _Add("16", "16", "Sixteen Camera View");
            _Add("36", "36", "Thirty Six Camera View");
            _Add("setup", "Setup", "Client And Site Configuration");
            _Add("newconnection", "New Connection", "Disconnect And Start New Connection");
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shows every button again, so a new connection hides only the splits it cannot fill.
        /// </summary>
        public void ShowAll()
        {
            foreach (Button button in _buttons.Values)
                button.Visibility = Visibility.Visible;
        }

        public void Hide(string action)
        {
            Button button;
            if (_buttons.TryGetValue(action, out button))
                button.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the button of entries[0] with a context menu of the other entries; choosing one
        /// raises SplitterBarSelection with the entry as Action (e.g. "Filmstrip 36").
        /// </summary>
        public void ShowContext(string[] entries)
        {
            Button button;
            if (entries.Length == 0 || !_buttons.TryGetValue(entries[0], out button))
                return;

            ContextMenu menu = new ContextMenu();
            for (int i = 1; i < entries.Length; i++)
            {
                string entry = entries[i];
                MenuItem item = new MenuItem { Header = entry };
                item.Click += (sender, e) => _RaiseSelection(entry);
                menu.Items.Add(item);
            }
            button.ContextMenu = menu;
            button.Visibility = Visibility.Visible;
        }
        #endregion

        #region Private Methods
        private void _Add(string action, string text, string tooltip)
        {
            Button button = new Button { Content = text, ToolTip = tooltip, Margin = new Thickness(3), MinWidth = 40 };
            button.Click += (sender, e) => _RaiseSelection(action);
            _main_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(button, _main_grid.ColumnDefinitions.Count - 1);
            _main_grid.Children.Add(button);
            _buttons[action] = button;
        }

        private void _RaiseSelection(string action)
        {
            if (SplitterBarSelection != null)
                SplitterBarSelection(this, new ToolBarSelectionEventArgs { Action = action });
        }
        #endregion
    }
}
