/*
 * Controls one map building by passing animation, depth, collider, sorting, visibility and
 * destruction calls on to its parts and attachments. Start reads the group's data from the
 * BuildingManager singleton, and the _active flag decides whether attachments follow the manager's
 * unlock state or stay hidden.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Game/Map/Building")]
public class Building : TiledMap.MapUnit
{
	public int buildingGroup;
	public int depthOffsetY;
	public List<BuildingPart> buildingParts = new List<BuildingPart>();
	public List<BuildingAttach> buildingAttachs = new List<BuildingAttach>();
	[NonSerialized]
	public BuildAnim buildAnim;
	Animator m_animator;
	bool _active = true;
	
	protected void Awake()
	{
		m_animator = GetComponent<Animator>();
	}

	protected void Start()
	{
		BuildingManager.BuildingGroupData data = SingletonClass<BuildingManager>.Singleton.BuildingGroups[buildingGroup];
		// The map's building stands for its group until it is swapped or destroyed (style previews find it set).
		if (data.buidingComponent == null) data.buidingComponent = this;
		// Parts are marked active and pointed back to this building only when the group holds more
		// than one building; with a count of 1 or less they keep their own settings.
		if (data.buildingCount > 1)
		{
			for (int i = 0; i < buildingParts.Count; i++)
			{
				buildingParts[i].active = true;
				buildingParts[i].buildingComponent = this;
			}
		}
		RefreshAttachs();
	}

	/// <summary>
	/// Each part gets this building's local position and depthOffsetY; the offset argument is not
	/// passed on.
	/// </summary>
	public override void ResetDepth(int offset = 0)
	{
		for (int i = 0; i < buildingParts.Count; i++)
		{
			buildingParts[i].ResetDepth(transform.localPosition, depthOffsetY);
		}
	}
	
	public void PlayChangeBuildingAnim()
	{
		for (int i = 0; i < buildingParts.Count; i++)
		{
			buildingParts[i].PlayChangeBuildingAnim();
		}
		for (int i = 0; i < buildingAttachs.Count; i++)
		{
			buildingAttachs[i].PlayChangeBuildingAnim();
		}
	}

	public void PlayUnlockAnim()
	{
		if (m_animator != null)
		{
			m_animator.SetInteger("state", 1);
		}
		for (int i = 0; i < buildingParts.Count; i++)
		{
			buildingParts[i].PlayUnlockBeginAnim();
		}
	}

	/// <summary>
	/// The index is 1-based: i = 1 unlocks buildingParts[0], and 0 or anything past Count does
	/// nothing.
	/// </summary>
	public void PlayPartUnlockAnim(int i)
	{
		if (i > 0 && i <= buildingParts.Count)
		{
			buildingParts[i - 1].PlayUnlockAnim();
		}
	}

	public void SetBuildingPartsActive(bool b)
	{
		for (int i = 0; i < buildingParts.Count; i++)
		{
			var c = buildingParts[i].GetCollider();
			if (c != null)
			{
				c.enabled = b;
			}
		}
	}

	public virtual void Unlock(Action cb = null)
	{
		if (cb != null) cb();
	}

	public virtual void LoadUnlockAnim(int restTime)
	{

	}

	public bool FinishMissionAndUnlockBuilding()
	{
		if (buildAnim == null)
		{
			return false;
		}
		return buildAnim.FinishMissionAndUnlockBuilding();
	}

	/// <summary>
	/// Hiding turns every attachment off, while showing goes through RefreshAttachs, so only
	/// unlocked attachments come back.
	/// </summary>
	public void SetActive(bool b)
	{
		_active = b;
		for (int i = 0; i < buildingParts.Count; i++)
		{
			buildingParts[i].gameObject.SetActive(b);
		}
		if (b)
		{
			RefreshAttachs();
		}
		else
		{
			for (int i = 0; i < buildingAttachs.Count; i++)
			{
				buildingAttachs[i].SetActive(b);
			}
		}
	}

	public void Destroy()
	{
		for (int i = 0; i < buildingParts.Count; i++)
		{
			GameObject.Destroy(buildingParts[i].gameObject);
		}
		for (int i = 0; i < buildingAttachs.Count; i++)
		{
			buildingAttachs[i].Destroy();
		}
		GameObject.Destroy(this.gameObject);
	}

	public void SortImmediately()
	{
		for (int i = 0; i < buildingParts.Count; i++)
		{
			buildingParts[i].AddSort();
		}
	}

	/// <summary>
	/// The index here is 0-based, unlike PlayPartUnlockAnim's.
	/// </summary>
	public GameObject GetBuildingPart(int i)
	{
		return buildingParts[i].gameObject;
	}

	public void RefreshAttachs()
	{
		for (int i = 0; i < buildingAttachs.Count; i++)
		{
			if (_active)
			{
				// The manager numbers attachments from 1, so buildingAttachs[0] is checked as
				// attachment 1.
				buildingAttachs[i].SetActive(SingletonClass<BuildingManager>.Singleton.IsAttachUnlocked(buildingGroup, i + 1));
			}
			else
			{
				buildingAttachs[i].SetActive(false);
			}
		}
	}
}
