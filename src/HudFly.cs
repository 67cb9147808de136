/*
 * Fly element with no members beyond the tween setup it inherits.
 */
using UnityEngine;

public class HudFly : FlyBase
{
}
