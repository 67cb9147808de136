/*
 * Gives each instance its own repeatable random sequence on top of Unity's global generator.
 * Before each draw it loads m_seed into UnityEngine.Random.seed, and after the draw it stores the
 * new seed back. Every draw changes the global generator's state, so other code that uses
 * UnityEngine.Random is affected.
 */
using System;
using UnityEngine;

public class MyRandom
{
    private int m_seed;
    public MyRandom()
    {
        this.m_seed = UnityEngine.Random.seed;
    }
    /// <summary>
    /// This constructor also reseeds the global generator at once.
    /// </summary>
    public MyRandom(int aSeed)
    {
        UnityEngine.Random.seed = aSeed;
        this.m_seed = aSeed;
    }
    public int GetSeed()
    {
        return this.m_seed;
    }
    public void SetSeed(int seed)
    {
        this.m_seed = seed;
    }
    /// <summary>
    /// Unity's float Range includes max.
    /// </summary>
    public float Next(float min, float max)
    {
        UnityEngine.Random.seed = this.m_seed;
        float result = UnityEngine.Random.Range(min, max);
        this.m_seed = UnityEngine.Random.seed;
        return result;
    }
    public int Next()
    {
        UnityEngine.Random.seed = this.m_seed;
        // Gives 0 to 9999 because int Range excludes its max.
        int result = UnityEngine.Random.Range(0, 10000);
        this.m_seed = UnityEngine.Random.seed;
        return result;
    }
    public int Next(int aMin, int aMax)
    {
        UnityEngine.Random.seed = this.m_seed;
        int result = UnityEngine.Random.Range(aMin, aMax);
        this.m_seed = UnityEngine.Random.seed;
        return result;
    }
    /// <summary>
    /// Behaves the same as Next(int, int): aMax is exclusive.
    /// </summary>
    public int Range(int aMin, int aMax)
    {
        UnityEngine.Random.seed = this.m_seed;
        int result = UnityEngine.Random.Range(aMin, aMax);
        this.m_seed = UnityEngine.Random.seed;
        return result;
    }
}
