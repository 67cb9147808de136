/*
 * Clears the animator's "press" flag whenever the attached state exits.
 */
using UnityEngine;

public class BuildingPressAnimController : StateMachineBehaviour {

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.SetBool("press", false);
	}
}
