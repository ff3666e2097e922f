/*
 * Wraps the custom WindowMessageBox dialog in static Show calls shaped like the standard WPF
 * MessageBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace ValriRen.WPF.UI
{
    public class MessageBoxValriren
    {
        public static MessageBoxResult Show(Window parent, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // show the message box window
            WindowMessageBox dialog_message_box = new WindowMessageBox();
            dialog_message_box.Owner = parent;
            dialog_message_box.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog_message_box.InitDialog(messageBoxText, caption, button, icon);
            // ShowDialog blocks until the dialog closes, so Result is read only after the user has
            // answered.
            dialog_message_box.ShowDialog();

            return dialog_message_box.Result;
        }

        /// <summary>
        /// The shorter overloads use an empty caption and the Information icon; this one also fixes
        /// the button set to OK.
        /// </summary>
        public static MessageBoxResult Show(Window parent, string messageBoxText)
        {
            return MessageBoxValriren.Show(parent, messageBoxText, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        public static MessageBoxResult Show(Window parent, string messageBoxText, MessageBoxButton button)
        {
            return MessageBoxValriren.Show(parent, messageBoxText, string.Empty, button, MessageBoxImage.Information);
        }
    }
}
