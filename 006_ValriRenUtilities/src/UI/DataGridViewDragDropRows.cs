using System.Windows.Forms;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// Adds drag-to-reorder of rows to an existing grid by hooking its mouse and drag events; the
    /// grid itself stays owned by the caller.
    /// </summary>
    public class DataGridViewDragDropRows
    {
        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;
        private DataGridView _data_grid_view;

        public DataGridViewDragDropRows(DataGridView data_grid_view)
        {
            _data_grid_view = data_grid_view;

            _data_grid_view.AllowDrop = true;

            _data_grid_view.MouseMove += new MouseEventHandler(_data_grid_view_MouseMove);
            _data_grid_view.MouseDown += new MouseEventHandler(_data_grid_view_MouseDown);
            _data_grid_view.DragOver += new DragEventHandler(_data_grid_view_DragOver);
            _data_grid_view.DragDrop += new DragEventHandler(_data_grid_view_DragDrop);
        }

        private void _data_grid_view_DragDrop(object sender, DragEventArgs e)
        {
            // The mouse locations are relative to the screen, so they must be 
            // converted to client coordinates.
            Point clientPoint = _data_grid_view.PointToClient(new Point(e.X, e.Y));

            // Get the row index of the item the mouse is below. 
            rowIndexOfItemUnderMouseToDrop = _data_grid_view.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            // DragOver sets Move only when a grid row is being dragged, so other data is not moved.
            if (e.Effect == DragDropEffects.Move)
            {
                // If the drag operation was a move then remove and insert the row.
                DataGridViewRow rowToMove = e.Data.GetData(typeof(DataGridViewRow)) as DataGridViewRow;

                // The new-row placeholder at the end is excluded, so nothing is moved onto it or
                // takes it as the source.
                int count = _data_grid_view.Rows.Count;
                if (_data_grid_view.AllowUserToAddRows) count = _data_grid_view.Rows.Count - 1;

                // A drop outside any row gives -1 from HitTest and is ignored.
                if (rowIndexOfItemUnderMouseToDrop > -1 && rowIndexOfItemUnderMouseToDrop < count && rowIndexFromMouseDown < count)
                {
                    // Removing first shifts later indices down by one, so the target index refers
                    // to the list without the moved row.
                    _data_grid_view.Rows.RemoveAt(rowIndexFromMouseDown);
                    _data_grid_view.Rows.Insert(rowIndexOfItemUnderMouseToDrop, rowToMove);
                }
            }
        }

        private void _data_grid_view_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = e.Data.GetDataPresent(typeof(DataGridViewRow)) ? DragDropEffects.Move : DragDropEffects.None;
        }

        private void _data_grid_view_MouseDown(object sender, MouseEventArgs e)
        {
            rowIndexFromMouseDown = _data_grid_view.HitTest(e.X, e.Y).RowIndex;
            if (rowIndexFromMouseDown != -1)
            {
                // Remember the point where the mouse down occurred. 
                // The DragSize indicates the size that the mouse can move 
                // before a drag event should be started.                 
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being
                // at the center of the rectangle.
                dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                // Reset the rectangle if the mouse is not over a row in the grid.
                dragBoxFromMouseDown = Rectangle.Empty;
            }
        }

        private void _data_grid_view_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button drag starts a move.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // The drag only begins once the pointer leaves the small box around the press
                // point, so a plain click still selects cells.
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    DragDropEffects dropEffect = _data_grid_view.DoDragDrop(_data_grid_view.Rows[rowIndexFromMouseDown], DragDropEffects.Move);
                }
            }
        }
    }
}
