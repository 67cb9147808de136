// Stand-in for UnityEngine.Collider and UnityEngine.BoxCollider (Unity engine): a box that answers Raycast in world space; no physics simulation.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_enabled = true;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        // A disabled collider is never hit, as in Unity.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!m_enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
            return RaycastLocal(ray, ref hitInfo, maxDistance);
        }

        internal virtual bool RaycastLocal(Ray ray, ref RaycastHit hitInfo, float maxDistance) { return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public BoxCollider() { size = Vector3.one; }

        // Slab test in the box's own space; the distance is measured back in world space.
        internal override bool RaycastLocal(Ray ray, ref RaycastHit hitInfo, float maxDistance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f;
            Vector3 max = center + size * 0.5f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1E-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            // A ray starting inside the box does not hit it, as in Unity.
            if (tmin < 0f || axis < 0) return false;
            Vector3 localPoint = o + d * tmin;
            Vector3 worldPoint = transform.TransformPoint(localPoint);
            float distance = Vector3.Distance(ray.origin, worldPoint);
            if (distance > maxDistance) return false;
            Vector3 localNormal = Vector3.zero;
            localNormal[axis] = d[axis] > 0f ? -1f : 1f;
            Vector3 worldNormal = (transform.TransformPoint(localPoint + localNormal) - worldPoint).normalized;
            hitInfo.point = worldPoint;
            hitInfo.normal = worldNormal;
            hitInfo.distance = distance;
            hitInfo.collider = this;
            return true;
        }
    }
}
