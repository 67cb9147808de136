using UnityEngine;

/// <summary>
/// Extension helpers on transforms and widgets: a child's component by name or path, a copy of an
/// object, and setting one coordinate of the local position.
/// </summary>
public static class UI_Extensions
{
    /// <summary>
    /// The component T of the child named (anywhere below) or at the path given.
    /// </summary>
    public static T FindChild<T>(this Transform t, string name) where T : Component
    {
        return UIToolkits.FindComponent<T>(t, name);
    }

    /// <summary>
    /// A copy of the object under the parent, at the original's local position and scale.
    /// </summary>
    public static GameObject CopyObject(this GameObject go, Transform parent)
    {
        return Util.CopyObject(go, parent);
    }

    public static void LocalPositionX(this Component c, float x)
    {
        Vector3 p = c.transform.localPosition;
        p.x = x;
        c.transform.localPosition = p;
    }

    public static void LocalPositionY(this Component c, float y)
    {
        Vector3 p = c.transform.localPosition;
        p.y = y;
        c.transform.localPosition = p;
    }

    public static void LocalPositionX(this GameObject go, float x)
    {
        LocalPositionX(go.transform, x);
    }
}
