using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, clock 0, and its own temporary GAME_DATA folder.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir;

    /// <summary>The checkout's root (from this file's place when built), wherever the build output went.</summary>
    protected static readonly string RepoDir = FindRepo();
    static string FindRepo([CallerFilePath] string source = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", ".."));

    protected GameTest()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA", DataDir);
        Player.Reset();
    }

    /// <summary>A new object holding a T, with T's scene references made as placeholders.</summary>
    protected static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    public virtual void Dispose()
    {
        Player.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
