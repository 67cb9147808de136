// Stand-in for UnityEngine.RectTransformUtility (Unity engine): whether a screen point falls inside a RectTransform's rect,
// seen through a camera (none: the screen itself, as for an overlay canvas).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            // Meet the rect's plane (its local z = 0) in the rect's own space.
            Vector3 o = rect.InverseTransformPoint(ray.origin);
            Vector3 d = rect.InverseTransformPoint(ray.origin + ray.direction) - o;
            if (Mathf.Abs(d.z) < 1E-9f) return false;
            float t = -o.z / d.z;
            if (t < 0f) return false;
            Vector3 local = o + d * t;
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }
    }
}
