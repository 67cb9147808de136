// Stand-in for NGUI's UICamera (NGUI UI toolkit): on a camera, it makes that camera the current UI
// camera each frame; no touch or mouse events are read.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public static Camera currentCamera;

    void Update()
    {
        Camera cam = GetComponent<Camera>();
        if (cam != null) currentCamera = cam;
    }
}
