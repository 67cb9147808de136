using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The project's PlayMaker actions, run as a state of an FSM would run them: OnEnter on the FSM's
// owner, then OnUpdate each frame (PlayMakerFSM.Update in the frame loop) until they call Finish.
[Collection("Engine")]
public class PlayMakerTests
{
    // A cat role as the map makes it: RoleController2D with its animator. The controller is
    // disabled so that its own Start/Update (which place it on the map, not written here) stay
    // out of the frames; the action only calls into it.
    private static RoleController MakeCat(out Animator animator)
    {
        GameObject cat = new GameObject("Cat");
        RoleController role = cat.AddComponent<RoleController2D>();
        role.enabled = false;
        animator = cat.AddComponent<Animator>();
        role.m_animator = animator;
        return role;
    }

    [Fact]
    public void CatAnimationPlaysOnTheRoleAndFinishesAfterItsWaitTime()
    {
        FrameLoop.Reset();
        SingletonClass<StoryManager>.Singleton.FastStory = false;

        Animator animator;
        RoleController cat = MakeCat(out animator);
        PlayMakerFSM fsm = new GameObject("FSMCatIdle").AddComponent<PlayMakerFSM>();
        CatAnimation action = new CatAnimation();
        action.roleObject = cat.gameObject;
        action.anim = ECatAnimation.sit_yawn;
        action.waitTime = 0.25f;

        fsm.Fsm.EnterState(action);

        Assert.Equal((int)ECatAnimation.sit_yawn, cat.CurrentAnimation);
        Assert.Equal((int)ECatAnimation.sit_yawn, animator.GetInteger("state"));
        Assert.False(action.Finished);

        int frames = 0;
        while (!action.Finished && frames < 120)
        {
            FrameLoop.RunFrame();
            frames++;
        }

        // The action's timer counts the frames' time in OnUpdate and finishes once it passes 0.25 s.
        Assert.True(action.Finished);
        Assert.True(fsm.Fsm.Finished);
        Assert.True(Time.time > 0.25f);
        Assert.True(Time.time < 0.25f + 2 * Time.deltaTime);
        Assert.Equal((int)ECatAnimation.sit_yawn, cat.CurrentAnimation);
    }

    [Fact]
    public void InAFastStoryTheAnimationIsSkippedAndTheActionFinishesOnEntry()
    {
        FrameLoop.Reset();
        try
        {
            SingletonClass<StoryManager>.Singleton.FastStory = true;

            Animator animator;
            RoleController cat = MakeCat(out animator);
            cat.ChangeAnimState((int)ECatAnimation.idle);
            PlayMakerFSM fsm = new GameObject("FSMStory").AddComponent<PlayMakerFSM>();
            CatAnimation action = new CatAnimation();
            action.roleObject = cat.gameObject;
            action.anim = ECatAnimation.jump;

            fsm.Fsm.EnterState(action);

            Assert.True(action.Finished);
            Assert.True(fsm.Fsm.Finished);
            Assert.Equal((int)ECatAnimation.idle, cat.CurrentAnimation);
        }
        finally
        {
            SingletonClass<StoryManager>.Singleton.FastStory = false;
        }
    }
}
