// Stand-in for UnityStandardAssets.ImageEffects.Blur (Unity Standard Assets): keeps its settings, blurs nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Blur : MonoBehaviour
    {
        public int iterations;
        public float blurSpread;
    }
}
