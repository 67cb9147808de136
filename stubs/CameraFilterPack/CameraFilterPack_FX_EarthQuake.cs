// Stand-in for CameraFilterPack_FX_EarthQuake (Camera Filter Pack): keeps its settings, shakes nothing.
using UnityEngine;

public class CameraFilterPack_FX_EarthQuake : MonoBehaviour
{
    public float Speed;
    public float X;
    public float Y;
}
