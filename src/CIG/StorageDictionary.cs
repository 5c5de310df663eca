/*
 * Lets callers read and write dates, date lists and numbers in a stored dictionary. Writes go
 * straight into the dictionary passed in, so the caller saves that same dictionary afterwards, as
 * CIGGameStats and InstallVersion do. Reads convert back from what Storage.Load gives.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CIG
{
    /// <summary>
    /// Typed values in a stored dictionary: dates as UTC ticks, lists of dates as lists of ticks.
    /// </summary>
    public class StorageDictionary
    {
        private readonly Dictionary<string, object> _values;

        public StorageDictionary(Dictionary<string, object> values)
        {
            _values = values;
        }

        public void Set(string key, DateTime value)
        {
            // Converting to UTC first makes the ticks match the DateTimeKind.Utc that GetDateTime
            // reads them back with.
            _values[key] = value.ToUniversalTime().Ticks;
        }

        public void Set(string key, List<DateTime> value)
        {
            // Boxing each tick gives a List<object>, the same shape Storage.Load returns for
            // arrays.
            _values[key] = value.ConvertAll(date => (object)date.ToUniversalTime().Ticks);
        }

        public void Set(string key, int value)
        {
            _values[key] = value;
        }

        public DateTime GetDateTime(string key, DateTime defaultValue)
        {
            object value;
            // Convert.ToInt64 takes both the long that Set writes and the long that Storage.Load
            // reads back.
            return _values.TryGetValue(key, out value) ? new DateTime(Convert.ToInt64(value), DateTimeKind.Utc) : defaultValue;
        }

        /// <summary>
        /// The list of dates under the key, or null when there is none.
        /// </summary>
        public List<DateTime> GetDateTimeList(string key)
        {
            object value;
            if (!_values.TryGetValue(key, out value))
            {
                return null;
            }
            var dates = new List<DateTime>();
            foreach (object ticks in (IEnumerable)value)
            {
                dates.Add(new DateTime(Convert.ToInt64(ticks), DateTimeKind.Utc));
            }
            return dates;
        }

        public T Get<T>(string key, T defaultValue)
        {
            object value;
            // A saved int comes back from Storage.Load as a long, such as 20250L; ChangeType makes
            // it the int 20250 for Get<int>.
            return _values.TryGetValue(key, out value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
        }
    }
}
