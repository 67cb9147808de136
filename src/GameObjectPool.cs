/*
 * Pools clones of GameObjects so that freed clones are reused instead of destroyed, and also
 * caches prefabs loaded from Resources by path. Instantiate hands out a clone and records it as in
 * use. FreeToPool deactivates it and queues it under the source object's instance id. Instantiate
 * dequeues from that queue before making a new clone. InstantiateResource loads or reuses a cached
 * prefab and clones it through Instantiate. PoolUpdate, called periodically, returns clones that
 * have been in use over ten seconds and are inactive, and forgets destroyed ones.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameObjectPool
{
    public static GameObjectPool Instance = new GameObjectPool();

    private float m_lastFreeUpdateTime = 0.0f;
    private float m_lastRealFreeUpdateTime = 0.0f;

    /// <summary>
    /// Idle clones waiting for reuse, keyed by the instance id of the object they were cloned from.
    /// </summary>
    private Dictionary<int, Queue<CacheObject>> m_objectPools = new Dictionary<int, Queue<CacheObject>>();                          
    /// <summary>
    /// Clones currently handed out, keyed by the clone's own instance id; FreeToPool only acts on
    /// ids found here.
    /// </summary>
    private Dictionary<int, CacheObject> m_usingObjs = new Dictionary<int, CacheObject>();                          
    /// <summary>
    /// Every clone the pool created, keyed by the clone's id; IsCacheObject and FreeToDispose check
    /// this map.
    /// </summary>
    private Dictionary<int, CacheObject> m_allCaches = new Dictionary<int, CacheObject>();                          
    /// <summary>
    /// Loaded prefabs keyed by resource path, shared by every InstantiateResource call for that
    /// path.
    /// </summary>
    private Dictionary<string, CacheObject> m_cacheResources = new Dictionary<string,CacheObject>();                          
    public enum CacheLevel
    {
        NoCache = 0,            //不缓存
        Cache5min = 1,          //5分钟
        Cache10min = 2,         //10分钟
        Cache30min = 3,         //30分钟
        NoRelease = 4,          //永久
    }

    #region InstantiatedCacheObject

    /// <summary>
    /// Scratch lists filled while PoolUpdate walks m_usingObjs and applied afterwards, because a
    /// Dictionary cannot change while it is enumerated.
    /// </summary>
    private List<GameObject> m_autoFrees = new List<GameObject>();
    private List<string> m_autoFreeRes = new List<string>();
    private List<int> m_removeIds = new List<int>();

    /// <summary>
    /// InstanceId is the source object's id for a pool clone, which selects its queue, and the
    /// prefab's own id for a resource entry. FreeStartTime and UsingStartTime are timestamps, with
    /// 0 meaning not in that state.
    /// </summary>
    private class CacheObject
    {
        public int InstanceId;
        public GameObject Cache;            
        public float FreeStartTime;     
        public float UsingStartTime;
        public CacheLevel Level;
        public string Path;

    }

    #endregion


    #region API
    /// <summary>
    /// 获取缓存的对象
    /// </summary>
    public GameObject Instantiate(GameObject obj, CacheLevel level = CacheLevel.Cache5min)
    {
        GameObject destObj = null;

        /******重写动态创建对象*******/

        if (level == CacheLevel.NoCache)
        {
            // NoCache clones are not tracked, so FreeToPool ignores them and the caller must
            // destroy them.
            destObj = (GameObject)Object.Instantiate(obj);
            destObj.transform.parent = obj.transform.parent;
            destObj.transform.localScale = obj.transform.localScale;
            destObj.transform.localPosition = obj.transform.localPosition;
            destObj.transform.localEulerAngles = obj.transform.localEulerAngles;
            return destObj;
        }

        int inId = obj.GetInstanceID();
        CacheObject co = null;
        // Each branch below gives the clone the source's parent and local scale, position and
        // rotation. Nothing here activates it: a reused clone comes back inactive from FreeToPool,
        // and a new one keeps the source's active state.
        if (!m_objectPools.ContainsKey(inId))
        {
            m_objectPools.Add(inId, new Queue<CacheObject>());
            co = new CacheObject { InstanceId = inId, Cache = (GameObject)Object.Instantiate(obj), Level = level };

            int desInstanceId = co.Cache.GetInstanceID();

            co.Cache.transform.parent = obj.transform.parent;
            co.Cache.transform.localScale = obj.transform.localScale;
            co.Cache.transform.localPosition = obj.transform.localPosition;
            co.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;


            co.UsingStartTime = Timer.GetSysTimeSinceStartUp();
            m_allCaches.Add(desInstanceId, co);
            m_usingObjs.Add(desInstanceId, co);
        }
        else if (m_objectPools[inId].Count == 0)//num == 0
        {
            co = new CacheObject { InstanceId = inId, Cache = (GameObject)Object.Instantiate(obj), Level = level };
            int iId = co.Cache.GetInstanceID();

            co.Cache.transform.parent = obj.transform.parent;
            co.Cache.transform.localScale = obj.transform.localScale;
            co.Cache.transform.localPosition = obj.transform.localPosition;
            co.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;

            co.UsingStartTime = Timer.GetSysTimeSinceStartUp();
            m_allCaches.Add(iId, co);
            m_usingObjs.Add(iId, co);
        }
        else if (m_objectPools[inId].Count > 0)//num > 0
        {
            // Entries whose object was destroyed while queued, for example through FreeToDispose,
            // test as null and are dropped. The first live one is reused.
            while (m_objectPools[inId].Count > 0)
            {
                co = m_objectPools[inId].Dequeue();//等待使用的对象
                if (co.Cache == null)
                {
                    co = null;
                    continue;
                }
                else
                {
                    int desId = co.Cache.GetInstanceID();

                    co.Cache.transform.parent = obj.transform.parent;
                    co.Cache.transform.localScale = obj.transform.localScale;
                    co.Cache.transform.localPosition = obj.transform.localPosition;
                    co.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;

                    co.UsingStartTime = Timer.GetSysTimeSinceStartUp();
                    m_usingObjs.Add(desId, co);
                    break;
                }
            }

            // All queued entries were destroyed, so a fresh clone is made as if the queue were
            // empty.
            if (co == null)
            {
                co = new CacheObject { InstanceId = inId, Cache = (GameObject)Object.Instantiate(obj), Level = level };
                int desId = co.Cache.GetInstanceID();

                co.Cache.transform.parent = obj.transform.parent;
                co.Cache.transform.localScale = obj.transform.localScale;
                co.Cache.transform.localPosition = obj.transform.localPosition;
                co.Cache.transform.localEulerAngles = obj.transform.localEulerAngles;

                co.UsingStartTime = Timer.GetSysTimeSinceStartUp();
                m_allCaches.Add(desId, co);
                m_usingObjs.Add(desId, co);
            }



        }

        co.FreeStartTime = 0.0f;

        return co.Cache;
    }

    /// <summary>
    /// 预加载资源
    /// </summary>
    public void PreLoadResource(string resourcepath, Transform parent,int cacheCount, CacheLevel cacheLevel = CacheLevel.Cache30min)
    {
        // The first clone comes from InstantiateResource. In low-memory or NoCache mode it is an
        // untracked plain clone, which is destroyed and nothing is pooled.
        GameObject obj = InstantiateResource(resourcepath, cacheLevel);
        if (obj == null)
        {
            return;
        }
        if (!IsCacheObject(obj))
        {
            Object.Destroy(obj);
            return;
        }
        List<GameObject> clones = new List<GameObject>();
        clones.Add(obj);
        // With cacheCount 4, four more clones join the first, and all five are freed so they sit
        // idle in the prefab's queue.
        for (int i = 0; i < cacheCount; ++i)
        {
            GameObject newObj = Instantiate(m_cacheResources[resourcepath].Cache, CacheLevel.Cache5min);
            newObj.transform.parent = parent;
            clones.Add(newObj);
        }
        for (int i = 0; i < clones.Count; ++i)
        {
            FreeToPool(clones[i]);
        }
    }

    /// <summary>
    /// 创建对象
    /// </summary>
    public GameObject InstantiateResource(string resourcePath, CacheLevel cacheLevel = CacheLevel.Cache30min)
    {
        GameObject destObj = null;

        // Low-memory mode skips the prefab cache and the pool entirely, and the returned clone is
        // untracked.
        if (GlobalVars.LowMemMode || cacheLevel == CacheLevel.NoCache)
        {
            destObj = (GameObject)Object.Instantiate(Resources.Load<GameObject>(resourcePath));
            return destObj;
        }

        if (m_cacheResources.ContainsKey(resourcePath))
        {
            m_cacheResources[resourcePath].UsingStartTime = Timer.GetSysTimeSinceStartUp();
            // The cached prefab may have been destroyed, for example by FreeResource, so it is
            // loaded again under the same entry.
            if (m_cacheResources[resourcePath].Cache == null)                      //资源释放，重新创建资源防止为Null
            {
                m_cacheResources[resourcePath].Cache = Resources.Load<GameObject>(resourcePath);
            }
        }
        else
        {
            CacheObject co = new CacheObject();
            co.Cache = Resources.Load<GameObject>(resourcePath);
            if(co.Cache == null)
            {
                Debug.LogError(" res " + resourcePath + " not exist!");
                return null;
            }

            co.UsingStartTime = Timer.GetSysTimeSinceStartUp();

            co.Level = cacheLevel;
            co.Path = resourcePath;

            co.InstanceId = co.Cache.GetInstanceID();
            m_cacheResources.Add(resourcePath, co);
        }

        destObj = m_cacheResources[resourcePath].Cache;
        if (destObj == null)
        {
            Debug.LogError(" res " + resourcePath + " not exist!");
            return null;
        }
        // The prefab is deactivated before cloning, so clones start inactive and the caller
        // activates them. The clone itself is pooled at the default Cache5min level, while
        // cacheLevel is stored only on the prefab entry.
        destObj.gameObject.SetActive(false);
        return Instantiate(destObj);
    }

    public void FreeResource(string resourcePath)
    {
        if (m_cacheResources.ContainsKey(resourcePath))
        {
            // Destroys the cached prefab and forgets the path; a later InstantiateResource loads
            // it again as a new entry.
            Object.Destroy(m_cacheResources[resourcePath].Cache);
            m_cacheResources.Remove(resourcePath);
        }
    }

    /// <summary>
    /// 释放对象回对象池
    /// </summary>
    public void FreeToPool(Transform trans)
    {
        FreeToPool(trans.gameObject);
    }
    public void FreeToPool(GameObject obj)
    {
        int inId = obj.GetInstanceID();
        // Objects not currently handed out by the pool are ignored, so freeing twice or freeing an
        // untracked object does nothing.
        if (m_usingObjs.ContainsKey(inId))
        {
            CacheObject co = m_usingObjs[inId];
            co.UsingStartTime = 0.0f;
            co.FreeStartTime = Timer.GetSysTimeSinceStartUp();

            // A destroyed clone is not queued; it is only removed from the in-use set.
            if (co.Cache != null)
            {
                co.Cache.gameObject.SetActive(false);
                m_objectPools[co.InstanceId].Enqueue(co);        //放入队列等待重用
            }
            m_usingObjs.Remove(inId);//do't free resources
        }
    }

    #endregion

    public bool IsCacheObject(GameObject obj)
    {
        int instanceId = obj.GetInstanceID();
        return m_allCaches.ContainsKey(instanceId);
    }

    public bool IsCacheResource(string resourcePath)
    {
        return m_cacheResources.ContainsKey(resourcePath);
    }

    /// <summary>
    /// Destroys a pooled clone and forgets it. If it was idle in a queue, Instantiate later skips
    /// that entry because its object is gone.
    /// </summary>
    public void FreeToDispose(GameObject obj)
    {
        int inId = obj.GetInstanceID();
        if (m_allCaches.ContainsKey(inId))
        {
            if (m_allCaches[inId].Cache != null)
            {
                Object.Destroy(m_allCaches[inId].Cache);
            }
            m_usingObjs.Remove(inId);
            m_allCaches.Remove(inId);
        }
    }


    /// <summary>
    /// 定时查询GameObjectPool
    /// </summary>
    public void PoolUpdate()
    {
        /*定时查询count == 0
        *或GameObject == null 的情况
        */
        if (m_usingObjs.Count > 0 && Timer.GetSysTimeSinceStartUp() - m_lastFreeUpdateTime > 1) //每秒执行一次
        {
            // Runs at most about once a second, and only while some clone is in use.
            m_lastFreeUpdateTime = Timer.GetSysTimeSinceStartUp();
            foreach (int inId in m_usingObjs.Keys)
            {
                // A clone handed out more than ten seconds ago is removed from tracking if
                // destroyed, or returned to the pool if inactive in the hierarchy. For example, a
                // clone taken at 100 s and inactive at 111 s is freed. Entries with UsingStartTime
                // 0 are skipped.
                if (m_usingObjs[inId].UsingStartTime > 0 &&
                    Timer.GetSysTimeSinceStartUp() - m_usingObjs[inId].UsingStartTime > 10)//缓存超10s
                { 
                    if (m_usingObjs[inId].Cache == null)
                    {
                        m_removeIds.Add(inId);
                    }
                    else if(!m_usingObjs[inId].Cache.activeInHierarchy)
                    {
                        m_autoFrees.Add(m_usingObjs[inId].Cache);
                    }
                }
            }


            if (m_removeIds.Count > 0)
            {
                for (int i = 0; i < m_removeIds.Count; ++i)
                {
                    m_usingObjs.Remove(m_removeIds[i]);
                    m_allCaches.Remove(m_removeIds[i]);
                }
                m_removeIds.Clear();
            }
            if (m_autoFrees.Count > 0)
            {
                for (int i = 0; i < m_autoFrees.Count; ++i)
                {
                    FreeToPool(m_autoFrees[i]);
                }
                m_autoFrees.Clear();
            }
        }
    }
}
