// Stand-in for CameraFilterPack_Distortion_ShockWave (Camera Filter Pack): keeps its settings, filters nothing.
using UnityEngine;

public class CameraFilterPack_Distortion_ShockWave : MonoBehaviour
{
    public float PosX;
    public float PosY;
    public float TimeX;
}
