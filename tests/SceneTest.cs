using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test an empty scene of the engine stand-in, and the messages logged in it.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();

    protected SceneTest()
    {
        Host.Reset();
        Application.logMessageReceived += OnLog;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Reset();
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        Logs.Add(new KeyValuePair<LogType, string>(type, condition));
    }

    protected bool Logged(LogType type, string part)
    {
        return Logs.Exists(l => l.Key == type && l.Value.Contains(part));
    }
}
