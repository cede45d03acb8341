/*
 * Pools GameObjects by prefab name. Get reuses a recycled instance waiting under that name, or
 * else instantiates the registered prefab. Recycle deactivates an instance, parents it under this
 * manager and queues it under its current name. Because the pool is keyed by GameObject name, Get
 * resets each instance's name to the key, replacing the suffix Instantiate adds. Initialise must
 * run before Get or Recycle.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    [SerializeField] private GameObject[] prefabs;

    private Dictionary<string, GameObject> prefabDict;
    private Dictionary<string, List<GameObject>> prefabCache;

    public void Initialise()
    {
        prefabDict = new Dictionary<string, GameObject>();
        prefabCache = new Dictionary<string, List<GameObject>>();

        // Duplicate names are logged, and the later prefab replaces the earlier one.
        for (int i = 0; i < prefabs.Length; ++i)
        {
            var key = prefabs[i].name;
            if (prefabDict.ContainsKey(key))
            {
                Debug.LogFormat("*PrefabManager Error* - Duplicate prefab name found, overwriting {0}", key);
            }

            prefabDict[key] = prefabs[i];
            prefabCache[key] = new List<GameObject>();
        }
    }

    /// <summary>
    /// Takes the oldest recycled instance first. Returns null for a name Initialise never
    /// registered, and for a name first seen through Recycle once its pool is empty.
    /// </summary>
    public GameObject Get(string prefabName)
    {
        GameObject result = null;

        if (prefabCache.ContainsKey(prefabName))
        {
            var recycled = prefabCache[prefabName];
            if (recycled.Count > 0)
            {
                result = recycled[0];
                recycled.RemoveAt(0);
            }
            else if (prefabDict.ContainsKey(prefabName))
            {
                result = Instantiate(prefabDict[prefabName]);
            }
        }

        if (result != null)
        {
            result.name = prefabName;
            result.SetActive(true);
        }

        return result;
    }

    /// <summary>
    /// Without a name, the key is typeof(T).ToString(), the full type name including its namespace.
    /// If the first pooled instance lacks T, null is returned and that instance stays queued, so
    /// every later typed call for the name also returns null.
    /// </summary>
    public T Get<T>(string prefabName = null) where T : Component
    {
        if (string.IsNullOrEmpty(prefabName))
        {
            prefabName = typeof(T).ToString();
        }

        T result = null;

        if (prefabCache.ContainsKey(prefabName))
        {
            var recycled = prefabCache[prefabName];
            if (recycled.Count > 0)
            {
                result = recycled[0].GetComponent<T>();
                if (result != null)
                {
                    recycled.RemoveAt(0);
                }
            }
            else if (prefabDict.ContainsKey(prefabName))
            {
                result = Instantiate(prefabDict[prefabName]).GetComponent<T>();
            }
        }

        if (result != null)
        {
            result.gameObject.name = prefabName;
            result.gameObject.SetActive(true);
        }

        return result;
    }

	public void Recycle(GameObject go)
	{
        if(go != null)
        {
            go.SetActive(false);
            // Reparented with worldPositionStays false, so its local transform values are kept
            // under this manager.
            go.transform.SetParent(transform, false);

            if (!prefabCache.ContainsKey(go.name))
            {
                Debug.LogFormat("*PrefabManager Error ?* {0} was recycled but did not start in the prefab list", go.name);
                prefabCache[go.name] = new List<GameObject>();
            }
            prefabCache[go.name].Add(go);
        }
	}
}
