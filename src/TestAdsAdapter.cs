/*
 * Implements the ad interface with every availability check passing except video, which follows
 * the public canPlayVideo flag; interstitial callbacks run at once and video callbacks through
 * Timer.AddDelayFunc with delay 1. The constructor publishes itself in the static Instance so
 * other code can reach it and change canPlayVideo. Most members are explicit interface
 * implementations, reachable only through an IAdsAdapter reference.
 */
using System;
using UnityEngine;
public class TestAdsAdapter : IAdsAdapter {

    public bool canPlayVideo = false;

    public TestAdsAdapter() {
        Instance = this;
    }

    public static TestAdsAdapter Instance;

    #region IAdsAdapter 成员

    /// <summary>
    /// Remove-ads always reads true and assignments are ignored.
    /// </summary>
    bool IAdsAdapter.HasBuyRemoveAds { get { return true; } set { } }
    float IAdsAdapter.LastTime { get { return 0; } set { } }

    public T GetAdData<T>(string id, T defaultValue, string datakey = "") {

        return defaultValue;
    }

    bool IAdsAdapter.CanPlayVideo(string id) {
        return canPlayVideo;
    }
    bool IAdsAdapter.DoIsGiftAdAvailable(string id) {
        return true;
    }
    bool IAdsAdapter.GetNativeAdLoaded() {
        return true;
    }
    void IAdsAdapter.HideBanner() {

    }

    void IAdsAdapter.HideNativeAD() {

    }

    bool IAdsAdapter.IsGiftAdAvailable(string id) {
        return true;
    }
    bool IAdsAdapter.IsInsertADReady(string id) {
        return true;
    }
    void IAdsAdapter.OnPause() {
    }
    void IAdsAdapter.OnResume() {
    }

    void IAdsAdapter.SDKExit() {
    }

    void IAdsAdapter.SetLevel(int level) {
    }

    void IAdsAdapter.SetResumeAdOff(bool b) {
    }

    void IAdsAdapter.ShowBanner() {
    }

    void IAdsAdapter.ShowGiftAd(System.Action callBack, string id) {
    }

    void IAdsAdapter.ShowInsertAD(string id, System.Action cb) {
        cb();
    }

    void IAdsAdapter.ShowNativeAD() {

    }

    void IAdsAdapter.ShowVideo(System.Action callBack, string id) {
        Timer.AddDelayFunc(1, callBack);
    }

    #endregion

    public void SetHomeShowInterstitial(bool b) {

    }
}
