/*
 * Declares CaptionType, whose two options are Overlay and Append.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace ValriRen.WPF.UI
{
    public enum CaptionType { Overlay, Append };

   
}
