/*
 * Reports the chosen EMainRoleAnimation to AnimTest and sets idleState after base initialization.
 */
using UnityEngine;

public class RoleAnimTest : AnimTest {

	public EMainRoleAnimation anim;//保证编辑器中播放的是这段动画

	public override int GetAnim ()
	{
		return (int)anim;
	}
	
	public override void Init(){
		base.Init ();
		animator.SetBool ("idleState", true);
	}
}
