/*
 * When the animator leaves certain states, it writes the 'state' and 'animation' integers. Leaving
 * eat, shake or jump writes 0 and 0. The three sit states write state 1 with animation 3, and the
 * two stomach-lying states write state 2 with animation 7.
 */
using UnityEngine;

public class CatAnimController : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		if(stateInfo.IsName("eat") || stateInfo.IsName("shake") || stateInfo.IsName("jump"))
		{
			animator.SetInteger("state", 0);
			animator.SetInteger("animation", 0);
		}
		if(stateInfo.IsName("sit_lick_claw") || stateInfo.IsName("sit_wag_tail") || stateInfo.IsName("sit_yawn"))
		{
			animator.SetInteger("state", 1);
			animator.SetInteger("animation", 3);
		}
		if(stateInfo.IsName("lie_stomach_lick_claw") || stateInfo.IsName("lie_stomach_yawn"))
		{
			animator.SetInteger("state", 2);
			animator.SetInteger("animation", 7);
		}
	}
}
