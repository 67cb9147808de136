/*
 * Forwards taps on an extra hit area to its BuildAnim's TryUnlock.
 */
using UnityEngine;

[AddComponentMenu("Game/BuildAnimPressArea")]
public class BuildAnimPressArea : PressableObject {
	[System.NonSerialized] public BuildAnim buildAnim;

	protected override void Init()
	{
		
	}
	
	protected override bool OnTapImpl()
	{
		if (buildAnim != null)
		{
			buildAnim.TryUnlock();
		}
        
		return true;
	}
}
