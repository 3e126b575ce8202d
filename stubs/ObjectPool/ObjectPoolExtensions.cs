// Stands in for the object-pool helper the scripts use (global namespace, as
// prefab.Spawn(position, rotation) and obj.Recycle()): Spawn reuses a recycled copy of the prefab
// (activating it) or instantiates a new one; Recycle deactivates a spawned object and keeps it
// under one pool object that outlives scene loads; an object the pool did not spawn is destroyed.
// EngineHost.Reset empties the pool. Written for this project.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<GameObject, List<GameObject>> s_Pooled = new Dictionary<GameObject, List<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> s_Spawned = new Dictionary<GameObject, GameObject>();
    static GameObject s_Holder;

    static ObjectPoolExtensions()
    {
        EngineHost.s_ResetHooks.Add(() =>
        {
            s_Pooled.Clear();
            s_Spawned.Clear();
            s_Holder = null;
        });
    }

    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        return Spawn(prefab, null, position, rotation);
    }

    public static T Spawn<T>(this T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
    {
        var go = Spawn(prefab.gameObject, parent, position, rotation);
        return go != null ? go.GetComponent<T>() : null;
    }

    public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefab, null, position, rotation);
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
    {
        if (prefab == null) return null;
        GameObject obj = null;
        if (s_Pooled.TryGetValue(prefab, out var pooled))
        {
            // Copies destroyed with their holder's scene are skipped.
            while (obj == null && pooled.Count > 0)
            {
                obj = pooled[pooled.Count - 1];
                pooled.RemoveAt(pooled.Count - 1);
            }
        }
        if (obj != null)
        {
            obj.transform.SetParent(parent, false);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);
        }
        else
        {
            obj = parent != null
                ? Object.Instantiate(prefab, position, rotation, parent)
                : Object.Instantiate(prefab, position, rotation);
        }
        if (s_Spawned.Count >= 256) Prune();
        s_Spawned[obj] = prefab;
        return obj;
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        if (obj != null) Recycle(obj.gameObject);
    }

    public static void Recycle(this GameObject obj)
    {
        if (obj == null) return;
        if (!s_Spawned.TryGetValue(obj, out var prefab))
        {
            Object.Destroy(obj);
            return;
        }
        s_Spawned.Remove(obj);
        if (!s_Pooled.TryGetValue(prefab, out var pooled))
        {
            pooled = new List<GameObject>();
            s_Pooled[prefab] = pooled;
        }
        obj.SetActive(false);
        obj.transform.SetParent(Holder().transform, false);
        pooled.Add(obj);
    }

    // Forgets spawned copies that were destroyed instead of recycled.
    static void Prune()
    {
        var gone = new List<GameObject>();
        foreach (var obj in s_Spawned.Keys)
            if (obj == null) gone.Add(obj);
        foreach (var obj in gone) s_Spawned.Remove(obj);
    }

    static GameObject Holder()
    {
        if (s_Holder == null)
        {
            s_Holder = new GameObject("ObjectPool");
            Object.DontDestroyOnLoad(s_Holder);
        }
        return s_Holder;
    }
}
