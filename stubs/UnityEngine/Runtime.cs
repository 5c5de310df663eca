// Stand-in for the engine's runtime services (Unity): coroutines and their yield instructions,
// time, the application, logging, and the attributes and enums that the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines frame by frame: a Coroutine keeps a stack of nested enumerators, advances
    /// the top one until it yields something to wait on, and stores that wait as a condition for
    /// the next Step to check first. Time moves only when Advance is called, and Debug writes each
    /// message to the console and passes it to Application's log event.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private Func<bool> _wait;
        private int _lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal IEnumerator Routine { get; private set; }
        internal bool Done { get; private set; }

        internal void Stop()
        {
            Done = true;
            _owner._coroutines.Remove(this);
        }

        internal void Step()
        {
            if (Done || _lastFrame == Time.frameCount)
                return;
            if (_wait != null && !_wait())
                return;
            _wait = null;
            _lastFrame = Time.frameCount;
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                        Stop();
                    continue;
                }
                object current = top.Current;
                if (current is CustomYieldInstruction custom)
                {
                    if (custom.keepWaiting)
                    {
                        _wait = () => !custom.keepWaiting;
                        return;
                    }
                    continue;
                }
                if (current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (current is Coroutine other)
                {
                    _wait = () => other.Done;
                    return;
                }
                if (current is WaitForSeconds seconds)
                {
                    float due = Time.time + seconds._seconds;
                    _wait = () => Time.time >= due;
                    return;
                }
                return;
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity counts real time since startup here; this stub adds only the delta given to
        /// Advance, so it stays equal to time.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            unscaledDeltaTime = delta;
            time += delta;
            realtimeSinceStartup += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _persistentDataPath;

        public static event LogCallback logMessageReceived;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// The folder of the saved data: the setting PERSISTENT_DATA_PATH, else a folder under the
        /// temporary folder. The host may set it.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                return _persistentDataPath ?? Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
                    ?? Path.Combine(Path.GetTempPath(), "island-game");
            }
            // Unity's persistentDataPath can only be read; this stub lets the host set it.
            set { _persistentDataPath = value; }
        }

        /// <summary>
        /// The addresses that OpenURL was given, last one last.
        /// </summary>
        public static readonly List<string> openedURLs = new List<string>();

        /// <summary>
        /// Unity opens the address in the system browser; this stub only records and logs it.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        /// <summary>
        /// The context object is ignored here, while Unity uses it to tie the message to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogError(object message, Object context) { Write(message, LogType.Error); }
        public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
        public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        private static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type + ": " + text);
            Application.Log(text, "", type);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}
