using System;

namespace ValriRen.Utilities.Applications
{
    /// <summary>
    /// A top-level window found by the window enumeration.
    /// </summary>
    public class EnumWindowsItem
    {
        private readonly IntPtr _handle;

        public EnumWindowsItem(IntPtr hWnd)
        {
            _handle = hWnd;
        }

        /// <summary>
        /// The window's handle.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle; }
        }
    }
}
