/*
 * Attaches a context menu to a given control and rebuilds the menu's entries from a shared list
 * each time it opens. When the menu opens, it is emptied, BeforeShown may fill or replace the
 * Items list, and each list entry becomes a menu entry shown by its text. Clicking an entry hides
 * the menu and raises ItemClicked with the control and that entry's text. The Items list persists
 * between openings unless a handler changes it.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;


namespace ValriRen.Utilities.UI
{
    public class ContextMenuStripHelper
    {

        #region Delegates

        #endregion

        #region Properties 

        /// <summary>
        /// Kept across openings; a BeforeShown handler gets this field by reference, so it may add
        /// to it, clear it or swap in a new list.
        /// </summary>
        ArrayList _Items;
        public ArrayList Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
            }
        }

        #endregion

        #region Events

        public event BeforeShownDelegate BeforeShown;
        public event ItemClickedDelegate ItemClicked;

        #endregion

        #region Locals 

        ContextMenuStrip _rightclick_contextmenustrip;
        object _sender = null;

        #endregion

        #region Constructors 


        public ContextMenuStripHelper(Control control)
        {
            this._Items = new ArrayList();

            this._rightclick_contextmenustrip = new ContextMenuStrip();
            this._rightclick_contextmenustrip.Opening += new CancelEventHandler(this._rightclick_contextmenustrip_Opening);


            //This section has been added to support use with the PictureBox and Buttons controls 
            ToolStrip documents_toolstrip = new ToolStrip();
            ToolStripDropDownButton toolstrip_button = new ToolStripDropDownButton("Context", null, null, "Context");
            documents_toolstrip.Items.Add(toolstrip_button);
            documents_toolstrip.Dock = DockStyle.None;
            documents_toolstrip.Top = -1000; //This is to ensure the toolstrip doesn't show or mess with layout 
            documents_toolstrip.Left = 0;
            toolstrip_button.DropDown = _rightclick_contextmenustrip;


            MenuStrip menu_strip = new MenuStrip();
            ToolStripMenuItem dropdown_button = new ToolStripMenuItem("Context", null, null, "Context");
            menu_strip.Items.Add(dropdown_button);
            menu_strip.Dock = DockStyle.None;
            menu_strip.Top = -1000; //This is to ensure the menu strip doesn't show or mess with layout 
            menu_strip.Left = 0;
            dropdown_button.DropDown = _rightclick_contextmenustrip;

            // The same menu instance is the control's context menu and the drop-down of both
            // hidden strips, so its Opening and ItemClicked handlers serve all three.
            control.ContextMenuStrip = _rightclick_contextmenustrip;
            control.Controls.Add(documents_toolstrip);
            control.Controls.Add(menu_strip);

            this._rightclick_contextmenustrip.ItemClicked += new ToolStripItemClickedEventHandler(this._rightclick_contextmenustrip_ItemClicked);
            this._sender = control;
        }

        #endregion

        #region Private Functions

        #endregion

        #region Events Section

        private void _rightclick_contextmenustrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // The menu is hidden first; the handler then gets the control as sender and the
            // clicked entry's text rather than the entry itself.
            this._rightclick_contextmenustrip.Visible = false;
            if (this.ItemClicked != null)
                this.ItemClicked(this._sender, e.ClickedItem.Text);
        }

        private void _rightclick_contextmenustrip_Opening(object sender, CancelEventArgs e)
        {
            // Entries are rebuilt from scratch on each opening, so old entries never pile up.
            this._rightclick_contextmenustrip.Items.Clear();
            if (this.BeforeShown != null)
                this.BeforeShown(this._sender, ref this._Items);

            // A null list, as a handler may leave it, gives an empty menu.
            if (this._Items != null)
            {
                if (this._Items.Count > 0)
                {
                    for (int x = 0; x < this._Items.Count; x++)
                    {
                        // Entries must be strings; any other type throws an invalid cast here.
                        this._rightclick_contextmenustrip.Items.Add((string)(this._Items[x]));
                    }
                }
            }
            e.Cancel = false;
        }



        #endregion
    }

    public delegate void BeforeShownDelegate(object sender, ref ArrayList Items);
    public delegate void ItemClickedDelegate(object sender, string text);
}
