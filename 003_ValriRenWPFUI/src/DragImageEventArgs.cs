/*
 * Event data for a drag between two image positions, given by StartIndex and EndIndex. Cancel
 * starts false, so nothing is cancelled unless a handler sets it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using VideoClipBuilder.Common;

namespace ValriRen.WPF.UI
{
    public class DragImageEventArgs : EventArgs
    {
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public bool Cancel { get; set; }

        public DragImageEventArgs()
        {
            Cancel = false;
        }
    }
}
