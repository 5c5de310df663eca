/*
 * Keeps at most one pending delayed call for each pair of behaviour and action, in a shared static
 * table; each call runs as a coroutine on its behaviour. Invoke first cancels any pending call for
 * the same pair, so calling it again restarts the delay. The coroutine removes its own entry
 * before running the action, so IsInvoking is false while the action runs, and the action can
 * schedule itself again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CIG
{
    /// <summary>
    /// Calls an action on a behaviour after a delay, as Invoke does with a method's name. One call
    /// of each action is kept per behaviour.
    /// </summary>
    public static class ActionInvoker
    {
        /// <summary>
        /// Keys compare the behaviour and the delegate by equality, so two delegates for the same
        /// method on the same target count as one action.
        /// </summary>
        private static readonly Dictionary<KeyValuePair<MonoBehaviour, Action>, Coroutine> _invokes = new Dictionary<KeyValuePair<MonoBehaviour, Action>, Coroutine>();

        public static void Invoke(MonoBehaviour behaviour, Action action, float seconds)
        {
            CancelInvoke(behaviour, action);
            var key = new KeyValuePair<MonoBehaviour, Action>(behaviour, action);
            _invokes[key] = behaviour.StartCoroutine(InvokeRoutine(key, seconds));
        }

        public static void CancelInvoke(MonoBehaviour behaviour, Action action)
        {
            var key = new KeyValuePair<MonoBehaviour, Action>(behaviour, action);
            Coroutine coroutine;
            if (_invokes.TryGetValue(key, out coroutine))
            {
                _invokes.Remove(key);
                // The entry is removed even when the behaviour has been destroyed; the coroutine
                // is stopped only on a live behaviour.
                if (behaviour != null)
                {
                    behaviour.StopCoroutine(coroutine);
                }
            }
        }

        public static bool IsInvoking(MonoBehaviour behaviour, Action action)
        {
            return _invokes.ContainsKey(new KeyValuePair<MonoBehaviour, Action>(behaviour, action));
        }

        private static IEnumerator InvokeRoutine(KeyValuePair<MonoBehaviour, Action> key, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            _invokes.Remove(key);
            key.Value();
        }
    }
}
