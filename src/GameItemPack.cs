/*
 * Serializable shop pack: pay index, price, coin amount, rewards.
 */
using UnityEngine;
using System;

[Serializable]
public class GameItemPack
{
	public int PayIndex;
	public float Price;
	public int Coin;
	public GameRewards items;

}
