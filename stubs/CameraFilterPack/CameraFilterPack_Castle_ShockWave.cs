// Stand-in for CameraFilterPack_Castle_ShockWave (this project's Camera Filter Pack shock wave): keeps its settings, filters nothing.
using UnityEngine;

public class CameraFilterPack_Castle_ShockWave : MonoBehaviour
{
    public float PosX;
    public float PosY;
    public float TimeX;
    public float Speed;
    public float param1;
    public float param2;
}
