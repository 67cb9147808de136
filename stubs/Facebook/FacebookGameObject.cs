// Stand-in for Facebook.Unity.FacebookGameObject as this project's Facebook/ads plug-in has it: the
// in-game flag and the rewarded-video callback. A reward video asked for (the Java bridge's mediaLoadVideo) plays to
// its end at once, drawing nothing: the kept callback runs once with true and is dropped.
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

        internal void PlayRewardVideo()
        {
            Action<bool> callback = m_rewardCallback;
            m_rewardCallback = null;
            if (callback != null) callback(true);
        }
    }
}
