/*
 * Builds and shows SelectionMenu dialogs for common cases. SelectMenuHelper<T> collects typed
 * entries for the list-taking SelectionMenu constructor. SelectionMenuHelper's static methods
 * build the menu from strings instead and return the zero-based index of the picked string, or -1
 * when the dialog closes without a pick.
 */
#region

using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR.Utilities;
using ConfigurationMenuiItem = ValriRen.NVR.UI.SelectionMenu.ConfigurationMenuiItem;
#endregion

namespace ValriRen.NVR.UI
{
    public class SelectMenuHelper<T>
    {
        public void AddMenuItem(T selection, string description)
        {
            _menuitems.Add(new ConfigurationMenuiItem(selection, description));
        }
        public void AddMenuItem(T selection, string description, bool hidden)
        {
            _menuitems.Add(new ConfigurationMenuiItem(selection, description,hidden));
        }

        /// <summary>
        /// Returns the internal list itself, so entries added later also appear in it.
        /// </summary>
        public List<ConfigurationMenuiItem> GetMenuItems()
        {
            return _menuitems;
        }

        private List<ConfigurationMenuiItem> _menuitems = new List<ConfigurationMenuiItem>();
    }
    
    public static class SelectionMenuHelper
    {
        public static int ShowDialogA(Window owner,string header, int header_font_size, string close_button_text, params string[] menu_items)
        {

            // -1 means the dialog was closed without a choice. Otherwise the index is read from
            // Selection, which the string constructor set to an int.
            int ret = -1;
            SelectionMenu menuSelect = new SelectionMenu(header,menu_items);
            menuSelect.ShowWindowTitle = false;
            menuSelect.Owner = owner;
            menuSelect.MenuHeaderFontSize = header_font_size;

            if (!string.IsNullOrEmpty(close_button_text))
                menuSelect.CloseButtonText = close_button_text;

            menuSelect.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menuSelect.SizeToContent = SizeToContent.Height;
            
            // With no entries, as from ShowDialogOk, the height is set to 250.
            if (menu_items.Length == 0)
                menuSelect.Height = 250;

            if ((bool)menuSelect.ShowDialog())
            {
                ret = (int)menuSelect.Selection;
            }

            return ret;
        }

        /// <summary>
        /// Opens the same dialog, but -1 maps to null, so callers test HasValue instead of the
        /// sentinel.
        /// </summary>
        public static int? ShowDialogB(Window owner, string header, int header_font_size, string close_button_text, params string[] menu_items)
        {

            int? retVal = null;
            int ret = ShowDialogA(owner, header, header_font_size, close_button_text, menu_items);

            if (ret != -1)
                retVal = ret;

            return retVal;
        }

        /// <summary>
        /// Returns 0 for Yes, 1 for No, and -1 for Cancel or closing.
        /// </summary>
        public static int ShowDialogYesNo(Window owner, string message)
        {
            return ShowDialogA(owner, message, -1, "Cancel", "Yes", "No");
        }

        public static void ShowDialogOk(Window owner, string message)
        {
            ShowDialogA(owner, message, -1, "Ok");
        }
    }
}
