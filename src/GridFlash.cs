using UnityEngine;

/// <summary>
/// The flash a cell shows for a moment (an effect reached it): the object and its sprite.
/// </summary>
public class GridFlash : MonoBehaviour
{
    /// <summary>
    /// The flash's sprite, on the same object (added when the object has none).
    /// </summary>
    public UISprite sprite
    {
        get
        {
            UISprite s = GetComponent<UISprite>();
            if (s == null)
            {
                s = gameObject.AddComponent<UISprite>();
            }
            return s;
        }
    }
}
