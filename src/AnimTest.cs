/*
 * Builds a name-to-bone lookup when the component starts, then attaches item prefabs to those
 * bones and tracks them so they can all be removed later. Start fills the dictionary from boneRef
 * and then calls the Init hook, so subclasses can rely on the bones being present inside Init.
 * LoadItem picks the parent bone from the prefab's own name. Subclasses supply the current
 * animation value through GetAnim.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AnimTest : MonoBehaviour
{
    [System.NonSerialized]
    public Dictionary<string, GameObject> bones = new Dictionary<string, GameObject>();
    public RoleBonesRef boneRef;

    [HideInInspector]
    List<GameObject> m_items = new List<GameObject>();

    public Animator animator;

    void Start()
    {
        for (int i = 0; i < boneRef.bonesRef.Length; ++i)
        {
            // Each key is the bone object's name minus its first six characters. A name shorter
            // than six characters makes Substring throw, and two bones with the same remainder
            // make Add throw.
            string boneName = boneRef.bonesRef[i].name.Substring(6);
            bones.Add(boneName, boneRef.bonesRef[i].gameObject);
        }
        Init();
    }

    public GameObject LoadItem(GameObject prefab)
    {
        // The prefab name after its first six characters must match a bone key, or the dictionary
        // lookup below throws.
        string boneName = prefab.name.Substring(6);
        GameObject newItem = GameObject.Instantiate(prefab) as GameObject;
        newItem.transform.parent = bones[boneName].transform;
        newItem.transform.localPosition = Vector3.zero;
        newItem.transform.localScale = Vector3.one;
        newItem.transform.localRotation = Quaternion.Euler(0, 0, 0);

        m_items.Add(newItem);

        return newItem;
    }

    public void DestroyAllItems()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            // The list is cleared after the loop, so no destroyed objects stay referenced.
            DestroyImmediate(m_items[i].gameObject);
        }

        m_items.Clear();
    }

    public virtual void Init()
    { }

    public abstract int GetAnim();
}
