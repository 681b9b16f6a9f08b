using UnityEngine;
using System.Collections.Generic;

//========================================
// Loads resources and pools GameObject copies (GameObjectCache per prefab).
// Free copies wait, inactive, under this manager's object, which survives scene loads.
//========================================
public class ResourceManager : MonoBehaviour
{
    private static ResourceManager _instance = null;

    // One pool per prefab
    private Dictionary<Object, GameObjectCache> _cacheList = new Dictionary<Object, GameObjectCache>();
    // Which pool a copy came from, so Release can take it back
    private Dictionary<GameObject, GameObjectCache> _ownerList = new Dictionary<GameObject, GameObjectCache>();
    // Copies waiting for ReleaseAtTime
    private List<ResourceReleaseTimer> _releaseList = new List<ResourceReleaseTimer>();

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Made on first use: every static method calls this.
    private static void Initialize()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType(typeof(ResourceManager)) as ResourceManager;
            if (_instance == null)
            {
                GameObject go = new GameObject("ResourceManager", typeof(ResourceManager));
                _instance = go.GetComponent<ResourceManager>();
            }
        }
    }

    //--------------------------------
    // Releases copies whose time ran out (game time)
    //--------------------------------
    void Update()
    {
        for (int i = _releaseList.Count - 1; i >= 0; --i)
        {
            ResourceReleaseTimer timer = _releaseList[i];
            if (timer._object == null)
            {
                _releaseList.RemoveAt(i);
                continue;
            }

            timer._time -= Time.deltaTime;
            if (timer._time <= 0)
            {
                _releaseList.RemoveAt(i);
                Release(timer._object);
            }
        }
    }

    //--------------------------------
    // Resources
    //--------------------------------
    public static Object LoadObject(string path)
    {
        return Resources.Load(path);
    }

    public static Sprite LoadSprite(string path)
    {
        return Resources.Load<Sprite>(path);
    }

    //--------------------------------
    // Makes count copies ahead of time (kept inactive under the manager)
    //--------------------------------
    public static void PreLoad(string path, int count)
    {
        Initialize();

        Object prefab = LoadObject(path);
        GameObjectCache cache = _instance.GetCache(prefab);

        // copies destroyed by a scene load are made again here, under the manager
        cache._objList.RemoveAll(o => o == null);
        cache.PreLoad(count, _instance.transform);

        for (int i = 0; i < cache._objList.Count; ++i)
        {
            _instance._ownerList[cache._objList[i]] = cache;
        }
    }

    //--------------------------------
    // A free pooled copy, active, under parent at local position pos,
    // or (parent null) at the scene root at world position pos
    //--------------------------------
    public static GameObject Load(string path, Transform parent, Vector3 pos)
    {
        return Load(LoadObject(path), parent, pos);
    }

    public static GameObject Load(Object prefab, Transform parent, Vector3 pos)
    {
        Initialize();

        GameObjectCache cache = _instance.GetCache(prefab);
        GameObject obj = cache.GetObject();
        _instance._ownerList[obj] = cache;
        // a copy handed out again must not be released by an old timer
        _instance.CancelRelease(obj);

        // placed like a fresh Instantiate(prefab, parent)
        GameObject source = cache._targetObj as GameObject;
        Transform t = obj.transform;
        if (parent != null)
        {
            t.SetParent(parent, false);
            t.localPosition = pos;
        }
        else
        {
            t.SetParent(null, false);
            t.position = pos;
        }

        if (source != null)
        {
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
        }

        obj.SetActive(true);
        return obj;
    }

    //--------------------------------
    // Deactivates a copy and puts it back under the manager
    //--------------------------------
    public static void Release(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        Initialize();

        obj.SetActive(false);

        // only pooled copies are kept; anything else just goes inactive where it is
        if (_instance._ownerList.ContainsKey(obj))
        {
            obj.transform.SetParent(_instance.transform, false);
        }
    }

    //--------------------------------
    // Releases obj after time seconds of game time
    //--------------------------------
    public static void ReleaseAtTime(GameObject obj, float time)
    {
        if (obj == null)
        {
            return;
        }

        Initialize();

        // an object already waiting gets the new time
        for (int i = 0; i < _instance._releaseList.Count; ++i)
        {
            if (_instance._releaseList[i]._object == obj)
            {
                _instance._releaseList[i]._time = time;
                return;
            }
        }

        ResourceReleaseTimer timer = new ResourceReleaseTimer();
        timer._object = obj;
        timer._time = time;
        _instance._releaseList.Add(timer);
    }

    //--------------------------------
    private GameObjectCache GetCache(Object prefab)
    {
        GameObjectCache cache;
        if (!_cacheList.TryGetValue(prefab, out cache))
        {
            cache = new GameObjectCache();
            cache._targetObj = prefab;
            _cacheList[prefab] = cache;
        }

        return cache;
    }

    private void CancelRelease(GameObject obj)
    {
        for (int i = _releaseList.Count - 1; i >= 0; --i)
        {
            if (_releaseList[i]._object == obj)
            {
                _releaseList.RemoveAt(i);
            }
        }
    }
}
