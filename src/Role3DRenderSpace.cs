/*
 * Hosts a role's 3D model in its own render space and attaches items and effects to named bone
 * points on it. Start builds a dictionary from the role's RoleBonesRef points, keyed by the point
 * name without its "Point_" prefix, and the load, destroy and reparent calls look bones up there.
 * Items can fade in on load and fade out before removal through the RoleItemAlpha components.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Role3DRenderSpace : MonoBehaviour {
	public Camera camera3D;
	public Camera shadowCamera;
	
	private Transform m_roleTransform;
	private Animator m_animator;
	
	[System.NonSerialized] public Dictionary<string, GameObject> roleBonesRef = new Dictionary<string, GameObject>();
	
	private void Awake()
	{
		// On low-performance devices the shadow camera is turned off. For screens narrower than
		// 16:9 the orthographic size shrinks by the ratio; for example 4:3 gives 1.333 / 1.778 =
		// 0.75, so a size of 5 becomes 3.75.
		if (shadowCamera != null && CastleEnviroment.Instance.LowPerformance)
			shadowCamera.gameObject.SetActive(false);
		if (camera3D != null && CastleApplication.Singleton != null)
		{
			float aspect = (float) CastleApplication.Singleton.Width / CastleApplication.Singleton.Height;
			float target = 1.7777778f;
			if (aspect < target)
			{
				aspect = aspect / target;
				camera3D.orthographicSize = camera3D.orthographicSize * aspect;
			}
		}
	}
	
	private void Start()
	{
		m_roleTransform = transform.Find("Role");
		RoleBonesRef roleBonesRef = m_roleTransform.gameObject.GetComponent<RoleBonesRef>();
		if (roleBonesRef != null)
		{
			for (int i = 0; i < roleBonesRef.bonesRef.Length; i++)
			{
				// Substring(6) drops the six-character "Point_" prefix; two points with the same
				// remaining name make Add throw.
				string bonesName = roleBonesRef.bonesRef[i].name.Substring(6);
				this.roleBonesRef.Add(bonesName, roleBonesRef.bonesRef[i].gameObject);
			}
		}
		m_animator = m_roleTransform.GetChild(0).gameObject.GetComponent<Animator>();
	}

	public GameObject LoadEffect(GameObject prefab)
	{
		//load prefab Effect_xxx
		string boneName = prefab.name.Substring(7);	// = xxx
		GameObject item = GameObject.Instantiate(prefab) as GameObject;
		// If no bone matches, the effect sits at the role root and takes the model's rotation
		// instead of zero.
		if (roleBonesRef.ContainsKey(boneName))
		{
			item.transform.parent = roleBonesRef[boneName].transform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;
			item.transform.localRotation = Quaternion.Euler(0,0,0);
		}
		else
		{
			item.transform.parent = m_roleTransform;
			item.transform.localPosition = Vector3.zero;
			item.transform.localScale = Vector3.one;
			item.transform.localRotation = m_animator.transform.localRotation;	//0,180,0
		}
		return item;
	}
	public virtual GameObject LoadItem(GameObject prefab)
	{
		return LoadItem(prefab, prefab.name);
	}
	public virtual GameObject LoadItem(GameObject prefab, string boneName, float showTime = 0f, Action finishCb = null)
	{
		GameObject item = GameObject.Instantiate(prefab) as GameObject;
		// The indexer throws if boneName is not a key, so with the one-argument overload the
		// prefab name must equal a point name without "Point_".
		item.transform.parent = roleBonesRef[boneName].transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;
		item.transform.localRotation = Quaternion.Euler(0,0,0);
		// Show times of 0.01 or less attach the item fully visible with no fade-in.
		if (showTime > 0.01f)
		{
			RoleItemAlphaShow show =item.AddComponent<RoleItemAlphaShow>();
			show.time = showTime;
			show.finishCb = finishCb;
		}
		return item;
	}
	public void DestroyAllItems()
	{
		foreach (GameObject bone in roleBonesRef.Values)
		{
			if (bone.transform.childCount > 0)
			{
				for (int i = 0; i < bone.transform.childCount; i ++)
				{
					GameObject child = bone.transform.GetChild (i).gameObject;
					// Children named "Point_" are bone markers and are kept; only attached items
					// are removed.
					if (!child.name.StartsWith ("Point_"))
					{
						GameObject.Destroy(child);
					}
				}
			}
		}
	}
	public void DelayDestroyItems(float time = 0f, Action finishCb = null)
	{
		// Each faded item gets its own RoleItemAlphaHide, which destroys it when done and calls
		// finishCb, so the callback runs once per item, and not at all if no items are found.
		if (time < 0.01f)
		{
			DestroyAllItems();
			return;
		}
		foreach (GameObject bone in roleBonesRef.Values)
		{
			if (bone.transform.childCount > 0)
			{
				for (int i = 0; i < bone.transform.childCount; i ++)
				{
					GameObject child = bone.transform.GetChild (i).gameObject;
					if (!child.name.StartsWith ("Point_"))
					{
						RoleItemAlphaHide hide = child.AddComponent<RoleItemAlphaHide>();
						hide.time = time;
						hide.finishCb = finishCb;
					}
				}
			}
		}
	}
	public void ChangeItemParentToDynamic(string name)
	{
		// Items move between a bone and its twin whose key ends in "_static"; both keys must
		// exist.
		ChangeItemParent(name + "_static", name);
	}
	public void ChangeItemParentToStatic(string name)
	{
		ChangeItemParent(name, name + "_static");
	}
	public void ChangeItemParent(string from, string to)
	{
		Transform trans = roleBonesRef[from].transform;
		// Walks backwards because each reparented child leaves this transform and shifts the later
		// indexes.
		for (int i = trans.childCount - 1; i >= 0; i --)
		{
			Transform child = trans.GetChild(i);
			if (child.name.StartsWith ("Point_"))
				continue;
			child.parent = roleBonesRef[to].transform;
			child.localPosition = Vector3.zero;
			child.localScale = Vector3.one;
			child.localRotation = Quaternion.Euler(0,0,0);
		}
	}
}
