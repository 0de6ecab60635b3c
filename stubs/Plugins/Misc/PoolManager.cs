// Stand-in for the pool manager plugin (PoolManager, PoolObject): spawns prefabs by name from Resources (or PoolManager.Prefabs), despawn deactivates and keeps them for reuse.
using System.Collections.Generic;
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public string PrefabName;
}

public static class PoolManager
{
    public static Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    static readonly Dictionary<string, List<GameObject>> _free = new Dictionary<string, List<GameObject>>();

    public static GameObject Spawn(string prefabName, Vector3 position)
    {
        List<GameObject> free;
        if (_free.TryGetValue(prefabName, out free))
        {
            free.RemoveAll(g => g == null);
            if (free.Count > 0)
            {
                var reused = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
                reused.transform.position = position;
                reused.SetActive(true);
                return reused;
            }
        }
        GameObject prefab;
        if (!Prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
            prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("PoolManager: no prefab " + prefabName);
            return null;
        }
        var go = (GameObject)Object.Instantiate(prefab, position, Quaternion.identity);
        var po = go.GetComponent<PoolObject>() ?? go.AddComponent<PoolObject>();
        po.PrefabName = prefabName;
        go.SetActive(true);
        return go;
    }

    public static void Despawn(GameObject obj)
    {
        var po = obj.GetComponent<PoolObject>();
        var key = po != null && po.PrefabName != null ? po.PrefabName : obj.name;
        obj.SetActive(false);
        List<GameObject> free;
        if (!_free.TryGetValue(key, out free))
            _free[key] = free = new List<GameObject>();
        if (!free.Contains(obj))
            free.Add(obj);
    }
}
