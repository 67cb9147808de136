/*
 * Serves as the Android ad adapter, though most ad operations have no body: CanPlayVideo reports
 * true, other availability checks report false, and ShowVideo grants the reward callback
 * immediately before asking the HUD to show its reward display. The ad event hooks log and forward
 * tracking events to AdjustManager, and the remove-ads flag is persisted to DB.
 */
using System;
using UnityEngine;
/// <summary>
/// Android插件管理类,作为与Plugins中安卓程序对接的桥梁
/// </summary>
public class AndroidAdapter : IAdsAdapter {

    private bool m_hasRemoveAd;
    private float m_lastTime;

    private float m_refreshCanPlayVideoStateTime;
    private bool m_canPlayVideo;

    /// <summary>
    /// One-way switch: only the first true persists RemoveAD and hides the banner through
    /// GlobalVars.Ads; setting false is ignored.
    /// </summary>
    public bool HasBuyRemoveAds {
        get { return m_hasRemoveAd; }
        set {
            if (value && !m_hasRemoveAd) {
                m_hasRemoveAd = true;
                DB.SetInt("RemoveAD", 1);
                GlobalVars.Ads.HideBanner();
            }
        }
    }

    public float LastTime {
        get { return m_lastTime; }
        set { m_lastTime = value; }
    }

    private bool m_resumeAdOff;

    private static AndroidJavaObject _plugin;
    private static AndroidJavaClass SDKAgent;

    /// <summary>
    /// 检测视频是否加载
    /// </summary>
    public bool CanPlayVideo(string id = "") {
        return true;
    }

    public bool DoIsGiftAdAvailable(string id = "") {
        return false;
    }

    public bool GetNativeAdLoaded() {
        return false;
    }

    public void ShowBanner() {
    }

    public void HideBanner() {
    }

    public void ShowNativeAD() {
    }

    public void HideNativeAD() {
    }

    public bool IsGiftAdAvailable(string id = "") {
        return false;
    }

    public bool IsInsertADReady(string id = "") {
        return false;
    }

    public void OnPause() {
    }

    public void OnResume() {
    }



    private System.Action m_insertCb;

    public void SDKExit() {
    }

    public void SetLevel(int level) {
    }

    public void SetResumeAdOff(bool b) {
    }

    public void ShowGiftAd(System.Action callBack, string id = "") {
    }

    public void ShowInsertAD(string id, System.Action cb) {
    }

    System.Action m_videoCb;

    /// <summary>
    /// The reward callback runs before anything is shown, so the reward is granted without any
    /// video playing.
    /// </summary>
    public void ShowVideo(System.Action callBack, string id = "") {
        callBack();
        SingletonClass<HudManager>.Instance.ShowRewardMediaVideo(GetType().Name);
        Debug.Log("MyLog: AndroidAdapter_ShowVideo");

    }

    public T GetAdData<T>(string id, T defaultValue, string datakey = "") {
        return defaultValue;
    }

    public void SetHomeShowInterstitial(bool b) {
    }

    /// <summary>
    /// The insert callback is cleared after running so it fires at most once per assignment.
    /// </summary>
    public void OnInsertAdShow() {
        Debug.Log("OnInsertAdShow");
        SingletonClass<AdjustManager>.Singleton.TrackEvent("uznozb");
        if (this.m_insertCb != null) {
            this.m_insertCb();
            this.m_insertCb = null;
        }
    }

    public void OnVideoAdShow() {
        Debug.Log("OnVideoAdShow");
        SingletonClass<AdjustManager>.Singleton.TrackEvent("ibwdbq");
    }

    public void OnInsertAdClicked() {
        Debug.Log("OnInsertAdClicked");
        SingletonClass<AdjustManager>.Singleton.TrackEvent("6e8t5l");
    }

    public void OnVideoAdClicked() {
        Debug.Log("OnVideoAdClicked");
        SingletonClass<AdjustManager>.Singleton.TrackEvent("yy76kt");
    }


    public void OnVideoAdRewarded() {
        if (this.m_videoCb != null) {
            this.m_videoCb();
            this.m_videoCb = null;
        }
    }

    public void OnAdLoadSucceeded() {
        m_canPlayVideo = true;
    }



    /// <summary>
    /// Restores music once an ad closes.
    /// </summary>
    public void OnAdClosed() {
        Util.ResumeMusic();
    }


}
