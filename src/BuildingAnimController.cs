/*
 * Resets the animator's integer "state" to 0 whenever the attached state exits.
 */
using UnityEngine;

public class BuildingAnimController : StateMachineBehaviour {

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.SetInteger("state", 0);
    }
}
