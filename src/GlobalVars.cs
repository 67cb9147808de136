using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK.Wrapper;
using Newtonsoft;
using Newtonsoft.Json;
using System;

/// <summary>
/// Used for global variables in game
/// </summary>
public class GlobalVars
{
  public static int m_curServerNoticeIndex = 0;
  /// <summary>
  /// Whether to show the VIP button or sub-bottom button all;
  /// 0:VIP, 1: sub-bottom buttons
  /// </summary>
  public static int VIPBtnMode = 0;
  /// <summary>
  /// Whether to open the wheel
  /// </summary>
  public static int OpenWheel = 1;
  public static int TotalFailedCount = 0;

  public static PowerDownEnum EditingPowerDown;
  public static Position EditingBearRange;
  /// <summary>
  /// Whether the display depth
  /// </summary>
  public static bool ShowDepth = false;
  /// <summary>
  /// Ads adapter
  /// </summary>
  public static IAdsAdapter Ads = null;
  /// <summary>
  /// A/B test group
  /// </summary>
  public static int ABTest = 0;
  /// <summary>
  /// Low memory mode
  /// </summary>
  public static bool LowMemMode = false;
  /// <summary>
  /// Whether to turn on the sound effect
  /// </summary>
  public static bool UseSFX;
  /// <summary>
  /// Whether to start background music
  /// </summary>
  public static bool UseMusic;
  /// <summary>
  /// Whether to use push notifications
  /// </summary>
  public static int UsePush = 1;
  /// <summary>
  /// Whether to initialize the completion
  /// </summary>
  public static bool InitFinished = false;

  // Main camera
  public static GameObject cameraGame;  
  public static GameObject cameraUI;
  public static GameObject cameraMap;

  /// <summary>
  /// Interval between full screen ads
  /// </summary>
  public static float ShowFullScreenADInterval = 0f;

  /// <summary>
  /// Current tutorial step
  /// </summary>
  public static StarterStep m_curStarterStep;
  /// <summary>
  /// Number of A/B test groups
  /// </summary>
  public static int ABTestGroupCount = 2;
  /// <summary>
  /// Whether loading
  /// </summary>
  public static bool IsLoading = false;

  /// <summary>
  /// The product used in the game
  /// </summary>
  public static PurchasedItem UsingItem = PurchasedItem.None; 
  /// <summary>
  /// Items chosen before starting a stage
  /// </summary>
  public static PurchasedItem[] StartStageItem = new PurchasedItem[3]; 
  /// <summary>
  /// Free item for starting a stage
  /// </summary>
  public static PurchasedItem FreeStartStageItem = PurchasedItem.None; 

  public static bool ShutDownSocialConnecting = false;

  private static TAppFlow m_flow;
  /// <summary>
  /// Editor mode
  /// </summary>
  public static bool EditStageMode = false;
  /// <summary>
  /// Developer mode
  /// </summary>
  public static bool DeveloperMode = false;

  public static int GiveFacebookGold = 0;

  public static TBlockColor EditingColor;
  public static TSpecialBlock EditingSpecial;
  public static GridFlag EditingGrid;
  /// <summary>
  /// The number of days in the game
  /// </summary>
  public static int PlayDays = 0;
  public static int NeedSaveUserInfo = 0; 

  public static bool ShowFlagInfo = false;
  public static bool ShowXYInfo = false;

  /// <summary>
  /// Whether to use the first-time user experience
  /// </summary>
  public static bool UseFTUE = false;

  /// <summary>
  /// In dev mode on mobile this uses the device clock, which the player can change. Otherwise it
  /// goes through UnbiasedTime, so timers cannot be pushed forward by changing the clock.
  /// </summary>
  public static DateTime TimeNow
  {
    get
    {
      if(GameEnviroment.Instance.OpenDevModeOnMobile)
      {
        return DateTime.Now;
      }
      return UnbiasedTime.Instance.Now();
    }
  }
  
  /// <summary>
  /// This is the UTC twin of TimeNow and follows the same dev mode switch.
  /// </summary>
  public static DateTime TimeUtcNow
  {
    get
    {
      if(GameEnviroment.Instance.OpenDevModeOnMobile)
      {
        return DateTime.UtcNow;
      }
      return UnbiasedTime.Instance.UtcNow();
    }
  }

  public static StageData CurStageData;
  public static int CurStageNum = 1;

  /// <summary>
  /// Scales the full-screen ad interval by stage number. Up to stage 60 the configured value is
  /// used as is. From 61 to 120 it shrinks linearly, and past 120 it is 0. For example, with a
  /// configured 60 at stage 90 the result is 60 * 30 / 60 = 30.
  /// </summary>
  public static void RefreshADInterval()
  {
    ShowFullScreenADInterval = CapsConfig.Instance.ShowFullScreenADInterval;
    if (CurStageNum > 60)
    {
      if (CurStageNum > 120)
      {
        ShowFullScreenADInterval = 0;
      }
      else
      {
        // The multiplication and division are done in float because the config value is a float,
        // so small results are not truncated to whole numbers.
        ShowFullScreenADInterval = (CapsConfig.Instance.ShowFullScreenADInterval * (120 - CurStageNum)) / 60;
      }
    }
  }

  public static DateTime ServerTime
  {
    get
    {
      return CloudLoginManager.Instance.CurrentUser.ServerTime;
    }
  }

  public static bool AutoJumpStage = false;
  public static bool JumpStageNow = false;

  public static bool LockBackButton = false;

  /// <summary>
  /// The config file has downloaded flag
  /// </summary>
  public static bool DownloadConfigFinished = false;
  public static int LastClientVersionNumber = 0;

  public static int LoginTryCount = 0;
  public static float LoginStartTime = 0;
  public static float LoginFlowTime = 0;

  /// <summary>
  /// Tutorial steps only move forward one at a time. A call is ignored unless step is exactly the
  /// current step plus one, so repeated or skipped calls do nothing.
  /// </summary>
  public static void InvokeStarterStep(StarterStep step)
  {
    // GameInited, the first step, is handled on its own. The first time, with no saved StarterStep key, it draws the
    // test group. On later launches it only restores the saved step.
    if (step == StarterStep.GameInited)
    {
      if(!DB.HasKey("StarterStep"))
      {
        System.Random ran = new System.Random();
        // Random.Next() is never negative, so the group is always in 0 to ABTestGroupCount - 1.
        // With 2 groups that is 0 or 1.
        int rlt = ran.Next() % ABTestGroupCount;
        ABTest = rlt;
        // The group and this first step are stored, so the group stays fixed for this player.
        DB.SetInt("ABTest", rlt);
        DB.SetInt("StarterStep", (int)step);
        Debug.Log("ABTest = " + rlt);
        if (GameEnviroment.Instance.EnableGA)
        {
          string e = string.Format("Starter:ABTest{0}", ABTest);
          // GA
          GA_Wrapper.AddDesignEvent(e);
          GA_Wrapper.SetCustomDimension02("Group" + ABTest);
          GA_Wrapper.SetCustomDimension03("Normal");
          GA_Wrapper.SetCustomDimension01("Normal");
        }
        if (GameEnviroment.Instance.EnableGA)
        {
          string e = string.Format("Starter:Starter_{0:D3}_{1}", (int)step, step.ToString());
          // GA
          GA_Wrapper.AddDesignEvent(e);
        }
      }
      else
      {
        // The saved value is cast back to the enum, so the order of StarterStep members must stay
        // stable across builds.
        m_curStarterStep = (StarterStep)DB.GetInt("StarterStep");
      }
    }
    else if ((int)(m_curStarterStep + 1) == (int)step)
    {
      m_curStarterStep = step;
      // The step is saved right away so progress survives a restart.
      DB.SetInt("StarterStep", (int)step);
      if (GameEnviroment.Instance.EnableGA)
      {
        string e = string.Format("Starter:Starter_{0:D3}_{1}", (int)step, step.ToString());
        // GA
        GA_Wrapper.AddDesignEvent(e);
      }
    }
  }

  /// <summary>
  /// Pushes the tutorial on to its last step, StartChallenge, a step at a time, since
  /// InvokeStarterStep only accepts the next step in order.
  /// </summary>
  public static void FinishAllStarterStep()
  {
    if (m_curStarterStep < StarterStep.StartChallenge)
    {
      StarterStep step = m_curStarterStep + 1;
      while (m_curStarterStep < StarterStep.StartChallenge)
      {
        InvokeStarterStep(step);
        step = m_curStarterStep + 1;
      }
    }
  }

  /// <summary>
  /// Setting the flow also switches the cameras. cameraGame and cameraUI must be assigned before
  /// any assignment here. cameraMap may be null and is then skipped.
  /// </summary>
  public static TAppFlow CurAppFlow
  {
    get
    {
      return m_flow;
    }
    set
    {
      m_flow = value;
      switch (m_flow)
      {
        case TAppFlow.LoginScreen:
          cameraGame.SetActive(true);
          cameraUI.SetActive(true);
          if (cameraMap != null)
          {
            cameraMap.SetActive(false);
          }
          break;
        case TAppFlow.ChallengeScreen:
          cameraGame.SetActive(true);
          cameraUI.SetActive(true);
          if (cameraMap != null)
          {
            cameraMap.SetActive(false);
          }
          break;
        // On the map the game camera is turned off and the map camera is turned on. Every other
        // flow does the reverse.
        case TAppFlow.Map:
          cameraGame.SetActive(false);
          cameraUI.SetActive(true);
          if (cameraMap != null)
          {
            cameraMap.SetActive(true);
          }
          break;
        default:
          cameraGame.SetActive(true);
          cameraUI.SetActive(true);
          if (cameraMap != null)
          {
            cameraMap.SetActive(false);
          }
          break;
      }
    }
  }

  /// <summary>
  /// A window is queued at most once. Queue.Contains is a linear scan over the queue.
  /// </summary>
  public static void SetPopWindowInMap(UIWindow window)
  {
    if (!InMapNeedPopWindowQueue.Contains(window))
    {
      InMapNeedPopWindowQueue.Enqueue(window);
    }
  }

  public static Queue<UIWindow> InMapNeedPopWindowQueue = new Queue<UIWindow>();
}

/// <summary>
/// Gameplay statistics of the player
/// </summary>
public class StatisticsData
{
  private List<StageStatistics> m_stagedatas = new List<StageStatistics>();
  private List<StageStatistics> m_riddleStageDatas = new List<StageStatistics>();

  public List<StageStatistics> Stages
  {
    get { return m_stagedatas; }
    set { m_stagedatas = value; }
  }

  private List<int> m_unlockBoxHelps = new List<int>();

  private List<int> m_openBoxGolds = new List<int>();

  private List<int> m_finishedStages = new List<int>();

  public List<int> ChallengeStageFinished
  {
    get { return m_finishedStages; }
    set { m_finishedStages = value; }
  }

  private List<int> m_totalEatBlocks = new List<int>();

  public List<int> TotalEatSomeBlocks
  {
    get { return m_totalEatBlocks; }
    set { m_totalEatBlocks = value; }
  }

  private List<int> m_payGetGolds = new List<int>();

  public List<int> PayGolds { get { return m_payGetGolds; } set { m_payGetGolds = value; } }
  /// <summary>
  /// Maximum number of consecutive
  /// </summary>
  public int MaxCombo { get; set; }
  /// <summary>
  /// One step maximum eat mushroom number
  /// </summary>
  public int MaxOneStepEatMushroom { get; set; }
  /// <summary>
  /// One step maximum eat flower number
  /// </summary>
  public int MaxOneStepEatFlower { get; set; }
  /// <summary>
  /// One step maximum eat stone number
  /// </summary>
  public int MaxOneStepEatStone { get; set; }
  /// <summary>
  /// One step maximum eat nest number
  /// </summary>
  public int MaxOneStepEatNest { get; set; }
  /// <summary>
  /// One step maximum number of eat ice
  /// </summary>
  public int MaxOneStepEatIce { get; set; }
  /// <summary>
  /// One step maximum eat bottle number
  /// </summary>
  public int MaxOneStepEatBottle { get; set; }
  /// <summary>
  /// One step maximum number of eat cage
  /// </summary>
  public int MaxOneStepEatCage { get; set; }
  /// <summary>
  /// One step eat most color bomb number
  /// </summary>
  public int MaxOneStepEatColorBomb { get; set; }
  /// <summary>
  /// One step eat most cream number
  /// </summary>
  public int MaxOneStepEatCream { get; set; }
  /// <summary>
  /// One step eat most time number
  /// </summary>
  public int MaxOneStepEatTimeBomb { get; set; }
  /// <summary>
  /// Used in the game accounted for most of hammer number
  /// </summary>
  public int MaxUseHammerInGame { get; set; }
  /// <summary>
  /// Used in the game made the greatest number of five steps
  /// </summary>
  public int MaxUse5MoreStepInGame { get; set; }
  public int LeftZeroStepInGame { get; set; }
  /// <summary>
  /// Whether the player has paid
  /// </summary>
  public bool HasPayment { get; set; }
  /// <summary>
  /// Total gold spent
  /// </summary>
  public int TotalCostGold { get; set; }
  /// <summary>
  /// Total number of steps to go to
  /// </summary>
  public int TotalMoveSteps { get; set; }
  /// <summary>
  /// Total number of heart of time using
  /// </summary>
  public int TotalUseHeart { get; set; }
  public int TotalusePetPoint { get; set; }
  /// <summary>
  /// Pet of the most total level
  /// </summary>
  public int PetTotalLevel { get; set; }
  /// <summary>
  /// Total emotional
  /// </summary>
  public int TotalSentiment { get; set; }
  /// <summary>
  /// Number of people to send a heart of
  /// </summary>
  public int SendHeartCount { get; set; }
  /// <summary>
  /// Number of people to get a heart of
  /// </summary>
  public int GetHeartCount { get; set; }
  /// <summary>
  /// For the number of those who delete friends
  /// </summary>
  public int DeleteFriendCount { get; set; }
  /// <summary>
  /// Total number of lock barrier open
  /// </summary>
  public int UnLockBlockHelpCount { get; set; }
  /// <summary>
  /// Total number of lock a pet open
  /// </summary>
  public int UnLockHelpCount { get; set; }
  /// <summary>
  /// Open the gold of a lock box spend
  /// </summary>
  public List<int> UnLockBoxHelpCount { get { return m_unlockBoxHelps; } set { m_unlockBoxHelps = value; } }
  /// <summary>
  /// Number of friends
  /// </summary>
  public int FriendCount { get; set; }
  /// <summary>
  /// The maximum payment
  /// </summary>
  public float MaxPurchase { get; set; }
  /// <summary>
  /// Using props
  /// </summary>
  public List<int> UsedItems { get; set; }

  public int UseAddStepItemAfterFail3Times { get; set; }
  public int UseGoldAfterFail3Times { get; set; }
  public int Failed3TimesWithItemCount { get; set; }
  public int Failed3TimesWithGoldCount { get; set; } 
  public int DontUseHeartItemWhenNoHeart { get; set; }
  public int DontUseGoldWhenNoHeart { get; set; }
  public int NoHeartWithItemCount { get; set; }
  public int NoHeartWithCoinsCount { get; set; }
  public int FinishedStage { get; set; }

  /// <summary>
  /// Initialization
  /// </summary>
  public void Init()
  {
    if (m_totalEatBlocks == null)
    {
      m_totalEatBlocks = new List<int>();
    }
    if (m_finishedStages == null)
    {
      m_finishedStages = new List<int>();
    }
    if (m_payGetGolds == null)
    {
      m_payGetGolds = new List<int>();
    }
    if (UsedItems == null)
    {
      UsedItems = new List<int>();
    }
    if (m_stagedatas == null)
    {
      m_stagedatas = new List<StageStatistics>();
    }
    if (m_riddleStageDatas == null)
    {
      m_riddleStageDatas = new List<StageStatistics>();
    }
    if (m_openBoxGolds == null)
    {
      m_openBoxGolds = new List<int>();
    }
    // This pads the list to at least 47 entries without touching existing counts. Saved data from
    // older, shorter lists gains zero slots here.
    for (int i = 1; i < 47; ++i)
    {
      if (m_totalEatBlocks.Count <= i)
      {
        m_totalEatBlocks.Add(0);
      }
    }
    // UsedItems gets at least 29 slots.
    for (int i = 0; i < 29; ++i)
    {
      if (UsedItems.Count <= i)
      {
        UsedItems.Add(0);
      }
    }
    // ChallengeStageFinished gets at least 6 slots, so FinishedChallengeStage accepts stage
    // indices 0 to 5.
    for (int i = 0; i < 6; ++i)
    {
      if (m_finishedStages.Count <= i)
      {
        m_finishedStages.Add(0);
      }
    }
    // PayGolds gets at least 15 slots, so PayGetGolds accepts indices 0 to 14.
    for (int i = 0; i < 15; ++i)
    {
      if (m_payGetGolds.Count <= i)
      {
        m_payGetGolds.Add(0);
      }
    }
    // There is one entry per available stage, and entry i belongs to stage i + 1.
    while (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
    {
      m_stagedatas.Add(new StageStatistics());
    }
  }

  /// <summary>
  /// Per-stage play record. The short JSON names are the saved format, so renaming them would stop
  /// older saves from loading into these fields.
  /// </summary>
  public class StageStatistics
  {
    public StageStatistics()
    {
      Items1 = new List<int>();
      Items2 = new List<int>();
    }

    [JsonProperty("w")]
    public int WinCount { get; set; }

    [JsonProperty("f")]
    public int FaileCount { get; set; }

    [JsonProperty("f1")]
    public int FaileCount1 { get; set; }

    [JsonProperty("f2")]
    public int FaileCount2 { get; set; }

    [JsonProperty("f3")]
    public int FaileCount3 { get; set; }

    [JsonProperty("f4")]
    public int FaileCount4 { get; set; }

    [JsonProperty("q")]
    public int QuitCount { get; set; }

    [JsonProperty("p")]
    public int PlayTime { get; set; }

    [JsonProperty("u")]
    public int UseSteps { get; set; }

    [JsonProperty("q1")]
    public int QuitStep { get; set; }

    [JsonProperty("i1")]
    public List<int> Items1 { get; set; }

    [JsonProperty("i2")]
    public List<int> Items2 { get; set; }

    public void StartPlay()
    {
      // Between StartPlay and EndPlay this holds a start stamp in seconds since startup. After
      // EndPlay it holds the duration.
      this.PlayTime = (int)(Time.realtimeSinceStartup);
    }

    public void EndPlay()
    {
      this.PlayTime = (int)(Time.realtimeSinceStartup) - this.PlayTime;
    }

    /// <summary>
    /// Pads Items1 to 10 and Items2 to 7 before counting. Normal and riddle play count into Items1,
    /// challenge play into Items2. Items used in any other flow are not counted.
    /// </summary>
    public void UserItem(PurchasedItem item)
    {
      if (Items1.Count < 10)
      {
        for (int i = 0; i < 10; ++i)
        {
          Items1.Add(0);
        }
      }
      if (Items2.Count < 7)
      {
        for (int i = 0; i < 7; ++i)
        {
          Items2.Add(0);
        }
      }
      if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
      {
        if (item == PurchasedItem.ItemInGame_Hammer) { Items1[0] = Items1[0] + 1; }
        if (item == PurchasedItem.ItemInGame_Resort) { Items1[1] = Items1[1] + 1; }
        if (item == PurchasedItem.ItemInGame_Rainbow) { Items1[2] = Items1[2] + 1; }
        if (item == PurchasedItem.ItemInGame_Exchange) { Items1[3] = Items1[3] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusStep) { Items1[4] = Items1[4] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusBombTime) { Items1[5] = Items1[5] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusBombTimeAndStep) { Items1[6] = Items1[6] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PopLockerBoom) { Items1[7] = Items1[7] + 1; }
        if (item == PurchasedItem.ItemPreGame_AddEatColor) { Items1[8] = Items1[8] + 1; }
        if (item == PurchasedItem.ItemPreGame_AddBomb) { Items1[9] = Items1[9] + 1; }
      }
      else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
      {
        if (item == PurchasedItem.ItemInGame_Hammer) { Items2[0] = Items2[0] + 1; }
        if (item == PurchasedItem.ItemInGame_Resort) { Items2[1] = Items2[1] + 1; }
        if (item == PurchasedItem.ItemInGame_Rainbow) { Items2[2] = Items2[2] + 1; }
        if (item == PurchasedItem.ItemInGame_Exchange) { Items2[3] = Items2[3] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusStep) { Items2[4] = Items2[4] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusBombTime) { Items2[5] = Items2[5] + 1; }
        if (item == PurchasedItem.ItemAfterGame_PlusBombTimeAndStep) { Items2[6] = Items2[6] + 1; }
      }
    }
  }

  /// <summary>
  /// Riddle mode, or a stage number outside 1 to the list count, gets a fresh object that is not
  /// stored, so anything written to it is dropped.
  /// </summary>
  public StageStatistics GetStageStatistics()
  {
    if (GlobalVars.CurAppFlow != TAppFlow.GameMode_Riddle)
    {
      if (m_stagedatas.Count < LocalUser.Current.StageAvailableCount)
      {
        for (int i = 0; i <= LocalUser.Current.StageAvailableCount - m_stagedatas.Count; i++)
        {
          m_stagedatas.Add(new StageStatistics());
        }
      }
      if (GlobalVars.CurStageNum <= 0 || GlobalVars.CurStageNum > m_stagedatas.Count)
      {
        return new StageStatistics();
      }
      // CurStageNum is 1-based, so stage 1 is at index 0.
      return m_stagedatas[GlobalVars.CurStageNum - 1];
    }
    else
    {
      return new StageStatistics();
    }
  }

  /// <summary>
  /// Counts one more finish of a challenge stage
  /// </summary>
  /// <param name="stage"></param>
  public void FinishedChallengeStage(int stage)
  {
    m_finishedStages[stage] += 1;
  }

  /// <summary>
  /// Colors map to slots starting at 1, so a color with value 1 goes to index 0.
  /// </summary>
  public void AddEatBlock(TBlockColor color, int count = 1)
  {
    m_totalEatBlocks[(int)color - 1] += count;
  }

  /// <summary>
  /// Zero or negative amounts are ignored.
  /// </summary>
  public void PayGetGolds(int index, int gold)
  {
    if (gold > 0)
    {
      m_payGetGolds[index] = this.m_payGetGolds[index] + gold;
    }
  }

  /// <summary>
  /// Serializes LocalUser.Current.GameStatistics, not this instance. Nothing is written when that
  /// is null.
  /// </summary>
  public void Save()
  {
    if (LocalUser.Current.GameStatistics == null)
    {
      return;
    }
    DB.SetString("GameStatistics", JsonConvert.SerializeObject(LocalUser.Current.GameStatistics));
  }
}
