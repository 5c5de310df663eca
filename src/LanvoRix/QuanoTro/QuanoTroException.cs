/*
 * Defines the exception the account-service flows throw, which carries an HTTP status and a
 * service error code. Alongside it are typed readers that pull a field from a JSON object and fall
 * back to a caller's default.
 */
using System;

public class QuanoTroException : Exception {

    /// <summary>
    /// The two shorter constructors leave HttpCode and ErrorCode at 0, the same values the
    /// controller uses for its own failures that have no HTTP code.
    /// </summary>
    public QuanoTroException(string message, int httpCode, int errorCode) : base(message) {
        HttpCode = httpCode;
        ErrorCode = errorCode;
    }

    public QuanoTroException(string message) : base(message) { }

    public QuanoTroException(string message, Exception inner) : base(message, inner) { }

    private int _errorCode;

    public int ErrorCode {
        get { return _errorCode; }
        private set { _errorCode = value; }
    }

    private int _httpCode;
    public int HttpCode {
        get { return _httpCode; }
        private set { _httpCode = value; }
    }

}

namespace LanvoRix.QuanoTro {
    /// <summary>
    /// Each reader returns the default when the key is absent or its value has another JSON type,
    /// so a string "5" read through IntField yields the default.
    /// </summary>
    public class JSONParse {
        public static int IntField (
            Boomlagoon.JSON.JSONObject json, string key, int defaultValue) {
            var value = json.GetValue(key);
            if (value == null || value.Type != Boomlagoon.JSON.JSONValueType.Number) {
                return defaultValue;
            } else {
                // The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3; LongField
                // does the same.
                return (int) value.Number;
            }
        }
        public static string StringField (
            Boomlagoon.JSON.JSONObject json, string key, string defaultValue) {
            var value = json.GetValue(key);
            if (value == null || value.Type != Boomlagoon.JSON.JSONValueType.String) {
                return defaultValue;
            } else {
                return value.Str;
            }
        }

        public static double DoubleField (
            Boomlagoon.JSON.JSONObject json, string key, double defaultValue) {
            var value = json.GetValue(key);
            if (value == null || value.Type != Boomlagoon.JSON.JSONValueType.Number) {
                return defaultValue;
            } else {
                return value.Number;
            }
        }

        public static long LongField (
            Boomlagoon.JSON.JSONObject json, string key, long defaultValue) {
            var value = json.GetValue(key);
            if (value == null || value.Type != Boomlagoon.JSON.JSONValueType.Number) {
                return defaultValue;
            } else {
                return (long) value.Number;
            }
        }

        public static bool BoolField (
            Boomlagoon.JSON.JSONObject json, string key, bool defaultValue) {
            var value = json.GetValue(key);
            if (value == null || value.Type != Boomlagoon.JSON.JSONValueType.Boolean) {
                return defaultValue;
            } else {
                return value.Boolean;
            }
        }
    }
}
