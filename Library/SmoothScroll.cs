/*
 * Animates a scroll from one point to another. Setup stores the endpoints, and Begin starts the
 * path object over the larger of the two axis distances. On each Timer tick that the path reports
 * as progressed, both axes are interpolated by its State/Stop ratio and the point is passed to
 * ScrollToPoint. Setup must come before Begin, because Begin reads start and stop.
 */
using System;
using System.Drawing;


namespace Library
{
    public class SmoothScroll
    {
        private AnimPath my_path;
        private Point state;
        private Point start;
        private Point stop;

        public CallbackScrollToPoint ScrollToPoint;

        public SmoothScroll()
        {
            my_path = new Library.AnimPath();
            Reset();
            ScrollToPoint = null;
        }

        public bool Busy { get { return my_path.Busy; } }

        public void Reset()
        {
            my_path.Reset();
            state = Point.Empty;
            start = Point.Empty;
            stop  = Point.Empty;
        }

        public bool Timer()
        {
            bool res = false;

            if (my_path.Timer() == true)
            {
                res = true;

                // This is linear interpolation, truncated by the int cast: with State half of
                // Stop, start (0,0) and stop (100,50) give (50,25).
                state.X = start.X + (int)((stop.X-start.X) * my_path.State / my_path.Stop);
                state.Y = start.Y + (int)((stop.Y-start.Y) * my_path.State / my_path.Stop);

                if (ScrollToPoint != null)
                {
                    ScrollToPoint(state);
                }
            }

            return res;
        }


        public void Setup(Point Start, Point Stop)
        {
            state = Start;
            start = Start;
            stop  = Stop;
        }


        public void Begin()
        {
            my_path.Begin(

                0,

                (decimal) Math.Max(Math.Abs(stop.X-start.X), Math.Abs(stop.Y-start.Y)),

                4,
                2,

                0,
                64,

                new decimal[]{ 8 , 4 }

                );
        }
    }
}
