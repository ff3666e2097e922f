/*
 * Overlays an image with a grid of clickable cells and lets the user paint each cell as selected
 * or not selected with the mouse. The constructor adds an Image and a child Grid of rows × columns
 * Rectangles, each tagged with its position. Mouse-down and mouse-enter on a cell both go through
 * _ProcessMouseSelection, so dragging with a button held paints every cell crossed, and each real
 * change is pushed on an undo stack. Holding the undo element runs a timer that undoes one change
 * per tick. A cell's state exists only as its Fill, compared by reference against the two brush
 * fields.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System;




namespace ValriRen.NVR.Utilities
{
    public class ImagePointSelectionHelper
    {        
        /// <summary>
        /// Cells in row-major order; stays empty when the constructor gets a null grid.
        /// </summary>
        private Rectangle[] _block = new Rectangle[0];
        private Brush _PointColourSelected = Brushes.Transparent;
        private Brush _PointColourNotSelected = Brushes.Red;
        /// <summary>
        /// Each entry is the tag of a cell whose Fill was toggled once; Undo reverses an entry by
        /// toggling that cell again.
        /// </summary>
        private Stack<Point> _undo = new Stack<Point>();
        /// <summary>
        /// Starts as a fresh UIElement with no handlers, so the first SetUndoElement can safely
        /// unsubscribe from it.
        /// </summary>
        private UIElement _undo_element = new UIElement();
        private int _max_points = 0;
        /// <summary>
        /// Ticks every 100 ms while undo is held, so roughly ten changes are undone per second.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _t_undo = new System.Windows.Threading.DispatcherTimer();
        private double _ColourOpacity = 0.3;

        /// <summary>
        /// True: the left button paints cells with the not-selected brush and the right button
        /// restores them. False: the roles of the two brushes are swapped.
        /// </summary>
        public bool UserIndicatesPointsNotSelected { get; set; }
        public Brush PointColourNotSelected 
        { 
            get { return _PointColourNotSelected; }
            set 
            {
                // Cells are recoloured before the field changes, because _ChangeNotSelectedColour
                // finds them by the old brush.
                _ChangeNotSelectedColour( value );
                _PointColourNotSelected = value; 
            }
        }
        public Brush PointColourSelected
        {
            get { return _PointColourSelected; }
            set 
            {
                // Same order as the other setter: cells holding the old selected brush are found
                // first, then the field is replaced.
                _ChangeSelectedColour( value );
                _PointColourSelected = value; 
            }
        }
        public double ColourOpacity
        {
            get { return _ColourOpacity; }
            set
            {
                _ColourOpacity = value;
                // Only applies to cells that already exist; cells built later read _ColourOpacity
                // at creation.
                for ( int i = 0; i < _block.Length; i++ )
                {
                    _block[i].Opacity = _ColourOpacity;
                }                   
            }
        }
        public Image ImageSurface { get; set; }

        public ImagePointSelectionHelper( Grid grid, int rows, int columns )
        {
            // Counts the cells even when grid is null, so IsAllSelected then compares an empty
            // selection against rows × columns.
            _max_points = ( rows * columns );
            UserIndicatesPointsNotSelected = true;
            if ( grid != null )
            {               
                // The image is added before the selector grid, so the cells are drawn on top of it
                // and receive the mouse.
                _CreateGrid( grid );
                Grid grid_selector = new Grid();
                grid.Children.Add( grid_selector );
                _AddColumnsRows( grid_selector, columns, rows );
            }     
        }
        
        public void SetUndoElement( UIElement element )
        {
            // Handlers are removed from the current element before a new one is taken, so a
            // repeated call never attaches twice. A null element only removes them.
            _undo_element.PreviewMouseDown -= new System.Windows.Input.MouseButtonEventHandler( _undo_element_PreviewMouseDown );
            _undo_element.PreviewMouseUp -= new System.Windows.Input.MouseButtonEventHandler( _undo_element_PreviewMouseUp );
            _undo_element.MouseLeave -= new System.Windows.Input.MouseEventHandler( _undo_element_MouseLeave );

            if ( element != null )
            {
                _undo_element = element;

                _undo_element.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler( _undo_element_PreviewMouseDown );
                _undo_element.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler( _undo_element_PreviewMouseUp );
                // Leaving the element counts as a release, so undo stops once the pointer moves
                // away while still pressed.
                _undo_element.MouseLeave += new System.Windows.Input.MouseEventHandler( _undo_element_MouseLeave );
            }
        }

        private void _undo_element_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StartUndo(); 
        }

        private void _undo_element_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            StopUndo(); 
        }

        private void _undo_element_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            StopUndo();
        }

        public void SetAllNotSelected()
        {
            _ChangeSelectedColour( _PointColourNotSelected );
            // The history is dropped so Undo does not replay toggles recorded before this bulk
            // change.
            _undo.Clear();
        }

        public void SetAllSelected()
        {
            _ChangeNotSelectedColour( _PointColourSelected );
            _undo.Clear();
        }

        private void _CreateGrid( Grid grid )
        {
            ImageSurface = new Image();
            grid.Children.Add( ImageSurface );
            ImageSurface.Stretch = Stretch.Fill;
        }

        private void _AddColumnsRows( Grid grid, int columns, int rows )
        {
            _DrawColumns( grid, columns );
            _DrawRows( grid, rows );

            // Index is row × columns + col; with 3 columns, row 1 column 2 lands at index 5.
            _block = new Rectangle[rows * columns];
            int block_index = 0;
            for ( int row = 0; row < rows; row++ )
            {
                for ( int col = 0; col < columns; col++ )
                {
                    _block[block_index] = new Rectangle();
                    // Cells start Transparent, the same brush the selected colour defaults to.
                    _block[block_index].Fill = Brushes.Transparent;
                    _block[block_index].Opacity = _ColourOpacity;
                    // MouseEnter is handled as well as MouseDown so that dragging with a button
                    // held paints each cell the pointer crosses.
                    _block[block_index].MouseEnter += new System.Windows.Input.MouseEventHandler( MainWindow_MouseEnter );
                    _block[block_index].MouseDown += new System.Windows.Input.MouseButtonEventHandler( ImageActionPoints_MouseDown );
                    grid.Children.Add( _block[block_index] );
                    Grid.SetColumn( _block[block_index], col );
                    Grid.SetRow( _block[block_index], row );
                    Grid.SetColumnSpan( _block[block_index], 1 );
                    Grid.SetRowSpan( _block[block_index], 1 );
                    _block[block_index].Visibility = Visibility.Visible;
                    // X holds the row and Y the column; GetSelection, SetSelection and Undo all
                    // read the tag this way.
                    _block[block_index].Tag = new Point( row, col );

                    block_index++;                    
                }
            }
        }

        private void ImageActionPoints_MouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _ProcessMouseSelection( sender, e );
        }

        private void _ProcessMouseSelection( object sender, System.Windows.Input.MouseEventArgs e )
        {
            if ( e.LeftButton == System.Windows.Input.MouseButtonState.Pressed )
            {
                if ( UserIndicatesPointsNotSelected )
                {
                    // A push happens only when the Fill really changes, so each stack entry is one
                    // toggle that Undo can reverse.
                    if ( ( (Rectangle)sender ).Fill != _PointColourNotSelected )
                    {
                        ( (Rectangle)sender ).Fill = _PointColourNotSelected;
                        _undo.Push( ( (Point)( (Rectangle)sender ).Tag ) );
                    }
                }
                else
                {
                    if ( ( (Rectangle)sender ).Fill != _PointColourSelected )
                    {
                        ( (Rectangle)sender ).Fill = _PointColourSelected;
                        _undo.Push( ( (Point)( (Rectangle)sender ).Tag ) );
                    }
                }
            }
            else if ( e.RightButton == System.Windows.Input.MouseButtonState.Pressed )
            {
                // The right button only reverts cells that currently carry the painting brush;
                // other cells are left alone.
                if ( UserIndicatesPointsNotSelected )
                {
                    if ( ( (Rectangle)sender ).Fill == _PointColourNotSelected )
                    {
                        ( (Rectangle)sender ).Fill = _PointColourSelected;
                        _undo.Push( ( (Point)( (Rectangle)sender ).Tag ) );
                    }
                }
                else
                {
                    if ( ( (Rectangle)sender ).Fill == _PointColourSelected )
                    {
                        ( (Rectangle)sender ).Fill = _PointColourNotSelected;
                        _undo.Push( ( (Point)( (Rectangle)sender ).Tag ) );
                    }
                }
            }
        }

        public void StartUndo()
        {
            // The IsEnabled check keeps repeated presses from adding the Tick handler more than
            // once; StopUndo removes it again.
            if ( !_t_undo.IsEnabled )
            {
                _t_undo.Tick += new EventHandler( _t_undo_Tick );
                _t_undo.Interval = new TimeSpan( 0, 0, 0, 0, 100 );
                _t_undo.Start();
            }
        }

        public void StopUndo()
        {
            _t_undo.Stop();
            _t_undo.Tick -= new EventHandler( _t_undo_Tick );
        }

        private void _t_undo_Tick(object sender, EventArgs e)
        {
            Undo();
        }

        private void MainWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _ProcessMouseSelection( sender, e );
        }

        public void Undo()
        {
            if ( _undo.Count > 0 )
            {
                // Toggling the popped cell reverses the push. A cell holding any other brush, such
                // as after a colour change, becomes selected.
                Point p = _undo.Pop();
                for ( int i = 0; i < _block.Length; i++ )
                {
                    if ( ( (Point)_block[i].Tag ) == p )
                    {
                        if ( _block[i].Fill == _PointColourSelected )
                            _block[i].Fill = _PointColourNotSelected;
                        else
                            _block[i].Fill = _PointColourSelected;
                    }
                }                
            }
 
        }
        
        private void _DrawColumns( Grid grid, int columns )
        {            
            for ( int col = 0; col < columns; col++ )
            { 
                ColumnDefinition def = new ColumnDefinition();
                grid.ColumnDefinitions.Add( def );
            }
        }

        private void _DrawRows( Grid grid, int rows )
        {           
            for ( int row = 0; row < rows; row++ )
            {                
                RowDefinition def = new RowDefinition();
                grid.RowDefinitions.Add( def );
            }
        }

        /// <summary>
        /// Copies are returned, so the caller's list does not share the cells' tags.
        /// </summary>
        public List<Point> GetSelection()
        {
            List<Point> selected = new List<Point>();
            for ( int i = 0; i < _block.Length; i++ )
            {
                if ( _block[i].Fill == _PointColourSelected )
                    selected.Add( new Point( ( (Point)_block[i].Tag).X, ( (Point)_block[i].Tag ).Y ) );
              
            }
            return selected;
        }

        public bool IsAllSelected()
        {
            // Counts only cells whose Fill is the selected brush by reference.
            return GetSelection().Count == _max_points;
        }

        private void _ChangeSelectedColour( Brush new_colour )
        {
            for ( int i = 0; i < _block.Length; i++ )
            {
                if ( _block[i].Fill == _PointColourSelected )
                {
                    // Used both to recolour cells when a brush property changes and, in
                    // SetAllNotSelected, to move every selected cell to the other brush.
                    _block[i].Fill = new_colour;
                }
            }
        }

        private void _ChangeNotSelectedColour( Brush new_colour )
        {
            for ( int i = 0; i < _block.Length; i++ )
            {
                if ( _block[i].Fill == _PointColourNotSelected )
                {
                    _block[i].Fill = new_colour;
                }
            }
        }

        public void SetSelection( List<Point> points, bool clear_existing )
        {
            // With clear_existing false, cells outside points keep whatever state they had.
            if ( clear_existing )
            {
                for ( int i = 0; i < _block.Length; i++ )
                {
                    _block[i].Fill = _PointColourNotSelected;
                }
            }

            for ( int i = 0; i < _block.Length; i++ )
            {
                foreach ( Point p in points )
                {
                    // Matching is by row (X) and column (Y); a point that matches no cell is
                    // ignored. Each cell is checked against every point.
                    if ( ( (Point)_block[i].Tag ).X == p.X && ( (Point)_block[i].Tag ).Y == p.Y )
                    {
                        _block[i].Fill = _PointColourSelected;
                    }
                }
            }
        }
    }
}
