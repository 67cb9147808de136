/*
 * Sizes the game-camera background texture to the application screen and animates it: Refresh
 * returns the scale and color tweens to their start states, ShowDark and ShowLight play the color
 * tween forward or back, and Scale plays the scale tween once per Refresh.
 */
using UnityEngine;
using Puzzle;
using Spine;

public class UIGameBackground : UIWindow
{
	private UITexture m_bg;
	private TweenColor m_dark;
	private TweenScale m_scale;

	private bool m_isScale;

	public override WindowCamera GetDefaultCamera ()
	{
		return WindowCamera.GameCamera;
	}
	
	public override void OnCreate ()
	{
		base.OnCreate ();
		m_bg = GetChildComponent<UITexture>("Background");
		m_dark = m_bg.GetComponent<TweenColor>();
		m_scale = m_bg.GetComponent<TweenScale>();
	}
	
	public override void OnShow ()
	{
		base.OnShow ();
		Refresh();
	}

	public void Refresh ()
	{
		m_bg.transform.localScale = m_scale.from;
		m_bg.width = CastleApplication.Singleton.Width;
		m_bg.height = CastleApplication.Singleton.Height;

		m_dark.ResetToBeginning();
		m_dark.enabled = false;
		m_bg.color = m_dark.from;

		m_isScale = true;
		m_scale.enabled = false;
	}

	public void Scale ()
	{
		// m_isScale latches, so repeated calls do not restart the scale tween until Refresh
		// re-arms it.
		if (m_isScale == true) {
			m_scale.enabled = true;
			m_scale.ResetToBeginning();
			m_scale.PlayForward();
			m_isScale = false;
		}
	}

	public void ShowGameBackground() {
		ShowWindow ();
	}
	
	public void ShowDark() {
		m_dark.PlayForward();
	}

	public void ShowLight() {
		m_dark.PlayReverse();
	}
}
