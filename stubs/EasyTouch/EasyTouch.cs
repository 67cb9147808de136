// Stand-in for HedgehogTeam.EasyTouch.EasyTouch (EasyTouch): keeps its settings and handlers. The device gives no touches;
// a test moves the one finger (FingerDown/FingerMove/FingerUp) and EasyTouch's events are raised as for a real
// one: start and down, swipes, up, then a simple tap when the finger neither moved nor stayed for a long tap. No touch is
// seen over the UI (there is no UI raycast).
using System;
using UnityEngine;

namespace HedgehogTeam.EasyTouch
{
    public class EasyTouch
    {
        static bool s_uiDetection;
        static bool s_twoFingers;
        static float s_longTapTime = 1f;
        static float s_downTime;
        static bool s_moved;

        public static event Action<Gesture> On_TouchStart;
        public static event Action<Gesture> On_TouchDown;
        public static event Action<Gesture> On_TouchUp;
        public static event Action<Gesture> On_SimpleTap;
        public static event Action<Gesture> On_DoubleTap;
        public static event Action<Gesture> On_Swipe;

        public static void SetEnableUIDetection(bool enable) { s_uiDetection = enable; }

        public static void SetEnable2FingersGesture(bool enable) { s_twoFingers = enable; }

        public static void SetLongTapTime(float time) { s_longTapTime = time; }

        // Stand-in only: the finger.
        public static void FingerDown(Vector2 position)
        {
            s_downTime = Time.time;
            s_moved = false;
            Raise(On_TouchStart, position);
            Raise(On_TouchDown, position);
        }

        public static void FingerMove(Vector2 position)
        {
            s_moved = true;
            Raise(On_Swipe, position);
        }

        public static void FingerUp(Vector2 position)
        {
            Raise(On_TouchUp, position);
            if (!s_moved && Time.time - s_downTime < s_longTapTime) Raise(On_SimpleTap, position);
        }

        static void Raise(Action<Gesture> handlers, Vector2 position)
        {
            if (handlers == null) return;
            Gesture gesture = new Gesture();
            gesture.position = position;
            handlers(gesture);
        }
    }
}
