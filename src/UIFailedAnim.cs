/*
 * Plays the failure animation on the girl skeleton each time the window shows: clip failed1 once,
 * then after one second the looping failed2, with a bubble that starts hidden and is toggled
 * through ShowBubble and HideBubble.
 */
using UnityEngine;

public class UIFailedAnim : UIWindow {
	private SkeletonAnimation m_girl ;
	private Transform m_bubble;
	public override void OnCreate ()
	{
		base.OnCreate ();
		m_girl = GetChildComponent<SkeletonAnimation>("girl");
		m_bubble = GetChildComponent<Transform>("BubleSecondConfirm");
	}

	public override void OnShow ()
	{
		base.OnShow ();
		m_bubble.gameObject.SetActive(false);

		m_girl.Skeleton.SetToSetupPose();

		m_girl.state.ClearTrack(0);
		m_girl.state.SetAnimation(0, "failed1", false);
		
		m_girl.Update();
		
		Timer.AddDelayFunc(1.0f,delegate() {
			
			m_girl.Skeleton.SetToSetupPose();
			
			m_girl.state.ClearTrack(0);
			m_girl.state.SetAnimation(0, "failed2", true);
			
			m_girl.Update();
			
		}
		);

	}

	public void ShowBubble() {
		m_bubble.gameObject.SetActive(true);
	}
	
	public void HideBubble() {
		m_bubble.gameObject.SetActive(false);
	}
}
