/*
 * Image column whose cell template is a DataGridViewProgressCell, so new cells use that type.
 */
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    public class DataGridViewProgressColumn : DataGridViewImageColumn
    {
        public DataGridViewProgressColumn()
        {
            this.CellTemplate = new DataGridViewProgressCell();
        }
    }
}
