/*
 * Opens the scheduler editor as a modal Windows Forms dialog centred over a WPF window, and
 * returns the edited ScheduleParameters, or null when the dialog closes with any result other than
 * OK.
 */
using System;
using System.Windows;

namespace ValriRen.NVR.UI.InternalScheduler
{
    public static class SchedulerUI
    {
        public static ScheduleParameters Show(Window owner, ScheduleParameters schedule = null)
        {
            SchedulerUserInterface frm = new SchedulerUserInterface();

            // Centres the form on its owner: an owner with Top 100 and Height 600 and a form 400
            // high gives top = 100 + 300 - 200 = 200.
            var top = Convert.ToInt32(owner.Top) + Convert.ToInt32(owner.Height / 2) - (frm.Height / 2);
            var left = Convert.ToInt32(owner.Left) + Convert.ToInt32(owner.Width / 2) - (frm.Width / 2);

            frm.Schedule = schedule;
            
            frm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;

            frm.Location = new System.Drawing.Point(left, top);

            var result = frm.ShowDialog( new Wpf32Window(owner));

            if (result == System.Windows.Forms.DialogResult.OK)
                return frm.Schedule;
            else

                return null;
        }

        /// <summary>
        /// Exposes the WPF window's native handle as an IWin32Window so that ShowDialog can take it
        /// as the owner.
        /// </summary>
        private class Wpf32Window : System.Windows.Forms.IWin32Window
        {
            public IntPtr Handle
            {
                get;
                private set;
            }

            public Wpf32Window(Window wpfWindow)
            {
                Handle = new System.Windows.Interop.WindowInteropHelper(wpfWindow).Handle;
            }
        }
    }

}
