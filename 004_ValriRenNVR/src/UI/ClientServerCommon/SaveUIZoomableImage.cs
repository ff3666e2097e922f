/*
 * Opens the image layout dialog for a bookmark's snapshot. When the view is zoomed in, it first
 * replaces the snapshot with a render of what the zoomed viewer shows. The short overload passes
 * no dialog, slider or viewer, so it saves the unzoomed source image. The result is true only when
 * the dialog closes with true; a null image shows no dialog and returns false.
 */
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.Utilities.UI;
using ValriRen.NVR.VideoDatabase;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public static class SaveUIZoomableImage
    {
        #region public
        public static bool PromptAndSave(Window owner, VideoBookmark bookmark, ImageSource image_source)
        {
            return SaveUIZoomableImage.PromptAndSave(owner, bookmark, image_source, null, null, null);
        }

        /// <summary>
        /// Callers that pass a slider with a value above 1 must also pass its ScrollViewer, and
        /// bookmark must not be null because its Snapshot is set.
        /// </summary>
        public static bool PromptAndSave(Window owner, VideoBookmark bookmark, ImageSource image_source, ImageLayoutConfiguration ilw, Slider zoom_slider, ScrollViewer zoom_scrollviewer)
        {
            bool ret = false;

            if (image_source != null)
            {
                if (ilw == null) ilw = new ImageLayoutConfiguration();

                ilw.Owner = owner;
                ilw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ilw.Bookmark = bookmark;
                ilw.Bookmark.Snapshot = image_source;
                ImageSource img_src = image_source;

                UIElement element_to_save_as_image = null;

                if (zoom_slider != null && zoom_slider.Value > 1)
                {
                    // Scroll bars are hidden and layout is forced before capture so they do not
                    // appear in the render; they are set back to Auto afterwards.
                    zoom_scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    zoom_scrollviewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    zoom_scrollviewer.UpdateLayout();
                    element_to_save_as_image = zoom_scrollviewer;
                }

                if (element_to_save_as_image != null)
                {
                    double dpi = 96.0;

                    double width = image_source.Width;
                    double height = image_source.Height;
                    // The bitmap takes the source image's size at 96 DPI, and the viewer is
                    // painted across it with a VisualBrush. For a 1920x1080 source, a viewer
                    // showing 800x450 on screen is stretched to fill 1920x1080.
                    RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)width, (int)height, dpi, dpi, PixelFormats.Pbgra32);
                    VisualBrush sourceBrush = new VisualBrush(element_to_save_as_image);

                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();
                    using (drawingContext)
                    {
                        drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(width, height)));
                    }

                    renderTargetBitmap.Render(drawingVisual);

                    img_src = renderTargetBitmap;
                }

                ilw.Bookmark.Snapshot = img_src;

                ilw.ShowSpecialTab = false;
                ilw.ShowCopyToClipboard = true;

                if (element_to_save_as_image != null)
                {
                    zoom_scrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    zoom_scrollviewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }

                if (ilw.ShowDialog().Value)
                {
                    ret = true;
                }
            }

            return ret;
        }
        #endregion
    }
}
