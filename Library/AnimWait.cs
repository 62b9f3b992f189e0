using System;
using System.Threading;
using System.Windows.Forms;


namespace Library
{
    /// <summary>
    /// Waits inside an animation loop: callers spin on "while (Timer.Enabled) AnimWait.DoEvents();"
    /// so the timer can tick and the window keeps painting until the animation ends.
    /// </summary>
    public class AnimWait
    {
        public static void DoEvents()
        {
            // Handle what is queued, then give the rest of the time slice away, so the loop does
            // not hold a whole processor while it waits for the next tick.
            Application.DoEvents();
            Thread.Sleep(1);
        }
    }
}
