/*
 * Runs one stage of a grid block game on top of BlockAreaGameMain: it builds the grid and its
 * images, listens to EasyTouch gestures, steps the game each frame, and flies collected items and
 * bonus steps to the header before judging win or fail. Init is the entry point: it calls
 * ClearGame, then InitRes (grid data, backgrounds, touch subscriptions), then InitLogic (stage
 * state, header, StartGame). ClearGame undoes this through ReleaseAll, and m_hasinitLogic makes it
 * run once per Init. m_bAvailable gates per-frame updates, pause and resume. Stage end is checked
 * in OnCollectFinished as each collect flight lands, with m_hasProcessEndFlow letting
 * ProcessStageFinished run once per stage.
 */
using System;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;

public class GameLogic : BlockAreaGameMain
{
    #region 生命周期

    /// <summary>
    /// Singleton is assigned before InitSingleton runs, so it is already non-null during that call;
    /// constructing a second instance throws a plain Exception before InitSingleton is reached.
    /// </summary>
    public GameLogic()
    {
        if (Singleton == null)
        {
            Singleton = this;
        }
        else
        {
            throw new Exception();
        }
        InitSingleton();
    }

    #endregion
   

    #region 字段定义

    /// <summary>
    /// Set true by Init and false by ClearGame; while false, Update, FixedUpdate, PauseGame and
    /// ResumeGame return without doing anything.
    /// </summary>
    bool m_bAvailable = false;
    /// <summary>
    /// Set by InitLogic and cleared by ClearGame, so a second ClearGame with no Init in between
    /// returns at once and ReleaseAll is not repeated.
    /// </summary>
    bool m_hasinitLogic = false;

    public static GameLogic Singleton { get; private set; }

    /// <summary>
    /// Returns this same object typed as its base class.
    /// </summary>
    public BlockAreaGameMain CurrentBlockArea
    {
        get { return this as BlockAreaGameMain; }
        private set { }
    }
    #endregion

    #region 游戏逻辑

    /// <summary>
    /// Called near the end of InitLogic. It fires the starter step for stages 1 and 2, schedules
    /// ShowUI after 0.01s and the stage target popup after 1s, sets the flow to stage target and
    /// starts the first drop. With AutoJumpStage it sets JumpStageNow and calls
    /// ProcessStageFinished at once, which acts only if IsStageFinish already holds.
    /// </summary>
    public void StartGame()
    {
        if (GlobalVars.CurStageNum == 1)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage1Started);
        }

        if (GlobalVars.CurStageNum == 2)
        {
            GlobalVars.InvokeStarterStep(StarterStep.Stage2Started);
        }

      
        m_lastHelpTime = timer.GetGameTimeSinceStartUp();
        Timer.AddDelayFunc(0.01f, ShowUI);
        SetGameFlow(TGameFlow.EGameState_StageTarget);
        DropDown();

        Timer.AddDelayFunc(1f, () =>
        {
            UIStageTarget.Show(UIStageTarget.TargetMode.GameStart);
        });

        PlayingStageData.RefreshJellyCount();
        if (GlobalVars.AutoJumpStage)
        {
            GlobalVars.JumpStageNow = true;
            ProcessStageFinished();
        }

        // A free start item is reset to None once a stage has started, so a later Init starts
        // without it.
        if (GlobalVars.FreeStartStageItem != PurchasedItem.None)
        {
            GlobalVars.FreeStartStageItem = PurchasedItem.None;
        }
    }

    /// <summary>
    /// The flower eat is counted in the pool straight away, but the target is looked up again after
    /// 0.25s and the collect flight is launched only if a flower target can still be collected
    /// then. The CowShoot animation plays on the cell whether or not any target exists.
    /// </summary>
    protected override void HitFlower(Position pos, Position fromPos)
    {
        // flower logic
        CollectData collect = FindColorCanCollect(TBlockColor.Flower);
        if (collect != null)
        {
            Timer.AddDelayFunc(0.25f, () =>
            {
                collect = FindColorCanCollect(TBlockColor.Flower);
                if (collect != null)
                {
                    AddCollect(pos.x, pos.y, collect.CollectIndex, "Flower", fromPos, 60f, true);
                    FlyEffectManager.Singleton.AddPartile("cowshoot-Effect", string.Empty, GetXPos(pos.x), GetYPos(pos.x, pos.y), m_effectsPool);
                }
            });
            m_gamePool.AddEatBlock(TBlockColor.Flower);
        }

        Animation anim = m_gridBackImage[pos.x, pos.y].layer1.transform.FindChild<Animation>("Instance");
        anim.Play("CowShoot");
        m_gridBackImage[pos.x, pos.y].layer1.MarkAsChanged();
    }

    /// <summary>
    /// The hit block grants extra steps equal to its Hp, added only when the EnergyGet particle
    /// reaches the header's step counter. m_flyingStep holds steps still in flight: with Hp 3 it
    /// rises by 3 at launch and drops by 3 on arrival, when AddStep(3) runs.
    /// </summary>
    protected override void HitBlockStep(Position pos)
    {
        CapBlock block = m_blocks[pos.x, pos.y];
        block.Eat();

        m_hasFlyingAnim = true;

        Vector2 attractorPos = GameUtil.GetUIObjectScreenPos(m_gameHead.GetMoveStepTrans(), m_uiCamera);
        // Y is negated here in the same way AddCollect negates it for its start point.
        Vector2 fromPos = new Vector2(GetBlockX(pos.x), -GetBlockY(pos.y));

        CastleFlyEffectManager.CastleFlyAttractor attractor =
            SingletonClass<CastleFlyEffectManager>.Singleton.GetCollectAttractor();
        attractor.attractorPos = attractorPos;
        attractor.fromPos = fromPos;

        Debug.Log("MyLog: GameLogic_HitBlockStep block.Hp " + block.Hp);
        m_flyingStep += block.Hp;
        SingletonClass<CastleFlyEffectManager>.Singleton.AddFlyPartileWithAttractor(attractor,
            "EnergyGet", delegate
            {
                AddStep(block.Hp);
                // The bonus is also added to the stage's configured StepLimit, the value
                // ProcessStageFinished subtracts the remaining steps from when it computes steps
                // used.
                GlobalVars.CurStageData.StepLimit += block.Hp;
                m_flyingStep = m_flyingStep - block.Hp;
                m_hasFlyingAnim = false;
                Debug.Log("MyLog: GameLogic_HitBlockStep block.Hp " + block.Hp);
            });
    }

    /// <summary>
    /// Called from ClearGame; releases the particle pool, zone angles and back images, and removes
    /// the five gesture handlers that InitRes adds.
    /// </summary>
    void ReleaseAll()
    {
        FlyEffectManager.Singleton.ReleasePartilePool();
        m_gameZone.ReleaseAngles();
        ReleaseBackImages();

        // C# events keep every += subscription, so without these removals each Init would add
        // another copy and one gesture would call the handler several times.
        EasyTouch.On_SimpleTap -= OnTap;
        EasyTouch.On_DoubleTap -= OnDoubleTap;
        EasyTouch.On_Swipe -= OnTouchMove;
        EasyTouch.On_TouchStart -= OnTouchBegin;
        EasyTouch.On_TouchUp -= OnTouchUp;
    }

    /// <summary>
    /// The base is always cleared with false; the argument only decides whether
    /// m_curGameFlowStartTime is reset. It also leaves edit mode, clearing the edit layer and
    /// hiding the editor if it is shown.
    /// </summary>
    public override void ClearLogic(bool RestartEffectClear)
    {
        base.ClearLogic(false);
        if (!RestartEffectClear)
        {
            m_curGameFlowStartTime = 0;
        }

        m_lastStepRewardTime = 0;
        m_lastHelpTime = 0;
        m_bHurryAnimPlayed = false;
        m_comboCount = 0;
        m_gameHead.HideWindow(true);

        if (GlobalVars.EditStageMode)
        {
            m_editLayer.Clear();
            // Edit mode is switched off here, which is why EditorRefreshGame saves the flag before
            // ClearGame and restores it afterwards.
            GlobalVars.EditStageMode = false;
            if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
            {
                HideEditorWindow();
            }
        }

        m_sandLayer.Clear();
    }

    /// <summary>
    /// Order matters: handlers and pools are released first, then logic state is cleared, then the
    /// transporter, fail reason and windows, with m_hasinitLogic cleared up front so a repeated
    /// call returns early.
    /// </summary>
    public void ClearGame()
    {
        if (!m_hasinitLogic)
        {
            return;
        }
        m_hasinitLogic = false;
        ReleaseAll();
        GameFlyEffect.Instance.Clear();
        ClearLogic(false);
        m_gameTransporter.Clear();
        m_failReason = TGameFailReason.None;
        m_bAvailable = false;
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            m_gameHead.HideWindow(true);
        }
        m_gameMenu.HideWindow(true);
        GameUserItemManager.Instance.ClearTemporaryFreeBoxItem();
        m_selectFrame.gameObject.SetActive(false);
    }

    public override void HideUI()
    {
        m_gameHead.HideWindow(true);
        m_gameMenu.HideWindow(true);

        GameState.Instance.ClosePopUpWindow(true, true);
        HudManager.Instance.HideAllItem();

    }

    /// <summary>
    /// Scheduled by StartGame; shows header and menu and pushes the current remaining step count to
    /// the header.
    /// </summary>
    public void ShowUI()
    {
        m_gameHead.ShowWindow();
        m_gameMenu.ShowWindow();
        m_gameHead.OnChangeStep(PlayingStageData.StepLimit);
    }

    public override void FixedUpdate()
    {
        if (!m_bAvailable)
        {
            return;
        }
        base.FixedUpdate();
    }

    /// <summary>
    /// Public per-frame entry that passes Time.deltaTime to the base Update, then ticks sound and
    /// fly effects; does nothing until Init has set m_bAvailable.
    /// </summary>
    public void Update()
    {
        if (!m_bAvailable)
        {
            return;
        }
        
        base.Update(Time.deltaTime);
        GameSound.Singleton.Update();
        GameFlyEffect.Instance.Update();
    }

    /// <summary>
    /// Returns early outside the playing flow. Only Normal stages count the collect and launch a
    /// flight, aimed at the header slot for collectIndex; CanCollect decides whether a flight is
    /// launched at all. The matching decrement of m_flyingAnimCount happens in OnCollectFinished
    /// when the flight lands.
    /// </summary>
    protected override void AddCollect(int x, int y, int collectIndex, string spriteName, Position eatPos,
        float offsetY = 0, bool bShoot = false)
    {
        if (!IsPlayingGameFlow())
        {
            return;
        }

        m_gameStat.getCollectCurrentStep++;
        Vector2 toPos = Vector2.zero;
        StageType stageType = PlayingStageData.GetStageType();
        CollectData collectData = PlayingStageData.CollectTargets[collectIndex];

        Transform toTrans = null;
        bool bCanCollect = true;

        if (stageType == StageType.Normal)
        {
            bCanCollect = CanCollect(collectIndex);
            toTrans = m_gameHead.GetCollectTrans(collectIndex);
        }

        toPos = GameUtil.GetUIObjectScreenPos(toTrans, m_uiCamera);
        ++m_flyingAnimCount;
        Vector2 from = new Vector2(GetBlockX(x), -GetBlockY(y) + offsetY);

        // Sprites whose name starts with "Fruit" use the falling attractor, all others the plain
        // collect attractor.
        bool isFruit = spriteName.StartsWith("Fruit");
        CastleFlyEffectManager.CastleFlyAttractor attractor;
        if (isFruit)
        {
            attractor = SingletonClass<CastleFlyEffectManager>.Singleton.GetCollectFallAttractor();
        }
        else
        {
            attractor = SingletonClass<CastleFlyEffectManager>.Singleton.GetCollectAttractor();
        }

        attractor.attractorPos = toPos;
        attractor.fromPos = from;
        attractor.startAttractWaitTime = 0.1f;
        // Extra wait is |dy*0.12 + dx*0.15| from the eat position, applied only to a non-fruit
        // block with an available eatLinePos. For dx 2, dy -1: 0.30 - 0.12 = 0.18, so the wait is
        // 0.28s; for dx 1, dy -1 it is only 0.13s because the terms are summed before Abs.
        if (m_blocks[x, y] != null && m_blocks[x, y].color != TBlockColor.Fruit && m_blocks[x, y].eatLinePos.IsAvailable())
        {
            int dx = x - eatPos.x;
            int dy = y - eatPos.y;
            attractor.startAttractWaitTime += Mathf.Abs(dy * 0.12f + dx * 0.15f);
        }

        if (stageType == StageType.Normal)
        {
            // CollectCount rises even when bCanCollect is false; UICount rises only when a flight
            // lands, in OnCollectFinished.
            PlayingStageData.CollectTargets[collectIndex].CollectCount += 1;
            // "FishOnGround" is the name InitSingleton stores in m_colorEnumStr; it uses the fish
            // effect on the cell's layerFish instead of the shared flying sprite.
            if (bCanCollect && spriteName == "FishOnGround")
            {
                m_gamePool.AddEatBlock(TBlockColor.Fish);
                SingletonClass<GameSound>.Singleton.PlaySoundNextFrame("19CatApear");
                GameFlyEffect.Instance.PlayFishOrGiftEffect(m_gridBackImage[x, y].layerFish, from,
                 toTrans, m_uiCamera, delegate ()
                 {
                     OnCollectFinished(collectIndex, stageType, spriteName);
                 }

                 ,

               delegate ()
               {

               });
            }
            else if (bCanCollect)
            {
               
                // The sprite flight carries the completion callback; the "CollectFly" particle
                // follows the same attractor with no callback.
                SingletonClass<CastleFlyEffectManager>.Singleton.AddFlyEffectWithAttractor(attractor,EffectSprite.GameElemSprite,
                    spriteName, delegate
                    {
                        if (isFruit)
                        {
                            SingletonClass<GameSound>.Singleton.PlaySoundNextFrame("22CollectFruit");
                        }
                        OnCollectFinished(collectIndex, stageType, spriteName);
                    });

                SingletonClass<CastleFlyEffectManager>.Singleton.AddFlyPartileWithAttractor(attractor, "CollectFly", null);
            }
        }
    }
    
    /// <summary>
    /// Runs when a collect flight lands. It lowers m_flyingAnimCount without going below zero, then
    /// either runs ProcessStageFinished once, guarded by m_hasProcessEndFlow, or calls
    /// ProcessStageFaile when drops and portal moves have ended and the stage is not finished.
    /// </summary>
    protected override void OnCollectFinished(int collectIndex, StageType stageType, string spriteName)
    {
        
        if (stageType == StageType.Normal)
        {
            PlayingStageData.CollectTargets[collectIndex].UICount += 1;
            // UICount of the playing copy is compared with CollectCount in
            // GlobalVars.CurStageData, not with the playing copy that AddCollect increments. With
            // 10 there, the 10th landing switches the target to Collected.
            if (Singleton.PlayingStageData.CollectTargets[collectIndex].State == CollectState.Collecting &&
                Singleton.PlayingStageData.CollectTargets[collectIndex].UICount >=
                GlobalVars.CurStageData.CollectTargets[collectIndex].CollectCount)
            {
                Singleton.PlayingStageData.CollectTargets[collectIndex].State = CollectState.Collected;
            }

            m_gameHead.CollectFlyToDestination(collectIndex, spriteName);
        }

        m_flyingAnimCount = Mathf.Max(0, m_flyingAnimCount - 1);

        if (IsStageFinish())
        {
            if (!m_hasProcessEndFlow)
            {
                ProcessStageFinished();
                m_hasProcessEndFlow = true;
            }
        }
        else
        {
            if (IsDropAnimEnd() && m_gameTransporter.IsAutoProtalMoveEnd())
            {
                ProcessStageFaile();
            }
        }
    }

    /// <summary>
    /// No drop during effect time, after the end animation has played, or in edit mode; otherwise
    /// the waiting-animation timer is reset and the drop logic decides the result.
    /// </summary>
    public override bool DropDown()
    {
        if (m_gameFlow == TGameFlow.EGameState_EffectTime || m_bEndGameAnimPlayed)
        {
            return false;
        }
        if (GlobalVars.EditStageMode)
        {
            return false;
        }

        m_startWaittingAnimPlayEndStartTime = 0;
        return m_dropLogic.DropDown();
    }

    /// <summary>
    /// Does nothing unless IsStageFinish holds. Steps used are the configured StepLimit minus the
    /// remaining one: with 30 configured and 8 left, 22 are recorded in the stage statistics
    /// (skipped under AutoJumpStage) and always added to TotalStep, which is saved to DB.
    /// </summary>
    public void ProcessStageFinished()
    {
        if (IsStageFinish())
        {
            if (GameEnviroment.Instance.UseShaderEffects)
            {
                CameraEffectManager.Singleton.EndFrameEffect();
            }

            if (!GlobalVars.AutoJumpStage)
            {
                LocalUser.Current.GameStatistics.GetStageStatistics().UseSteps =
                    GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
            }

            m_restBombRainbowCount = 0;
            LocalUser.Current.TotalStep += GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
            DB.SetInt("TotalStep", LocalUser.Current.TotalStep);
           
            m_gameStat.ProcessStageFinished();
            SingletonClass<GameSound>.Singleton.PlaySoundNextFrame("36Win");
            // Counts stages finished with no steps left.
            if (PlayingStageData.StepLimit <= 0)
            {
                LocalUser.Current.GameStatistics.LeftZeroStepInGame += 1;
            }

            SetGameFlow(TGameFlow.EGameState_SugarCrushAnim);
            m_bShowTime = true;
            GlobalVars.UsingItem = PurchasedItem.None;
            // The show-time window is hidden 0.5s after its show callback fires.
            m_showTimeUI.ShowWindow(delegate ()
        {
            Timer.AddDelayFunc(0.5f, delegate ()
            {
                m_showTimeUI.HideWindow(true);
            });
        });
            ClearHelpPoint();
        }
    }

    /// <summary>
    /// The position is divided by the screen scale factor before TranslateTouch; holding control
    /// deletes terrain instead of a block.
    /// </summary>
    public void OnRightClick(Vector2 pos, bool control)
    {
        pos /= CastleApplication.Singleton.screenScaleFactor;
        Position p = TranslateTouch(pos);
        if (control)
        {
            RightClickDeleteTerrain(p);
        }
        else
        {
            RightClickDeleteBlock(p);
        }
    }

    /// <summary>
    /// Only the first finger and touches outside the GUI count; the game tap handler runs first,
    /// then the editor's.
    /// </summary>
    public void OnTap(Gesture ges)
    {
        if (ges.isOverGui)
            return;
        if (ges.fingerIndex != 0)
            return;
        Position pos = TranslateTouch(ges.position);
        OnTap(pos);
        OnTapEditor(ges);
    }

    /// <summary>
    /// Unlike OnTap there is no GUI or finger check; only edit mode blocks a double tap.
    /// </summary>
    public void OnDoubleTap(Gesture ges)
    {
        if (GlobalVars.EditStageMode)
        {
            return;
        }
        Position pos = TranslateTouch(ges.position);
        OnDoubleTap(pos);
    }

    public void OnTouchBegin(Gesture ges)
    {
        if (ges.isOverGui)
            return;
        if (ges.fingerIndex != 0)
            return;
        int xOffset;
        int yOffset;
        Position pos = TranslateTouch(ges.position, out xOffset, out yOffset);
        OnTouchBegin(pos,xOffset,yOffset);
    }

    /// <summary>
    /// Touch up is forwarded to the editor only.
    /// </summary>
    public void OnTouchUp(Gesture ges)
    {
        OnTouchUpEditor();
    }

    /// <summary>
    /// The editor handler runs before every check, so it also sees moves over the GUI, by other
    /// fingers and in edit mode; the game move handler sees none of these.
    /// </summary>
    public void OnTouchMove(Gesture ges)
    {
        OnTouchMoveEditor(ges);

        if (ges.isOverGui)
            return;
        if (ges.fingerIndex != 0)
            return;
        if (GlobalVars.EditStageMode)
        {
            return;
        }
        int xOffset;
        int yOffset;
        Position pos = TranslateTouch(ges.position, out xOffset, out yOffset);
        OnTouchMove(pos,xOffset,yOffset);
    }

    /// <summary>
    /// After the base explosion the tutorial ends if it is running, and the header step count is
    /// refreshed.
    /// </summary>
    protected override void BombExlodePositive(Position p)
    {
        base.BombExlodePositive(p);
        if (IsFtueState())
        {
            m_ftue.EndFTUE();
        }

        m_gameHead.OnChangeStep(PlayingStageData.StepLimit);
    }

    protected override void BombExplode(Position position, float delay)
    {
        base.BombExplode(position,delay);
        gameEffect.BombEffect(position, m_bShowTime);
        
        LogicBlock block = m_blocks[position.x, position.y];
        // The sound name is derived from the block colour value: colour 13 gives "BombExplode1",
        // colour 14 gives "BombExplode2".
        int i = 1 + (int)block.color - 13;
        SingletonClass<GameSound>.Singleton.PlaySoundNextFrame("BombExplode" + i);
    }

    /// <summary>
    /// A win needs both IsStageFinish and no fail reason: board visuals are torn down now, the area
    /// is blurred after 1s and UIStageWin shows after 1.5s with m_restBombRainbowCount, which
    /// ProcessStageFinished has set to 0. Otherwise the UIGameEnd window is popped up and GameEnd
    /// is not called here.
    /// </summary>
    protected override void ShowGameEndUI()
    {
        m_gameMenu.CloseMenu();
        if (IsStageFinish() && m_failReason == TGameFailReason.None)
        {
            m_gameTransporter.Clear();
            m_gameZone.ReleaseAngles();
            ReleaseBackImages();
            DestoryFruitExitSprites();
            m_gameZone.Hide();
            Timer.AddDelayFunc(1f, () =>
            {
                CameraEffectManager.Singleton.BlurGameArea(true, false, true);
            });

            Timer.AddDelayFunc(1.5f, () =>
            {
                UIStageWin.Show(m_restBombRainbowCount);
            });

            GameEnd(true);
        }
        else
        {
            GameState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIGameEnd>());
        }
    }

    /// <summary>
    /// Shifts the game area 200 units left, makes box layers half transparent, activates block
    /// objects and refreshes box HP from BoxMap; cells without a back image or box layer are
    /// skipped.
    /// </summary>
    public void ShowEditorWindow()
    {
        UIStageEditor.Show(this, m_editLayer, PlayingStageData);
        gameAreaObject.transform.localPosition = new Vector3(-200, 0, 0);
        for (int i = 0; i < GameUtil.BlockCountX; ++i)
        {
            for (int j = 0; j < GameUtil.BlockCountY; ++j)
            {
                if (m_gridBackImage[i, j] != null&& m_gridBackImage[i, j].layerBox!=null)
                {
                    m_gridBackImage[i, j].layerBox.color = new Color(1f, 1f, 1f, 0.5f);
                    if (m_blocks[i, j] != null)
                    {
                        m_blocks[i, j].transform.gameObject.SetActive(true);
                    }


                    m_editLayer.RefreshBoxHp(i, j, PlayingStageData.BoxMap[i, j]);
                }
            }
        }


    }

    public void HideEditorWindow()
    {
        UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().HideWindow(true);
        // Restores the same offset InitSingleton applies at start.
        gameAreaObject.transform.localPosition = CustomConfig.GameAreaOffset;
    }

    public void SetEditLayerVisible(bool b)
    {
        m_editLayer.SetVisible(b);
    }

    /// <summary>
    /// Reloads the current stage from StageData and runs Init again. The seed argument is read from
    /// PlayingStageData before Init runs, so the same seed is used for the reloaded stage.
    /// </summary>
    public void EditorRefreshGame()
    {
        bool isEditMode = GlobalVars.EditStageMode;
        HideUI();
        ClearGame();
        if (isEditMode)
            GlobalVars.EditStageMode = true;
        GlobalVars.CurStageData = StageData.LoadStageData(GlobalVars.CurStageNum);
        Init(Singleton.PlayingStageData.Seed);
        if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
        {
            UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().ResetStageData(PlayingStageData);
        }
        if (isEditMode)
        {
            SetEditLayerVisible(true);
            ShowEditorWindow();
        }
    }

    public void SetSecondConfirmPlayOn()
    {
        m_gameStat.secondConfirm = true;
    }
    #endregion

    #region gameStat

    /// <summary>
    /// FailTimes in DB rises by one per loss and resets on a win: two losses then a win store 1, 2,
    /// then 0.
    /// </summary>
    public void GameEnd(bool win)
    {
        if (win)
        {
            DB.SetInt("FailTimes", 0);
        }
        else
        {
            var failtimes = DB.GetInt("FailTimes");
            failtimes++;
            DB.SetInt("FailTimes", failtimes);
        }
        m_gameStat.GameEnd(win);
    }

    #endregion

    protected override void OnStepChange(int step)
    {
        m_gameHead.OnChangeStep(step);
    }

    /// <summary>
    /// The header is refreshed only when the base reports that ice grew.
    /// </summary>
    protected override bool ProcessSelfGrowIce()
    {
        bool grew = base.ProcessSelfGrowIce();
        if (grew)
        {
            m_gameHead.Refresh();
        }
        return grew;
    }

    /// <summary>
    /// Edit mode and the edit layer are switched on either way; the editor window itself is
    /// toggled, hidden if visible and shown otherwise.
    /// </summary>
    public void OnEditMode()
    {
        GlobalVars.EditStageMode = true;
        SetEditLayerVisible(true);
        if (UIWindowManager.Singleton.IsVisible<UIStageEditor>())
        {
            HideEditorWindow();
        }
        else
        {
            ShowEditorWindow();
        }

        BlockColorEditState(true);
    }

    /// <summary>
    /// ClearGame runs first so a repeated Init releases the previous touch subscriptions and pools
    /// before InitRes adds new ones. Music starts 1s later.
    /// </summary>
    public void Init(int seed = -1)
    {
        ClearGame();
        GameFlyEffect.CheckInit();
        m_bAvailable = true;
        gameAreaObject.SetActive(true);
        base.Init();
        InitRes();
        InitLogic(seed);
        Timer.AddDelayFunc(1f, () => {
            GameUtil.PlayMusic();
        });    
    }

    /// <summary>
    /// Resets the end-flow guard and flight counters, refreshes cell images, resets the header with
    /// the seed, sets GameSpeed back to 1 and then calls StartGame. Stat start, ad level and the
    /// sand layer follow StartGame, so they also run after an auto-jump finish.
    /// </summary>
    public override void InitLogic(int seed = -1)
    {
        base.InitLogic(seed);
        m_touchMoveSelectPos.MakeItUnAvailable();
        m_hasProcessEndFlow = false;
        m_hasinitLogic = true;
        m_hasFlyingAnim = false;
        m_flyingAnimCount = 0;

        if (PlayingStageData.IsFruitStage())
        {
            InitFruitExitSprites();
        }
        m_gameZone.InitLogic();
        m_gameStat.InitLogic();

        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                // Cells whose GridData is 0 are skipped and their images are not refreshed.
                if (PlayingStageData.GridData[i, j] == 0)
                {
                    continue;
                }

                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].Refresh();
                }
            }
        }

        m_gameZone.ProcessAngles4Dir();
        m_gameHead.Reset(seed);
        GenerateFishObject();
        CapsConfig.Instance.GameSpeed = 1;
        RefreshBlockCollectFlag();
        gameEffect.InitRes();

        m_gameZone.PrepareBackground();
        m_gamePool.CheckFreeCapBlock();
        m_gameHead.Refresh();
        StartGame();
        UIWindowManager.Singleton.GetUIWindow<UIGameEnd>().Reset();
        EnableMoveWhenDroping = true;

        FishEffect.flyEffectWait = false;
        m_gameStat.GameStart();
        GlobalVars.Ads.SetLevel(GlobalVars.CurStageNum);
        m_touchMoveSelectPos.MakeItUnAvailable();
        m_clickMoveSelectPos.MakeItUnAvailable();
        m_sandLayer.Init();
        
    }
    /// <summary>
    /// Allocates a GridData for each cell from BlockXStart to BlockXEnd and BlockYStart to
    /// BlockYEnd; other entries of the full-size array stay null. Every gesture subscription here
    /// is removed again by ReleaseAll.
    /// </summary>
    void InitRes()
    {
        m_gridDatas = new GridData[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                m_gridDatas[i, j] = new GridData();
            }
        }

      
        //layer 0:
        m_gameZone.InitRes(BlockScaleX,BlockScaleY);
        
        //layer 1
        UIGameBackground bg = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();
        bg.Refresh();

        InitBackImages();

        EasyTouch.On_SimpleTap += OnTap;
        EasyTouch.On_DoubleTap += OnDoubleTap;
        EasyTouch.On_Swipe += OnTouchMove;
        EasyTouch.On_TouchStart += OnTouchBegin;
        EasyTouch.On_TouchUp += OnTouchUp;

        m_selectFrame.gameObject.SetActive(false);

        // The flow starts as UnStart; StartGame later moves it to the stage target state.
        SetGameFlow(TGameFlow.EGameState_UnStart);
    }

    /// <summary>
    /// Called once, from the constructor. It finds scene objects by name (game area, effect pool,
    /// FTUE panel, select frame, the camera under NGUIRootGameArea), creates the effect and zone
    /// helpers, and adds six free fly sprites.
    /// </summary>
    public void InitSingleton()
    {
        BlockInGame.InitBombInstance();
        GameEnumHelper h = GameEnumHelper.Instance;
        gameAreaObject = GameState.Instance.GameArea;
        m_effectsPool = m_capsPool.Find("GameEffectPool");
        m_ftuePanel = gameAreaObject.transform.FindChild<UIPanel>("FtuePanel");
        m_selectFrame = m_capsPool.Find("SelectFrame");

        GameObject gameAreaCamera = GameObject.Find("NGUIRootGameArea");
        m_uiCamera = gameAreaCamera.transform.FindChild<Camera>("Camera");

        m_gamePool.InitFreeShadowObj();
        gameEffect = new GameEffect(this, m_effectsPool, m_gamePool);

      
        m_gameZone = new GameZone(this, true);
        m_gameTransporter.InitSingleton(m_gridBackImage, m_blocks, m_gridDatas);

        // A cap block is taken from the pool, has its eat animation played, and is returned to the
        // pool straight away.
        CapBlock capBlock = m_gamePool.GetFreeCapBlock();
        capBlock.PlayEatAnim();
        m_gamePool.MakeSpriteFree(capBlock);

        FlyEffectManager.CheckInit();
        FlyEffectManager.Singleton.AddFreeFlySprite(6, m_effectsPool);
        GameState.Instance.GameArea.transform.localPosition = CustomConfig.GameAreaOffset;

        SingletonClass<CastleFlyEffectManager>.Singleton.InitInGame();
        // Four entries of m_colorEnumStr are set by index to sprite names; "FishOnGround" is the
        // name AddCollect checks.
        m_colorEnumStr[35] = "Nut1";
        m_colorEnumStr[8] = "Fruit1";
        m_colorEnumStr[20] = "FishOnGround";
        m_colorEnumStr[30] = "Stone1HP1";
    }

    /// <summary>
    /// Pause and resume only set GameSpeed to 0 or 1 and are ignored before Init; InitLogic also
    /// sets it to 1.
    /// </summary>
    public void PauseGame()
    {
        if (!m_bAvailable)
        {
            return;
        }
        CapsConfig.Instance.GameSpeed = 0;
    }

    public void ResumeGame()
    {
        if (!m_bAvailable)
        {
            return;
        }

        CapsConfig.Instance.GameSpeed = 1;
    }

};
