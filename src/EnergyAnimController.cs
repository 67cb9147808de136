/*
 * Keeps a static flag, shared by every instance, that tells whether an animator has entered its
 * 'Ready' state. Entering 'Normal' clears the flag and sets the 'state' integer back to 0.
 */
using UnityEngine;

public class EnergyAnimController: StateMachineBehaviour
{
    public static bool IsReady = false;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsName("Normal"))
        {
            IsReady = false;
            animator.SetInteger("state",0);
        }
        if (stateInfo.IsName("Ready"))
        {
            IsReady = true;
        }
    }
}
