/*
 * A UIWindow that adds no behavior of its own to the base class.
 */
using UnityEngine;

public class UIChallengeNotice : UIWindow
{
	
}
