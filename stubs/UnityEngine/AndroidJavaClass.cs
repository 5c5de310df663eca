// Stand-in for the engine's bridge to Android's Java classes (Unity). The device's part installs
// stand-ins of the native classes by their Java name; calling a class that is not installed fails
// as on a device. UnityPlayer.UnitySendMessage hands a message to a game object on the next frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaClass : IDisposable
    {
        /// <summary>
        /// The device's part: the native classes that the app holds, by Java name.
        /// </summary>
        public static readonly Dictionary<string, Type> installedClasses = new Dictionary<string, Type>();

        private readonly Type _class;

        public AndroidJavaClass(string className)
        {
            if (!installedClasses.TryGetValue(className, out _class))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { return (T)Convert.ChangeType(Call(methodName, args), typeof(T)); }

        private object Call(string methodName, object[] args)
        {
            MethodInfo method = _class.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            if (method == null || method.GetParameters().Length != args.Length)
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw new AndroidJavaException(e.InnerException.ToString());
            }
        }

        public void Dispose() { }
    }

    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Host.Later(() =>
            {
                GameObject target = GameObject.Find(gameObjectName);
                if (target != null)
                    target.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
            });
        }
    }
}
