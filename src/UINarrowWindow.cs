/*
 * Shrinks windows by screen width over 1136, so a width of 852 gives 0.75; wider screens keep
 * their scale.
 */
using UnityEngine;
public abstract class UINarrowWindow : UIWindow
{
	protected UINarrowWindow ()
	{
	}

	public override void OnCreate ()
	{
		float ScreenScale = CastleApplication.Singleton.Width / 1136f;
		if (ScreenScale < 1) {
			mUIObject.transform.localScale = new Vector3 (ScreenScale, ScreenScale, 1);
		}
	}
}
