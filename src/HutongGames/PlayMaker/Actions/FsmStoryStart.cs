/*
 * Starts a story: it hides the HUD, sets the map camera zoom, closes pop-ups, disables map input
 * and logs the start. It finishes on its first update, not in OnEnter.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory(ActionCategory.Game)]
    [Tooltip("剧情开始")]
    public class FsmStoryStart : FsmStateAction
    {
        /// <summary>
        /// Falls back to CustomConfig's story zoom when the field is not set in the editor.
        /// </summary>
        public FsmFloat cameraZoom = CustomConfig.DefaultStoryCameraZoom;
        public override void OnEnter()
        {
            SingletonClass<HudManager>.Instance.HideAllItem();
            var terrain = MapGlobal.MapTerrain;
            var control = terrain.GetComponent<MapDrag>();
            control.zoom = cameraZoom.Value;
            control.UpdateZoom();

            LoginState.Instance.CloseAllPopUpWindow();
            MapGlobal.MapEnable = false;
			
			SingletonClass<RoleLog>.Singleton.AddLog("FsmStoryStart");
        }

        /// <summary>
        /// Finishing here means the state lasts at least one update after OnEnter.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            Finish();
        }
    }
}
