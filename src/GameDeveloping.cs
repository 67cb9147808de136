/*
 * Holds two static sets of power-down and block kinds, which start empty and which Init does not
 * change.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameDeveloping {

    public static HashSet<PowerDownEnum> DevelopingPowerDown = new HashSet<PowerDownEnum>();
    public static HashSet<TBlockColor> DevelopingBlock = new HashSet<TBlockColor>();

    public static void Init() {
    }
}
