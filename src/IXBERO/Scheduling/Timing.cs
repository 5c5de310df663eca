using UnityEngine;

namespace IXBERO.Scheduling
{
    public static class Timing
    {
        /// <summary>
        /// The game's time in seconds.
        /// </summary>
        public static double time
        {
            get { return Time.time; }
        }
    }
}
