// Stand-in for GameAnalyticsSDK.Wrapper.GA_Wrapper (GameAnalytics SDK): events are logged, nothing is sent.
using UnityEngine;

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static void AddDesignEvent(string eventId)
        {
            Debug.Log("[GameAnalytics] design " + eventId);
        }

        public static void AddDesignEvent(string eventId, float value)
        {
            Debug.Log("[GameAnalytics] design " + eventId + " = " + value);
        }

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log(string.Format("[GameAnalytics] resource {0} {1} {2} {3} {4}", flowType, currency, amount, itemType, itemId));
        }

        public static void SetCustomDimension01(string value)
        {
            Debug.Log("[GameAnalytics] dimension01 " + value);
        }

        public static void SetCustomDimension02(string value)
        {
            Debug.Log("[GameAnalytics] dimension02 " + value);
        }

        public static void SetCustomDimension03(string value)
        {
            Debug.Log("[GameAnalytics] dimension03 " + value);
        }

        public static void StopTimerAsLevelPlay(int level)
        {
            Debug.Log("[GameAnalytics] level play timer stopped " + level);
        }
    }
}
