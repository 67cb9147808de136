/*
 * Implements AdjustManager.IAdjust for Android by only logging event ids and revenue amounts;
 * pause and resume do nothing.
 */
using UnityEngine;

public class AdjustAndroid : AdjustManager.IAdjust
{
	private AndroidJavaClass _plugin;

	public AdjustAndroid()
	{

	}


	public void TrackEvent(string id)
	{
		Debug.Log("adjust TrackEvent " + id);
	}

	public void TrackRevenue(string id, float revenue, string currency)
	{
		Debug.Log("adjust TrackRevenue " + revenue);
	}

	public void OnPause()
	{
	}

	public void OnResume()
	{
	}
}
