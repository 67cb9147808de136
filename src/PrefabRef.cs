/*
 * Loads the prefab at prefabPath from Resources. LoadAtRoot instantiates it with no parent.
 * LoadInSameParent places it beside this object, with this object's world position and local
 * scale. LoadAtRenderTarget parents it under the map render target.
 */
using UnityEngine;

[AddComponentMenu("Game/PrefabRef")]
public class PrefabRef : MonoBehaviour {
	public string prefabPath;

    public GameObject LoadInSameParent()
    {
        GameObject go = LoadAtRoot();
        // The position is set again after reparenting, so the copy lands exactly on this object.
        go.transform.parent = transform.parent;
        go.transform.position = transform.position;
        go.transform.localScale = transform.localScale;

        return go;
    }
    
    public GameObject LoadAtRoot()
    {
        GameObject prefab = Resources.Load<GameObject>(prefabPath);
        GameObject obj = GameObject.Instantiate(prefab) as GameObject;

        return obj;
    }

	public GameObject LoadAtRenderTarget()
	{
		GameObject go = LoadAtRoot();
		go.transform.parent = MapGlobal.renderTargetParent;

		return go;
	}

    public virtual string GetPrefabRefEditName()
    {
        return "Prefab";
    }
}
