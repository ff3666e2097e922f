using System;
using System.Collections;

namespace ValriRen.Utilities.Applications
{
    /// <summary>
    /// read only collection of window items
    /// </summary>
    public class EnumWindowsCollection : System.Collections.ReadOnlyCollectionBase
    {
        /// <summary>
        /// adds a window item for the given handle
        /// </summary>
        /// <param name="hWnd">window handle</param>
        public void Add(System.IntPtr hWnd)
        {
            // Each call adds a new item, even for a handle that is already present.
            EnumWindowsItem myItem = new EnumWindowsItem(hWnd);
            InnerList.Add(myItem);
        }

        /// <summary>
        /// gets the window item at the given index
        /// </summary>
        /// <param name="index">item index</param>
        /// <returns>the window item</returns>
        public EnumWindowsItem this[int index]
        {
            get
            {
                // Add only ever stores EnumWindowsItem, so this cast holds. An index out of range
                // throws from the inner list.
                return ((EnumWindowsItem)InnerList[index]);
            }
        }
    }
}
