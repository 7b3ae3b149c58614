/*
 * Pools prefab instances so that effects can be reused instead of being created and destroyed.
 * CreateObjectsPool builds a fixed set of inactive copies under the manager. Spawn hands out an
 * inactive copy and records it in _activeObjects. DestroyObject uses that record to tell pooled
 * objects, which it deactivates and returns, from ordinary ones, which it destroys. Children of
 * pooled objects are only deactivated, and they are turned back on at their parent's next spawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnObjectManager : SingletonOneScene<SpawnObjectManager>
{
    /// <summary>
    /// The key is the source prefab, and the value holds every instance made for it.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> _objectsPool;
    /// <summary>
    /// Holds each pooled instance spawned at least once, and the bool stays true while that
    /// instance is out of the pool.
    /// </summary>
    private Dictionary<GameObject, bool> _activeObjects;
    private List<GameObject> _needActivateChildren;

    void Awake()
    {
        Init();
    }

    public void CreateObjectsPool(GameObject prefab, int poolSize = 5)
    {
        if (prefab == null)
            return;

        // This can run before this object's Awake, so the collections are created on demand.
        if (_objectsPool == null)
            Init();

        // A prefab is pooled once, and repeat calls keep the existing pool and its size.
        if (_objectsPool.ContainsKey(prefab))
            return;

        List<GameObject> objectsPool = new List<GameObject>();
        for (int i = 0; i < poolSize; i ++)
        {
            GameObject newObj = (GameObject) UnityEngine.Object.Instantiate(prefab);
            newObj.SetActive(false);
            // Names are the prefab name plus an index, for example Spark0 to Spark4 with the
            // default size.
            newObj.name = prefab.name + i;
            newObj.transform.parent = transform;
            objectsPool.Add(newObj);
        }
        _objectsPool.Add(prefab, objectsPool);
        if (objectsPool.Count > 0)
            Utils.PrewarmObject(objectsPool[0]);
    }

    public GameObject Spawn(GameObject prefab)
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity);
    }

    public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null)
            return null;
        GameObject spawnObj = null;
        List<GameObject> objectsPool = null;
        if (_objectsPool.TryGetValue(prefab, out objectsPool))
        {
            foreach (GameObject go in objectsPool)
            {
                if (!go.activeSelf)
                {
                    spawnObj = go;
                    break;
                }
            }
            if (spawnObj == null)
            {
                Debug.LogWarning("SpawnManager: Exceed pool size for : " + prefab.name);
                // Every copy is in use, so the first one is taken back into the pool and handed
                // out again at the new place.
                spawnObj = objectsPool[0];
                DestroyObject(spawnObj);
            }
        }
        else
        {
            // An unpooled prefab gets a fresh, untracked instance, so DestroyObject will really
            // destroy it.
            spawnObj = (GameObject)Instantiate(prefab, position, rotation);
            return spawnObj;
        }

        spawnObj.transform.parent = null;
        spawnObj.transform.position = position;
        spawnObj.transform.rotation = rotation;
        spawnObj.SetActive(true);

        if (_needActivateChildren.Contains(spawnObj))
        {
            // Direct children deactivated through DestroyObject are turned back on, and the parent
            // stays in the list, so this repeats on every later spawn.
            foreach (Transform t in spawnObj.transform)
            {
                t.gameObject.SetActive(true);
            }
        }

        if (!_activeObjects.ContainsKey(spawnObj))
        {
            _activeObjects.Add(spawnObj, true);
        }
        else
        {
            _activeObjects[spawnObj] = true;
        }

        return spawnObj;
    }

    public void DestroyObject(GameObject obj)
    {
        if (obj == null)
            return;

        if (_activeObjects.ContainsKey(obj)) //obj from pool
        {
            obj.SetActive(false); //отработает инкапсуляция
            // Clears the particles so a reused effect does not resume with old ones.
            ClearParticleSystemsRecursively(obj);
            _activeObjects[obj] = false;
            obj.transform.parent = transform;
        }
        else if (obj.transform.parent != null && _activeObjects.ContainsKey(obj.transform.parent.gameObject)) //child object of pool object
        {
            obj.SetActive(false); //отработает инкапсуляция
            if (!_needActivateChildren.Contains(obj.transform.parent.gameObject))
                _needActivateChildren.Add(obj.transform.parent.gameObject);
            Debug.LogWarning("SpawnObjectManager: Try destroy child of cached object");
        }
        else
        {
            Destroy(obj);
        }


    }

    private void Init()
    {
        if (_objectsPool == null)
        {
            _objectsPool = new Dictionary<GameObject, List<GameObject>>();
        }

        if (_activeObjects == null)
        {
            _activeObjects = new Dictionary<GameObject, bool>();
        }

        if (_needActivateChildren == null)
        {
            _needActivateChildren = new List<GameObject>();
        }
    }

    private void ClearParticleSystemsRecursively(GameObject obj)
    {
        if (obj.particleSystem != null)
        {
            obj.particleSystem.Clear();
        }
        foreach (Transform child in obj.transform)
        {
            ClearParticleSystemsRecursively(child.gameObject);
        }
    }
}
