/*
 * A singleton clones a hidden template object into a pool to play fly effects. On construction it
 * finds "FlyPanel" beside the game area, hides its "FishEffect" template and keeps the
 * "FishEffectPool" transform. Each play call instantiates the template under the pool, hands it
 * the sprite, destination, camera and callbacks, then activates it. Clear destroys every pooled
 * clone.
 */
using UnityEngine;

public class GameFlyEffect
{
	public static GameFlyEffect Instance;


	GameObject m_fishObj;
	Transform m_fishEffectPool;

	public GameFlyEffect()
	{
		// A second construction throws, so Instance always stays the first object created.
		// CheckInit is the way to create it lazily.
		if (Instance == null)
		{
			Instance = this;
			OnCreate ();
		}
		else
		{
			throw new System.Exception("重复的实例");
		}
	}

	public static void CheckInit()
	{
		if(Instance == null)
		{
			new GameFlyEffect ();
		}
	}

	public void OnCreate()
	{
		Transform panel = GameState.Instance.GameArea.transform.parent.Find ("FlyPanel");
		m_fishObj = panel.Find ("FishEffect").gameObject;
		// The template stays inactive, so only its clones ever show.
		m_fishObj.gameObject.SetActive (false);
		m_fishEffectPool = panel.Find ("FishEffectPool");
	}

	public bool Waitting { get; set; }


	public void Update()
	{
	}

    // camera试用的摄像机，如果为空的话，说明为UI摄像机？
	public void PlayFishOrGiftEffect(UISprite orginSprite, Vector3 posfrom, Transform destTrans, Camera camera, System.Action flyEndCallback=null, System.Action beforeFlyCallback=null)
	{
        GameObject obj = GameObject.Instantiate(m_fishObj);
		FishEffect fishEffect = obj.GetComponent<FishEffect>();
        fishEffect.transform.parent = m_fishEffectPool;
		fishEffect.transform.localScale = m_fishObj.transform.localScale;
		// posfrom is taken as a position local to the pool transform.
		fishEffect.transform.localPosition = posfrom;
		fishEffect.SetSprite (orginSprite);

		fishEffect.destTrans = destTrans;
		fishEffect.camera = camera;
		fishEffect.OnFlyEnd = flyEndCallback;
		fishEffect.OnBeforeFly = beforeFlyCallback;
		// Activation comes after the destination, camera and callbacks are assigned, so the clone
		// is fully configured before it is enabled.
		fishEffect.gameObject.SetActive (true);
	}

	public void Clear()
	{
		NGUITools.DestroyChildren (m_fishEffectPool);
	}
}
