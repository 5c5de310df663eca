using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace CIG.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// A property read as a boolean, or the default when it is missing or unreadable.
        /// </summary>
        public static bool GetBoolean(this Dictionary<string, string> properties, string key, bool defaultValue)
        {
            string value;
            bool result;
            return properties.TryGetValue(key, out value) && bool.TryParse(value, out result) ? result : defaultValue;
        }

        /// <summary>
        /// A property read as a whole number, or the default when it is missing or unreadable.
        /// </summary>
        public static int GetInt(this Dictionary<string, string> properties, string key, int defaultValue)
        {
            string value;
            int result;
            return properties.TryGetValue(key, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static bool IsInvoking(this MonoBehaviour behaviour, Action action)
        {
            return ActionInvoker.IsInvoking(behaviour, action);
        }

        /// <summary>
        /// Runs the action in the behaviour's frames after the given seconds, whatever thread asks.
        /// </summary>
        public static void InvokeOnMainThread(this MonoBehaviour behaviour, Action action, float seconds)
        {
            ActionInvoker.Invoke(behaviour, action, seconds);
        }
    }
}
