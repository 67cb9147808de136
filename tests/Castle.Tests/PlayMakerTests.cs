using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The project's PlayMaker actions, run as a state of the running story's FSM runs them: OnEnter,
// then OnUpdate each frame (PlayMakerFSM.Update in the frame loop) until they call Finish.
[Collection("Engine")]
public class PlayMakerTests
{
    [Fact]
    public void ARoleAnimationPlaysOnTheMainRoleAndFinishesAfterItsWaitTime()
    {
        Player.Start();
        RoleAnimation action = new RoleAnimation();
        action.roleObject = new FsmGameObject();
        action.roleObject.Value = MapGlobal.MainRole.gameObject;
        action.anim = EMainRoleAnimation.greeting;
        action.waitTime = 0.25f;
        float start = Time.time;

        Player.PlayStoryAction(action);

        Assert.Equal((int)EMainRoleAnimation.greeting, MapGlobal.MainRole.CurrentAnimation);
        Assert.False(action.Finished);
        // The action's timer counts the frames' time in OnUpdate and finishes once it passes 0.25 s.
        Player.Until(() => action.Finished);
        Assert.InRange(Time.time - start, 0.25f, 0.25f + 2 * Time.deltaTime);
        Assert.Equal((int)EMainRoleAnimation.greeting, MapGlobal.MainRole.CurrentAnimation);
        Assert.Empty(Player.Errors);
    }
}
