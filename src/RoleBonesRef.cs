/*
 * Collects every transform under this object whose name starts with "Point_", this object
 * included, into bonesRef, searching depth-first with children added before their parent.
 */
using UnityEngine;
using System.Collections.Generic;


[AddComponentMenu("Game/RoleBonesRef")]
public class RoleBonesRef : MonoBehaviour {
	public Transform[] bonesRef;

	public void RefreshBonePoint()
	{
		List<Transform> bones = new List<Transform>();
		RefreshBonePoint(transform, bones);
		bonesRef = bones.ToArray();
	}

	void RefreshBonePoint(Transform t, List<Transform> bones)
	{
		for (int i = 0; i < t.childCount; i ++) 
		{
			RefreshBonePoint(t.GetChild(i), bones);
		}
		if (t.name.StartsWith("Point_"))
		{
			bones.Add(t);
		}
	}
}
