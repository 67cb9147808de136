// Stand-in for HedgehogTeam.EasyTouch.Gesture (EasyTouch): the finger, its screen position and whether it is over the UI.
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public int fingerIndex;
        public Vector2 position;
        public bool isOverGui;
    }
}
