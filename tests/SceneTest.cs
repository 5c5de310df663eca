using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test an empty scene of the engine stand-in, the messages logged in it, and a folder
/// of its own for saved data.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();
    protected readonly string SavedDataFolder = Path.Combine(Path.GetTempPath(), "island-test-" + Guid.NewGuid());

    protected SceneTest()
    {
        Host.Reset();
        Application.logMessageReceived += OnLog;
        Application.persistentDataPath = SavedDataFolder;
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Reset();
        Application.persistentDataPath = null;
        if (Directory.Exists(SavedDataFolder))
            Directory.Delete(SavedDataFolder, true);
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        Logs.Add(new KeyValuePair<LogType, string>(type, condition));
    }

    /// <summary>
    /// Runs frames until the condition holds, for five seconds at most: for answers from a server.
    /// </summary>
    protected static void RunUntil(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Host.Frame(0.02f);
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    protected bool Logged(LogType type, string part)
    {
        return Logs.Exists(l => l.Key == type && l.Value.Contains(part));
    }
}
