/*
 * Keeps a static registry of pools keyed by each pool's name, which AutoRecover looks up, and
 * forwards bulk cleanup and recovery to every registered pool.
 */
using System.Collections.Generic;
using UnityEngine;


public class PoolManager : MonoBehaviour
{
    public static Dictionary<string, Pools> PoolsArray = new Dictionary<string, Pools>();

    public static void Add(Pools pool)
    {
        // A second pool with an existing name is ignored, and the first stays registered.
        if (PoolsArray.ContainsKey(pool.name))
        {
            return;
        }
        PoolsArray.Add(pool.name, pool);
    }

    public static void DestroyAllInactive()
    {
        foreach (KeyValuePair<string, Pools> pool in PoolsArray)
        {
            pool.Value.DestoryUnused();
        }
    }
    void OnDestroy()
    {
        PoolsArray.Clear();
    }

    public static void RecoverAll()
    {
        foreach (KeyValuePair<string, Pools> pool in PoolsArray)
        {
            pool.Value.RecoverAll();
        }
    }
}

public class PoolTimeObject
{
    public GameObject instance;
    public float time;
}
