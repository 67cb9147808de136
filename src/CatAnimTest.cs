/*
 * Gives the AnimTest base class the animation value picked in the inspector, as a raw integer.
 */
using UnityEngine;

public class CatAnimTest : AnimTest
{
    public ECatAnimation anim;

    public override int GetAnim()
    {
        return (int)anim;
    }
}
