using UnityEngine;

/// <summary>
/// A sprite of an atlas drawn as a mesh (3D digits and frames): the sprite shown and its place.
/// </summary>
public class MeshAtlas : MonoBehaviour
{
    public string spriteName;

    public void LocalPositionX(float x)
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(x, p.y, p.z);
    }
}
