using System;
using System.Collections.Generic;
using IXBERO.Core;
using UnityEngine;

namespace IXBERO.Scheduling
{
    /// <summary>
    /// Runs work for other objects on later frames, for as long as its owner lives.
    /// </summary>
    public sealed class Scheduler : SingletonMonobehaviour<Scheduler>
    {
        private struct ScheduledAction
        {
            public GameObject Owner;
            public Action Action;
            public int Frame;
        }

        private readonly List<ScheduledAction> _nextFrame = new List<ScheduledAction>();

        public void ExecuteNextFrame(GameObject owner, Action action)
        {
            _nextFrame.Add(new ScheduledAction { Owner = owner, Action = action, Frame = Time.frameCount });
        }

        private void Update()
        {
            foreach (ScheduledAction item in _nextFrame.ToArray())
            {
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
