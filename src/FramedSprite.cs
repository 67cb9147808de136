/*
 * Steps a UISprite through frames named prefix plus a 1-based number, advancing at most one frame
 * per Update once 1/frameRate seconds of Timer system time have passed. Start picks a random
 * starting frame from 0 to 7. A non-looping sprite settles on prefix+"4" once curFrame+1 reaches
 * frameCount.
 */
using UnityEngine;

public class FramedSprite : MonoBehaviour
{
	public string prefix;
	public int frameCount;
	public float frameRate;
	public bool bLoop = true;

	private UISprite m_sprite;
	private float m_lastFrameTime;
	private int curFrame;
	int randFrameStart;
	private string defaultSprite;

	void Start()
	{
		m_sprite = GetComponent<UISprite>();
		m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
		curFrame = Random.Range(0, 8);
		defaultSprite = prefix+"4";
	}

	public void ResetToBeginningPos()
	{
		curFrame = 0;
	}
	void Update()
	{
		if (!bLoop && curFrame+1>= frameCount) 
		{
			m_sprite.spriteName = defaultSprite;
			return;		
		}
		// A frameRate of 0 makes the interval infinite, so the frame never advances.
		if (Timer.GetSysTimeSinceStartUp() - m_lastFrameTime > 1.0f / frameRate)
		{
			m_lastFrameTime = Timer.GetSysTimeSinceStartUp();
			curFrame++;
			// The modulo wraps the counter, and the +1 makes names 1-based: with frameCount 8 and
			// id 7 the name is prefix+"8", and the next frame wraps to prefix+"1".
			int id = (curFrame+ randFrameStart) % (frameCount);
			m_sprite.spriteName = prefix+(id+1);
		}
	}
}
