/*
 * A building part with an optional particle effect. The effect is loaded and hidden at Init. Each
 * tap runs the base feedback, then shows and replays the effect.
 */
using UnityEngine;

[AddComponentMenu("Game/Map/Plant")]
public class Plant : BuildingPart {
    public ParticleLoader particle;

    protected override void Init()
    {
        base.Init();
        if(particle != null)
        {
            particle.Load();
            particle.particle.gameObject.SetActive(false);
        }
    }

    protected override bool OnTapImpl()
    {
        base.OnTapImpl();
        if(particle != null)
        {
            if (!particle.particle.gameObject.activeSelf)
            {
                particle.particle.gameObject.SetActive(true);
            }
            particle.particle.Play();
        }
        return true;
    }
}
