/*
 * Saves a UITweener's curve, style, duration, delay and from/to values and writes them back later.
 * CopyTweener stores the settings, and ReloadTweener applies whatever was last stored to the
 * tweener it is given. Alpha values go in float fields, and scale, position and rotation values
 * share one Vector3 pair.
 */
using UnityEngine;

public class FtueAnim : MonoBehaviour 
{
	public UITweener anim;
	public Vector3 originalScale;
	public Vector3 originalPos;
	public Vector3 originalEulerAngles;
	public float originalAlpha;

	//all
	AnimationCurve m_animationCurve;
	UITweener.Style m_style;

	//tween alpha
	float m_fromv;
	float m_tov;
	// tween postion scale rotation
	Vector3 m_from;
	/// <summary>
	/// The one pair holds the values of whichever scale, position or rotation tweener was copied
	/// last.
	/// </summary>
	Vector3 m_to;

	float m_duration;
	float m_delay;

	/// <summary>
	/// A null tweener leaves earlier stored values untouched, and so does a tweener of any kind
	/// other than these four for its from/to.
	/// </summary>
	public void CopyTweener(UITweener tweener)
	{
		if(tweener == null)
			return;

		m_animationCurve = tweener.animationCurve;
		m_style = tweener.style;
		m_duration = tweener.duration;
		m_delay = tweener.delay;

		if(tweener is TweenAlpha)
		{
			m_fromv = (tweener as TweenAlpha).from;
			m_tov = (tweener as TweenAlpha).to;
		}
		else if(tweener is TweenScale)
		{
			m_from = (tweener as TweenScale).from;
			m_to = (tweener as TweenScale).to;
		}
		else if(tweener is TweenPosition)
		{
			m_from = (tweener as TweenPosition).from;
			m_to = (tweener as TweenPosition).to;
		}
		else if(tweener is TweenRotation)
		{
			m_from = (tweener as TweenRotation).from;
			m_to = (tweener as TweenRotation).to;
		}
	}

	/// <summary>
	/// Pass a tweener of the same kind that was copied. Any other kind gets values stored for a
	/// different kind, or default zeros.
	/// </summary>
	public void ReloadTweener(UITweener tweener)
	{
		if(tweener == null)
			return;
		
		tweener.animationCurve = m_animationCurve;
		tweener.style = m_style;
		tweener.duration = m_duration;
		tweener.delay = m_delay;
		
		if(tweener is TweenAlpha)
		{
			(tweener as TweenAlpha).from = m_fromv;
			(tweener as TweenAlpha).to = m_tov;
		}
		else if(tweener is TweenScale)
		{
			(tweener as TweenScale).from = m_from;
			(tweener as TweenScale).to = m_to;
		}
		else if(tweener is TweenPosition)
		{
			(tweener as TweenPosition).from = m_from;
			(tweener as TweenPosition).to = m_to;
		}
		else if(tweener is TweenRotation)
		{
			(tweener as TweenRotation).from = m_from;
			(tweener as TweenRotation).to = m_to;
		}
	}
}
