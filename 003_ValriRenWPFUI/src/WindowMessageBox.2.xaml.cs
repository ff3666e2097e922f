/*
 * Replaces the standard message box in WPF. InitDialog lays out up to three buttons and an icon
 * from the given MessageBoxButton and MessageBoxImage. Each visible button keeps its
 * MessageBoxResult in Tag, and button_Click copies it to Result and closes the dialog. Result is
 * preset to OK, or to the Cancel or No choice, which stands if the window closes without a click.
 * Call InitDialog before showing the window, and read Result afterwards.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;

namespace ValriRen.WPF.UI
{
    /// <summary>
    /// Interaction logic for WindowMessageBox.xaml
    /// </summary>
    public partial class WindowMessageBox : Window
    {
        public MessageBoxResult Result { get; set; }

        public WindowMessageBox()
        {
            InitializeComponent();
        }

        public void InitDialog(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // All three buttons are hidden first, so only the ones set below appear.
            buttonRight.Visibility = Visibility.Collapsed;
            buttonMiddle.Visibility = Visibility.Collapsed;
            buttonLeft.Visibility = Visibility.Collapsed;

            // Falls back to this title when caption is null or empty.
            Title = "ValriRen";
            if (!string.IsNullOrEmpty(caption)) Title = caption;

            labelText.Text = messageBoxText;

            switch (button)
            {
                case MessageBoxButton.OK:
                    buttonRight.Content = "Ok";
                    buttonRight.Tag = MessageBoxResult.OK;
                    buttonRight.Visibility = Visibility.Visible;
                    Result = MessageBoxResult.OK;
                    break;
                // In two-button layouts the right button is the negative choice and the middle one
                // the positive. The left button is used only for YesNoCancel (No, Yes, Cancel from
                // left to right).
                case MessageBoxButton.OKCancel:
                    buttonRight.Content = "Cancel";
                    buttonRight.Visibility = Visibility.Visible;
                    buttonRight.Tag = MessageBoxResult.Cancel;
                    buttonMiddle.Content = "Ok";
                    buttonMiddle.Visibility = Visibility.Visible;
                    buttonMiddle.Tag = MessageBoxResult.OK;
                    Result = MessageBoxResult.Cancel;
                    break;
                case MessageBoxButton.YesNo:
                    buttonRight.Content = "No";
                    buttonRight.Visibility = Visibility.Visible;
                    buttonRight.Tag = MessageBoxResult.No;
                    buttonMiddle.Content = "Yes";
                    buttonMiddle.Visibility = Visibility.Visible;
                    buttonMiddle.Tag = MessageBoxResult.Yes;
                    Result = MessageBoxResult.No;
                    break;
                case MessageBoxButton.YesNoCancel:
                    buttonLeft.Content = "No";
                    buttonLeft.Visibility = Visibility.Visible;
                    buttonLeft.Tag = MessageBoxResult.No;
                    buttonMiddle.Content = "Yes";
                    buttonMiddle.Visibility = Visibility.Visible;
                    buttonMiddle.Tag = MessageBoxResult.Yes;
                    buttonRight.Content = "Cancel";
                    buttonRight.Visibility = Visibility.Visible;
                    buttonRight.Tag = MessageBoxResult.Cancel;
                    Result = MessageBoxResult.Cancel;
                    break;
            }

            Icon icon32 = null;
            // Several MessageBoxImage names share one value (Hand, Error and Stop; Asterisk and
            // Information; Exclamation and Warning), so the later switch and the check below
            // overwrite this one. Net result: Error gives SystemIcons.Error, Asterisk gives
            // Information, Exclamation gives Warning, Question gives Question, and None gives no
            // icon.
            switch (icon)
            {
                case MessageBoxImage.Asterisk: 
                    icon32 = System.Drawing.SystemIcons.Asterisk;
                    break;
                case MessageBoxImage.Error: 
                    icon32 = System.Drawing.SystemIcons.Error;                    
                    break;
                case MessageBoxImage.Exclamation:
                    icon32 = System.Drawing.SystemIcons.Exclamation;
                    break;
                case MessageBoxImage.None: 
                    break;
                case MessageBoxImage.Question:
                    icon32 = System.Drawing.SystemIcons.Question;
                    break;
            }

            switch (icon)
            {
                case MessageBoxImage.Hand:
                    icon32 = System.Drawing.SystemIcons.Hand;
                    break;

                case MessageBoxImage.Asterisk:
                    icon32 = System.Drawing.SystemIcons.Information;
                    break;
                case MessageBoxImage.Exclamation:
                    icon32 = System.Drawing.SystemIcons.Warning;
                    break;
            }

            if (icon == MessageBoxImage.Hand) icon32 = System.Drawing.SystemIcons.Error;

            BitmapSource bmpSource = null;

            if (icon32 != null)
            {
                // Converts the GDI icon handle to a WPF bitmap; Int32Rect.Empty takes the whole
                // icon.
                bmpSource = Imaging.CreateBitmapSourceFromHIcon(icon32.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }

            // A null source leaves the image blank when no icon was chosen.
            imageIcon.Source = bmpSource;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Every visible button was given a MessageBoxResult Tag in InitDialog. Setting
            // DialogResult closes a window that was opened with ShowDialog.
            Result = (MessageBoxResult)((Button)sender).Tag;
            DialogResult = true;
        }
    }
}
