/*
 * Flies a sprite copy to a UI target. SetSprite sizes it like the original, Start aims a position
 * tween at the screen position of destTrans, and a timer calls StartRotate, which untilts and
 * shrinks it before WaitToMove marks it ready. Update launches the flight only while the static
 * flyEffectWait is false, so flights run one at a time across all instances. FlyEnd clears the
 * flag, and a last timer destroys the object and calls OnFlyEnd.
 */
using UnityEngine;
using System;

public class FishEffect: MonoBehaviour{
	public UISprite flyimg;
	public Animator anim;
	[NonSerializedAttribute]
	public Action OnFlyEnd;
	[NonSerializedAttribute]
	public Action OnBeforeFly;
	[NonSerializedAttribute]
	public Transform destTrans;
	[NonSerializedAttribute]
	public Camera camera;
	/// <summary>
	/// Shared by every instance; it stays set from StartMove until FlyEnd, so ready fish keep
	/// waiting in Update.
	/// </summary>
	public static bool flyEffectWait = false;
	TweenPosition tp;
	TweenScale ts;
	TweenRotation tr;
	bool m_readyToMove;
	private PrivateTimer m_timer;

	void Start(){
		tp = this.GetComponent<TweenPosition>();
		ts = this.GetComponent<TweenScale>();
		tr = this.GetComponent<TweenRotation>();
		tp.enabled = false;
		tp.from = this.transform.localPosition;
		tp.duration = 0.6f;
		// destTrans and camera must be assigned before Start runs.
		tp.to = GameUtil.GetUIObjectScreenPos(destTrans,camera);
		m_timer = new PrivateTimer(1, StartRotate);
	}

	void OnDestroy(){
		if (m_timer != null) {
			m_timer.NotifyDestroy();
		}
	}

	void Update(){
		if (m_timer != null) {
			m_timer.Update ();
		}
		if (flyEffectWait) {
			return;
		}
		if (m_readyToMove) {
			StartMove ();
			m_readyToMove = false;
		}
	}

	void StartRotate(){
		var localCurrentEulerAngles = this.transform.localRotation.eulerAngles;
		if(Mathf.Abs(localCurrentEulerAngles.z) > 0.001f)
		{
			tr.from = localCurrentEulerAngles;
			tr.to = Vector3.zero;
			tr.enabled = true;
			EventDelegate.Set(tr.onFinished, WaitToMove);
		}
		else
		{
			WaitToMove();
		}
		float _fishScale = 0.6f;
		if (this.transform.localScale.x > _fishScale){
			ts.from = this.transform.localScale;
			ts.to = new Vector3(_fishScale,_fishScale,1);
			ts.duration = tr.duration;
			ts.enabled = true;
		}
	}

	void WaitToMove(){
		m_readyToMove = true;
		anim.SetInteger ("state", 1);
	}

	void StartMove(){
		flyEffectWait = true;
		tp.ResetToBeginning ();
		tp.PlayForward ();
		OnBeforeFly?.Invoke();
		OnBeforeFly = null;
		ts.from = this.transform.localScale;
		ts.ResetToBeginning();
		// Target height 108: a 54-high sprite gets scale 2.
		float _scale = 108f / flyimg.height;
		
		ts.to = new Vector3 (_scale, _scale,1);
		ts.enabled = true;
		ts.duration = tp.duration;
		m_timer = new PrivateTimer(tp.duration + 0.3f, FlyEnd);
	}
	
	void FlyEnd(){
		flyEffectWait = false;
		anim.SetInteger("state",2);
		m_timer = new PrivateTimer(0.5f, () => {
			Destroy(gameObject);
			// OnFlyEnd is called without a null check, so it must be assigned.
			OnFlyEnd();
		});
	}

	public void SetSprite(UISprite orginSprite){
		flyimg.spriteName = orginSprite.spriteName;
		flyimg.MakePixelPerfect();
		// Matches the original's height: 100 over 50 gives scale 2.
		float scale = orginSprite.height / (float)flyimg.height;
		transform.localScale = new Vector3(scale,scale,1);
		transform.localRotation = orginSprite.transform.localRotation;
	}
}
