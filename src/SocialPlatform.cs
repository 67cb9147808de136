/*
 * Drives a social-network login for the game as a state machine. Its state lives in CurLoginState
 * and is advanced partly by callbacks and partly by Update, which has to be called repeatedly. A
 * manual login starts with LoginToSocial. The Login callback then sets LoginingToSocialSuc, and
 * Update calls GetSocialDataFromKii, which links the social identity to the cloud account through
 * CloudLoginManager and CloudSocialLoginManager and ends in EndLogin or LoginingToSocialFailed.
 * Logout records a logout mode and, directly or after a message box or upload, sets LogOut; Update
 * turns that into clearing the token and returning to UnLogin. The token and its expiry are kept
 * in DB, and downloaded head textures are cached per user id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SocialPlatform 
{

    /// <summary>
    /// Head display objects registered per user id; a downloaded texture is pushed to every entry
    /// for its id, and HideHead walks all of them.
    /// </summary>
    private Dictionary<string, List<SocialHeadTexture>> m_headMap = new Dictionary<string, List<SocialHeadTexture>>();
    /// <summary>
    /// Logout mode recorded by Logout and read by the CurLoginState setter and by the LogOut
    /// handling in Update.
    /// </summary>
    private SocialLogOutState m_logoutState = SocialLogOutState.None;
    /// <summary>
    /// One-shot failure handler: the download coroutines invoke it and then set it to null, so each
    /// assignment fires at most once; a completed login also clears it.
    /// </summary>
    public System.Action OnError;
    private bool m_isinit = false;
    public List<SocialUser> FriendsOutsideGameList = null;

    /// <summary>
    /// Longest time allowed in LoginingToSocial, compared in Update with the
    /// Timer.GetSysTimeSinceStartUp time elapsed since m_curStateStartTime.
    /// </summary>
    public readonly float ConnectTimeOut = 60f;
    /// <summary>
    /// Texture cache per user id filled by GetImageDataFromPlatform; the first texture stored for
    /// an id is kept and later downloads do not replace it.
    /// </summary>
    private Dictionary<string, Texture2D> m_headTextureMap = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Set when LoginToSocial enters LoginingToSocial, as the start of the connect timeout.
    /// </summary>
    public float m_curStateStartTime = 0;

    public string APIUrl = string.Empty;
    
    public bool IsLoginSuc() {
        return CurLoginState == SocialLoginingState.EndLogin;
    }
    public Texture2D MyHead { get; set; }
    public SocialMe Me { get; set; }
    SocialLoginingState m_curSocialState;



    public SocialLoginingState CurLoginState
    {
        get
        {
            return m_curSocialState;
        }
        // The wait window appears only when the new state is LogOut, the cloud login has not
        // succeeded, no popup is open and the logout mode is LogOutWithUpload.
        set
        {
            m_curSocialState = value;
            if (CurLoginState==SocialLoginingState.LogOut && CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess&& BaseApplication.BaseSingleton.mCurGameState.GetPopUpWindow()==null&&m_logoutState==SocialLogOutState.LogOutWithUpload)
            {
                UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(30, Localization.Get("FacebookLogingout"),null, null);
                UIWindowManager.Singleton.GetUIWindow<UIWait>().SetCancelDisplayTime(0);
            }
        }
    }
    public LoginType CurLoginType { get; set; }
    public string Token { get; set; }
    public string HeadUrl=null;

    public virtual string GetSocialUserId() {
        return string.Empty;
    }

    /// <summary>
    /// Runs at most once: it loads the persisted token from DB before calling the DoInit hook, so
    /// DoInit sees Token already set.
    /// </summary>
    public void Init() {
        if(!m_isinit)
        {
            m_isinit = true;
            Token =DB.GetString("SocialToken");
            DoInit();
        }
    }

    protected virtual void DoInit() {

    }

    /// <summary>
    /// True when no head display object has been registered for the id in m_headMap.
    /// </summary>
    public bool NeedRequestHead(string userid) {
        return !m_headMap.ContainsKey(userid);
    }

    /// <summary>
    /// Returns the cached downloaded texture for the id, or null when nothing has been downloaded
    /// for it yet.
    /// </summary>
    public Texture2D GetHead(string userid) {
        if (m_headTextureMap.ContainsKey(userid)) {
            return m_headTextureMap[userid];
        }
        return null;
    }

    /// <summary>
    /// The base version only installs an OnError handler that marks the login as
    /// LoginingToSocialFailed.
    /// </summary>
    public virtual void AutoLoginToSocial() {
        OnError = delegate() {
            CurLoginState = SocialLoginingState.LoginingToSocialFailed;
        };
    }

    public virtual void GetFriendsOutsideGameData(Action<List<SocialUser>> getFriendsCallback) {
       
    }

    /// <summary>
    /// Starts a manual login only from UnLogin or LoginingToSocialFailed; any other state returns
    /// at once, so repeated calls during a login are ignored.
    /// </summary>
    public virtual void LoginToSocial(Action callback = null)
    {
        try
        {
            if (CurLoginState != SocialLoginingState.UnLogin && CurLoginState != SocialLoginingState.LoginingToSocialFailed) {
                return;
            }
            CurLoginType = LoginType.Manual;
            CurLoginState = SocialLoginingState.LoginingToSocial;
            // Start time for the ConnectTimeOut check in Update.
            m_curStateStartTime = Timer.GetSysTimeSinceStartUp();
            Login(delegate() {
                // When GlobalVars.ShutDownSocialConnecting is set, the state stays at
                // LoginingToSocial, so the timeout in Update later marks it failed.
                if (GlobalVars.ShutDownSocialConnecting) {
                    return;
                }
                CurLoginState = SocialLoginingState.LoginingToSocialSuc;
            });
        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Moves to GettingSocialData, which Update does not pass back here, so this runs once per
    /// successful social login.
    /// </summary>
    public virtual void GetSocialDataFromKii(){
        
        try
        {
            CurLoginState = SocialLoginingState.GettingSocialData;
            // A manual login needs the cloud login first; if that has not succeeded, the flag
            // makes Update call LoginToKiiWithSocialData once it does. An auto login only imports
            // social data and finishes.
            if (CurLoginType == LoginType.Manual)
            {
                if (CloudLoginManager.Instance.CurrLoginState != KiiLoginState.LoginSuccess)
                {
                    m_isWaittingKiiLogin = true;
                    return;
                }
                else
                {
                    LoginToKiiWithSocialData();
                }
            }
            else
            {
                CloudSocialLoginManager.ImportSocialDatas(()=>
                {
                    CurLoginState = SocialLoginingState.EndLogin;
                    OnError = null;
                    UIWindowManager.Singleton.GetUIWindow<UILogin>().RefreshLoginUI(SocialLoginState.UnLogin);
                });
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
    /// <summary>
    /// Set when a manual login reaches GettingSocialData before the cloud login has succeeded;
    /// Update clears it and resumes.
    /// </summary>
    bool m_isWaittingKiiLogin = false;
    /// <summary>
    /// Registers Me.Id, Me.Name and HeadUrl with the cloud login, then imports social data; both
    /// callbacks stop early when GlobalVars.ShutDownSocialConnecting is set. The result depends on
    /// the cloud login state after the import, and the login UI is refreshed either way.
    /// </summary>
    void LoginToKiiWithSocialData() {
           CloudLoginManager.Instance.RegeisterToLoginWithSocial(Me.Id, Me.Name, HeadUrl, delegate() {
                if (GlobalVars.ShutDownSocialConnecting) {
                    return;
                }
                CloudSocialLoginManager.ImportSocialDatas(delegate() {
                    if (GlobalVars.ShutDownSocialConnecting) {
                        return;
                    }
                    if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess) {
                        // A pending connect reward is granted once: the amount is copied for
                        // analytics, added as coins, then zeroed in memory and in DB so a later
                        // login grants nothing.
                        if (GlobalVars.GiveFacebookGold > 0) {
                            var giveGold = GlobalVars.GiveFacebookGold;
                            PaymentManager.CoinsEvent = "Facebook";
                            PaymentManager.GetInstance().AddCoins(GlobalVars.GiveFacebookGold, true);
                            GlobalVars.GiveFacebookGold = 0;
                            DB.SetInt("GiveFacebookGold", GlobalVars.GiveFacebookGold);
                            if (GameEnviroment.Instance.EnableGA)
                            {
                                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Coins", giveGold, "Func", "BindToFacebook");
                                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("GetFreeCoins:Connect To Facebook", giveGold); //金币数量
                            }
                        }
                          
                        CurLoginState = SocialLoginingState.EndLogin;
                        OnError = null;
                    }
                    else {
                        CurLoginState = SocialLoginingState.LoginingToSocialFailed;
                    }
                    UIWindowManager.Singleton.GetUIWindow<UILogin>().RefreshLoginUI(SocialLoginState.UnLogin);
                });
            }, null);
    }


    /// <summary>
    /// A timed-out token starts a LogOutForTokenTimeOut logout before the result is read from
    /// Token.
    /// </summary>
    public bool HasSocialToken() {
        if (IsTokenTimeOut())
            Logout(SocialLogOutState.LogOutForTokenTimeOut);
        return !string.IsNullOrEmpty(Token);
    }

    /// <summary>
    /// The expiry is stored as DateTime ticks in DB; a missing or empty value counts as not timed
    /// out, and that is the value a logout leaves behind.
    /// </summary>
    public bool IsTokenTimeOut() {
        long dttime = 0;
        if (DB.HasKey("SocialTokenTimeOutDate"))
        {
            string temp = DB.GetString("SocialTokenTimeOutDate");
            if (string.IsNullOrEmpty(temp))
            {
                return false;
            }
            dttime = System.Convert.ToInt64(DB.GetString("SocialTokenTimeOutDate"));
        }
        else
        {
            return false;
        }

        System.DateTime dt = new System.DateTime(dttime);
        TimeSpan sp = dt - System.DateTime.Now;
        // TimeSpan.Days truncates, so less than a full day remaining counts as timed out, and so
        // does an expiry already passed; with the 45-day expiry from SetToken, this starts once 44
        // days have gone by.
        if (sp.Days < 1)
            return true;

        return false;
    }

    /// <summary>
    /// Persists the token with an expiry 45 days from now, saved as a ticks string that
    /// IsTokenTimeOut parses back.
    /// </summary>
    public void SetToken(string token) {
        DB.SetString("SocialToken", token);
        DB.SetString("SocialTokenTimeOutDate", DateTime.Now.AddDays(45).Ticks.ToString());
        Token = token;
    }

    /// <summary>
    /// The callback passed in by LoginToSocial moves the state to LoginingToSocialSuc; the base
    /// version never calls it.
    /// </summary>
    public virtual void Login(System.Action callback) {

    }
    /// <summary>
    /// Advances the login state machine by one step per call; exceptions are logged rather than
    /// thrown, so a failure does not stop later calls.
    /// </summary>
    public virtual void Update() {
        try
        {
            if (CurLoginState == SocialLoginingState.LoginingToSocial && Timer.GetSysTimeSinceStartUp() - m_curStateStartTime > ConnectTimeOut)
            {
                CurLoginState = SocialLoginingState.LoginingToSocialFailed;
                if (GameEnviroment.Instance.EnableGA)
                {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Social:Login Faceboook TimeOut");
                }
            }
            // Resumes a manual login that was waiting for the cloud login.
            if (CurLoginState == SocialLoginingState.GettingSocialData)
            {
                if (m_isWaittingKiiLogin && CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                {
                    m_isWaittingKiiLogin = false;
                    LoginToKiiWithSocialData();
                }

            }
            // An auto login waits here until the cloud login succeeds; a manual one goes on at
            // once, because GetSocialDataFromKii checks the cloud state itself.
            if(CurLoginState==SocialLoginingState.LoginingToSocialSuc)
            {
                if (CurLoginType == LoginType.Auto)
                {
                    if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                    {
                        GetSocialDataFromKii();
                    }
                }
                else
                {
                    GetSocialDataFromKii();
                }
            }

            // LogOut is a passing state: the token and its expiry are cleared in memory and DB,
            // heads are hidden and the state is reset to UnLogin with a manual login type, so this
            // block runs once per logout.
            if (CurLoginState == SocialLoginingState.LogOut) {
                BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow(true,false);
                Token = string.Empty;
                DB.SetString("SocialToken", string.Empty);
                DB.SetString("SocialTokenTimeOutDate", string.Empty);
                HideHead();
                CurLoginType = LoginType.Manual;
                CurLoginState = SocialLoginingState.UnLogin;
                MyHead = null;
                // With LogOutWithUpload and a logged-in cloud account, the cloud session is ended,
                // local progress is cleared and the application quits. Other modes reset the mode
                // to None and end the cloud session without quitting.
                if (m_logoutState== SocialLogOutState.LogOutWithUpload) {

                        if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
                        {
							Debug.Log ("[social] logout social success!");
                            CloudLoginManager.Instance.LogOut();
                            CloudStore.Instance.ClearLocalProgress();
                            Application.Quit();
                        }
                    
                }
                else {


                    m_logoutState = SocialLogOutState.None;
                    CloudLoginManager.Instance.LogOut();
					Debug.Log ("[social] logout social success!");
                }

            }

        }
        catch(Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Records the mode for Update. Account error, user cancel and token timeout show a message
    /// first and set LogOut only when it is dismissed. LogOutForSocialManager changes nothing here.
    /// Any other mode needs a successful cloud login; without one, only a network error message is
    /// shown and the state is kept.
    /// </summary>
    public virtual void Logout(SocialLogOutState logoutState) {
        m_logoutState = logoutState;
        if (logoutState == SocialLogOutState.LogOutForAccountError)
        {
            UIMessageBox.Show(Localization.Get("ErrorDataRepair"), false, delegate ()
            {
                CurLoginState = SocialLoginingState.LogOut;
            }, "UIMessageTitle");
        }
        else if (logoutState == SocialLogOutState.LogOutByUserCancel)
        {
            UIMessageBox.Show(Localization.Get("FacebookLoginCancel"), false, delegate ()
            {
                CurLoginState = SocialLoginingState.LogOut;
            }, "UIMessageTitle");
        }
        else if (logoutState == SocialLogOutState.LogOutForTokenTimeOut)
        {
            UIMessageBox.Show(Localization.Get("TokenHasTimeOut"), false, delegate ()
            {
                CurLoginState = SocialLoginingState.LogOut;
            }, "UIMessageTitle");
        }
        else if (logoutState == SocialLogOutState.LogOutForSocialManager)
        {
            
        }
        else {
            if (CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess)
            {
                // Pending user data is uploaded first, and LogOut is set only in the upload
                // callback, so progress is saved before Update ends the cloud session.
                if (GlobalVars.NeedSaveUserInfo>0)
                {
                    UIWindowManager.Singleton.GetUIWindow<UIWait>().StartWait(30, Localization.Get("WaitUploadProgress"),null, null);
               
                    CloudLoginManager.Instance.UploadUserData(delegate() {
                        CurLoginState = SocialLoginingState.LogOut;
                        UIWindowManager.Singleton.GetUIWindow<UIWait>().EndWait();
                    }, null);
                    UIWindowManager.Singleton.GetUIWindow<UIWait>().SetCancelDisplayTime(0);
                }
                else {                        
                    CurLoginState = SocialLoginingState.LogOut;
                    LoginState.Instance.ClosePopUpWindow(true,true);
                }
            }
            else {
                UIMessageBox.Show(Localization.Get("FbLogOutBadNetWrok"), false, null, "UIMessageTitle");
            }
        }
        
    }

    /// <summary>
    /// Hides the image of every registered head display object without removing any from m_headMap.
    /// </summary>
    public void HideHead() {
        foreach (List<SocialHeadTexture> item in m_headMap.Values) {
            foreach (SocialHeadTexture head in item) {
                head.HideImg();
            }
        }
    }


    /// <summary>
    /// Coroutine that downloads text. A failure to create the request, a download error or an
    /// exception in the callback each fire OnError once and clear it; the callback gets the text
    /// only on success.
    /// </summary>
    public IEnumerator GetStringDataFromPlatform(string url,Action<string> callback) {
        WWW www = null;
        try
        {
            www = new WWW(url);
        }
        catch
        {
            if (OnError != null) { OnError(); OnError = null; }
        }
        yield return www;
        if (www.error != null) {
            Debug.LogError("[social] " + www.error);
            if (OnError != null) { OnError(); OnError = null; }
            yield break;
        }
        try
        {
            callback(www.text);
        }
        catch
        {
            if (OnError != null) { OnError(); OnError = null; }
        }
    }

    /// <summary>
    /// Coroutine that downloads a head image. On success the texture goes to every display object
    /// registered for the id and is cached under it. The callback runs whether or not the download
    /// failed, and its exceptions are ignored.
    /// </summary>
    public IEnumerator GetImageDataFromPlatform(string id , string url, Action<string,Texture2D> callback) {
        WWW www = null;
        try
        {
            www = new WWW(url);
        }
        catch
        {

        }
        yield return www;
        if (www.error != null) {
            Debug.LogError("[social] " + www.error);
        }
        else
        {
            // An empty id is only logged: nothing is updated or cached, though the callback still
            // runs.
            if(!string.IsNullOrEmpty(id)){
                if (m_headMap.ContainsKey(id)) {
                    foreach (SocialHeadTexture head in m_headMap[id]) {
                        head.EndLoadingHead(www.texture);
                    }
                }
                if(!m_headTextureMap.ContainsKey(id))
                {
                    m_headTextureMap.Add(id, www.texture);
                }
            }
            else{
                Debug.LogError("[social] id is null");
            }
                
            
        }
        
        try
        {
            if (callback != null)
            {
                callback(id, www.texture);
            }
        }
        catch
        {
            
        }
    }
}
