using System.Collections.Generic;
using UnityEngine;

namespace CIG
{
    /// <summary>
    /// The game's analytics: it records and logs the events and screens that it is given. No
    /// analytics service is reached from here.
    /// </summary>
    public static class Analytics
    {
        private static readonly List<string> _logged = new List<string>();

        /// <summary>
        /// What was logged, events and screen views ("screen:" and its name), oldest first.
        /// </summary>
        public static IList<string> Logged { get { return _logged; } }

        public static void LogEvent(string eventName)
        {
            Record(eventName);
        }

        public static void ScreenView(string screenName)
        {
            Record("screen:" + screenName);
        }

        private static void Record(string entry)
        {
            _logged.Add(entry);
            Debug.Log("Analytics: " + entry);
        }
    }
}
