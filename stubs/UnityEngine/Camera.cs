// Stand-in for UnityEngine.Camera (Unity engine): keeps its settings and does the plain screen/viewport/world coordinate math at its transform; draws nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();

        public Camera()
        {
            fieldOfView = 60f;
            orthographicSize = 5f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            rect = new Rect(0f, 0f, 1f, 1f);
            cullingMask = -1;
            s_cameras.Add(this);
        }

        public float fieldOfView { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        // Viewport rect, 0 to 1 of the screen.
        public Rect rect { get; set; }

        public Rect pixelRect
        {
            get { Rect r = rect; return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        /// <summary>
        /// Only read here, derived from pixelRect; Unity's aspect can also be set.
        /// </summary>
        public float aspect { get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; } }

        // The enabled, active camera tagged "MainCamera" with the lowest depth; null when none.
        public static Camera main
        {
            get
            {
                Camera best = null;
                foreach (Camera c in Live())
                    if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera") && (best == null || c.depth < best.depth)) best = c;
                return best;
            }
        }

        // The camera being drawn; nothing is drawn here, so it stays null unless set by the host.
        public static Camera current { get; set; }

        static List<Camera> Live()
        {
            s_cameras.RemoveAll(c => c == null);
            return new List<Camera>(s_cameras);
        }

        Vector3 CamPosition { get { return transform != null ? transform.position : Vector3.zero; } }
        Quaternion CamRotation { get { return transform != null ? transform.rotation : Quaternion.identity; } }

        // Half height of the view at distance z in front of the camera.
        float HalfHeight(float z)
        {
            if (orthographic) return orthographicSize;
            return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(CamRotation) * (position - CamPosition);
            float h = HalfHeight(local.z);
            if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / (2f * h * aspect), 0.5f + local.y / (2f * h), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
            return CamPosition + CamRotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, CamRotation * Vector3.forward);
            return new Ray(near, near - CamPosition);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
