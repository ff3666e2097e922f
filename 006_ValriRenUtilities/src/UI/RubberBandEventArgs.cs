using System;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// Carries a rectangle; a handler can set Cancel.
    /// </summary>
    public class RubberBandEventArgs : EventArgs
    {
        public Rectangle BandRectangle;
        public Boolean Cancel = false;

        public RubberBandEventArgs(Rectangle rect)
        {
            this.BandRectangle = rect;  // Create a new event argument for the passed rectangle
        }
    }
}
