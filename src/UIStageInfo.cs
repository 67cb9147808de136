/*
 * Pre-game window for the current stage. It shows the stage number, the stage's collect targets
 * and a row of pre-game item buttons the player can toggle before pressing Play or Retry. The
 * static Show, ShowRetry and ShowExtension set the retry and guide flags, the heart icon and the
 * button text on the shared instance, then pop it up. OnShow reads the stage, fills the target
 * board and the item row, blurs the map and, on a retry, shows an ad, sends analytics and shows
 * the failed animation. The item buttons are cloned once from a hidden template and reused after
 * that. After three or four recorded failures a pointer recommends an item, and reaching an item's
 * unlock stage can grant a free copy once.
 */
using Facebook.Unity;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class UIStageInfo : UIWindow
{
    private Transform m_reduceHeart;
    /// <summary>
    /// Board k is laid out for k+1 targets; m_targetItems[k, j] is the j-th slot on board k and is
    /// filled only for j &lt;= k.
    /// </summary>
    private Transform[] m_targetBoards = new Transform[4];
    private Transform[,] m_targetItems = new Transform[4, 4];
    private UILabel m_levelNum;
    private UILabel m_playTxt;

    /////////////////////////////////////
    private Transform m_preGameItem;
    /// <summary>
    /// Cloned item buttons, index-aligned with PreGameItem.Items; m_preGameSelect holds each
    /// button's Select marker at the same index.
    /// </summary>
    private System.Collections.Generic.List<Transform> m_preGameItems = new System.Collections.Generic.List<Transform>();
    private System.Collections.Generic.List<Transform> m_preGameSelect = new System.Collections.Generic.List<Transform>();
    
    private System.Collections.Generic.List<CollectData> m_collectData;

    /// <summary>
    /// Set by the static show methods before the popup opens; OnShow uses it to choose between the
    /// retry and plain-show paths.
    /// </summary>
    private bool m_isRetry = false;
    private bool m_guide = true;

    /// <summary>
    /// Blocks a second Play press from starting the game twice; OnShow clears it.
    /// </summary>
    private bool m_gotoGame = false;

    public UIStageInfo()
    {
        
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_reduceHeart = GetChildComponent<Transform>("ReduceHeart");
        m_levelNum = GetChildComponent<UILabel>("LevelNum");
        m_preGameItem = GetChildComponent<Transform>("PreGameItem");
        m_playTxt = GetChildComponent<UILabel>("PlayTxt");

        AddChildComponentMouseClick("CloseBtn", OnCloseBtn);
        AddChildComponentMouseClick("PlayBtn", OnPlayBtn);
        m_preGameItem.gameObject.SetActive(false);

        var target = GetChildComponent<Transform>("TargetItem");
        // Child num of TargetItem is the board for num+1 targets, and its slots are named Item1 to
        // Item(num+1).
        for (int num = 0; num < target.childCount; num++)
        {
            m_targetBoards[num] = target.GetChild(num);
            for (int count = 0; count < num + 1; count++)
            {
                m_targetItems[num, count] = m_targetBoards[num].Find("Item" + (count+1));
            }
        }

        ftuePointer = GetChildComponent<Transform>("FTUEPointer");
    }

    public override void OnShow()
    {
        base.OnShow();

        // UnlockFTUE reads GlobalVars.CurStageNum as it stands before the next line resets it from
        // StageAvailableCount, so the 10000-offset value UnlockFTUE may set does not last past
        // this point.
        UnlockFTUE();

        GlobalVars.CurStageNum = LocalUser.Current.StageAvailableCount;
        // The number of targets loaded here picks which board RefreshItems shows.
        m_collectData = StageData.LoadStageTarget(GlobalVars.CurStageNum);

        m_levelNum.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);

        RefreshItems();
        RefreshPreGameItems();
        RefreshPreGameItemSelect();
        MapGlobal.Blur(true);
        CameraEffectManager.Singleton.BlurGameArea(true, false, true);

		// On a retry, the ad event uses a three-digit stage number, so stage 7 logs
		// "Ads:ShowInsertAd:fail:007". The fail events are sent only in the normal game flow, and
		// they include the stored try count.
		if (m_isRetry)
        {
            UIStageWin.ShowAds("fail", () => {
                if (GameEnviroment.Instance.EnableGA) {
                    GA_Wrapper.AddDesignEvent(string.Format("Ads:ShowInsertAd:fail:{0:D3}", GlobalVars.CurStageNum));
                }
            });
            int try_times = DB.GetInt("StageTryTime");
            if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal && GameEnviroment.Instance.EnableGA) {
                GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Fail:Step", GlobalVars.CurStageNum));
                GA_Wrapper.AddDesignEvent(string.Format("Stage:{0}:Fail,TryTime:{1}", GlobalVars.CurStageNum, try_times));
                GameStat.GALevelProgressEvent(GameAnalyticsSDK.GAProgressionStatus.Fail);
            }
        }
        else if (LocalUser.Current.StageAvailableCount == 2) {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Clicked);
        }

        m_gotoGame = false;
        // CheckGuide runs after the item row is refreshed, because ShowGuide reparents the pointer
        // onto entries of m_preGameItems.
        CheckGuide();

        // The failed animation is opened only on a retry and only if it isn't showing already;
        // OnHide closes it again.
        if (m_isRetry && false == UIWindowManager.Singleton.IsVisible<UIFailedAnim>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFailedAnim>().ShowWindow();
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        Debug.Log("MyLog: UIStageInfo_OnHide");
        HudManager.Instance.ShowInterAd(GetType().Name, 20);
        MapGlobal.Blur(false);
        CameraEffectManager.Singleton.BlurGameArea(false,false, false);

        if (UIWindowManager.Singleton.IsVisible<UIFailedAnim>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIFailedAnim>().HideWindow(true);
        }
    }

    private void RefreshItems()
    {
        for (int num = 0; num < m_targetBoards.Length; num++)
        {
            m_targetBoards[num].gameObject.SetActive(false);
        }
        // The board index is the target count minus one. For example, three targets show board 2
        // and fill its slots 0, 1 and 2.
        int n = m_collectData.Count - 1;
        m_targetBoards[n].gameObject.SetActive(true);
        for (int count = 0; count < m_collectData.Count; count++)
        {
            RefreshTargetItem(m_targetItems[n, count], m_collectData[count]);
        }
    }

    public static void Show()
    {
        // The item selection is cleared on every open, so no pre-game item stays selected from an
        // earlier stage.
        SingletonClass<PreGameItem>.Singleton.Clear();
        UIStageInfo now = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
        now.m_isRetry = false;
        now.m_guide = true;
        now.m_reduceHeart.gameObject.SetActive(false);
        now.m_playTxt.text = Localization.Get("Play");
        CastleApplication.Singleton.mCurGameState.PopUpWindow(now);
    }
    public static void ShowRetry()
    {
        SingletonClass<PreGameItem>.Singleton.Clear();
        UIStageInfo now = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
        now.m_isRetry = true;
        now.m_guide = true;
        now.m_reduceHeart.gameObject.SetActive(true);
        now.m_playTxt.text = Localization.Get("Retry");
        CastleApplication.Singleton.mCurGameState.PopUpWindow(now);
    }

    /// <summary>
    /// Generalises the two methods above: Show is the same as (false, true), and ShowRetry is the
    /// same as (true, true).
    /// </summary>
    public static void ShowExtension(bool retry, bool guide) {
        SingletonClass<PreGameItem>.Singleton.Clear();
        UIStageInfo now = UIWindowManager.Singleton.GetUIWindow<UIStageInfo>();
        now.m_isRetry = retry;
        now.m_guide = guide;
        now.m_reduceHeart.gameObject.SetActive(retry);
        string loca_key = retry ? "Retry" : "Play";
        now.m_playTxt.text = Localization.Get(loca_key);
        CastleApplication.Singleton.mCurGameState.PopUpWindow(now);
    }

    public static void RefreshTargetItem(Transform trans, CollectData collect)
    {
        UISprite icon = trans.FindChild<UISprite>("Icon");
        UILabel num = trans.FindChild<UILabel>("Num");
        icon.spriteName = GameUtil.GetCollectIconSpriteName(collect.BlockColor);
        num.text = collect.CollectCount.ToString();
    }

    private void OnPlayBtn()
    {
        if (m_gotoGame == true)
        {
            return;
        }
        // With no hearts, the no-more-hearts sub-window opens with its gotoGame flag set. The game
        // is not started and m_gotoGame stays false, so Play can be pressed again.
        if (HeartManager.HeartCount <= 0)
        {
            UINoMoreHearts.gotoGame = true;
            CastleApplication.Singleton.mCurGameState.PopUpSubWindow(UIWindowManager.Singleton.GetUIWindow<UINoMoreHearts>());
            return;
        }
        Debug.Log("MyLog: UIStageInfo_OnPlayBtn interGaming->true");
        FacebookGameObject.interGaming = true;
        HudManager.Instance.ShowHideBanner();
        m_gotoGame = true;
        HeartManager.UseHeart();
        // In the challenge, normal and riddle flows, the game is re-initialised behind the loading
        // screen after this popup closes; from any other flow, LoginState starts the game.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            SingletonClass<AdjustManager>.Singleton.AddCount("life");
            AudioController.StopMusic();
            Util.PlaySound("40Restart");
            UILoadingGame.ShowLoading(() => {
                GameState.Instance.ClosePopUpWindow(true, true);
                GameLogic.Singleton.Init(-1);
                GameLogic.Singleton.StartGame();
            });
        }
        else
        {
            LoginState.Instance.GotoGame();
        }
    }

    private void OnCloseBtn()
    {
        // In a game-mode flow, closing returns to the map; elsewhere it only closes the popup.
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
        {
            GameState.Instance.BackToMap();
            SingletonClass<AdjustManager>.Singleton.AddCount("life");
        }
        else
        {
            LoginState.Instance.ClosePopUpWindow(true, true);
        }
    }
    //////////////////////////////////////
    void RefreshPreGameItems() {
        for (int i = 0; i < SingletonClass<PreGameItem>.Singleton.Items.Length; i++) {
            // Buttons are cloned only when there are fewer than there are items, so each button's
            // position is set once. With offset 115 and 3 items, the start is (3-1)/2*115 = 115,
            // giving x = -115, 0, 115. Because of integer division, 4 items give -115, 0, 115,
            // 230.
            if (m_preGameItems.Count <= i) {
                GameObject obj = m_preGameItem.gameObject.CopyObject(m_preGameItem.parent);
                obj.SetActive(true);
                m_preGameItems.Add(obj.transform);
                int offset = 115;
                m_preGameItems[i].localPosition = new Vector3(offset * i - (SingletonClass<PreGameItem>.Singleton.Items.Length - 1) / 2 * offset, 0f, 0f);
                m_preGameSelect.Add(m_preGameItems[i].Find("Select"));
            }
            // The count, lock and plus widgets are refreshed on every show, even for buttons that
            // already existed.
            RefreshPreGameItem(m_preGameItems[i], SingletonClass<PreGameItem>.Singleton.Items[i], PreGameItemsLocked(i), i);
            // Copies i so that each click closure keeps its own index.
            int index = i;
            // The click handler is set again on every refresh; it replaces the one before.
            m_preGameItems[i].gameObject.AddChildComponentMouseClick(() => {
                _OnPreGameItemClick(index);
            });
        }
    }

    void RefreshPreGameItemSelect() {
        for (int i = 0; i < m_preGameSelect.Count; i++) {
            // Each Select marker mirrors whether its item is currently in use.
            m_preGameSelect[i].gameObject.SetActive(SingletonClass<PreGameItem>.Singleton.IsUse(i));
        }
    }

    static void RefreshPreGameItem(Transform trans, PurchasedItem item, bool locked, int Num) {
        UIButton btn = trans.GetComponent<UIButton>();
        UISprite numBg = trans.FindChild<UISprite>("NumBg");
        UILabel numLabel = trans.FindChild<UILabel>("Num");
        Transform plus = trans.Find("Plus");
        btn.normalSprite = item.ToString();
        trans.name = "PreGameItem" + Num;
        int itemNum = GameUserItemManager.Instance.GetItemCount(item);
        // A locked item hides all count widgets. An owned item shows its count. An unowned item
        // shows the plus sign, which invites a purchase.
        if (locked) {
            numLabel.gameObject.SetActive(false);
            numBg.gameObject.SetActive(false);
            plus.gameObject.SetActive(false);
        }
        else if (itemNum > 0) {
            numLabel.gameObject.SetActive(true);
            numLabel.text = itemNum.ToString();
            numBg.gameObject.SetActive(true);
            plus.gameObject.SetActive(false);
        }
        else {
            numBg.gameObject.SetActive(false);
            plus.gameObject.SetActive(true);
            numLabel.gameObject.SetActive(false);
        }
    }

    bool PreGameItemsLocked(int i) {
        // An item is locked while the current stage is below its unlock level. Locking disables
        // the button and shows its Locked child, and the result is read back from that child.
        if (GlobalVars.CurStageNum < CustomConfig.GameItemsUnlockLevel[i]) {
            m_preGameItems[i].GetComponent<UIButton>().isEnabled = false;
            m_preGameItems[i].Find("Locked").gameObject.SetActive(true);
        }
        else {
            m_preGameItems[i].GetComponent<UIButton>().isEnabled = true;
            m_preGameItems[i].Find("Locked").gameObject.SetActive(false);
        }
        return m_preGameItems[i].Find("Locked").gameObject.activeSelf;
    }

    void _OnPreGameItemClick(int index) {
        // False means the item isn't owned, so the purchase window opens for it. The
        // recommendation analytics are sent only while the guide pointer is showing.
        if (OnPreGameItemClick(index) == false) {
            if (ftuePointer.gameObject.activeSelf && GameEnviroment.Instance.EnableGA) {
                GA_Wrapper.AddDesignEvent("Item:Recommend:Fail3BuyItemStart:" + SingletonClass<PreGameItem>.Singleton.Items[index].ToString());
            }
            UIGetItem.Show(SingletonClass<PreGameItem>.Singleton.Items[index], "BuyPregameItem", true, false);
        }
        else {
            if (ftuePointer.gameObject.activeSelf && GameEnviroment.Instance.EnableGA) {
                GA_Wrapper.AddDesignEvent("Item:Recommend:Fail3UseItem:" + SingletonClass<PreGameItem>.Singleton.Items[index].ToString());
            }
        }
    }

    /// <summary>
    /// Logs a purchase only if it happens while the recommendation pointer is visible.
    /// </summary>
    public void OnPreGameItemPuchased(string item) {
        if (ftuePointer.gameObject.activeSelf && GameEnviroment.Instance.EnableGA) {
            GA_Wrapper.AddDesignEvent("Item:Recommend:Fail3BuyItemSuccess:" + item);
        }
    }

    public bool OnPreGameItemClick(int index) {
        // 引导动画清除
        HideGuide();

        // The guide is hidden on any click, but only an owned item toggles its in-use state;
        // otherwise the caller gets false.
        if (GameUserItemManager.Instance.GetItemCount(SingletonClass<PreGameItem>.Singleton.Items[index]) > 0) {
            SingletonClass<PreGameItem>.Singleton.SetUse(index, !SingletonClass<PreGameItem>.Singleton.IsUse(index));
            RefreshPreGameItemSelect();
            Util.PlaySound("Button");
            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Looked up in OnCreate and moved under whichever item button ShowGuide recommends.
    /// </summary>
    Transform ftuePointer;
    void CheckGuide() {
        int failTimes = DB.GetInt("FailTimes");
        // The recommendation appears only when the stored failure count is exactly 3 or 4 and the
        // show method allowed the guide.
        bool show = failTimes == 3 || failTimes == 4;
        if (m_guide && show) {
            ShowGuide();
        }
        else {
            HideGuide();
        }
    }

    void ShowGuide() {
        // If any item is already in use, the method returns without touching the pointer.
        for (int i = 0; i < SingletonClass<PreGameItem>.Singleton.Items.Length; i++) {
            if (SingletonClass<PreGameItem>.Singleton.IsUse(i)) {
                return;
            }
        }
        PurchasedItem[] items = SingletonClass<PreGameItem>.Singleton.Items;
        Transform p = null;
        // The first item the player owns is recommended. If none is owned, a random index from 0
        // to Length-1 is picked, since the upper bound of Random.Range for integers is exclusive.
        for (int i = 0; i < items.Length; i++) {
            if (GameUserItemManager.Instance.GetItemCount(items[i]) > 0) {
                p = m_preGameItems[i];
                break;
            }
        }

        if (p == null) {
            p = m_preGameItems[Random.Range(0, items.Length)];
        }
         

        // Parenting the pointer to the button and then zeroing its local position places it on
        // that button.
        ftuePointer.parent = p;
        ftuePointer.localPosition = Vector3.zero;
        ftuePointer.gameObject.SetActive(true);
        if (GameEnviroment.Instance.EnableGA) {
            GA_Wrapper.AddDesignEvent("Item:Recommend:Fail3Show");
        }
    }

    void HideGuide() {
        ftuePointer.gameObject.SetActive(false);
    }

    private void UnlockFTUE() {
        // One flag per unlock level, loaded with a default of 0; a value of 1 means that unlock
        // has already been handled.
        int[] unlocked = DB.GetIntArray("Unlock", 0, CustomConfig.GameItemsUnlockLevel.Length);
        for (int i = 0; i < CustomConfig.GameItemsUnlockLevel.Length; i++) {
            // When the stage equals an unlock level and FastStory is off, CurStageNum becomes
            // 10000 plus that level (level 5 gives 10005) and the map FTUE is reloaded. This also
            // runs again on later visits to the same stage.
            if (GlobalVars.CurStageNum == CustomConfig.GameItemsUnlockLevel[i] && !SingletonClass<StoryManager>.Singleton.FastStory) {
                GlobalVars.CurStageNum = 10000 + CustomConfig.GameItemsUnlockLevel[i];

                FtueManager.Instance.ClearFtue();
                FtueManager.Instance.LoadStageFtue(FtueType.Map);
                // On the first visit only, the player gets one copy if they hold none. The flag is
                // then saved whether or not a copy was given, so the grant never repeats.
                if (unlocked[i] != 1) {
                    if (GameUserItemManager.Instance.GetItemCount(SingletonClass<PreGameItem>.Singleton.Items[i]) < 1) {
                        GameUserItemManager.Instance.AddItem(SingletonClass<PreGameItem>.Singleton.Items[i], 1, i);
                        // 道具解锁
                        if (GameEnviroment.Instance.EnableGA) {

                            // Uses the offset stage number, so level 5 logs "10005Stage".
                            string stageStr = string.Format("{0}Stage", GlobalVars.CurStageNum);
                            GA_Wrapper.AddDesignEvent("Item:Unlock" + SingletonClass<PreGameItem>.Singleton.Items[i].ToString());
							GA_Wrapper.AddDesignEvent("UnlockItemByItem:" + SingletonClass<PreGameItem>.Singleton.Items[i].ToString());
							GA_Wrapper.AddDesignEvent("UnlockItemByStage:" + stageStr);
							GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Coins", 0, "InGame", SingletonClass<PreGameItem>.Singleton.Items[i].ToString());

                            // The resource name is the item name with its underscores removed.
                            GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, SingletonClass<PreGameItem>.Singleton.Items[i].ToString().Replace("_", string.Empty), 1, "Unlock", "GameUnlock");

                        }
                    }
                    unlocked[i] = 1;
                    DB.SetIntArray("Unlock", unlocked);
                    Debug.Log(GlobalVars.CurStageNum + "in Unlock");
                }
            }
        }
    }
}
