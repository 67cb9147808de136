/*
 * Controls the main role. It plugs an idle PlayMaker FSM into the role, keeps the map terrain
 * centred on the role while camera focus is on, and maps animation enum values onto animator bools
 * and triggers. InitImpl runs the base setup and then marks the animator as idle. LoadIdleFsm
 * instantiates the idle FSM prefab as a child, passes it the animator object and sets its patrol
 * parameter from mission progress. AddRoleMover attaches a MainRoleMover.
 */
using UnityEngine;

[AddComponentMenu("Game/MainRoleController")]
public class MainRoleController : RoleController3D
{
    public bool cameraFocus = false;
    [HideInInspector]
    public bool cameraFocusOnce = false;

    [HideInInspector]
    public GameObject idleFsmPrefab;

    protected override void InitImpl()
    {
        base.InitImpl();
        m_animator.SetBool("idleState", true);
    }

    protected override void LoadIdleFsm()
    {
        if (idleFsmPrefab == null)
            idleFsmPrefab = Resources.Load("Map/FSM/FSMMainRoleIdle") as GameObject;
        GameObject newIdlePrefab = GameObject.Instantiate(idleFsmPrefab) as GameObject;
        newIdlePrefab.transform.parent = transform;
        idleFsm = newIdlePrefab.GetComponent<PlayMakerFSM>();
        HutongGames.PlayMaker.FsmGameObject animator = idleFsm.FsmVariables.FindFsmGameObject("MainRoleAnimator");
        // The variable lookup is null-checked, so an FSM prefab without 'MainRoleAnimator' still
        // loads.
        if(animator != null)
        {
            animator.Value = m_animator.gameObject;
        }

        RefreshPatrolParam();
    }

    protected override void UpdateImpl()
    {
        base.UpdateImpl();

        if (cameraFocus || cameraFocusOnce)
        {
            cameraFocusOnce = false;
            // Scales the role's local position by the terrain's x scale and moves the terrain by
            // the negative amount, with z set to 0. For example, local (4,2) at scale 0.5 moves
            // the terrain to (-2,-1).
            Vector3 worldPos = transform.localPosition * MapGlobal.MapTerrain.transform.localScale.x;
            MapGlobal.MapTerrain.localPosition = new Vector3(-worldPos.x, -worldPos.y);
        }
    }

    public void SetIdleFast()
    {
        DestroyAllItems();

        if (m_roleMover.IsMoving())
        {
            m_roleMover.StopFast();
        }

        HutongGames.PlayMaker.Actions.RoleDialog.SetDialogVisible(dialogTrans, false);

        m_animator.SetBool("sitState", false);
        m_animator.SetBool("idleState", true);

        // Both the Base and UperBody layers are cut to idle with no blend.
        m_animator.CrossFade("Base.idle", 0);
        m_animator.CrossFade("UperBody.idle",0);
        m_animator.SetBool("AnimSignal", false);
    }

    public void StopIfMoving()
    {
        if (m_roleMover.IsMoving())
        {
            m_roleMover.Stop();
        }
    }

    public override void ChangeAnimState(int anim)
    {
        CurrentAnimation = anim;
        ChangeAnimState((EMainRoleAnimation)anim);
    }

    public void ChangeAnimState(EMainRoleAnimation anim)
    {
        // Two cases only swap the state flags: value 0 while sitting, and sit while idle. Every
        // other request fires a trigger named after the enum value, so the animator needs a
        // trigger with exactly that name.
        if (m_animator.GetBool("sitState") && (int)anim == 0)
        {
            m_animator.SetBool("idleState", true);
            m_animator.SetBool("sitState", false);
        }
        else if (m_animator.GetBool("idleState") && anim == EMainRoleAnimation.sit)
        {
            m_animator.SetBool("idleState", false);
            m_animator.SetBool("sitState", true);
        }
        else
        {
            m_animator.SetTrigger(anim.ToString());
        }
    }

    protected override void AddRoleMover()
    {
        m_roleMover = gameObject.AddComponent<MainRoleMover>();
    }

    public override bool TestRouting()
    {
        // 主角不做建筑禁行检查
        return false;
    }

    public override int CommonToSpecifyAnimationValue(ERoleAnimCommon v)
    {
        // Only watch_grass is remapped. All other values pass through as their raw integer.
        if (v == ERoleAnimCommon.watch_grass)
        {
            return (int)EMainRoleAnimation.watch_grass;
        }
        return (int)v;
    }

    public void RefreshPatrolParam()
    {
        if(idleFsm == null)
        {
            return;
        }
        HutongGames.PlayMaker.FsmInt fsmInt = idleFsm.FsmVariables.FindFsmInt("PatrolParam");
        if(fsmInt == null)
        {
            return;
        }
        int chapter = SingletonClass<CastleMissionManager>.Singleton.CurrentChapter;
        // Chapter 1 below MainRoleInsideMission progress gives 0, chapters below 5 give their own
        // number, and 5 and above give 5. For example, chapter 3 gives 3 and chapter 6 gives 5.
        if (chapter == 1 && SingletonClass<CastleMissionManager>.Singleton.MajorProgress < CustomConfig.MainRoleInsideMission)
        {
            fsmInt.Value = 0;
        }
        else if (chapter < 5)
        {
            fsmInt.Value = chapter;
        }
        else
        {
            fsmInt.Value = 5;
        }
    }

}
