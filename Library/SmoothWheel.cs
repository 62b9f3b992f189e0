/*
 * Simulates momentum scrolling. Force adds a velocity kick and records the current position and
 * bounds. Repeated Timer ticks then move the position by that velocity, clamp it between zero and
 * the size on each axis, and decay the velocity by friction until it drops below a threshold.
 * ScrollToPoint is called only when the whole-pixel position changes, and Busy stays true while
 * either axis still has velocity.
 */
using System;
using System.Drawing;


namespace Library
{
    public class SmoothWheel
    {
        /// <summary>
        /// The fractional position is kept in decimal, so small per-tick moves accumulate between
        /// whole-pixel callbacks.
        /// </summary>
        private decimal x_pos;
        private decimal y_pos;
        private decimal x_size;
        private decimal y_size;

        private decimal x_force;
        private decimal y_force;

        public CallbackScrollToPoint ScrollToPoint;

        public SmoothWheel()
        {
            Reset();
            ScrollToPoint = null;
        }

        /// <summary>
        /// A force below Min is zeroed, Force clamps each axis to plus or minus Max, and Friction
        /// scales the force on every tick.
        /// </summary>
        public static decimal Min      { get { return 0.1M; } }
        public static decimal Max      { get { return 50.0M; } }
        public static decimal Friction { get { return 0.8M; } }


        public bool Busy
        {
            get
            {
                if ((x_force != 0.0M) || (y_force != 0.0M))
                {
                    return true;
                }

                return false;
            }
        }

        public void Reset()
        {
            x_pos  = 0.0M;
            y_pos  = 0.0M;
            x_size = 0.0M;
            y_size = 0.0M;

            x_force = 0.0M;
            y_force = 0.0M;
        }

        public bool Timer()
        {
            bool res = false;

            if (Busy == true)
            {
                // forces effect
                decimal x_temp = x_pos + x_force;
                decimal y_temp = y_pos + y_force;

                // Bounds are checked and the callback fired only when a whole-pixel step happens;
                // otherwise the fractional move is just stored.
                if ((((int)x_temp) != ((int)x_pos)) ||
                    (((int)y_temp) != ((int)y_pos)))
                {
                    int chunk = 1;

                    // Past the low edge from more than two pixels away, the step lands at one
                    // pixel and keeps its force; from closer, it snaps to zero and stops that
                    // axis. For example, x_pos 5 with force -10 gives 1, and the next tick gives
                    // 0.
                    if (x_temp < 0.0M)
                    {
                        if (x_pos > (chunk * 2))
                        {
                            x_temp = chunk;
                        }
                        else
                        {
                            x_temp = 0.0M;
                            x_force = 0.0M;
                        }
                    }

                    // The high edge uses the same two-stage stop, landing first at size minus one
                    // pixel and then at size.
                    if (x_temp > x_size)
                    {
                        if (x_pos < (x_size - (chunk * 2)))
                        {
                            x_temp = x_size - chunk;
                        }
                        else
                        {
                            x_temp = x_size;
                            x_force = 0.0M;
                        }
                    }

                    if (y_temp < 0.0M)
                    {
                        if (y_pos > (chunk * 2))
                        {
                            y_temp = chunk;
                        }
                        else
                        {
                            y_temp = 0.0M;
                            y_force = 0.0M;
                        }
                    }

                    if (y_temp > y_size)
                    {
                        if (y_pos < (y_size - (chunk * 2)))
                        {
                            y_temp = y_size - chunk;
                        }
                        else
                        {
                            y_temp = y_size;
                            y_force = 0.0M;
                        }
                    }

                    if (ScrollToPoint != null)
                    {
                        ScrollToPoint(new Point((int)x_temp, (int)y_temp));
                    }

                    res = true;
                }

                x_pos = x_temp;
                y_pos = y_temp;

                // friction effect
                x_force = x_force * Friction;
                y_force = y_force * Friction;

                if (Math.Abs(x_force) < Min)
                {
                    x_force = 0.0M;
                }

                if (Math.Abs(y_force) < Min)
                {
                    y_force = 0.0M;
                }

            }

            return res;
        }

        public void Force(Point VPos, Size VSize, Point Force)
        {
            // Position and size are overwritten on every call, so the caller's current view
            // replaces the tracked one.
            x_pos  = VPos.X;
            y_pos  = VPos.Y;
            x_size = VSize.Width;
            y_size = VSize.Height;

            // Repeated kicks before the force decays add up, building speed up to the Max cap on
            // each axis.
            x_force = x_force + Force.X;
            y_force = y_force + Force.Y;

            if (Math.Abs(x_force) > Max)
            {
                x_force = Math.Sign(x_force) * Max;
            }

            if (Math.Abs(y_force) > Max)
            {
                y_force = Math.Sign(y_force) * Max;
            }
        }


    }
}
