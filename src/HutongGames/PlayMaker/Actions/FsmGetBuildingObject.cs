/*
 * Stores the GameObject of the indexed building group's component in an FSM variable, then
 * finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("获得建筑对象")]
    public class FsmGetBuildingObject : FsmStateAction
    {
        [RequiredField]
        public int building;
        [UIHint(UIHint.Variable)]
        public FsmGameObject storeResult;

        public override void OnEnter()
        {
            base.OnEnter();

            // building is a plain int index into BuildingGroups.
            var buildingComponent = BuildingManager.Singleton.BuildingGroups[building].buidingComponent;
            storeResult.Value = buildingComponent.gameObject;
            Finish();
        }
    }
}
