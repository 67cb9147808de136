/*
 * Makes sure a building group is unlocked before the state moves on. A locked group is switched to
 * building 0 and unlocked, and the action finishes from the unlock callback. Any other group
 * finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("强制解锁建筑组，避免问题")]
    public class FsmAssertBuildingGroup : FsmStateAction
    {
        /// <summary>
        /// A plain int used directly as an index into BuildingGroups, not an FSM variable, so it is
        /// set in the editor and cannot be bound.
        /// </summary>
        public int buildingGroup;

        public override void OnEnter()
        {
            base.OnEnter();
            BuildingManager.BuildingGroupData data = BuildingManager.Singleton.BuildingGroups[buildingGroup];
            if(data.buidingComponent is BuildingLocked)
            {
                BuildingManager.Singleton.ChangeBuilding(buildingGroup, 0);
                data.buidingComponent.Unlock(delegate(){
					Finish();
				});  
            }
            else
            {
                // Finish runs right away when there is no locked component to wait for.
                Finish();
            }
        }
    }
}
