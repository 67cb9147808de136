/*
 * PlayMaker action that loads a prefab from 'Map/Role/' plus the role name, instantiates it under
 * the main map and places it at the given grid position. For the role named 'Cat', the work is
 * spread over coroutine frames. If the prefab carries a CatController, the preview prefab named by
 * its PrefabRef is instantiated under the render-target parent and stored in
 * CatController.preloadRenderTarget before the cat itself is created. The new object goes into
 * storeResult when one is set, and Finish runs after instantiation.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// 加载角色
	/// </summary>
    [ActionCategory(ActionCategory.GameLogic)]
    [Tooltip("加载角色")]
    public class RoleLoad : FsmStateAction
    {
        [RequiredField]
        public FsmString role = null;

        [UIHint(UIHint.Variable)]
        public FsmGameObject storeResult;

        [RequiredField]
        public FsmVector2 position = null;

		public override void OnEnter() 
        {
            base.OnEnter();
            CastleApplication.Singleton.LoadAsync(
                "Map/Role/" + role.Value,
                OnLoadFinished);
		}

        private void OnLoadFinished(GameObject prefab)
        {
            // This is an exact, case-sensitive match, and only this name takes the coroutine path.
            if(role.Value == "Cat")
            {
                CastleApplication.Singleton.StartCoroutine(LoadFinishProgress(prefab));
            }
            else
            {
                _OnLoadFinished(prefab);
            }
        }

        private IEnumerator LoadFinishProgress(GameObject prefab)
        {
            yield return 0;

            // The preview step runs only when the loaded prefab carries a CatController. Otherwise
            // the role is created straight away.
            CatController prefabRoleCode = prefab.GetComponent<CatController>();
            if(prefabRoleCode != null)
            {
                PrefabRef prefabRef = prefabRoleCode.GetComponent<PrefabRef>();
                GameObject prefabPreview = Resources.Load(prefabRef.prefabPath) as GameObject;
                yield return 0;

                GameObject instance = GameObject.Instantiate(prefabPreview) as GameObject;
                instance.transform.parent = MapGlobal.renderTargetParent;
                CatController.preloadRenderTarget = instance;
                yield return 0;
            }

            _OnLoadFinished(prefab);
        }

        private void _OnLoadFinished(GameObject prefab)
        {
            GameObject newRole = GameObject.Instantiate(prefab) as GameObject;
            newRole.name = prefab.name;
            newRole.transform.parent = MapGlobal.MainMap.transform;
            // Roles without a RoleController3D keep this local position of (1,1,1).
            newRole.transform.localPosition = Vector3.one;
            newRole.transform.localScale = Vector3.one;

            if(storeResult != null)
            {
                storeResult.Value = newRole;
            }

            RoleController3D roleCode = newRole.GetComponent<RoleController3D>();
            if (roleCode != null)
            {
                roleCode.pos = position.Value;
                roleCode.UpdateTransform();
                if (storeResult != null)
                {
                    // This writes the same object again, since roleCode sits on newRole itself.
                    storeResult.Value = roleCode.gameObject;
                }
            }
            Finish();
        }
	}
}
