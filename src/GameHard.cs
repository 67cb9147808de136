/*
 * Plain data holders for score values, repeat values and level map files.
 */
using UnityEngine;

public class HardScoreItem
{
	public float val;
	public float valWhenRepeat;
	public bool repeatAble;
	
}

public class PayScoreItem
{
	public float val;
	public float valWhenRepeat;
	public bool repeatAble;
	
}


/// <summary>
/// Pairs a level file name with a step change.
/// </summary>
public class LevelMapItem
{
	public string fileName;
	public int stepChange;
}
