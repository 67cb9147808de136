// Stand-in for NGUI's UIPanel (NGUI UI toolkit): keeps its alpha; draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
}
