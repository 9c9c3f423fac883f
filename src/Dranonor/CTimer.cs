using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Stopwatch on the engine clock (Time.time). It counts only while started and not paused;
    /// reset stops it and clears the count.
    /// </summary>
    public class CTimer
    {
        private bool running;
        private bool paused;
        private float startTime;
        private float accumulated;

        public void start()
        {
            if (running && !paused)
            {
                return;
            }
            running = true;
            paused = false;
            startTime = Time.time;
        }

        public void reset()
        {
            running = false;
            paused = false;
            accumulated = 0f;
            startTime = Time.time;
        }

        /// <summary>
        /// Pausing banks the time counted so far; resuming starts counting again from now. Either
        /// call is ignored when the timer is already in that state or not started.
        /// </summary>
        public void pause(bool b)
        {
            if (!running || paused == b)
            {
                return;
            }
            if (b)
            {
                accumulated += Time.time - startTime;
            }
            else
            {
                startTime = Time.time;
            }
            paused = b;
        }

        /// <summary>
        /// Seconds counted so far.
        /// </summary>
        private float elapsed
        {
            get
            {
                if (running && !paused)
                {
                    return accumulated + (Time.time - startTime);
                }
                return accumulated;
            }
        }

        /// <summary>
        /// True once at least the given number of seconds has been counted.
        /// </summary>
        public bool jumpTime(float seconds)
        {
            return elapsed >= seconds;
        }
    }
}
