// Stand-in for CameraFilterPack_Blur_Radial_Fast (Camera Filter Pack): keeps its settings, filters nothing.
using UnityEngine;

public class CameraFilterPack_Blur_Radial_Fast : MonoBehaviour
{
    public float Intensity;
    public float MovX;
    public float MovY;
}
