using UnityEngine;

/// <summary>
/// Loads the particle prefab "Effects/particleName" under its own transform when asked, so a map
/// object carries the effect's name instead of the effect itself.
/// </summary>
[AddComponentMenu("Game/Map/ParticleLoader")]
public class ParticleLoader : MonoBehaviour
{
    public string particleName;

    [System.NonSerialized]
    public ParticleSystem particle;

    /// <summary>
    /// Loads once; later calls keep the particle already made. particle stays null when the prefab
    /// is missing.
    /// </summary>
    public void Load()
    {
        if (particle != null)
        {
            return;
        }
        GameObject go = Util.LoadPrefabAtParent("Effects/" + particleName, transform);
        if (go != null)
        {
            particle = go.GetComponent<ParticleSystem>();
        }
    }
}
