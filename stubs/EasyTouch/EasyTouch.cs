// Stand-in for HedgehogTeam.EasyTouch.EasyTouch (EasyTouch): keeps its settings and handlers; there are
// no touches, so no gesture event is ever raised.
using System;

namespace HedgehogTeam.EasyTouch
{
    public class EasyTouch
    {
        static bool s_uiDetection;
        static bool s_twoFingers;
        static float s_longTapTime;

        public static event Action<Gesture> On_TouchStart;
        public static event Action<Gesture> On_TouchDown;
        public static event Action<Gesture> On_TouchUp;
        public static event Action<Gesture> On_SimpleTap;
        public static event Action<Gesture> On_DoubleTap;
        public static event Action<Gesture> On_Swipe;

        public static void SetEnableUIDetection(bool enable) { s_uiDetection = enable; }

        public static void SetEnable2FingersGesture(bool enable) { s_twoFingers = enable; }

        public static void SetLongTapTime(float time) { s_longTapTime = time; }
    }
}
