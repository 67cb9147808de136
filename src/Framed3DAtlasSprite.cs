/*
 * Flip-book animation for a MeshAtlas: at frameRate frames per second it sets the sprite name to
 * prefix plus a 1-based frame number, either looping or stopping on the last frame.
 */
using UnityEngine;
using System;

public class Framed3DAtlasSprite : MonoBehaviour {
	public string prefix;
	public bool bLoop = true;
	public int frameCount;
	public float frameRate;
	
	private MeshAtlas m_sprite;
	
	private float m_lastFrameTime;
	private int curFrame;
	
	private int randFrameStart = 0;
	
	// Use this for initialization
	void Start () {
		m_sprite = GetComponent<MeshAtlas>();
		m_lastFrameTime=Timer.GetSysTimeSinceStartUp();
		// Int Range excludes its max, so a play starts at a random frame from 0 to 7.
		curFrame=UnityEngine.Random.Range(0,8);
	}
	
	public void ResetToBeginningPos()
	{
		curFrame = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if(!bLoop)
		{
			// A non-looping animation freezes once curFrame + 1 reaches frameCount, leaving the
			// last frame shown.
			if(curFrame + 1 >= frameCount)
			{
				return;
			}
		}
		
		if(Timer.GetSysTimeSinceStartUp() - m_lastFrameTime > 1.0f / frameRate)
		{
			m_lastFrameTime=Timer.GetSysTimeSinceStartUp();
			curFrame++;
			// randFrameStart offsets the cycle; with frameCount 4 and curFrame 5, frame is 1 and
			// the sprite name becomes prefix + "2".
			int frame = (curFrame + randFrameStart) % frameCount;
			m_sprite.spriteName = prefix + (frame + 1);
		}
	}
}
