/*
 * Runs one cloud account session for the game. It picks a login path (a stored token, registering
 * with a device or social id and then logging in, or a plain account login) and moves a login
 * state and a login flow forward through asynchronous callbacks. Every successful path ends in
 * LoadPublicData, which pulls shared data and syncs it into the local user before reporting
 * success. CurrLoginFlow records the step in progress so RetryAutoLogin can restart from it, and
 * CurrLoginState gates uploads, name changes and nomination writes. Head images are cached by URL
 * so that callers asking at the same time share one HTTP download.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;
using System.Threading;


public class CloudLoginManager {
    /// <summary>
    /// Raised by ChangeLoginState on every call, even when the state is unchanged, so listeners can
    /// see the same state twice, for example two LoginFailed in a row.
    /// </summary>
    public event Action<KiiLoginState> OnLoginStateChange;
    /// <summary>
    /// Invoked by UploadUserData after the cloud sync is started and before the user save begins.
    /// </summary>
    public Action OnUploadDataToServer;
    public Action OnDownloadDataFromServer;
    public Action OnRollbackDataFromServer;
    
    public static CloudLoginManager Instance { get; set; }
    private Texture2D m_head;
    /// <summary>
    /// The setter raises OnDownloadHead on every assignment, including null or the same texture. It
    /// is assigned when a downloaded head URL matches CurrentUser.HeadUrl and from SaveHeadImg.
    /// </summary>
    public Texture2D MyHeadImg {
        get { return m_head; }
        set {
            m_head = value;
            if (OnDownloadHead != null) {
                OnDownloadHead();
            }
        }
    }
    /// <summary>
    /// While this is true, UploadUserData returns at once; UploadUserData sets it before it starts
    /// a sync.
    /// </summary>
    public bool IsUploadingUserData;
    public event Action OnDownloadHead;

    /// <summary>
    /// Keyed by URL. An entry with IsDownloading true means a request is in flight. Failed
    /// downloads remove their entry, so a later call for the same URL tries again.
    /// </summary>
    private Dictionary<string, WebImg> m_downLoadHeadMap = new Dictionary<string, WebImg>();

    /// <summary>
    /// Set by LoadPublicData when the server has more available stages than the local user; cleared
    /// by LogOut.
    /// </summary>
    public bool GetNewProgress { get; set; }
    public bool CheatUser { get; set; }
    public int LocalMapIndex { get; set; }
    public string GetNewProgressMsg { get; private set; }


    /// <summary>
    /// A second construction while Instance is already set throws, so the first object stays the
    /// one that Instance returns.
    /// </summary>
    public CloudLoginManager() {
        if (CloudLoginManager.Instance == null) {
            CloudLoginManager.Instance = this;
            OnCreate();
        } else {
            throw new System.Exception();
        }
    }
    private void OnCreate() {
        CurrentUser = new CloudGameUser();
    }
    private void ChangeLoginFlow(KiiLoginFlow flow) {
        CurrLoginFlow = flow;
    }
    /// <summary>
    /// Analytics events fire only on a real transition, while the event below fires every time.
    /// LoginTryCount equal to 1 marks a first-attempt failure; anything else is reported as a
    /// re-login failure.
    /// </summary>
    private void ChangeLoginState(KiiLoginState state) {
        if (CurrLoginState != state) {
            if (state == KiiLoginState.LoginFailed) {
                if (GameEnviroment.Instance.EnableGA) {

                    if (GlobalVars.LoginTryCount == 1) {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Failed");
                    } else {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Re Login Failed");
                    }
                }
            }

            if (state == KiiLoginState.LoginSuccess) {
                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginStartTime));
                }
            }

            CurrLoginState = state;
        }

        if (this.OnLoginStateChange != null) {
            this.OnLoginStateChange(state);
        }
    }
    public KiiLoginState CurrLoginState { get; private set; }
    public KiiLoginFlow CurrLoginFlow { get; set; }
    private float m_startLoginTime = 0;
    /// <summary>
    /// Stored by Login, then invoked once and cleared when LoadPublicData finishes syncing. A later
    /// Login call replaces it, even with null.
    /// </summary>
    private Action m_onLoginSuccess;
    private void Login(string useraccount, string pwd, Action onSuccess = null) {
        // The flow is set before the state check, so a later RetryAutoLogin re-enters this step
        // even when this call returns early.
        ChangeLoginFlow(KiiLoginFlow.TryLoginAccount);
        
        // Callers must already have moved the state to Logining (AutoLogin, RetryAutoLogin,
        // OnRegistered); otherwise no request is sent.
        if (CurrLoginState != KiiLoginState.Logining) {
           return;
        }

        if (CurrentUser == null) {
            CurrentUser = new CloudGameUser();
        }

        this.m_onLoginSuccess = onSuccess;

        CurrentUser.Account = useraccount;
        CurrentUser.Passward = pwd;

        Debug.Log("[Cloud] try login with account:" + useraccount);

        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
        
        CurrentUser.Login((loginuser, loginState) =>
        {
            
            // A null state, a null user and an unsuccessful response are all treated as a failure;
            // the flow stays TryLoginAccount, so a retry logs in again.
            if (loginState == null || !loginState.ResponseSuccess || loginuser == null) {
                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Fail", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
                }
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }

            Account = loginuser.Account;
            // Persisting the token lets a later AutoLogin take the token path instead of
            // registering.
            DB.SetString("kiitoken", CloudInitializing.Instance.Token);
            Debug.Log("[Cloud] token saved");
            Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
            CloudStore.Instance.GetGameInformation();
            if (GameEnviroment.Instance.EnableGA) {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time User", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
            }
            Debug.Log("[kiicloud] number id:" + loginuser.NumberId.ToString());

            // Continues the chain; the state becomes LoginSuccess only after the public data loads
            // and syncs.
            LoadPublicData();
            
        });


    }
    public bool ChangeName(string name) { 
        // Allowed when logged in, or when the environment is in offline mode; an empty or null
        // name is rejected without changes.
        if (CurrLoginState != KiiLoginState.LoginSuccess && !GameEnviroment.Instance.OffLineMode)
            return false;
        if (string.IsNullOrEmpty(name))
            return false;
        CurrentUser.DisplayName = name;
        CurrentUser.UserType = KiiUserType.NameChangedUser;


        // The local user is updated and both the local head and the new name are written to DB, so
        // they persist across sessions.
        LocalUser.Current.DisplayName = name;
        DB.SetString("LocalHead", LocalUser.Current.LocalHead);
        DB.SetString("DisplayName", name);
        return true;
    }

    public bool ChangeHead(string headStr) { 
        int headIndex = 0;
        // Only a head that is empty or numeric (a built-in head index, not an http URL) can be
        // replaced. For example, HeadUrl "3" with LocalHead "5" gives 3 != 5, so HeadUrl becomes
        // "5" and the result is true; a URL fails TryParse, is not empty, and returns false.
        if (int.TryParse(CurrentUser.HeadUrl, out headIndex) || string.IsNullOrEmpty(CurrentUser.HeadUrl)) {
            if (headIndex != TypeExtend.ToInt(LocalUser.Current.LocalHead)) {
                CurrentUser.HeadUrl = LocalUser.Current.LocalHead;
                return true;
            }
        }
        return false;
    }

    public void RetryAutoLogin() {
        // Offline, already logging in, and a finished login (EndLogin) are all left alone.
        if (CurrLoginState == KiiLoginState.OffLine)
            return;

        if (CurrLoginState == KiiLoginState.Logining)
            return;

        if (CurrLoginFlow == KiiLoginFlow.EndLogin)
            return;
        if (GameEnviroment.Instance.EnableGA) {

            GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:ReTryTo Login");
        }

        // Incrementing this makes ChangeLoginState report later failures as re-login failures.
        GlobalVars.LoginTryCount++;

        // Dispatches on the step that last ran. None starts over through AutoLogin; every other
        // step first sets Logining, because Login returns early without it.
        if (CurrLoginFlow == KiiLoginFlow.None) {
            ChangeLoginState(KiiLoginState.UnLogin);
            AutoLogin();
        } else if (CurrLoginFlow == KiiLoginFlow.TryLoginAccount) {
            ChangeLoginState(KiiLoginState.Logining);
            Login(Account, m_defaultPwd);
        } else if (CurrLoginFlow == KiiLoginFlow.TryLoginWithToken) {
            ChangeLoginState(KiiLoginState.Logining);
            LoginKiiWithToken();
        } else if (CurrLoginFlow == KiiLoginFlow.TryRegisterUser) {
            ChangeLoginState(KiiLoginState.Logining);
            RegisterToLogin();
        } else if (CurrLoginFlow == KiiLoginFlow.TryGetShareData) {
            ChangeLoginState(KiiLoginState.Logining);
            LoadPublicData();
        }
    }
    private void SyncCloudDataToClient() { 

    }
    /// <summary>
    /// The last stage of every login path: it refreshes the user's public data and then syncs
    /// server data into the client.
    /// </summary>
    private void LoadPublicData() {
        ChangeLoginFlow(KiiLoginFlow.TryGetShareData);
        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();

        CloudStore.Instance.RefreshPublicData(CurrentUser, () => {
            if (GameEnviroment.Instance.EnableGA) {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time GetData", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
            }

            // When the counts are equal, nothing is changed and the previous flag and message are
            // kept. For example, server 40 and local 35 set the flag and format the message with
            // 40 and 35; server 30 and local 35 clear it.
            if (CurrentUser.AvailabeStage != LocalUser.Current.StageAvailableCount) {
                if (CurrentUser.AvailabeStage > LocalUser.Current.StageAvailableCount) {
                    Debug.Log("Got new progress, stage count = " + CurrentUser.AvailabeStage);
                    GetNewProgress = true;
                    GetNewProgressMsg = string.Format(Localization.Get("DownloadProgress"), CurrentUser.AvailabeStage, LocalUser.Current.StageAvailableCount);
                } else {
                    GetNewProgress = false;
                    GetNewProgressMsg = string.Empty;
                }
            }
            GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
            // Success is reported only after the client sync completes, so UploadUserData (which
            // needs LoginSuccess) cannot run against data that has not been synced.
            CloudSyncManager.Instance.SyncDataToClient(() => {
                // EndLogin is set before the state change, so listeners reacting to LoginSuccess
                // will find any RetryAutoLogin call ignored.
                ChangeLoginFlow(KiiLoginFlow.EndLogin);
                ChangeLoginState(KiiLoginState.LoginSuccess);

                DateTime dtNow = GlobalVars.TimeNow;
                // Counts logins per day by comparing DayOfYear. For example, last day 120, today
                // 120 and stored count 2 give 3; today 121 resets the count to 0 and records day
                // 121.
                if (dtNow.DayOfYear == LocalUser.Current.LastLoginToServerDay) {
                    LocalUser.Current.LoginToServerCountToday = DB.GetInt("LoginToServerCountToday");
                    LocalUser.Current.LoginToServerCountToday++;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                } else {
                    LocalUser.Current.LastLoginToServerDay = GlobalVars.TimeNow.DayOfYear;
                    LocalUser.Current.LoginToServerCountToday = 0;
                    DB.SetInt("LoginToServerCountToday", LocalUser.Current.LoginToServerCountToday);
                    DB.SetInt("LastLoginToServerDay", LocalUser.Current.LastLoginToServerDay);

                }
                CurrentUser.LoginTime = CurrentUser.ServerTime;
                if (this.OnDownloadDataFromServer != null)
                {
                    this.OnDownloadDataFromServer();
                }
                // The success callback runs at most once per Login and is then dropped.
                if (m_onLoginSuccess != null)
                {
                    m_onLoginSuccess();
                }
                m_onLoginSuccess = null;
                CheatUser = CurrentUser.CheatUser > 0;
                Debug.Log("[kiicloud] login account:" + CurrentUser.Account);
                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Success", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
                }

            });

        }, () => {
            // On failure the flow stays TryGetShareData, so a retry calls LoadPublicData again
            // without logging in again.
            ChangeLoginState(KiiLoginState.LoginFailed);
        });
    }
    public void LoadDownloadConfig() {
        // ServerConfig is replaced before anything is read, so any previously loaded entries are
        // discarded.
        CloudStore.Instance.ServerConfig = new CloudConfig();

        if (DB.HasKey("DownloadedConfigContent")) {
            // The stored value is a gzip-compressed JSON object of string to string. A key already
            // present in LocalMap is kept and the stored duplicate is skipped.
            string json = ZipHelper.GZipDecompressString(DB.GetString("DownloadedConfigContent"));
            Dictionary<string,string> cfgDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            foreach (var item in cfgDic.Keys)
            {
                if (!CloudStore.Instance.ServerConfig.LocalMap.ContainsKey(item))
                {
                    CloudStore.Instance.ServerConfig.LocalMap.Add(item, cfgDic[item]);
                }
            }
        }
    }

    /// <summary>
    /// Needs CloudStore.Instance.ServerConfig to be set first, for example by LoadDownloadConfig. A
    /// missing name gives an empty string and false.
    /// </summary>
    public bool GetConfigString(string fileName, out string content)
    {
        if (CloudStore.Instance.ServerConfig.LocalMap.ContainsKey(fileName))
        {
            content = CloudStore.Instance.ServerConfig.LocalMap[fileName];
            return true;
        } 
        else
        {
            content = string.Empty;
            return false;
        }
    }

    public void RefreshMyPublicData()
    {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;

        if (CurrentUser == null)
            return;

        CloudStore.Instance.RefreshPublicData(CurrentUser);
    }

    public void RemoveFriendsNomination(string userId)
    {
        // Each userId is handled at most once per manager. It is marked before the query runs, so
        // a failed query is not retried.
        if (m_hasRemoverFromFriendsNomination.ContainsKey(userId) && m_hasRemoverFromFriendsNomination[userId])
            return;

        m_hasRemoverFromFriendsNomination.Add(userId, true);
        int day = CurrentUser.ServerTime.DayOfYear;
        int year = CurrentUser.ServerTime.Year;
        // The bucket name is the prefix followed by the server year and then the day of year, with
        // no padding, so day 5 appends "5" and day 45 appends "45". This is the same daily bucket
        // that RefreshFriendsNomination writes to.
        CloudBucket nominationBucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
        CloudQuery query = new CloudQuery(CloudClause.Equals("_owner", userId));

        nominationBucket.Query(query, (List<CloudObject> list, CloudRequestState state) => {
            if (state.ResponseSuccess&&list.Count>0)
            {
                // Only the first matching object is deleted.
                list[0].Delete();
            }
        });
    }

    private Dictionary<string, bool> m_hasRemoverFromFriendsNomination = new Dictionary<string, bool>();

    /// <summary>
    /// Publishes the current user into today's nomination bucket. It requires a login, a
    /// non-default name, CheckUserQuality and the "FriendNomination" every-day flag.
    /// </summary>
    public bool RefreshFriendsNomination() {
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return false;
        if (LocalUser.Current.IsDefaultName())
            return false;
        if (!CloudStore.Instance.CheckUserQuality())
            return false;

        if (LocalUser.Current.CheckEveryDayFlag("FriendNomination")) {
            int day = CurrentUser.ServerTime.DayOfYear;
            int year = CurrentUser.ServerTime.Year;
            CloudBucket nominationBucket = new CloudBucket("GameFriendNomination" + year + day, BucketScope.Application);
            CloudObject nd = nominationBucket.CreateNewObj();
            nd["AvailabeStage"] = CurrentUser.AvailabeStage;
            nd["FriendCount"] = CurrentUser.Friends.Count;
            nd["Reputation"] = CurrentUser.ChallengeReputation;
            nd["UserId"] = CurrentUser.UserId;
            nd["DisplayName"] = CurrentUser.DisplayName;
            nd["HeadUrl"] = CurrentUser.HeadUrl;
            // The star total is stored as a string of the sum of CurrentUser.Stars.
            nd["TotalStar"] = TypeExtend.Sum(CurrentUser.Stars).ToString();
            
            nd.Save((d, state) => {
                if (state.ResponseSuccess) {
                    Debug.Log("[kiicloud]Set user to FriendsNomination!");
                }
            });
            // True means the save was started, not that it succeeded.
            return true;
        }
        return false;
    }
    public void AutoLogin() {
        // Logining is set first because every path below reaches Login, which refuses any other
        // state.
        ChangeLoginState(KiiLoginState.Logining);
        if (!string.IsNullOrEmpty(CloudInitializing.Instance.Token)) {
            Debug.Log("[kiicloud] LoginWithToken");
            BaseApplication.BaseSingleton.RunAsync(() =>
            {
                CloudStore.Instance.GetGameInformation();
            }, 
            () => 
            {
                
            });
            LoginKiiWithToken();
        } else {
            Debug.Log("[kiicloud] Register Login");
            RegisterToLogin();
        }
    }

    private void LoginKiiWithToken() {
        ChangeLoginFlow(KiiLoginFlow.TryLoginWithToken);
        // CurrentUser is replaced before the token request, so fields set on the previous user
        // object are discarded.
        CurrentUser = new CloudGameUser();
        if (CloudInitializing.Instance == null) {
            return;
        }
        GlobalVars.LoginFlowTime = Timer.GetSysTimeSinceStartUp();
        CurrentUser.LoginWithToken(CloudInitializing.Instance.Token, (loginuser, loginstate) => {
            if (!loginstate.ResponseSuccess) {
                if (GameEnviroment.Instance.EnableGA) {
                    GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Fail", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
                }
                // After LoginFailed, LogOut clears the token and moves the flow to None and the
                // state to UnLogin. Listeners therefore see LoginFailed then UnLogin, and the next
                // retry goes through AutoLogin, which takes the register path because the token is
                // now empty.
                ChangeLoginState(KiiLoginState.LoginFailed);
                LogOut();
                return;
            }
            if (loginuser == null) { 
                return;
            }

            Account = loginuser.Account;
            Debug.Log("[kiicloud] account: " + Account + "  number id:" + loginuser.NumberId.ToString());
            Debug.Log("[kiicloud] servertime:" + loginuser.ServerTime);
            if (GameEnviroment.Instance.EnableGA) {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("LoginTrack:Login Time Token", (Timer.GetSysTimeSinceStartUp() - GlobalVars.LoginFlowTime));
            }
            LoadPublicData();
        });
    }

    private string GenerateAccount()
    {
        // Uses the social login id when a social login exists. An empty id cancels the SDK login
        // and falls back to the device id. Otherwise the static value is returned as it stands, so
        // SetupDeviceId needs to have run earlier.
        if (SocialLoginManager.Instance.HasLogined())
        {
            m_account = SocialLoginManager.Instance.GetSocialLoginID();
            if (string.IsNullOrEmpty(m_account))
            {
                SocialLoginManager.Instance.CancelSDKLogin();
                Debug.Log("Social id is null!");
                CloudLoginManager.SetupDeviceId();
            }
        }
        return m_account;
    }

    private static string m_account = string.Empty;
    public static void SetupDeviceId()
    {
        m_account = SystemInfo.deviceUniqueIdentifier;
    }

    /// <summary>
    /// Builds a new user with default fields and tries to register it. The flow stays
    /// TryRegisterUser, so a retry registers again.
    /// </summary>
    private void RegisterToLogin() {
        ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
        Account= GenerateAccount();
        CurrentUser = new CloudGameUser();
        CurrentUser.Account = Account;
        CurrentUser.Passward = m_defaultPwd;

        CurrentUser.DisplayName = LocalUser.Current.GetDisplayName();
        CurrentUser["LastLoginPlatform"] = 0;
        CurrentUser["AvailabeStage"] = LocalUser.Current.StageAvailableCount;
        CurrentUser["FinishedStageCount"] = LocalUser.Current.FinishedStageCount;
        CurrentUser["ChallengeLevel"] = -1;
        CurrentUser["ChallengeRank"] = 0;
        // Random.Next(1, 7) picks a built-in head index from 1 to 6 inclusive.
        CurrentUser["HeadUrl"] = m_seed.Next(1, 7).ToString();
        CurrentUser["JoinVersion"] = GameEnviroment.Instance.clientVersionNumber.ToString();
        CurrentUser["JoinConfigVersion"] = 0;
        CurrentUser["Device"] = Application.platform.ToString();
        CurrentUser["UserType"] = KiiUserType.NewAnonymousUser.ToInt();
        CurrentUser["Scores"] = "0";
        CurrentUser["Stars"] = "0";
        CurrentUser["RiddleStars"] = "0";
		CurrentUser["Items"] = "0";
        CurrentUser["ChannelName"] = GameEnviroment.Instance.ChannelName;
        Debug.Log("[Cloud] try to register with:" + Account);
        CurrentUser.Register((servercode, state) =>{
            // A transport-level error fails right away, before the response code is checked.
            if (state.State == BestHTTP.HTTPRequestStates.Error) {
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }

            if (!state.ResponseSuccess) {
                // A 409 response is treated as an account that already exists and goes straight to
                // Login with the same credentials.
                if (servercode == 409) {
                    Login(Account, m_defaultPwd);
                    return;
                }
                ChangeLoginState(KiiLoginState.LoginFailed);
                return;
            }

            if (state.ResponseSuccess) {
                // Records the entry day only for a newly created account, then logs in to that
                // account.
                DB.SetString("EnterGameDay", GlobalVars.ServerTime.ToString());
                Login(Account, m_defaultPwd);
            }

        });
    }

    /// <summary>
    /// First tries to log in with the social platform id. If that works, the session switches to
    /// the existing account through OnRegistered; otherwise the current user is updated to bind the
    /// social id.
    /// </summary>
    public void RegeisterToLoginWithSocial(string platformid,string nickName, string headUrl = "", Action onSuccess = null, Action onError = null) {
        CloudUser newuser = new CloudUser();
        newuser.Account = platformid;
        newuser.Passward = m_defaultPwd;
        newuser.Login((findUser, state) => {
            if (state.ResponseSuccess) {
                GlobalVars.GiveFacebookGold = 0;
                Debug.Log("[kiicloud] find social account in server!");
                Account = platformid;
                ChangeLoginFlow(KiiLoginFlow.TryRegisterUser);
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();
                OnRegistered(onSuccess, platformid);
            } else {
                Debug.Log("[kiicloud] regeister social account in server!");
                CurrentUser.Account = platformid;
                CurrentUser.DisplayName = nickName;
                // The https-to-http replacement matches the head URLs stored by UploadHeadImage.
                CurrentUser["HeadUrl"] = headUrl.Replace("https", "http");
                CurrentUser["Version"] = GameEnviroment.Instance.clientVersionNumber.ToString();
                CurrentUser["UserType"] = KiiUserType.SocialUser.ToInt();
                CurrentUser["NewSocialUser"] = 1;
                CurrentUser.Update((updatedUser, state1) => {
                    if (state1.ResponseSuccess) {
                        if (onSuccess != null) {
                            onSuccess();
                        }
                        return;
                    }
                    // A 409 on update means another account already holds this social id, so the
                    // session switches to it instead of failing.
                    if (state1.ResponseCode == 409) {
                        GlobalVars.GiveFacebookGold = 0;
                        Debug.Log("[kiicloud] server social account is exist!");
                        Account = platformid;
                        OnRegistered(onSuccess, platformid);
                        return;
                    }
                    Debug.Log("[kiicloud] bind social account failed!");
                    ChangeLoginState(KiiLoginState.LoginFailed);
                    
                });
            }            
        });
    }

    public void LogOut() {
        // Resets to a blank user and removes the persisted token and profile keys, so the next
        // AutoLogin registers instead of using the token.
        CurrentUser = new CloudGameUser();
        DB.DeleteKey("kiitoken");
        DB.DeleteKey("kiiEmail");
        DB.DeleteKey("HeadUrl");
        DB.DeleteKey("DisplayName");
        DB.DeleteKey("UserShortId");

        DB.DeleteKey("SocialHeadUrl");
        // A flow of None makes RetryAutoLogin restart from AutoLogin.
        ChangeLoginFlow(KiiLoginFlow.None);
        ChangeLoginState(KiiLoginState.UnLogin);
        CloudInitializing.Instance.Token = string.Empty;
        GetNewProgress = false;
        GetNewProgressMsg = string.Empty;
    }
    /// <summary>
    /// Used only to pick a random head index at registration.
    /// </summary>
    private System.Random m_seed = new System.Random();
    private string m_defaultPwd = "<DEFAULT_PASSWORD>";

    private void OnRegistered(Action onSuccess, string account) {
        // When the current account differs and is not a social user, the server copy is cleared
        // before switching accounts. A failed clear reports LoginFailed without logging out.
        if (CurrentUser.Account != account && CurrentUser.UserType != KiiUserType.SocialUser) {
            CurrentUser.Clear(()=> {
                LogOut();
                // The state is set to Logining after LogOut (which set it to UnLogin) because
                // Login refuses any other state.
                ChangeLoginState(KiiLoginState.Logining);
                Login(account, m_defaultPwd, onSuccess);
            }, ()=> {
                ChangeLoginState(KiiLoginState.LoginFailed);
            });
        } else {
            LogOut();
            ChangeLoginState(KiiLoginState.Logining);
            Login(account, m_defaultPwd, onSuccess);
        }
    }

    public CloudGameUser CurrentUser { get; set; }
    public string Account { get; private set; }
    /// <summary>
    /// Handles three cases: a download in flight shows a loading head and adds a waiter, a finished
    /// entry shows the cached image, and an unknown URL starts a download.
    /// </summary>
    public void DownLoadHead(string headurl, SocialHeadTexture headTexture) {
        if (m_downLoadHeadMap.ContainsKey(headurl)) {
            if (m_downLoadHeadMap[headurl].IsDownloading) {
                headTexture.StartLoadingHead();
                m_downLoadHeadMap[headurl].Waiters += img => {
                    // The texture may be destroyed before the shared download ends, so the waiter
                    // checks first.
                    if (headTexture.hasDestroyed) {
                        return;
                    }
                    if (img != null) {
                        headTexture.EndLoadingHead(img);
                    } else {
                        headTexture.TryDisplayHead("Head1");
                    }
                };
                return;
            }
            headTexture.EndLoadingHead(m_downLoadHeadMap[headurl].Img);
            return;
        }
        //可能多个地方在请求,做一层缓存
        m_downLoadHeadMap.Add(headurl, new WebImg { IsDownloading = true });

        headTexture.StartLoadingHead();

        var request = new BestHTTP.HTTPRequest(new Uri(headurl), (req, resp) => {
            // When the requesting texture is gone, this response is discarded. The entry is
            // removed, and any waiters are passed to the callback overload, which starts a fresh
            // download for them.
            if (headTexture.hasDestroyed) {  
                Action<Texture2D> pending = m_downLoadHeadMap[headurl].Waiters;
                m_downLoadHeadMap.Remove(headurl);
                if (pending != null) {
                    DownLoadHead(headurl, pending);
                }
                return;
            }
            if (resp != null) {
                
                if (resp.IsSuccess) {
                    
                    if (resp.DataAsTexture2D != null) {
                        // A GIF is decoded in a coroutine and only its first frame is cached.
                        if (resp.GetHeaderValues("content-type").Exists(p => p == "image/gif")) {
                            BaseApplication.BaseSingleton.StartCoroutine(UniGif.GetTextureListCoroutine(resp.Data, (list, l, w, h) =>
                            {
                                m_downLoadHeadMap[headurl].Img = list[0].m_texture2d;
                                m_downLoadHeadMap[headurl].IsDownloading = false;
                                headTexture.EndLoadingHead(m_downLoadHeadMap[headurl].Img);
                                NotifyWaiters(headurl, m_downLoadHeadMap[headurl].Img);
                                if (headurl == CurrentUser.HeadUrl) {
                                    this.MyHeadImg = m_downLoadHeadMap[headurl].Img;
                                }
                            }));
                        } else {
                            // Images wider or taller than 100 pixels are compressed before
                            // caching. For example, 128x64 is compressed but 100x100 is not.
                            if (resp.DataAsTexture2D.width > 100 || resp.DataAsTexture2D.height > 100)
                            {
                                resp.DataAsTexture2D.Compress(false);
                            }
                            headTexture.EndLoadingHead(resp.DataAsTexture2D);
                            m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                            m_downLoadHeadMap[headurl].IsDownloading = false;
                            NotifyWaiters(headurl, m_downLoadHeadMap[headurl].Img);
                            if (headurl == CurrentUser.HeadUrl) {
                                this.MyHeadImg = m_downLoadHeadMap[headurl].Img;
                            }
                        }
                    }
                } else {
                    // Waiters are notified before the entry is removed, because NotifyWaiters
                    // looks them up in the map. Removing the entry lets a later call retry, and
                    // "Head1" is shown in the meantime.
                    NotifyWaiters(headurl, null);
                    m_downLoadHeadMap.Remove(headurl);
                    headTexture.TryDisplayHead("Head1");
                }
            } else {
                NotifyWaiters(headurl, null);
                m_downLoadHeadMap.Remove(headurl);
                headTexture.TryDisplayHead("Head1");
            }
            
        });
        BestHTTP.HTTPManager.SendRequest(request);

    }

    /// <summary>
    /// With no user given, the current user's HeadUrl is returned only if it contains "http";
    /// otherwise the local head string is returned. Another user's HeadUrl is returned as it is.
    /// </summary>
    public string GetUserHeadStr(CloudGameUser user = null) {
        if (user == null) {
            if (CurrentUser != null && (!string.IsNullOrEmpty(CurrentUser.HeadUrl) && CurrentUser.HeadUrl.Contains("http"))) {
                return CurrentUser.HeadUrl;
            }
            return LocalUser.Current.LocalHead;
        }
        return user.HeadUrl;
    }

    /// <summary>
    /// Uses the same cache as the texture overload, but images are not compressed here. The waiters
    /// are notified before this caller's own callback.
    /// </summary>
    public void DownLoadHead(string headurl, Action<Texture2D> callback) { 
        if (m_downLoadHeadMap.ContainsKey(headurl)) {
            if (m_downLoadHeadMap[headurl].IsDownloading) {
                if (callback != null) {
                    m_downLoadHeadMap[headurl].Waiters += callback;
                }
                return;
            }
            if (callback != null) {
                // A cached entry that is no longer downloading is returned right away.
                callback(m_downLoadHeadMap[headurl].Img);
            }
            return;
        }
        //可能多个地方在请求,做一层缓存
        m_downLoadHeadMap.Add(headurl, new WebImg { IsDownloading = true });
        var request = new BestHTTP.HTTPRequest(new Uri(headurl), (req, resp) => {
            if (resp != null) {
                if (resp.IsSuccess) {
                    if (resp.GetHeaderValues("content-type").Exists(p=>p=="image/gif")) {
                        BaseApplication.BaseSingleton.StartCoroutine(
                            UniGif.GetTextureListCoroutine(resp.Data, (list, l, w, h) =>
                            {
                                m_downLoadHeadMap[headurl].Img = list[0].m_texture2d;
                                m_downLoadHeadMap[headurl].IsDownloading = false;
                                NotifyWaiters(headurl, m_downLoadHeadMap[headurl].Img);
                                if (callback != null)
                                {
                                    callback(m_downLoadHeadMap[headurl].Img);
                                }
                            })
                        );
                    } else {
                        m_downLoadHeadMap[headurl].Img = resp.DataAsTexture2D;
                        m_downLoadHeadMap[headurl].IsDownloading = false;
                        NotifyWaiters(headurl, resp.DataAsTexture2D);
                        if (callback != null) {
                            callback(resp.DataAsTexture2D);
                        }
                    }
                } else {
                    NotifyWaiters(headurl, null);
                    m_downLoadHeadMap.Remove(headurl);
                    if (callback != null) {
                        callback(null);
                    }
                }
            } else {
                NotifyWaiters(headurl, null);
                m_downLoadHeadMap.Remove(headurl);
                if (callback != null) {
                    callback(null);
                }
            }
        });
        BestHTTP.HTTPManager.SendRequest(request);
    }

    /// <summary>
    /// Img is meaningful once IsDownloading is false. Waiters is a multicast delegate of callers
    /// waiting on the same URL.
    /// </summary>
    private class WebImg {
        public Texture2D Img;
        public bool IsDownloading;
        public Action<Texture2D> Waiters;
    }

    private void NotifyWaiters(string headurl, Texture2D img) {
        WebImg web;
        if (m_downLoadHeadMap.TryGetValue(headurl, out web) && web.Waiters != null) {
            // The list is detached before it is invoked, so a callback that calls DownLoadHead
            // again for the same URL is not notified twice. There is nothing to do if the entry
            // has already been removed.
            Action<Texture2D> waiters = web.Waiters;
            web.Waiters = null;
            waiters(img);
        }
    }

    /// <summary>
    /// A coroutine that downloads an image, shows it as MyHeadImg and uploads it. On a download
    /// error it logs and stops without invoking the callback.
    /// </summary>
    public IEnumerator SaveHeadImg(string headUrl, Action callback = null) {
        Debug.Log("[kiicloud]try save head url" + headUrl);
        
        var www = new WWW(headUrl);

        yield return www;

        if (www.error != null)
        {
            Debug.LogError(www.error);
            yield break;
        }
        // For a GIF, only the first frame is kept and it is re-encoded as JPG before upload; other
        // images upload their raw bytes.
        if (www.responseHeaders["CONTENT-TYPE"] == "image/gif")
        {
            BaseApplication.BaseSingleton.StartCoroutine(
                UniGif.GetTextureListCoroutine(www.bytes, (list, l, w, h) =>
                {
                    this.MyHeadImg = list[0].m_texture2d;
                    this.UploadHeadImage(list[0].m_texture2d.EncodeToJPG(), callback);
                }));
            yield break;
        }
        this.MyHeadImg = www.texture;
        this.UploadHeadImage(www.bytes, callback);
    }

    public void OffLineMode()
    {
        // The state is set directly, not through ChangeLoginState, so no event or analytics fire.
        // RetryAutoLogin then ignores retries.
        CurrLoginState = KiiLoginState.OffLine;
    }

    /// <summary>
    /// Runs three asynchronous steps: create an object in HeadBucket, upload the bytes as its body,
    /// then publish it for a URL. The callback also runs on a failure of the first two steps, so it
    /// does not signal success.
    /// </summary>
    public void UploadHeadImage(byte[] bytes, Action callback) {
        CloudFileBucket headBucket = new CloudFileBucket("HeadBucket", BucketScope.Application);
        CloudObject headObj = headBucket.CreateNewObj();
        headObj.Save((nd, nstate) => {
            if (nstate.ResponseSuccess) {
                Debug.Log("save obj success! nd=" + nd);
                nd.Body.UploadImgBody(bytes, (ud, imgstate) => {
                    if (imgstate.ResponseSuccess) {
                        Debug.Log("save img success!");
                        ud.Body.Publish((url) => {
                            Debug.Log("[kiicloud] publish head url success! " + url);
                            // The published URL is downgraded to http and becomes the user's
                            // HeadUrl. The social head key is removed, and the user data is
                            // uploaded after the callback.
                            url = url.Replace("https", "http");
                            DB.SetString("HeadUrl", url);
                            CurrentUser.HeadUrl = url;
                            DB.DeleteKey("SocialHeadUrl");
                            if (callback!=null)
                            {
                                callback();
                            }
                            UploadUserData();
                        });
                    } else {
                        Debug.Log("[kiicloud] upload head error!");
                        if (callback != null) {
                            callback();
                        }
                    }
                });
            } else {
                Debug.Log("[kiicloud] save head obj error!");
                if (callback != null) {
                    callback();
                }
            }
        });
    }

    /// <summary>
    /// 向云端存储数据 
    /// </summary>
    public void UploadUserData(Action onSuccess = null, Action onError = null) {
        // Uploads only after a completed login, and the flag below blocks overlapping uploads.
        if (CurrLoginState != KiiLoginState.LoginSuccess)
            return;

        if (this.IsUploadingUserData) {
            return;
        }
        this.IsUploadingUserData = true;
        // Local data is synced into cloud objects before CurrentUser.Save, so the save includes
        // the latest changes.
        CloudSyncManager.Instance.SyncDataToCloud();
        if (this.OnUploadDataToServer != null) {
            this.OnUploadDataToServer();
        }

        CurrentUser.Save(() => {
            // Local resource changes are cleared only after a successful save; onError is passed
            // straight through.
            DB.ClearCoreResourceChange();
            if (onSuccess != null)
            {
                onSuccess();
            }
        }, onError);
    }
}
