using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlraNia.Utilities
{
    /// <summary>
    /// Helper class to allow the task bar to be canceled from changing on mouse down
    /// </summary>
    public class TabCancellationHelper
    {
        /// <summary>
        /// The event that can be used to cancel the attempt to change the tab
        /// </summary>
        public event EventHandler<TabCancellationHelperEventArgs> TabCancellationHelperEvent;

        /// <summary>
        /// Encapsulates the event
        /// </summary>
        public class TabCancellationHelperEventArgs : EventArgs
        {
            /// <summary>
            /// The name of the tab being attempted selection
            /// </summary>
            public string TabName { get; set; }
            /// <summary>
            /// Set to true to abort the tab change
            /// </summary>
            public bool CancelSelection { get; set; }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="tabname"></param>
            public TabCancellationHelperEventArgs(string tabname)
            {
                TabName = tabname;
                CancelSelection = false;
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public TabCancellationHelper()
        {
        }

        /// <summary>
        /// Attach this method to the preview mouse left button down of the class of elements responsible for tab selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ProcessPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender may be any element inside the tab header; the walk goes up through
            // logical parents until it reaches the TabItem.
            TabItem tab = FindFirstParent<TabItem>(sender as System.Windows.FrameworkElement);
            TabControl tbc = tab.Parent as TabControl;
            // Clicking the tab that is already selected does nothing, so no event is raised.
            if (tab != tbc.SelectedItem)
            {
                if (e != null)
                {
                    // The click is marked handled so the TabControl does not switch tabs on its
                    // own; the switch happens only below, after the listeners have been asked.
                    e.Handled = true;
                }
                var h = TabCancellationHelperEvent;
                TabCancellationHelperEventArgs args = new TabCancellationHelperEventArgs(tab.Name);
                if (h != null)
                {
                    // The TabControl is passed as the sender, and any listener can set
                    // CancelSelection to keep the current tab.
                    h(tbc, args);
                }
                // With no listeners, the selection always proceeds.
                if (!args.CancelSelection)
                {
                    tbc.SelectedItem = tab;
                }
            }
        }
        /// <summary>
        /// Helper method to find the tab control parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="control"></param>
        private T FindFirstParent<T>(System.Windows.FrameworkElement control) where T : System.Windows.FrameworkElement
        {
            // The search returns null when no ancestor of type T exists.
            if (control == null)
            {
                return null;
            }
            if (control is T)
            {
                return control as T;
            }
            return FindFirstParent<T>(control.Parent as System.Windows.FrameworkElement);
        }
    }
}
