/*
 * Lets the user change an in-file bookmark's description. Bookmark must be set before the window
 * loads, because Loaded reads its DisplayName.
 */
using System;
using System.Windows;
using Av = ValriRen.NVR.VideoDatabase;

namespace GarvoDor
{
    public partial class WindowRenameBookmark : Window
    {
        public LocalSearchFilePlayer.InFileBookmark Bookmark { get; set; }

        public WindowRenameBookmark()
        {
            InitializeComponent();

            this.Loaded += WindowRenameBookmark_Loaded;
        }

        void WindowRenameBookmark_Loaded(object sender, RoutedEventArgs e)
        {
            textboxDescription.Text = Bookmark.DisplayName;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty text leaves the description unchanged, yet OK still returns true, so
            // callers treat that as a confirmed rename.
            if (!String.IsNullOrEmpty(textboxDescription.Text))
            {
                Bookmark.Description = textboxDescription.Text;
            }

            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
