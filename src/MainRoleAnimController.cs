/*
 * Keeps animator bool flags in step with the main role's states. Entering 'idle' or 'sit' raises
 * idleState or sitState, resets the 'idle' trigger and sets sitSignal to match. Leaving either
 * state lowers its flag and resets the matching trigger, and leaving any other state clears
 * AnimSignal. MainRoleController reads sitState and idleState to decide between toggling these
 * bools and firing a trigger.
 */
using UnityEngine;

public class MainRoleAnimController : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsName("idle"))
        {
            animator.SetBool("idleState", true);
            animator.ResetTrigger("idle");
            animator.SetBool("sitSignal", false);
        }
        else if(stateInfo.IsName("sit"))
        {
            animator.SetBool("sitState", true);
            // Resetting the trigger on entry stops an earlier 'idle' request from firing a
            // transition later.
            animator.ResetTrigger("idle");
            animator.SetBool("sitSignal", true);
        }
    }

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
        if (stateInfo.IsName("idle"))
        {
            animator.SetBool("idleState", false);
            animator.ResetTrigger("idle");
        }
        else if (stateInfo.IsName("sit"))
        {
            animator.SetBool("sitState", false);
            animator.ResetTrigger("sit");
        }
        else
        {
            animator.SetBool("AnimSignal", false);
        }
	}
}
