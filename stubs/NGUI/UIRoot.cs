// Stand-in for NGUI's UIRoot (NGUI UI toolkit): keeps the scaling heights; scales nothing.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;
}
