// Stand-in for GameAnalyticsSDK.GameAnalytics (GameAnalytics SDK): business events are logged, nothing is sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Debug.Log(string.Format("[GameAnalytics] business {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
        }

        /// <summary>
        /// The receipt and signature are ignored here; the SDK sends them along so the Google Play
        /// purchase can be validated.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log(string.Format("[GameAnalytics] business (Google Play) {0} {1} {2} {3} {4}", currency, amount, itemType, itemId, cartType));
        }
    }
}
