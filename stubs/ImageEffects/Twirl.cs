// Stand-in for UnityStandardAssets.ImageEffects.Twirl (Unity Standard Assets): keeps its settings, twirls nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Twirl : MonoBehaviour
    {
        public Vector2 radius;
        public float angle;
        public Vector2 center;
        public Shader shader;
    }
}
