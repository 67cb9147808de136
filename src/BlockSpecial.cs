using UnityEngine;

/// <summary>
/// An effect object laid over a block (or flying from it) whose sprites are recoloured and put in
/// depth order by the block.
/// </summary>
public class BlockSpecial : MonoBehaviour
{
    /// <summary>
    /// Its sprites, in the order of the hierarchy.
    /// </summary>
    public UISprite[] sprites
    {
        get { return GetComponentsInChildren<UISprite>(true); }
    }
}
