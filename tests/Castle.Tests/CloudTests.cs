using System;
using System.Reflection;
using UnityEngine;
using Xunit;

// Cloud login and save sync through the game's own CloudLoginManager and CloudSyncManager, against the
// stand-in cloud server on 127.0.0.1 (stubs/CloudServer), with the answers pumped by the frame loop.
[Collection("Engine")]
public class CloudTests : IDisposable
{
    // The application the sync's coroutine runs on (BaseApplication.BaseSingleton); made once per run.
    sealed class TestApplication : BaseApplication
    {
        public override void CalcWH() { }
        public override void Init() { }
    }

    readonly LocalUser m_savedUser;
    readonly GameObject m_global;

    public CloudTests()
    {
        FrameLoop.Reset();
        m_savedUser = LocalUser.Current;
        DeleteSavedKeys();
        string url = CloudServer.Server.Start();

        m_global = new GameObject("GlobalObject");
        GameEnviroment.Instance = m_global.AddComponent<GameEnviroment>();
        CloudInitializing cloud = m_global.AddComponent<CloudInitializing>();
        cloud.AppID = "castle-test";
        cloud.AppKey = "test-key";
        cloud.Url = url;
        if (BaseApplication.BaseSingleton == null)
        {
            new TestApplication();
        }
        BaseApplication.BaseSingleton.mCoroutineStarter = cloud;

        SocialLoginManager.Init();
        CloudLoginManager.SetupDeviceId();
        new CloudStore();
    }

    public void Dispose()
    {
        CloudServer.Server.Stop();
        CloudLoginManager.Instance = null;
        LocalUser.Current = m_savedUser;
        GameEnviroment.Instance = null;
        DeleteSavedKeys();
        FrameLoop.Reset();
    }

    [Fact]
    public void SavedFieldsComeBackToAFreshUserByTheirSyncFlags()
    {
        LocalUser.Current = new LocalUser();
        LocalUser.Current.StageAvailableCount = 12;
        LocalUser.Current.FinishedStageCount = 11;
        LocalUser.Current.Reputation = 40;
        LocalUser.Current.PetPoint = 5;
        LocalUser.Current.CatName = "Tom";
        LocalUser.Current.Coins_Server = 300;
        LocalUser.Current.HasPassedChallenge = new int[] { 1, 0, 1, 0, 0 };
        LocalUser.Current.Pets = "1,2";

        StartManagers();
        Assert.Equal(KiiLoginState.LoginSuccess, LogIn());
        Assert.False(string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.UserId));
        Assert.Equal(12, CloudLoginManager.Instance.CurrentUser.AvailabeStage);

        bool uploaded = false;
        CloudLoginManager.Instance.UploadUserData(() => uploaded = true);
        Pump(() => uploaded);
        Assert.False(CloudLoginManager.Instance.IsUploadingUserData);

        // The same device after a reinstall: its registration is refused (409), so it logs in and
        // downloads into what it has now.
        LocalUser.Current = new LocalUser();
        LocalUser.Current.Reputation = 50;
        LocalUser.Current.PetPoint = 9;
        LocalUser.Current.CatName = "Kitty";
        LocalUser.Current.HasPassedChallenge = new int[] { 0, 1, 0, 0, 0 };
        CloudInitializing.Instance.Token = string.Empty;
        DB.DeleteKey("kiitoken");
        CloudLoginManager.Instance = null;
        StartManagers();
        Assert.Equal(KiiLoginState.LoginSuccess, LogIn());

        LocalUser user = LocalUser.Current;
        Assert.True(CloudLoginManager.Instance.GetNewProgress);
        Assert.Equal(12, user.StageAvailableCount);                       // UseBetter: the server's is higher
        Assert.Equal(11, user.FinishedStageCount);
        Assert.Equal(50, user.Reputation);                                // UseBetter: the local one is higher
        Assert.Equal(9, user.PetPoint);                                   // UseClient: the local one stays
        Assert.Equal("Tom", user.CatName);                                // UseServer
        Assert.Equal(300, user.Coins_Server);                             // UseServer
        Assert.Equal(new int[] { 1, 1, 1, 0, 0 }, user.HasPassedChallenge); // UseBetter, index by index
        Assert.Equal("1,2", user.Pets);                                   // Customer: the registered method
        Assert.Equal(11, DB.GetInt("FinishedStageCount"));
        Assert.Equal("Tom", DB.GetString("CatName"));
    }

    [Fact]
    public void FirstLoginKeepsLocalProgressTheServerDoesNotHoldYet()
    {
        // Played offline before the first login: the new server record has no cat name and no stars,
        // so the UseServer fields must keep the local values instead of taking empty ones.
        LocalUser.Current = new LocalUser();
        LocalUser.Current.CatName = "Kitty";
        LocalUser.Current.Star_Server = 30;
        LocalUser.Current.FinishedStageCount = 3;

        StartManagers();
        Assert.Equal(KiiLoginState.LoginSuccess, LogIn());

        Assert.Equal("Kitty", LocalUser.Current.CatName);
        Assert.Equal(30, LocalUser.Current.Star_Server);
        Assert.Equal(3, LocalUser.Current.FinishedStageCount);
        Assert.False(DB.HasKey("CatName"));
    }

    // The managers as the start makes them, with the array sizes and custom methods that the sync
    // needs for the fields used here (the game registers them in InitCustomerSyncMethod).
    static void StartManagers()
    {
        new CloudLoginManager();
        CloudSyncManager sync = new CloudSyncManager();
        sync.AddArraySize("HasBoughtCoinItems", 10);
        sync.AddArraySize("HasBuyGiftBags", 4);
        sync.AddArraySize("HasPassedChallenge", 5);
        sync.AddCustomerSyncMethod("Pets",
            () =>
            {
                if (!string.IsNullOrEmpty(CloudLoginManager.Instance.CurrentUser.Pets))
                    LocalUser.Current.Pets = CloudLoginManager.Instance.CurrentUser.Pets;
            },
            () => CloudLoginManager.Instance.CurrentUser.Pets = LocalUser.Current.Pets);
        sync.AddCustomerSyncMethod("PetInChallenge", () => { }, () => { });
        sync.AddCustomerSyncMethod("HeadUrl", () => { }, () => { });
    }

    static KiiLoginState LogIn()
    {
        CloudLoginManager.Instance.AutoLogin();
        Pump(() => CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginSuccess
            || CloudLoginManager.Instance.CurrLoginState == KiiLoginState.LoginFailed);
        return CloudLoginManager.Instance.CurrLoginState;
    }

    static void Pump(Func<bool> done)
    {
        GameTestState.RunFramesUntil(done);
        Assert.True(done(), "no answer from the cloud stand-in");
    }

    static void DeleteSavedKeys()
    {
        foreach (FieldInfo field in typeof(LocalUser).GetFields())
        {
            if (field.GetCustomAttributes(typeof(CloudSyncFlag), false).Length > 0)
            {
                DB.DeleteKey(field.Name);
            }
        }
        foreach (string key in new string[] { "kiitoken", "EnterGameDay", "LoginToServerCountToday", "LastLoginToServerDay" })
        {
            DB.DeleteKey(key);
        }
    }
}
