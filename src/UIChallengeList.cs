/*
 * A UIWindow exposing back, cloud-data and refresh entry points; calling them has no effect.
 */
using System;
using UnityEngine;

public class UIChallengeList : UIWindow
{
	public void OnBack( Action callback = null)
	{
		
	}
	public void InitCloudData()
	{

	}
	public void RefreshList()
	{

	}

	public void RefreshPetPosition()
	{

	}
}
