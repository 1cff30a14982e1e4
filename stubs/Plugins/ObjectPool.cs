// Stand-in for the object pool extension methods (CreatePool / Spawn / Recycle): Spawn reuses an
// inactive copy of the prefab or instantiates a new one, placed at the given pose and activated
// (so OnEnable runs again); Recycle deactivates a pooled copy and keeps it for the next Spawn,
// and destroys an object that did not come from a pool. The trailing bool some calls pass is
// accepted and changes nothing here.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<Component, List<Component>> free = new Dictionary<Component, List<Component>>();
    static readonly Dictionary<GameObject, Component> origin = new Dictionary<GameObject, Component>();
    static GameObject holder;

    static ObjectPoolExtensions()
    {
        Runtime.Resetting += () => { free.Clear(); origin.Clear(); holder = null; };
    }

    static List<Component> FreeList(Component prefab)
    {
        List<Component> list;
        if (!free.TryGetValue(prefab, out list)) free[prefab] = list = new List<Component>();
        list.RemoveAll(c => c == null);
        return list;
    }

    public static void CreatePool<T>(this T prefab, int initialPoolSize) where T : Component { CreatePool(prefab, initialPoolSize, false); }
    public static void CreatePool<T>(this T prefab, int initialPoolSize, bool flag) where T : Component
    {
        List<Component> list = FreeList(prefab);
        while (list.Count < initialPoolSize)
        {
            T copy = Object.Instantiate(prefab);
            origin[copy.gameObject] = prefab;
            Park(copy);
            list.Add(copy);
        }
    }

    static void Park(Component c)
    {
        c.gameObject.SetActive(false);
        if (holder == null) holder = new GameObject("ObjectPool");
        c.transform.parent = holder.transform;
    }

    public static T Spawn<T>(this T prefab) where T : Component { return Spawn(prefab, prefab.transform.position, prefab.transform.rotation); }
    public static T Spawn<T>(this T prefab, bool flag) where T : Component { return Spawn(prefab); }
    public static T Spawn<T>(this T prefab, Vector3 position) where T : Component { return Spawn(prefab, position, prefab.transform.rotation); }
    public static T Spawn<T>(this T prefab, Vector3 position, bool flag) where T : Component { return Spawn(prefab, position); }
    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation, bool flag) where T : Component { return Spawn(prefab, position, rotation); }
    public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
    {
        List<Component> list = FreeList(prefab);
        if (list.Count > 0)
        {
            T c = (T)list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            c.transform.parent = null;
            c.transform.localScale = prefab.transform.localScale;
            c.transform.position = position;
            c.transform.rotation = rotation;
            c.gameObject.SetActive(true);
            return c;
        }
        T copy = (T)Object.Instantiate(prefab, position, rotation);
        origin[copy.gameObject] = prefab;
        return copy;
    }

    public static void Recycle<T>(this T obj) where T : Component
    {
        Component prefab;
        if (obj == null) return;
        if (!origin.TryGetValue(obj.gameObject, out prefab))
        {
            Object.Destroy(obj.gameObject);
            return;
        }
        List<Component> list = FreeList(prefab);
        if (list.Contains(obj)) return;
        Park(obj);
        list.Add(obj);
    }
}
