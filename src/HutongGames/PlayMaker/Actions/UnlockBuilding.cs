using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("切换建筑")]
    public class FsmUnlockBuilding : FsmStateAction
    {
        public EBuildingGroup buildingGroup;
        public int groupId;
        public int chapter;
        public FsmBool delayUnlock;
        public override void OnEnter()
        {
            base.OnEnter();
            if(buildingGroup != EBuildingGroup.InValid) {
                groupId = (int)buildingGroup;
            }
            BuildingManager.BuildingGroupData data = BuildingManager.Singleton.BuildingGroups[groupId];
#if DEBUG
                    if(data == null)
                    {
                        PrivateTimer.NotifyDestroy(Owner);
                        Debug.LogError("data null, delay unlock failed,and tips,better finish it,otherwise will stuck,owner:" + Owner.name + ",state name" + this.Name);
                        Finish();
                        return;
                    }
#endif
            if (delayUnlock.Value)
            {
                int restTime = CastleMissionManager.Singleton.GetUnlockingMissionRestTime(StoryManager.Singleton.CurrentChapter, StoryManager.Singleton.CurrentId);
                data.buidingComponent.LoadUnlockAnim(restTime);
                var mission = CastleMissionManager.Singleton.GetMission(StoryManager.Singleton.CurrentChapter, StoryManager.Singleton.CurrentId);
				if (mission != null && mission.cd > 0)
				{
						BuildingManager.Singleton.AddUnlockingBuildingGroup(data.id, mission.chapter, mission.id, mission.cd);
						StoryManager.Singleton.saveBuildingData = true;
						UIBuildingUncount.ShowInStoryFinish(data.buidingComponent);
				}
                Finish();
                return;
            }

            if(StoryManager.Singleton.FastStory)
            {
                BuildingManager.Singleton.ChangeBuilding(groupId, 0);
                data.buidingComponent.Unlock(delegate(){
                    Finish();
                });  

				BuildingManager.Singleton.SaveData();
                return;
            }

            if(data.buildingCount > 1)
            {
                var building = data.buidingComponent;
                UIChangeBuilding.Show(building, delegate(){
                    Finish();
                });
                StoryManager.Singleton.saveBuildingData = true;
            }
            else
            {
                BuildingManager.Singleton.ChangeBuilding(groupId, 0);
                data.buidingComponent.Unlock(delegate(){
                    Finish();
                });

                data.buidingComponent.PlayUnlockAnim();
                BuildingManager.Singleton.SaveData();
            }
        }
    }

    [ActionCategory(ActionCategory.Game)]
    [Tooltip("解锁建筑附件")]
    public class FsmUnlockBuildingAttach : FsmStateAction
    {
        public int buildingGroup;
        public FsmInt id;

        public override void OnEnter()
        {
            base.OnEnter();
            BuildingManager.Singleton.UnlockBuildingAttach(buildingGroup, id.Value);
            BuildingManager.Singleton.BuildingGroups[buildingGroup].buidingComponent.RefreshAttachs();
            Finish();
        }
    }
}
