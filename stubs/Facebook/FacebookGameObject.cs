// Stand-in for Facebook.Unity.FacebookGameObject as this project's Facebook/ads plug-in has it: the
// in-game flag and the rewarded-video callback. No ad is filled, so the callback is kept and never run.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public class FacebookGameObject
    {
        public static FacebookGameObject instance = new FacebookGameObject();

        public static bool interGaming;

        Action<bool> m_rewardCallback;

        public void SetRewardForVideo(string from, Action<bool> callback)
        {
            Debug.Log("[FB] reward for video from " + from);
            m_rewardCallback = callback;
        }
    }
}
