/*
 * A UIWindow subclass relying entirely on inherited UIWindow behavior.
 */
using UnityEngine;

public class UIChallengeReward : UIWindow
{
	

}
