using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ValriRen.NVR.UI.LiveView
{
    /// <summary>
    /// The live view: a fixed set of tiles laid out by CameraGridSplitHandler inside the host grid.
    /// A press selects a tile, a left-drag onto another tile swaps their positions (kept as a swap
    /// chain), and filmstrip splits scroll vertically.
    /// </summary>
    public class CameraGrid
    {
        #region Nested Types
        public class ImageSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// The tile's default position, which is the channel its content was placed by.
            /// </summary>
            public int Position { get; set; }
            public int Camera { get; set; }
            public string CameraName { get; set; }
            public ContainerElement Container { get; set; }
        }

        public class SplitChangeEventArgs : EventArgs
        {
            public string NewSplit { get; set; }
        }

        /// <summary>
        /// One tile: the image surface, its caption, a placeholder shown while it holds no content
        /// and the selection border.
        /// </summary>
        public class ContainerElement
        {
            private ImageDisplayElement _display = new ImageDisplayElement();
            private TextBlock _placeholder = new TextBlock();
            private Border _selection_border = new Border();

            public ContainerElement(int default_index)
            {
                ContentID = -1;
                Index = default_index;
                DefaultIndex = default_index;
                CaptionSurface = new Label { Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, IsHitTestVisible = false };
                _placeholder.Text = (default_index + 1).ToString();
                _placeholder.Foreground = Brushes.DimGray;
                _placeholder.FontSize = 24;
                _placeholder.HorizontalAlignment = HorizontalAlignment.Center;
                _placeholder.VerticalAlignment = VerticalAlignment.Center;
                _placeholder.IsHitTestVisible = false;
                _selection_border.BorderBrush = Brushes.Green;
                _selection_border.BorderThickness = new Thickness(2);
                _selection_border.IsHitTestVisible = false;
                _selection_border.Visibility = Visibility.Hidden;

                Grid holder = new Grid { Background = Brushes.Black, Visibility = Visibility.Collapsed };
                holder.Children.Add(_display);
                holder.Children.Add(_placeholder);
                holder.Children.Add(CaptionSurface);
                holder.Children.Add(_selection_border);
                ContentHolder = holder;

                // A surface hidden by a split change shows again with its next frame.
                DependencyPropertyDescriptor.FromProperty(Image.SourceProperty, typeof(Image)).AddValueChanged(DisplaySurface, (sender, e) =>
                {
                    if (DisplaySurface.Source != null)
                        DisplaySurface.Visibility = Visibility.Visible;
                });
            }

            /// <summary>
            /// -1 when the tile holds no content.
            /// </summary>
            public int ContentID { get; set; }

            /// <summary>
            /// The current position in the grid.
            /// </summary>
            public int Index { get; internal set; }

            public int DefaultIndex { get; private set; }

            public Image DisplaySurface
            {
                get { return _display.ImageDisplaySurface; }
            }

            public Label CaptionSurface { get; private set; }

            public FrameworkElement ContentHolder { get; private set; }

            /// <summary>
            /// False: a tile hidden by a split change drops its image and shows black until a new
            /// frame arrives. True: it keeps showing the last image.
            /// </summary>
            public bool CacheLastImage { get; set; }

            /// <summary>
            /// True when the tile is shown in the current split.
            /// </summary>
            public bool IsContentVisible()
            {
                return ContentHolder.Visibility == Visibility.Visible;
            }

            public void SetContentsVisibility(Visibility visibility)
            {
                DisplaySurface.Visibility = visibility;
                CaptionSurface.Visibility = visibility;
            }

            public void PlaceholerVisibility(Visibility visibility)
            {
                _placeholder.Visibility = visibility;
            }

            internal void ShowSelection(bool selected)
            {
                _selection_border.Visibility = selected ? Visibility.Visible : Visibility.Hidden;
            }

            /// <summary>
            /// Hides the image until its next frame: a new Source, or a change of the current one
            /// (a WriteableBitmap the display filter writes each frame into). A hidden image
            /// already waits.
            /// </summary>
            internal void HideUntilNextFrame()
            {
                if (DisplaySurface.Visibility != Visibility.Visible)
                    return;
                DisplaySurface.Visibility = Visibility.Hidden;
                Freezable frame = DisplaySurface.Source as Freezable;
                if (frame == null || frame.IsFrozen)
                    return;
                EventHandler shown = null;
                shown = (sender, e) =>
                {
                    frame.Changed -= shown;
                    if (DisplaySurface.Source == frame)
                        DisplaySurface.Visibility = Visibility.Visible;
                };
                frame.Changed += shown;
            }

            internal void SetStretch(Stretch stretch)
            {
                ((Viewbox)DisplaySurface.Parent).Stretch = stretch;
            }
        }
        #endregion

        #region Events
        public event EventHandler<ImageSelectedEventArgs> ImageSelected;
        public event EventHandler<SplitChangeEventArgs> AfterSplitChange;
        #endregion

        #region Fields
        /// <summary>
        /// Rows of a filmstrip shown at once; each row is as high as a row of the 16 split.
        /// </summary>
        private const int FILMSTRIP_VISIBLE_ROWS = 4;

        private Grid _host;
        private Grid _layout_grid = new Grid();
        private ScrollViewer _scroll_viewer = new ScrollViewer();
        private CameraGridSplitHandler _split_handler = new CameraGridSplitHandler();
        private List<ContainerElement> _containers = new List<ContainerElement>();
        private List<KeyValuePair<int, int>> _swap_chain = new List<KeyValuePair<int, int>>();
        private ContainerElement _selected;
        private ContainerElement _drag_source;
        private double _grid_thickness = 0;
        #endregion

        #region Constructor
        public CameraGrid(Grid host)
        {
            _host = host;
            _scroll_viewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            _scroll_viewer.Content = _layout_grid;
            _host.Children.Add(_scroll_viewer);
            _host.SizeChanged += (sender, e) => _SizeLayoutGrid();
            _host.MouseLeave += (sender, e) => _EndDrag();

            for (int index = 0; index < MaximumPositionsToDisplay; index++)
            {
                ContainerElement container = new ContainerElement(index);
                container.ContentHolder.PreviewMouseLeftButtonDown += (sender, e) => _OnPress(container, true);
                container.ContentHolder.PreviewMouseRightButtonDown += (sender, e) => _OnPress(container, false);
                container.ContentHolder.PreviewMouseLeftButtonUp += (sender, e) => _OnRelease(container);
                _containers.Add(container);
                _layout_grid.Children.Add(container.ContentHolder);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The number of tiles, enough for the largest split ("Filmstrip 256").
        /// </summary>
        public int MaximumPositionsToDisplay
        {
            get { return 256; }
        }
        #endregion

        #region Layout
        public Grid MainGrid()
        {
            return _host;
        }

        /// <summary>
        /// Shows the named split ("1", "4", "6", "9", "10", "16", "36", "49", "64", "Filmstrip 36",
        /// "Filmstrip 64", "Filmstrip 128", "Filmstrip 256"); "1" shows the selected tile.
        /// </summary>
        public void SetSplit(string split)
        {
            foreach (ContainerElement container in _containers)
                container.ContentHolder.Visibility = Visibility.Collapsed;

            UIElement[] ordered = _containers.OrderBy(c => c.Index).Select(c => (UIElement)c.ContentHolder).ToArray();
            _split_handler.SetSplit(split, _layout_grid, ordered, _selected != null ? _selected.Index : -1);
            _scroll_viewer.VerticalScrollBarVisibility = _split_handler.DisplayVerticalScroll ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            _SizeLayoutGrid();

            foreach (ContainerElement container in _containers)
            {
                if (!container.IsContentVisible() && !container.CacheLastImage)
                    container.HideUntilNextFrame();
            }

            if (AfterSplitChange != null)
                AfterSplitChange(this, new SplitChangeEventArgs { NewSplit = split });
        }

        public string GetSplit()
        {
            return _split_handler.CurrentSplit;
        }

        public void SetGridThickness(int thickness)
        {
            _grid_thickness = thickness;
            foreach (ContainerElement container in _containers)
                container.ContentHolder.Margin = new Thickness(_grid_thickness / 2);
        }

        public void SetGridColour(Brush colour)
        {
            _layout_grid.Background = colour;
        }

        /// <summary>
        /// Uniform keeps the image's aspect ratio, Fill stretches it over the tile.
        /// </summary>
        public void MaintainAspectRatio(int content_id, bool maintain)
        {
            ContainerElement container = GetDisplayElementFromContentID(content_id);
            if (container != null)
                container.SetStretch(maintain ? Stretch.Uniform : Stretch.Fill);
        }

        /// <summary>
        /// A filmstrip's rows keep the height of a 16 split's rows and scroll; other splits fill
        /// the host.
        /// </summary>
        private void _SizeLayoutGrid()
        {
            _layout_grid.Height = _split_handler.DisplayVerticalScroll ? _host.ActualHeight / FILMSTRIP_VISIBLE_ROWS * _layout_grid.RowDefinitions.Count : double.NaN;
        }
        #endregion

        #region Display
        /// <summary>
        /// Empties the image and caption of every tile and frees it (ContentID -1).
        /// </summary>
        public void ClearDisplay(bool show_placeholder)
        {
            foreach (ContainerElement container in _containers)
                _Clear(container, show_placeholder);
        }

        /// <summary>
        /// Empties the tile that holds content_id, if any.
        /// </summary>
        public void ClearDisplay(int content_id, bool show_placeholder)
        {
            ContainerElement container = GetDisplayElementFromContentID(content_id);
            if (container != null)
                _Clear(container, show_placeholder);
        }

        private void _Clear(ContainerElement container, bool show_placeholder)
        {
            container.DisplaySurface.Source = null;
            container.CaptionSurface.Content = string.Empty;
            container.ContentID = -1;
            container.PlaceholerVisibility(show_placeholder ? Visibility.Visible : Visibility.Hidden);
        }
        #endregion

        #region Lookup
        /// <summary>
        /// All tiles in default order.
        /// </summary>
        public List<ContainerElement> GetDisplayElements()
        {
            return new List<ContainerElement>(_containers);
        }

        public ContainerElement GetDisplayElementFromContentID(int content_id)
        {
            return _containers.FirstOrDefault(c => c.ContentID == content_id);
        }

        public ContainerElement GetDisplayElementFromDefaultPosition(int position)
        {
            return _containers.FirstOrDefault(c => c.DefaultIndex == position);
        }

        public ContainerElement GetDisplayElementFromCurrentPosition(int position)
        {
            return _containers.FirstOrDefault(c => c.Index == position);
        }
        #endregion

        #region Selection
        /// <summary>
        /// Null when no tile is selected.
        /// </summary>
        public ContainerElement GetSelected()
        {
            return _selected;
        }

        public void SetSelectedByPosition(int index)
        {
            ContainerElement container = GetDisplayElementFromCurrentPosition(index);
            if (container != null)
                _Select(container);
        }

        public bool IsAnAssignedPositionSelected()
        {
            return _selected != null && _selected.ContentID != -1;
        }

        private void _Select(ContainerElement container)
        {
            if (_selected != null)
                _selected.ShowSelection(false);
            _selected = container;
            _selected.ShowSelection(true);
        }

        /// <summary>
        /// Selects the tile and raises ImageSelected before its context menu opens; a left press
        /// also starts a drag.
        /// </summary>
        private void _OnPress(ContainerElement container, bool left)
        {
            _Select(container);
            if (left)
                _drag_source = container;

            if (ImageSelected != null)
                ImageSelected(this, new ImageSelectedEventArgs { Position = container.DefaultIndex, Camera = container.ContentID, CameraName = string.Empty, Container = container });
        }
        #endregion

        #region Positions
        /// <summary>
        /// A left release on another tile than the pressed one swaps the two (not in the "1"
        /// split, which shows one tile).
        /// </summary>
        private void _OnRelease(ContainerElement target)
        {
            ContainerElement source = _drag_source;
            _EndDrag();
            if (source != null && source != target && GetSplit() != "1")
                SwapPosition(new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(source.Index, target.Index) });
        }

        private void _EndDrag()
        {
            _drag_source = null;
        }

        /// <summary>
        /// Swaps the tiles at each pair of current positions in order, appends the pairs to the
        /// swap chain and lays the current split out again.
        /// </summary>
        public void SwapPosition(List<KeyValuePair<int, int>> swaps)
        {
            foreach (KeyValuePair<int, int> swap in swaps)
            {
                ContainerElement first = GetDisplayElementFromCurrentPosition(swap.Key);
                ContainerElement second = GetDisplayElementFromCurrentPosition(swap.Value);
                if (first == null || second == null)
                    continue;
                first.Index = swap.Value;
                second.Index = swap.Key;
                _swap_chain.Add(swap);
            }
            SetSplit(GetSplit());
        }

        public List<KeyValuePair<int, int>> GetSwapChain()
        {
            return new List<KeyValuePair<int, int>>(_swap_chain);
        }

        /// <summary>
        /// Puts every tile back in its default position and empties the swap chain.
        /// </summary>
        public void ResetPositions()
        {
            foreach (ContainerElement container in _containers)
                container.Index = container.DefaultIndex;
            _swap_chain.Clear();
            SetSplit(GetSplit());
        }
        #endregion
    }
}
