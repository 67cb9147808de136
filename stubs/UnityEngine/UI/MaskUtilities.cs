// Stand-in for UnityEngine.UI.MaskUtilities (Unity engine): counts the masks above a UI object.
namespace UnityEngine.UI
{
    public static class MaskUtilities
    {
        // There are no canvases here, so the root of the hierarchy stands for the root canvas.
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Transform t = start;
            while (t != null && t.parent != null) t = t.parent;
            return t;
        }

        // The number of ancestors (above transform, up to and including stopAfter) holding an active Mask.
        public static int GetStencilDepth(Transform transform, Transform stopAfter)
        {
            int depth = 0;
            if (transform == stopAfter) return depth;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                foreach (Mask m in t.GetComponents<Mask>())
                    if (m != null && m.IsActive()) { depth++; break; }
                if (t == stopAfter) break;
            }
            return depth;
        }
    }
}
