/*
 * Drives the in-game heads-up panel: level label, hammer count, collect-target slots with their
 * counts, a circular energy gauge, the remaining-move label with a low-moves warning, and the gold
 * counter. OnCreate caches the child widgets once. Reset must run at stage start so InitTargets
 * picks the slot group matching the target count; CollectFlyToDestination, Refresh and
 * GetCollectTrans then index that group. OnUpdate moves the displayed energy toward currentEnergy
 * one point per frame. Using the hammer takes two steps: OnBombBtn arms it and darkens the screen,
 * then SelectTarget plays the effect and, half a second later, removes the block, spends one
 * hammer and restores the screen through HideUseItemState.
 */
using UnityEngine;
using GameAnalyticsSDK;
using System.Collections.Generic;
using System;
using GameAnalyticsSDK.Wrapper;

public class UIGameHead : UIWindow
{

    private Transform m_trans;
    /// <summary>
    /// Four prebuilt slot groups, one for each possible target count: group i holds i+1 slots, so a
    /// stage with three targets uses group 2 and its three slots.
    /// </summary>
    Transform[] m_collectTrans = new Transform[4];
    Transform[][] m_collects = new Transform[4][];
    Animation[][] m_collectAnim = new Animation[4][];
  
    /// <summary>
    /// Slots and animations of the group chosen by InitTargets, indexed by collect target index;
    /// only assigned once InitTargets has seen at least one target.
    /// </summary>
    Transform[] m_curTargets;
    Animation[] m_curCollectAnim;
    Transform m_collectGoldTrans;
    Transform m_bombPlus;

    UISprite m_engergyProgress;
    UILabel m_moveStepNum;
    UILabel m_moveStepNum2;
    UILabel m_levelTxt;
    UILabel m_bombNum;
    UILabel m_collectGoldTxt;
    UILabel m_seed;
    Animator m_energyAni;
    Animation m_moveStepAni;
    Transform m_itemBoard;

    Transform m_energyFront;
    Transform m_energyStart;
    Animation m_collectBoardAnim;
    /// <summary>
    /// Every UITweener found under the gold counter, restarted together by AddCollectGold.
    /// </summary>
    List<UITweener> m_collectGoldAnim = new List<UITweener>();
    TweenAlpha m_dark;
    ParticleSystem m_itemEffect;

    int m_bgHeight;
    /// <summary>
    /// Energy value currently drawn; it climbs toward currentEnergy by one step per frame.
    /// </summary>
    int m_showingEnergy;
    int m_collectTotal;
    /// <summary>
    /// Target energy; values above 100 still draw a full gauge.
    /// </summary>
    public int currentEnergy;
  
    int m_collectGold;
    /// <summary>
    /// Set while a hammer hit is pending, so SelectTarget ignores further taps during the 0.5
    /// second delay.
    /// </summary>
    bool m_isItemUsed;
    public override UIWindowManager.Anchor GetDefaultAnchor()
    {
        return UIWindowManager.Anchor.Left;
    }
    public override WindowCamera GetDefaultCamera()
    {
        return WindowCamera.GameCamera;
    }
    public override void OnCreate()
    {
        base.OnCreate();
        m_trans = GetChildComponent<Transform>("BG");
        m_engergyProgress = GetChildComponent<UISprite>("EnergyProgress");
        m_moveStepNum = GetChildComponent<UILabel>("MoveStep");
        m_levelTxt = GetChildComponent<UILabel>("LevelTxt");
        m_bombNum = GetChildComponent<UILabel>("BombNum");
        m_seed = GetChildComponent<UILabel>("SeedTxt");
        m_energyAni = GetChildComponent<Animator>("EnergyItemGroup");
        m_bombPlus = GetChildComponent<Transform>("BombPlus");
        m_itemBoard = GetChildComponent<Transform>("ItemBoard");

        m_energyFront = GetChildComponent<Transform>("EnergyBoard/EnergyItemGroup/EnergyBgGroup/EnergyFront");
        m_energyStart = GetChildComponent<Transform>("EnergyBoard/EnergyItemGroup/EnergyBgGroup/EnergyProgressStart");

        m_dark = GetChildComponent<TweenAlpha>("InfoBoard/Dark");
        m_itemEffect = GetChildComponent<ParticleSystem>("InfoBoard/ItemEffect");

        m_moveStepAni = m_moveStepNum.GetComponent<Animation>();

        // Second label under the move count, shown only during the low-moves warning.
        m_moveStepNum2 = m_moveStepNum.transform.GetChild(0).GetComponent<UILabel>();

        Transform collectBoard = GetChildComponent<Transform>("CollectBoard");
        m_collectBoardAnim = collectBoard.GetComponent<Animation>();
        m_collectGoldTrans = collectBoard.transform.Find("CollectGold");
        m_collectGoldTxt = m_collectGoldTrans.FindChild<UILabel>("Num/CollectNum");
        for (int i = 0; i < 4; i++)
        {
            m_collectTrans[i] = collectBoard.Find("TargetObjs/Collect" + (i + 1));
            // Group i gets i+1 slots taken from the first i+1 children of Collect(i+1); each
            // slot's CollectImg animation stays disabled until CollectFlyToDestination enables it.
            m_collects[i] = new Transform[i+1];
            m_collectAnim[i] = new Animation[i+1];
            for (int j = 0; j < m_collects[i].Length; j++)
            {
                m_collects[i][j] = m_collectTrans[i].GetChild(j);
                m_collectAnim[i][j] = m_collects[i][j].FindChild<Animation>("CollectImg");
                m_collectAnim[i][j].enabled = false;
            }
        }

        AddChildComponentMouseClick("BombBtn", OnBombBtn);

        // Walks the whole gold counter subtree so nested tweeners are included.
        LoadCollectGoldAnim(m_collectGoldTrans);

        m_seed.gameObject.SetActive(false);
    }
    public override void OnShow()
    {
        base.OnShow();
        m_levelTxt.text = string.Format(Localization.Get("UILevel"), GlobalVars.CurStageNum);
        RefreshItemNum();
        m_isItemUsed = false;
    }
    public override void OnUpdate()
    {
        base.OnUpdate();
        // Only increases are animated: going from 0 to 40 takes 40 frames, while a drop waits
        // until ForceSetEnergy sets both values together.
        if (m_showingEnergy < currentEnergy)
        {
            m_showingEnergy++;
            RefreshEnergy();
        }
    }
    /// <summary>
    /// Depth-first walk that collects and disables each tweener, so they play only when
    /// AddCollectGold triggers them.
    /// </summary>
    void LoadCollectGoldAnim(Transform trans)
    {
        UITweener tw = trans.GetComponent<UITweener>();
        if (tw != null)
        {
            m_collectGoldAnim.Add(tw);
            tw.enabled = false;
        }
        for (int i = 0; i < trans.childCount; i++)
        {
            LoadCollectGoldAnim(trans.GetChild(i));
        }
    }
    public void RefreshItemNum()
    {
        GameUserItemManager.GameUserItem bombItem = GameUserItemManager.Instance.GetItem(PurchasedItem.ItemInGame_Hammer);
        // A count of zero or less shows the plus icon instead of the number.
        m_bombNum.gameObject.SetActive(bombItem.Count > 0);
        m_bombPlus.gameObject.SetActive(bombItem.Count <= 0);
        if (bombItem.Count > 0)
        {
            m_bombNum.text = bombItem.Count.ToString();
        }
    }

    public void CollectFlyToDestination(int collectindex, string spriteName)
    {
        
        
        // A hidden panel skips the animation and the count refresh entirely.
        if (!Visible)
        {
            return;
        }
        CollectData cd = GameLogic.Singleton.PlayingStageData.CollectTargets[collectindex];
        // The runtime UICount is compared with the stage definition's required count; reaching it
        // shows the Finish mark on that slot.
        if (cd.UICount >= GlobalVars.CurStageData.CollectTargets[collectindex].CollectCount)
        {
            m_curTargets[collectindex].Find("Finish").gameObject.SetActive(true);
        }
        m_curCollectAnim[collectindex].enabled = true;
        m_curCollectAnim[collectindex].Play("UIStarFall");
        // Rewinding to time 0 and sampling applies the first frame at once, even if the clip was
        // already mid-play.
        m_curCollectAnim[collectindex]["UIStarFall"].time = 0.0f;
        m_curCollectAnim[collectindex].Sample();

        Refresh();
    }
    void InitTargets()
    {
        List<CollectData> showingCollects = new List<CollectData>();
        int i;
        for (i = 0; i < GameLogic.Singleton.PlayingStageData.CollectTargets.Count; i++)
        {
            showingCollects.Add(GameLogic.Singleton.PlayingStageData.CollectTargets[i]);
        }
        // The number of targets picks the slot group: two targets show Collect2 and its two slots,
        // so counts from 1 to 4 each have a matching group.
        m_collectTotal = showingCollects.Count;
        for (i = 0; i < m_collectTrans.Length; i++)
        {
            m_collectTrans[i].gameObject.SetActive(false);
        }
        // With no targets every group stays hidden and m_curTargets keeps its earlier value.
        if (m_collectTotal == 0)
        {
            return;
        }
        m_collectTrans[m_collectTotal - 1].gameObject.SetActive(true);
        m_curTargets = m_collects[m_collectTotal - 1];
        m_curCollectAnim = m_collectAnim[m_collectTotal - 1];
        for (int j = 0; j < showingCollects.Count; j++)
        {
            SetCollectTargetInfo(m_curTargets[j], showingCollects[j]);
        }

        List<CollectData> hidingCollects = new List<CollectData>();
        if (GameLogic.Singleton.PlayingStageData.GetStageType() == StageType.RandomTarget)
        {
            for (int j = 0; j < showingCollects.Count; j++)
            {
                if (showingCollects[j].State == CollectState.Hiding)
                {
                    hidingCollects.Add(showingCollects[j]);
                }
            }
            for (int j = showingCollects.Count - 1; j >= 0; j--)
            {
                if (showingCollects[j].State == CollectState.Hiding)
                {
                    showingCollects.RemoveAt(j);
                }

            }
        }
        else
        {
            for (int j = 0; j < showingCollects.Count; j++)
            {
                hidingCollects.Add(showingCollects[j]);
            }
            showingCollects.Clear();
        }

    }
    
    /// <summary>
    /// Sets the slot icon from the target's block color and clears any Finish mark left from a
    /// previous stage.
    /// </summary>
    void SetCollectTargetInfo(Transform trans, CollectData collectData)
    {
        UISprite sp = trans.FindChild<UISprite>("CollectImg");
        sp.spriteName = GameUtil.GetCollectIconSpriteName(collectData.BlockColor);
        trans.Find("Finish").gameObject.SetActive(false);
    }
    /// <summary>
    /// Prepares the panel for a new stage: hides the energy caps until energy becomes nonzero,
    /// switches the collect board back to the target view, resets gold to the base amount, rebuilds
    /// the slots, zeroes energy, clears the dark overlay and item particles, and writes the seed
    /// into the hidden seed label.
    /// </summary>
    public void Reset(int seed)
    {
        m_energyFront.gameObject.SetActive(false);
        m_energyStart.gameObject.SetActive(false);
        m_collectBoardAnim.Play("Target2Coin");
    
        m_collectGold = CustomConfig.LevelPassBaseGold;
        m_collectGoldTxt.text = m_collectGold.ToString();
        InitTargets();
        ForceSetEnergy(0);

        m_dark.ResetToBeginning();
        m_dark.enabled = false;
        // Alpha is forced to zero along with the tween reset, so no darkness remains from an item
        // use that was cut short.
        m_dark.GetComponent<UISprite>().color = new Color(0, 0, 0, 0);
        ParticleSystem.EmissionModule em = m_itemEffect.emission;
        em.enabled = false;
        m_seed.text = seed.ToString();
    }
    public void Refresh()
    {
        // Nothing to draw when the stage definition has no targets.
        if (GlobalVars.CurStageData.CollectTargets.Count == 0)
        {
            return;
        }
        StageType stageType = GameLogic.Singleton.PlayingStageData.GetStageType();
        // Counts are written only for stages other than RandomTarget; slot i shows the runtime
        // UICount and the definition's CollectCount, e.g. 3 and 10.
        if (stageType != StageType.RandomTarget)
        {
            for (int i = 0; i < m_curTargets.Length; i++)
            {
                UILabel num = m_curTargets[i].transform.FindChild<UILabel>("CollectNum");
                UILabel total = m_curTargets[i].transform.FindChild<UILabel>("CollectTotal");
                num.text = GameLogic.Singleton.PlayingStageData.CollectTargets[i].UICount.ToString();
                total.text = GlobalVars.CurStageData.CollectTargets[i].CollectCount.ToString();
            }
        }


    }
    public bool CanCollect(int index)
    {
        List<CollectData> collect = GameLogic.Singleton.PlayingStageData.CollectTargets;
        return collect[index].State == CollectState.Collecting;
    }
    public Transform GetCollectTrans(int index)
    {
        // Returns the CollectImg child of that slot in the group chosen by InitTargets.
        return m_curTargets[index].transform.Find("CollectImg");
    }
    public Transform GetCollectGoldTrans()
    {
        return m_collectGoldTrans;
    }
    public Transform GetBossTrans()
    {
        return m_trans;
    }
    public Transform GetBossSkillTrans()
    {
        return null;
    }

    public Transform GetPetCollectImgTrans(TBlockColor color)
    {
        return null;
    }
    public void ForceSetEnergy(int e)
    {
        // Setting both values skips the per-frame climb, so the gauge jumps straight to e.
        currentEnergy = e;
        m_showingEnergy = e;
        RefreshEnergy();
    }
    public void RefreshEnergy()
    {
        // The front and start caps are only switched on here; Reset is what hides them again.
        if (currentEnergy != 0)
        {
            if (!m_energyFront.gameObject.activeSelf)
            {
                m_energyFront.gameObject.SetActive(true);
            }

            if (!m_energyStart.gameObject.activeSelf)
            {
                m_energyStart.gameObject.SetActive(true);
            }
        }
        // Energy maps to a fill between 0 and 1 by dividing by 100 and clamping the top: 45 gives
        // 0.45, 130 gives 1.
        float progress = m_showingEnergy / 100.0f;
        if (progress > 1.0f)
        {
            progress = 1.0f;
        }
        m_engergyProgress.fillAmount = progress;

        // The front cap turns with the fill around Z: a fill of 0.45 rotates it 162 degrees.
        float rotZ = progress * 360.0f;
        m_energyFront.localRotation = Quaternion.Euler(0, 0, rotZ);
      

    }
    public void OnChangeStep(int curStep)
    {
        Debug.Log("MyLog: curStep"+curStep);
        m_moveStepNum.text = curStep.ToString();
        // Above 5 moves, or outside active play, the warning clip is held at its first frame with
        // zero speed and the second label is hidden; at 5 or fewer during play the speed goes back
        // to 1 and the second label shows the count.
        if (curStep > 5 || !GameLogic.Singleton.IsPlayingGameFlow())
        {
            m_moveStepAni["MovesWarning"].time = 0.0f;
            m_moveStepAni["MovesWarning"].speed = 0.0f;
            m_moveStepAni.Sample();
            m_moveStepNum2.gameObject.SetActive(false);
            return;
        }
        m_moveStepAni["MovesWarning"].speed = 1.0f;
        
        m_moveStepNum2.gameObject.SetActive(true);
        m_moveStepNum2.text = curStep.ToString();
    }

    void OnBombBtn()
    {
        // Ignored during the FTUE flow and whenever the game is not in a playing flow.
        if (GameLogic.Singleton.GetGameFlow() == TGameFlow.EGameState_FTUE)
        {
            return;
        }
        if (!GameLogic.Singleton.IsPlayingGameFlow())
        {
            return;
        }
        // With hammers in stock it only arms the item: sets GlobalVars.UsingItem, starts the
        // particle emission and darkens the background and the panel; with none it opens the
        // purchase window.
        if (GameUserItemManager.Instance.GetItemCount(PurchasedItem.ItemInGame_Hammer) > 0)
        {
            Util.PlaySound("Button");
            GlobalVars.UsingItem = PurchasedItem.ItemInGame_Hammer;
            ParticleSystem.EmissionModule em = m_itemEffect.emission;
            em.enabled = true;
            UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowDark();
            m_dark.gameObject.SetActive(true);
            m_dark.ResetToBeginning();
            m_dark.PlayForward();
        }
        else
        {
            UIGetItem.Show(PurchasedItem.ItemInGame_Hammer, "BuyInGameItem", false, false);
        }
 
    }
   
    /// <summary>
    /// Applies the armed item at a board position; only the hammer has an action here, other items
    /// do nothing.
    /// </summary>
    public void SelectTarget(Position pos)
    {
        if (m_isItemUsed)
        {
            return;
        }
        GameUserItemManager.GameUserItem ge
            = GameUserItemManager.Instance.GetItem(GlobalVars.UsingItem);
        // Requires at least one of the armed item in stock.
        if (ge.Count > 0)
        {
            GameLogic.Singleton.ClearHelpPoint();
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
            {
                AddEffect("Effects/ItemHammer", pos);
                m_isItemUsed = true;
                // Block removal waits 0.5 seconds after the hammer effect starts; the callback
                // then spends the item, sends analytics, refreshes the count label and clears the
                // armed state.
                Timer.AddDelayFunc(0.5f, () =>
                    {
                        GameLogic.Singleton.HammerEat(pos);
                        GameUserItemManager.Instance.UseItem(PurchasedItem.ItemInGame_Hammer, 1);
                        if (GameEnviroment.Instance.EnableGA)
                        {
                            // Reports a third of the item's configured price with integer
                            // division: a price of 10 reports 3. GlobalVars.UsingItem is still
                            // read here, so it is cleared only after these events.
                            int price = CapsConfig.GameItems[(int)GlobalVars.UsingItem].Price / 3;
                            GA_Wrapper.AddDesignEvent("UseItemByItem:" + GlobalVars.UsingItem.ToString(), price);
                            GA_Wrapper.AddDesignEvent("UseItemByStage:" + GlobalVars.CurStageNum, price);
                            // The resource name is the item name with underscores removed.
                            GA_Wrapper.AddResourceEvent(GAResourceFlowType.Sink, GlobalVars.UsingItem.ToString().Replace("_", string.Empty), 1.0f, "UseInGame", "UseInGame");
                        }
                        RefreshItemNum();
                        GlobalVars.UsingItem = PurchasedItem.None;
                        // Clearing the flag last lets SelectTarget accept the next use.
                        m_isItemUsed = false;
                        HideUseItemState();
                    });
            }
        }
    }
    public Transform GetEnergyTrans()
    {
        return m_energyAni.transform;
    }
    public Animator GetEnergyAni()
    {
        return m_energyAni;
    }
    /// <summary>
    /// Rewinding and sampling before playing makes Target2Coin2 start from its first frame.
    /// </summary>
    public void CollectGoldState()
    {
        m_collectBoardAnim["Target2Coin2"].time = 0;
        m_collectBoardAnim.Sample();
        m_collectBoardAnim.Play("Target2Coin2");
    }
    public void AddCollectGold()
    {
        // Each call adds one gold to the counter that Reset set to the base amount.
        m_collectGold++;
        m_collectGoldTxt.text = m_collectGold.ToString();
        // Restarts every tweener under the gold counter from the beginning, so each addition
        // retriggers the animation even while one is running.
        for (int i = 0; i < m_collectGoldAnim.Count; i++)
        {
            m_collectGoldAnim[i].ResetToBeginning();
            m_collectGoldAnim[i].PlayForward();
        }
    }
    void AddEffect(string name, Position pos)
    {
        // Loads the prefab from Resources, parents it under the item board at the block's board
        // coordinates with Y negated, and destroys it after 3 seconds.
        UnityEngine.Object effect = Resources.Load(name);
        GameObject obj = Instantiate(effect) as GameObject;
        obj.transform.parent = m_itemBoard;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(GameLogic.Singleton.GetBlockX(pos.x), -GameLogic.Singleton.GetBlockY(pos.y));
        Timer.AddDelayFunc(3.0f, () =>
            {
                Destroy(obj);
            });
    }
    /// <summary>
    /// Undoes the arming done by OnBombBtn: lightens the background, clears UsingItem, reverses the
    /// dark tween and stops the particle emission.
    /// </summary>
    public void HideUseItemState()
    {
        UIWindowManager.Singleton.GetUIWindow<UIGameBackground>().ShowLight();
        GlobalVars.UsingItem = PurchasedItem.None;
        m_dark.PlayReverse();
        ParticleSystem.EmissionModule em = m_itemEffect.emission;
        em.enabled = false;
    }
    public Transform GetMoveStepTrans()
    {
        return m_moveStepNum.transform;
    }
}
