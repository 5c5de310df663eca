/*
 * Value type that holds one Unity log entry: its message, its stack trace and its LogType.
 */
using UnityEngine;

namespace DevCon
{
	public struct DebugLog
    {
        public string Description;
        public string StackTrace;
        public LogType Type;

        public DebugLog(string description, string stackTrace, LogType type)
        {
            Description = description;
            StackTrace = stackTrace;
            Type = type;
        }
    }
}
