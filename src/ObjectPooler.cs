/*
 * Keeps queues of inactive prefab instances keyed by tag so effects can be reused instead of
 * instantiated each time. Init builds one queue per configured Pool, prewarms it with size
 * instances under a persistent holder, and records the Pool settings. It must run before
 * SpawnFromPool or ReturnToPool, which read the dictionaries. SpawnFromPool dequeues, places and
 * activates an object; ReturnToPool deactivates it and queues it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : Singleton<ObjectPooler>
{
    [System.Serializable]
    public class Pool
    {
        public string tag;
        public GameObject prefab;
        public int size;
        public bool shouldExpand = true;
    }

    public List<Pool> pools;
    public Dictionary<string, Queue<GameObject>> poolDictionary;
    private Dictionary<string, Pool> _poolInfo;

    public void Init()
    {
        poolDictionary = new Dictionary<string, Queue<GameObject>>();
        _poolInfo = new Dictionary<string, Pool>();

        GameObject poolsHolder = new GameObject("--- POOLS ---");
        DontDestroyOnLoad(poolsHolder);

        foreach (Pool pool in pools)
        {
            // The indexer accepts a repeated tag here, but poolDictionary.Add below throws on it.
            _poolInfo[pool.tag] = pool;
            Queue<GameObject> objectPool = new Queue<GameObject>();

            GameObject categoryHolder = new GameObject("Pool_" + pool.tag);
            categoryHolder.transform.SetParent(poolsHolder.transform);

            for (int i = 0; i < pool.size; i++)
            {
                CreateNewObject(pool, objectPool, categoryHolder.transform);
            }

            poolDictionary.Add(pool.tag, objectPool);
        }
    }

    private GameObject CreateNewObject(Pool pool, Queue<GameObject> queue, Transform parent)
    {
        GameObject obj = Instantiate(pool.prefab);
        obj.SetActive(false);
        obj.transform.SetParent(parent);
        queue.Enqueue(obj);
        return obj;
    }

    public GameObject SpawnFromPool(string tag, Vector3 position, Quaternion rotation)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            return null;
        }

        // An empty queue grows by one instance only when the pool allows expansion; otherwise the
        // spawn returns null.
        if (poolDictionary[tag].Count == 0)
        {
            if (_poolInfo[tag].shouldExpand)
            {
                GameObject newObj = Instantiate(_poolInfo[tag].prefab);
                newObj.SetActive(false);
                poolDictionary[tag].Enqueue(newObj);
            }
            else
            {
                return null;
            }
        }

        GameObject objectToSpawn = poolDictionary[tag].Dequeue();
        
        // An entry destroyed since it was queued compares equal to null in Unity; it is dropped
        // and the next one is tried.
        if (objectToSpawn == null) 
        {
            return SpawnFromPool(tag, position, rotation); 
        }

        objectToSpawn.transform.position = position;
        objectToSpawn.transform.rotation = rotation;
        objectToSpawn.SetActive(true);

        IPooledObject pooledObj = objectToSpawn.GetComponent<IPooledObject>();
        if (pooledObj != null)
        {
            pooledObj.OnObjectSpawn();
        }

        return objectToSpawn;
    }

    public void ReturnToPool(GameObject obj, string tag)
    {
        if (!poolDictionary.ContainsKey(tag))
        {
            return;
        }
        obj.SetActive(false);
        poolDictionary[tag].Enqueue(obj);
    }
}
