// Stand-in for CameraFilterPack_TV_WideScreenHorizontal (Camera Filter Pack): keeps its settings, filters nothing.
using UnityEngine;

public class CameraFilterPack_TV_WideScreenHorizontal : MonoBehaviour
{
    public float Size;
}
