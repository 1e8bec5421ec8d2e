using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// One object pool. The pool's object name is the key it registers under in PoolManager.PoolsArray.
/// </summary>
public class Pools : MonoBehaviour
{
    /// <summary>
    /// Prefabs this pool can give out, looked up by their name.
    /// </summary>
    public List<GameObject> Prefabs = new List<GameObject>();

    // Instances kept for reuse, by prefab name, with the time they came back.
    private Dictionary<string, List<PoolTimeObject>> _Unused = new Dictionary<string, List<PoolTimeObject>>();
    // Instances given out and not yet back, so RecoverAll can take them back.
    private List<GameObject> _Used = new List<GameObject>();

    void Awake()
    {
        PoolManager.Add(this);
    }

    /// <summary>
    /// Gives out an instance of the named prefab at position and rotation, reusing a kept one when
    /// there is one. The instance is placed under the pool unless parentByCaller is true, for a
    /// caller that reparents it at once.
    /// </summary>
    public GameObject BirthGameObject(string prefabName, Vector3 position, Quaternion rotation, bool parentByCaller = false)
    {
        GameObject go = null;
        List<PoolTimeObject> unused;
        if (_Unused.TryGetValue(prefabName, out unused))
        {
            // Instances destroyed from outside are skipped and dropped.
            while (go == null && unused.Count > 0)
            {
                go = unused[unused.Count - 1].instance;
                unused.RemoveAt(unused.Count - 1);
            }
        }
        if (go == null)
        {
            GameObject prefab = Prefabs.Find(p => p != null && p.name == prefabName);
            if (prefab == null)
            {
                Debug.LogError(name + " has no prefab " + prefabName);
                return null;
            }
            go = Instantiate(prefab, position, rotation);
        }
        if (!parentByCaller)
        {
            go.transform.SetParent(transform);
        }
        go.transform.position = position;
        go.transform.rotation = rotation;
        _Used.Add(go);
        // Activated last, so OnEnable on reuse sees the new place.
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Deactivates the instance and keeps it under the pool for reuse. An instance another pool
    /// gave out is kept here the same way; one already kept is left as it is.
    /// </summary>
    public void RecoverGameObject(GameObject go)
    {
        // Callers may return the same object twice (ControlBuff.DisableBuff after RemoveBuff);
        // keeping it twice would give it out twice.
        if (IsKept(go)) return;
        foreach (Pools pool in PoolManager.PoolsArray.Values)
        {
            if (pool.IsKept(go)) return;
        }
        // No longer out from whichever pool gave it, so that pool's RecoverAll leaves it alone.
        foreach (Pools pool in PoolManager.PoolsArray.Values)
        {
            pool._Used.Remove(go);
        }
        _Used.Remove(go);
        go.SetActive(false);
        // Local values are kept, so a scale under a scaled parent doesn't grow with each reuse.
        go.transform.SetParent(transform, false);
        string prefabName = go.name.Replace("(Clone)", "");
        if (!_Unused.TryGetValue(prefabName, out List<PoolTimeObject> unused))
        {
            unused = new List<PoolTimeObject>();
            _Unused.Add(prefabName, unused);
        }
        unused.Add(new PoolTimeObject { instance = go, time = Time.time });
    }

    /// <summary>
    /// Destroys every instance kept unused.
    /// </summary>
    public void DestoryUnused()
    {
        foreach (List<PoolTimeObject> unused in _Unused.Values)
        {
            foreach (PoolTimeObject pto in unused)
            {
                if (pto.instance != null) Destroy(pto.instance);
            }
        }
        _Unused.Clear();
    }

    /// <summary>
    /// Takes back every instance given out and not yet returned.
    /// </summary>
    public void RecoverAll()
    {
        foreach (GameObject go in _Used.ToArray())
        {
            if (go != null) RecoverGameObject(go);
        }
        _Used.Clear();
    }

    private bool IsKept(GameObject go)
    {
        foreach (List<PoolTimeObject> unused in _Unused.Values)
        {
            if (unused.Exists(pto => pto.instance == go)) return true;
        }
        return false;
    }
}
