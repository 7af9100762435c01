using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the host, with PlayerPrefs in a file of the test's own.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> output = new List<string>();
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
    protected Host host;

    protected void Start(int seed = 1)
    {
        host = new Host(output.Add);
        host.Start(prefsFile, seed);
    }

    /// <summary>Stores these values as the game saves them, then starts the game on them.</summary>
    protected void StartWith(Action save, int seed = 1)
    {
        Start(seed);
        save();
        PlayerPrefs.Save();
        output.Clear();
        Start(seed);
    }

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
            host.Run(line);
    }

    /// <summary>The lines that "show" prints.</summary>
    protected List<string> Shown()
    {
        int from = output.Count;
        host.Run("show");
        return output.GetRange(from, output.Count - from).ConvertAll(l => l.Trim());
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return (T)UnityEngine.Object.FindObjectOfType(typeof(T));
    }

    protected static T Control<T>(string name) where T : Component
    {
        return GameObject.Find(name).GetComponent<T>();
    }

    public void Dispose()
    {
        File.Delete(prefsFile);
    }
}
