/*
 * Blocks the caller for a given time while keeping a Windows Forms message loop serviced, and
 * reports the elapsed time to subscribers.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace ValriRen.Utilities {
    /// <summary>
    /// Receives the milliseconds elapsed so far on each pass of Timer.Pause.
    /// </summary>
    public delegate void PauseProgressDelegate(long elapsed_ms);

    public class Timer
    {
        public static event PauseProgressDelegate PauseProgress;

        public static void Pause(int milliseconds)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            // Loops with no sleep, pumping messages and raising PauseProgress on every pass; zero
            // or negative milliseconds return at once.
            while ( timer.ElapsedMilliseconds < milliseconds )
            {
                Application.DoEvents();
                if ( PauseProgress != null)PauseProgress(timer.ElapsedMilliseconds);
            }
            timer.Stop();
        }
    }
}
