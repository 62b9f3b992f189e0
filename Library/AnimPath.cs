using System;


namespace Library
{
    /// <summary>
    /// An eased path from a start to a stop, one step per Timer call: the step starts small and
    /// grows by a factor each tick up to a ceiling; near the end the path closes with a few small
    /// braking steps, so it speeds up, runs and settles exactly on Stop.
    /// </summary>
    public class AnimPath
    {
        private decimal state;
        private decimal stop;
        private decimal step;
        private int step_grow;
        private int step_least;
        private int step_most;
        private decimal[] brake;
        private bool busy;

        public AnimPath()
        {
            Reset();
        }

        /// <summary>
        /// True from Begin until the path has landed on Stop.
        /// </summary>
        public bool Busy { get { return busy; } }

        /// <summary>
        /// Where the path is now, running from the start to Stop.
        /// </summary>
        public decimal State { get { return state; } }

        /// <summary>
        /// Where the path ends. A path of length 0 is never busy, so State / Stop is only taken
        /// while there is a way to go.
        /// </summary>
        public decimal Stop { get { return stop; } }

        public void Reset()
        {
            state = 0.0M;
            stop = 0.0M;
            step = 0.0M;
            step_grow = 1;
            step_least = 0;
            step_most = 0;
            brake = new decimal[0];
            busy = false;
        }

        /// <summary>
        /// Starts a path. For example Begin(0, 300, 4, 2, 0, 64, {8, 4}) moves 4, 8, 16, 32, 64,
        /// 64, 64, then what is left up to the last 12, then 8 and 4: 4, 12, 28, 60, 124, 188,
        /// 252, 288, 296, 300.
        /// </summary>
        /// <param name="Start">First position</param>
        /// <param name="Stop">Last position</param>
        /// <param name="StepFirst">Size of the first step</param>
        /// <param name="StepGrow">Factor the step grows by on each tick</param>
        /// <param name="StepLeast">Smallest step (a step is never less than 1)</param>
        /// <param name="StepMost">Largest step (0 for no ceiling)</param>
        /// <param name="Brake">The closing steps, largest first: the path runs up to where
        /// they begin, then settles with them (a shorter path uses those that fit)</param>
        public void Begin(int Start, decimal Stop, int StepFirst, int StepGrow, int StepLeast, int StepMost, decimal[] Brake)
        {
            state = Start;
            stop = Stop;
            step = Math.Max(1, StepFirst);
            step_grow = Math.Max(1, StepGrow);
            step_least = Math.Max(1, StepLeast);
            step_most = StepMost;
            brake = (Brake == null) ? new decimal[0] : Brake;
            busy = (state != stop);
        }

        /// <summary>
        /// Takes one step; returns false when the path is not running.
        /// </summary>
        public bool Timer()
        {
            if (!busy)
                return false;

            decimal left = Math.Abs(stop - state);
            decimal tail = 0.0M;
            foreach (decimal b in brake)
                tail += b;

            decimal move;
            if (left > tail)
            {
                // Running: never past the point where the closing steps begin.
                move = Math.Min(step, left - tail);
            }
            else
            {
                // Braking: the largest closing step that still fits, else the rest.
                move = left;
                foreach (decimal b in brake)
                {
                    if (b > 0 && b <= left)
                    {
                        move = b;
                        break;
                    }
                }
            }

            move = Math.Max(move, step_least);

            if (move >= left)
            {
                state = stop;
                busy = false;
            }
            else
            {
                state += (stop > state) ? move : -move;
            }

            // The next step grows, held under the ceiling.
            step = step * step_grow;
            if (step_most > 0 && step > step_most)
                step = step_most;

            return true;
        }
    }
}
