using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The engine stand-in is one global scene, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: each starts on a fresh, empty scene with a fixed random seed, and keeps
/// what the game logged.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly List<string> Logged = new List<string>();

    protected SceneTest()
    {
        Host.ResetAll();
        // The pool registry is static and is emptied only when a PoolManager is destroyed.
        PoolManager.PoolsArray.Clear();
        Host.Log = Logged.Add;
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        Host.ResetAll();
        PoolManager.PoolsArray.Clear();
        Host.Log = Console.WriteLine;
    }
}
