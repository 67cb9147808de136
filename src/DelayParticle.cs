using UnityEngine;

/// <summary>
/// A particle made outside the free pools (CastleFlyEffectManager.AddPartileNoBuffer), kept until
/// it has stopped by itself and then destroyed; startTime is set to 0 there.
/// </summary>
public class DelayParticle
{
    public string name;
    public ParticleSystem par;
    public float startTime;
}
