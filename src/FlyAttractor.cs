using UnityEngine;

/// <summary>
/// The plain attractor settings of a flight, copied from a CastleFlyEffectAttractor by ToAttractor
/// (gravity here is the y part only). CastleFlyEffectManager.CastleFlyAttractor is the fuller
/// form, with a gravity vector, resistance and the end points.
/// </summary>
public class FlyAttractor
{
    public float attractorAcc;
    public float startAttractWaitTime;
    public float gravity;
    public float startTime;
    public Vector2 startSpeed;
}
