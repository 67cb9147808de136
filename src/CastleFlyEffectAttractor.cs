/*
 * Inspector-set flight parameters are copied into two attractor records, and each record is
 * stamped with the real-time clock at the moment of conversion. The castle record keeps the full
 * gravity vector, scale and resistance. The plain record keeps only the vertical part of gravity
 * and leaves out scale and resistance.
 */
using UnityEngine;
public class CastleFlyEffectAttractor : MonoBehaviour
{
    public float resistance = 2; // 摩擦力，平飞中的力。
    public float attractorAcc; // 加速度
    public float startAttractWaitTime;
    public Vector2 gravity; // 重力，在下落的过程中会用到。
    public Vector2 startSpeed; // 初始速度
    public Vector3 scale;

    public CastleFlyEffectManager.CastleFlyAttractor ToCastleAttractor()
    {
        CastleFlyEffectManager.CastleFlyAttractor attractor = new CastleFlyEffectManager.CastleFlyAttractor();
        attractor.attractorAcc = attractorAcc;
        attractor.startAttractWaitTime = startAttractWaitTime;
        attractor.gravity = gravity;
        // The start time marks the call to this method, not the component's creation, so each
        // conversion gives a fresh start time.
        attractor.startTime = Time.realtimeSinceStartup;
        attractor.startSpeed = startSpeed;
        attractor.scale = scale;
        attractor.resistance = resistance;
        return attractor;
    }

    public FlyAttractor ToAttractor()
    {
        FlyAttractor attractor = new FlyAttractor();
        attractor.attractorAcc = attractorAcc;
        attractor.startAttractWaitTime = startAttractWaitTime;
        // Only the y component survives, because FlyAttractor stores gravity as a single float.
        attractor.gravity = gravity.y;
        attractor.startTime = Time.realtimeSinceStartup;
        attractor.startSpeed = startSpeed;
        return attractor;
    }
}
