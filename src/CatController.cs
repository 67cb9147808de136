/*
 * Drives a cat role. It maps animation enum values onto the 'state' and 'animation' integers of
 * m_animator, and sets the 'dir' integer of the Animator on this object from the facing direction.
 * InitImpl caches that Animator as the jump animator. LoadIdleFsm instantiates the idle PlayMaker
 * prefab as a child, passes this GameObject to it through its 'Cat' variable and sets its patrol
 * parameter from the current chapter. AddRoleMover attaches a CatMover, which consults IsIdle
 * before it plans a route again.
 */
using UnityEngine;

[AddComponentMenu("Game/CatController")]
public class CatController : RoleController3D
{
    public static GameObject preloadRenderTarget;
    Animator m_jumpAnimator;
    protected override void InitImpl()
    {
        m_jumpAnimator = GetComponent<Animator>();
        UpdateDepth();
    }

    public void RandPos()
    {
        // Random.Range with int bounds excludes the upper bound, so a returned value of 3 picks
        // index 0, 1 or 2 into CatInitPosition.
        int initIndex = UnityEngine.Random.Range(0, SingletonClass<CastleMissionManager>.Singleton.GetCurChapterAvailable());
        pos = CustomConfig.CatInitPosition[initIndex];
    }

    protected override void LoadIdlePrefab()
    {
        if (idlePrefab == null)
            idlePrefab = Resources.Load("Map/FSM/FSMCatIdle") as GameObject;
    }

    protected override void LoadIdleFsm()
    {
        LoadIdlePrefab();
        GameObject newIdlePrefab = GameObject.Instantiate(idlePrefab) as GameObject;
        newIdlePrefab.transform.parent = transform;
        idleFsm = newIdlePrefab.GetComponent<PlayMakerFSM>();
        // The FSM prefab is expected to define a GameObject variable named 'Cat', which receives
        // this role's object.
        HutongGames.PlayMaker.FsmGameObject gameObject = idleFsm.FsmVariables.FindFsmGameObject("Cat");
        gameObject.Value = this.gameObject;

        RefreshPatrolParam();
    }

    public override void ChangeAnimState(int anim)
    {
        CurrentAnimation = anim;
        ChangeAnimState((ECatAnimation)anim);
    }

    public void ChangeAnimState(ECatAnimation anim)
    {
        //0:站姿
        if ((int)anim == 0)
        {
            m_animator.SetInteger("state", 0);
        }
        if (anim == ECatAnimation.sit)
        {
            m_animator.SetInteger("state", 1);
        }
        if (anim == ECatAnimation.lie_stomach)
        {
            m_animator.SetInteger("state", 2);
        }
        if (anim == ECatAnimation.lie)
        {
            m_animator.SetInteger("state", 3);
        }

        m_animator.SetInteger("animation", (int)anim);

        if (anim == ECatAnimation.jump)
        {
            // The facing vector picks the jump direction: (0,-1) gives 1, (0,1) gives 2, (1,0)
            // gives 3 and (-1,0) gives 4. A diagonal or zero vector leaves 'dir' unchanged.
            int X = lookAt.x;
            int Y = lookAt.y;
            if (X == 0 && Y == -1)
            {
                m_jumpAnimator.SetInteger("dir", 1);
            }
            if (X == 0 && Y == 1)
            {
                m_jumpAnimator.SetInteger("dir", 2);
            }
            if (X == 1 && Y == 0)
            {
                m_jumpAnimator.SetInteger("dir", 3);
            }
            if (X == -1 && Y == 0)
            {
                m_jumpAnimator.SetInteger("dir", 4);
            }
        }
        else
        {
            // Every animation other than jump sets the jump direction back to 0.
            m_jumpAnimator.SetInteger("dir", 0);
        }
    }

    public override int CommonToSpecifyAnimationValue(ERoleAnimCommon v)
    {
        if (v == ERoleAnimCommon.walk)
        {
            return (int)ECatAnimation.walk;
        }
        // Only walk is remapped to the cat's enum value. Every other common value passes through
        // as its raw integer.
        return (int)v;
    }

    public void RefreshPatrolParam()
    {
        if(idleFsm == null)
        {
            return;
        }
        HutongGames.PlayMaker.FsmInt fsmInt = idleFsm.FsmVariables.FindFsmInt("PatrolParam");
        int chapter = SingletonClass<CastleMissionManager>.Singleton.CurrentChapter;
        // Chapters above 4 are clamped, so chapter 7 writes 4 to PatrolParam, while lower chapters
        // pass through unchanged.
        if (chapter > 4)
        {
            chapter = 4;
        }
        fsmInt.Value = chapter;
    }

    public void SetIdleFast()
    {
        DestroyAllItems();
        m_animator.SetInteger("state", 0);
        m_animator.SetInteger("animation", 0);
        // A crossfade duration of 0 switches to 'idle' at once, with no blend.
        m_animator.CrossFade("idle", 0);
        if (m_roleMover.IsMoving())
        {
            m_roleMover.StopFast();
        }
    }

    protected override void AddRoleMover()
    {
        m_roleMover = gameObject.AddComponent<CatMover>();
    }

    public bool IsIdle()
    {
        // Only layer 0 is checked. CatMover waits for this before planning a route again, and
        // MainRoleMover treats the cat's cell as blocked only while this is true.
        return m_animator.GetCurrentAnimatorStateInfo(0).IsName("idle");
    }

}
