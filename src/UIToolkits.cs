using UnityEngine;

/// <summary>
/// Helpers for the windows' children: finding a child or its component by name anywhere below a
/// transform, wiring clicks, copying objects and turning UI positions into screen positions.
/// </summary>
public static class UIToolkits
{
    /// <summary>
    /// The child of that name anywhere below t (a path with '/' is looked up from t). When no
    /// object below has the name, transform.Find answers (an instance of a placeholder prefab makes
    /// the child asked for).
    /// </summary>
    public static Transform FindChild(Transform t, string name)
    {
        if (t == null)
        {
            return null;
        }
        if (name.IndexOf('/') >= 0)
        {
            return t.Find(name);
        }
        Transform found = FindBelow(t, name);
        return found != null ? found : t.Find(name);
    }

    private static Transform FindBelow(Transform t, string name)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            if (t.GetChild(i).name == name)
            {
                return t.GetChild(i);
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            Transform found = FindBelow(t.GetChild(i), name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// The component T of the child named (see FindChild); without a name, the first T on t or
    /// below it.
    /// </summary>
    public static T FindComponent<T>(this Transform t, string name = null) where T : Component
    {
        if (t == null)
        {
            return null;
        }
        if (string.IsNullOrEmpty(name))
        {
            return t.GetComponentInChildren<T>(true);
        }
        Transform child = FindChild(t, name);
        if (child == null)
        {
            return null;
        }
        return child.GetComponent<T>();
    }

    /// <summary>
    /// Sets the callback as the click of the object's button (a button is added when it has
    /// none); a later call replaces it, as the windows set it again on each refresh.
    /// </summary>
    public static void AddChildComponentMouseClick(this GameObject go, EventDelegate.Callback callback)
    {
        UIButton button = go.GetComponent<UIButton>();
        if (button == null)
        {
            button = go.AddComponent<UIButton>();
        }
        EventDelegate.Set(button.onClick, callback);
    }

    /// <summary>
    /// Sets the callback as the click of the child named (see FindChild).
    /// </summary>
    public static Transform AddChildComponentMouseClick(this Transform t, string name, EventDelegate.Callback callback)
    {
        Transform child = FindChild(t, name);
        AddChildComponentMouseClick(child.gameObject, callback);
        return child;
    }

    /// <summary>
    /// A copy of the object beside it: same parent, local position, rotation and scale.
    /// </summary>
    public static GameObject Instantiate(GameObject original)
    {
        GameObject go = Object.Instantiate(original);
        go.transform.parent = original.transform.parent;
        go.transform.localPosition = original.transform.localPosition;
        go.transform.localRotation = original.transform.localRotation;
        go.transform.localScale = original.transform.localScale;
        return go;
    }

    /// <summary>
    /// The root object of the window that holds t, or null when t is in no window.
    /// </summary>
    public static Transform FindWindow(Transform t)
    {
        if (UIWindowManager.Singleton == null)
        {
            return null;
        }
        while (t != null)
        {
            if (UIWindowManager.Singleton.FindWindow(t.gameObject) != null)
            {
                return t;
            }
            t = t.parent;
        }
        return null;
    }

    /// <summary>
    /// The world position seen by the camera, in the UI's virtual screen units (Width x Height),
    /// x from the left and y measured down from the top (so negative).
    /// </summary>
    public static Vector2 GetUIObjectScreenPos(Vector3 position, Camera camera)
    {
        Vector3 screenPos = camera.WorldToScreenPoint(position);
        float width = BaseApplication.BaseSingleton.Width;
        float height = BaseApplication.BaseSingleton.Height;
        float x = screenPos.x * width / Screen.width;
        float y = screenPos.y * height / Screen.height;
        y = (int)(y - height);
        return new Vector2(x, y);
    }
}
