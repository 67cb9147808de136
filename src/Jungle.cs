/*
 * A jungle patch with its own id, registered with JungleManager when it starts. An ordinary patch
 * shows until the manager marks it clear. A needShow patch shows only once the manager reports it
 * shown. ShowAsync loads the patch's prefab right away if its chapter is the current one, and
 * otherwise queues it with MapResLoading.
 */
using UnityEngine;

[AddComponentMenu("Game/Map/Jungle")]
public class Jungle : MonoBehaviour, IMapAsyncRes {
    public int id;
    public int chapter;
    public bool needShow = false;

    private TiledMap.UnitGroup jungleObject;


    void Start()
    {
        SingletonClass<JungleManager>.Singleton.AddJungleComponent(id, this);
        if (!needShow && !SingletonClass<JungleManager>.Singleton.IsClear(id))
        {
            // Ordinary patches cover the map until cleared.
            ShowAsync();
        }
        else if (needShow && SingletonClass<JungleManager>.Singleton.IsShow(id))
        {
            ShowAsync();
        }
    }

    void OnDestroy()
    {
        SingletonClass<JungleManager>.Singleton.NotifyDestroyComponent(id);
    }
    

    void OnDrawGizmos()
    {
        Gizmos.DrawIcon(transform.position, "jungle");
    }

    public void ShowAsync()
    {
        if (SingletonClass<CastleMissionManager>.Singleton.CurrentChapter == chapter)
        {
            // Load is idempotent: the prefab "Map/Jungle/<id>" is spawned only while jungleObject
            // is null.
            Load();
        }
        else
        {
            SingletonClass<MapResLoading>.Singleton.Add(chapter, this);
        }
    }

    public void Load()
    {
        if (jungleObject == null)
        {
            GameObject go = Util.LoadPrefabAtParent("Map/Jungle/" + id, transform);
            jungleObject = go.GetComponent<TiledMap.UnitGroup>();
        }
    }

    public void Clear()
    {
        if (jungleObject != null)
        {
            // The loaded group is torn down before this object itself is destroyed.
            jungleObject.Destroy();
            jungleObject = null;
        }
        Destroy(gameObject);
    }
}
