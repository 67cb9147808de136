/*
 * Fly element that also carries a sprite reference for the flying image.
 */
using UnityEngine;

public class FlyImage : FlyBase
{
    public UISprite sprite;
}
