// Stand-in for Facebook.Unity.FB (Facebook SDK): never initialized, nobody signed in; calls are logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get { return false; } }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
            Debug.Log("[FB] purchase " + logPurchase + " " + currency);
        }
    }
}
