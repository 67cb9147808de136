// Stand-in for NGUITools (NGUI UI toolkit): the hierarchy helpers that src/ calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>Detaches every child and destroys it (at the end of the frame).</summary>
    public static void DestroyChildren(Transform t)
    {
        if (t == null) return;
        while (t.childCount != 0)
        {
            Transform child = t.GetChild(0);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>Tells the widgets that their parent changed: nothing is drawn, so nothing to do.</summary>
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}
