/*
 * Keeps a table of routines, each a stack of nested enumerators. StartRoutine runs a routine at
 * once up to its first wait, Update resumes it once its time is reached, and CompleteRoutine
 * drains it without waiting. Actions queued separately run on the first Update of a later frame.
 * Both routines and actions are dropped unrun once their owner object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// Runs work for other objects on later frames, for as long as its owner lives. A routine that
    /// yields a double waits until Timing.time reaches it; one that yields a routine runs it first;
    /// any other yield waits a frame.
    /// </summary>
    public sealed class Scheduler : SingletonMonobehaviour<Scheduler>
    {
        private struct ScheduledAction
        {
            public GameObject Owner;
            public Action Action;
            public int Frame;
        }

        private class Routine
        {
            public GameObject Owner;
            /// <summary>
            /// The top is the enumerator being run. A finished one is popped, so its parent resumes
            /// after the yield that pushed it.
            /// </summary>
            public Stack<IEnumerator> Steps = new Stack<IEnumerator>();
            /// <summary>
            /// Zero while stepping, the yielded time for a double, or -1 so that the next Update
            /// resumes it.
            /// </summary>
            public double WaitUntil;
        }

        private readonly List<ScheduledAction> _nextFrame = new List<ScheduledAction>();
        /// <summary>
        /// Keyed by the enumerator given to StartRoutine, so starting the same enumerator again
        /// replaces its entry.
        /// </summary>
        private static readonly Dictionary<IEnumerator, Routine> _routines = new Dictionary<IEnumerator, Routine>();

        public void StartRoutine(IEnumerator routine, GameObject owner)
        {
            Routine running = new Routine { Owner = owner };
            running.Steps.Push(routine);
            _routines[routine] = running;
            // Runs synchronously up to the first wait, so a routine without waits is finished and
            // removed before this returns.
            Step(routine, running, false);
        }

        /// <summary>
        /// The time the routine still waits, or 0 when it does not run.
        /// </summary>
        public static double TimeLeft(IEnumerator routine)
        {
            Routine running;
            // For example, WaitUntil 12.5 at time 10 gives 2.5, and a one-frame wait of -1 gives
            // 0.
            return _routines.TryGetValue(routine, out running) ? Math.Max(0, running.WaitUntil - Timing.time) : 0;
        }

        /// <summary>
        /// Runs the routine to its end now, without its waits.
        /// </summary>
        public void CompleteRoutine(IEnumerator routine)
        {
            Routine running;
            if (_routines.TryGetValue(routine, out running))
            {
                Step(routine, running, true);
            }
        }

        private static void Step(IEnumerator routine, Routine running, bool skipWaits)
        {
            running.WaitUntil = 0;
            while (running.Steps.Count > 0)
            {
                IEnumerator top = running.Steps.Peek();
                if (!top.MoveNext())
                {
                    running.Steps.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    running.Steps.Push(nested);
                    continue;
                }
                if (skipWaits)
                {
                    continue;
                }
                // Only a boxed double counts as a time, so a yielded float or int falls through to
                // the one-frame wait. A time already past, such as 5 at time 10, resumes on the
                // next Update.
                if (top.Current is double)
                {
                    running.WaitUntil = (double)top.Current;
                }
                else
                {
                    running.WaitUntil = -1;
                }
                return;
            }
            _routines.Remove(routine);
        }

        public void ExecuteNextFrame(GameObject owner, Action action)
        {
            _nextFrame.Add(new ScheduledAction { Owner = owner, Action = action, Frame = Time.frameCount });
        }

        private void Update()
        {
            // Walks a copy because Step and the owner check both remove entries from the table.
            foreach (KeyValuePair<IEnumerator, Routine> routine in new List<KeyValuePair<IEnumerator, Routine>>(_routines))
            {
                if (routine.Value.Owner == null)
                {
                    _routines.Remove(routine.Key);
                }
                else if (routine.Value.WaitUntil <= Timing.time)
                {
                    Step(routine.Key, routine.Value, false);
                }
            }

            foreach (ScheduledAction item in _nextFrame.ToArray())
            {
                // The test is strictly earlier, so an action queued during this frame waits for
                // the next frame's Update.
                if (item.Frame < Time.frameCount)
                {
                    _nextFrame.Remove(item);
                    if (item.Owner != null)
                    {
                        item.Action();
                    }
                }
            }
        }
    }
}
