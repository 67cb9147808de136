/*
 * A locked placeholder for a building group that can be replaced by the group's unlocked prefab or
 * covered by a BuildAnim countdown. LoadUnlockAnim spawns the overlay through this object's
 * PrefabRef, then positions and scales it and sets its countdown.
 */
using UnityEngine;

[AddComponentMenu("Game/Map/BuildingLocked")]
public class BuildingLocked : Building {
    public Vector3 buildAnimOffset;
    public Vector3 buildAnimScale = Vector3.one;

    /// <summary>
    /// A group the save holds unlocked swaps in its chosen style; buildings already unlocking when
    /// loaded get their overlay and jump to the finish animation state.
    /// </summary>
    void Start()
    {
        base.Start();
        if (SingletonClass<BuildingManager>.Singleton.IsBuildingGroupUnlock(buildingGroup))
        {
            Unlock();
            return;
        }
        if (SingletonClass<BuildingManager>.Singleton.IsUnlocking(buildingGroup))
        {
            LoadUnlockAnim(0);
            buildAnim.animator.SetBool("finish", true);
        }
        // Marks every part inactive, so BuildingPart ignores long presses on a locked building.
        for (int i = 0; i < buildingParts.Count; ++i)
        {
            buildingParts[i].active = false;
        }
    }

    public override void Unlock(System.Action cb = null)
    {
        GameObject go = Util.LoadBuildingPrefab(buildingGroup, gameObject);
        Building newBuilding = go.GetComponent<Building>();
        // The manager's reference is updated before the callback runs, so the callback already
        // sees the new building.
        SingletonClass<BuildingManager>.Singleton.BuildingGroups[buildingGroup].buidingComponent = newBuilding;
        if (cb != null)
        {
            cb();
        }
        Destroy();
    }

    public override void LoadUnlockAnim(int restTime)
    {
        PrefabRef prefabRef = GetComponent<PrefabRef>();
        if (prefabRef == null)
        {
            return;
        }
        // The overlay starts at this object's world position and scale, and is then rescaled and
        // shifted by the fields below.
        GameObject go = prefabRef.LoadInSameParent();
        buildAnim = go.GetComponent<BuildAnim>();
        buildAnim.building = this;
        SetBuildingPartsActive(false);
        buildAnim.transform.localScale = buildAnimScale;
        buildAnim.transform.localPosition += buildAnimOffset;
        buildAnim.Reset();
        // For a group already unlocking, the manager's remaining time overrides restTime. Start
        // relies on this when it passes 0.
        if (SingletonClass<BuildingManager>.Singleton.IsUnlocking(buildingGroup))
        {
            buildAnim.time = SingletonClass<BuildingManager>.Singleton.GetUnlokingRestTime(buildingGroup);
        }
        else
        {
            buildAnim.time = restTime;
        }
    }
}
