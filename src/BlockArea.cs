using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board's rules over LogicBlocks: the cells of the playing stage, the exchange of two blocks,
/// the match check and the eating of lines, the specials made from four or five in a line and their
/// explosions, the obstacles hit beside an eaten block, the drop (through DropLogic), the steps and
/// the collect targets. It draws nothing: the block's own virtual members and the hooks here
/// (effects, UI) are filled in by BlockAreaGame.
/// </summary>
public class BlockArea : IBlockAreaEffect
{
    /// <summary>
    /// The board's own clock: game time that stands still while the game speed is 0 (paused), and
    /// calls that wait on it.
    /// </summary>
    public class GameTimer
    {
        private class DelayFunc
        {
            public float time;
            public Action func;
        }

        private float m_time;
        private readonly List<DelayFunc> m_funcs = new List<DelayFunc>();

        public float GetGameTimeSinceStartUp()
        {
            return m_time;
        }

        public void AddDelayFunc(float delay, Action func)
        {
            if (func != null)
            {
                m_funcs.Add(new DelayFunc { time = m_time + delay, func = func });
            }
        }

        /// <summary>
        /// Advances the clock, then runs the calls that are due, in the order they were added.
        /// </summary>
        public void Update(float dt)
        {
            m_time += dt;
            List<DelayFunc> due = null;
            for (int i = 0; i < m_funcs.Count; i++)
            {
                if (m_funcs[i].time <= m_time)
                {
                    if (due == null)
                    {
                        due = new List<DelayFunc>();
                    }
                    due.Add(m_funcs[i]);
                    m_funcs.RemoveAt(i);
                    i--;
                }
            }
            if (due != null)
            {
                for (int i = 0; i < due.Count; i++)
                {
                    due[i].func();
                }
            }
        }

        public void Clear()
        {
            m_funcs.Clear();
        }
    }

    /// <summary>
    /// Seconds an exchange of two blocks takes (and again when it is undone).
    /// </summary>
    public const float ExchangeTime = 0.2f;
    /// <summary>
    /// Seconds of calm before a possible move is shown.
    /// </summary>
    public const float HelpInterval = 5f;
    /// <summary>
    /// Seconds between two steps turned into bombs after the stage is won.
    /// </summary>
    public const float StepRewardInterval = 0.3f;

    public StageData PlayingStageData;

    public int BlockXStart;
    public int BlockXEnd;
    public int BlockYStart;
    public int BlockYEnd;
    public float BlockScaleX = 1f;
    public float BlockScaleY = 1f;
    public float CurBlockWidth = 80f;
    public float CurBlockHeight = 80f;

    /// <summary>
    /// The birth row DropLogic is filling while it calls CreateBlock.
    /// </summary>
    public int createYPoint;
    public int NutCount;
    public BlockCreateState milkCreateState = new BlockCreateState((StageBlockCreateConfig)null);
    public GameTimer timer = new GameTimer();

    /// <summary>
    /// Set when the editor put something that clears what is around it.
    /// </summary>
    public bool ClearAround;
    public bool HasSand;
    public bool EnableMoveWhenDroping = true;

    protected LogicBlock[,] m_logicBlocks;
    public GridData[,] m_gridDatas;
    public DropLogic m_dropLogic;
    public GameFruit m_gameFruit = new GameFruit();
    protected GameSpecialLayerPool m_specialLayerPool;
    protected GameRandom m_random;

    protected TGameFlow m_gameFlow = TGameFlow.EGameState_UnStart;
    protected TGameFailReason m_failReason = TGameFailReason.None;
    protected float m_curGameFlowStartTime;
    protected int m_comboCount;

    protected Position m_touchMoveSelectPos = Position.UnAvailablePos;
    protected Position m_clickMoveSelectPos = Position.UnAvailablePos;

    protected int m_flyingAnimCount;
    protected int m_flyingStep;
    protected bool m_hasFlyingAnim;
    protected bool m_hasProcessEndFlow;
    protected float m_lastHelpTime;
    protected float m_lastStepRewardTime;
    protected int m_restBombRainbowCount;
    protected bool m_bShowTime;
    protected bool m_bEndGameAnimPlayed;
    protected bool m_bHurryAnimPlayed;
    protected float m_startWaittingAnimPlayEndStartTime;

    /// <summary>
    /// The sprite name that a block of each colour flies as when it is collected.
    /// </summary>
    protected string[] m_colorEnumStr = new string[(int)TBlockColor.MaxCount];

    /// <summary>
    /// What the stage asks for each collect target (CollectCount of the loaded stage).
    /// </summary>
    protected int[] m_targetNeeds = new int[0];

    // The running exchange: from and to (the blocks are already swapped in the grid), its start,
    // and whether it is the undoing of a failed one.
    protected Position m_moveFrom = Position.UnAvailablePos;
    protected Position m_moveTo = Position.UnAvailablePos;
    protected float m_moveStartTime;
    protected bool m_moveBack;

    // A move is under way from its first eat until the board is calm again.
    protected bool m_waitDropEnd;
    protected bool m_stepChanged;
    protected bool m_selfGrowIceEaten;
    protected int m_curHitID;

    protected List<Position> m_helpBlocks = new List<Position>();

    public BlockArea()
    {
        m_logicBlocks = new LogicBlock[GameUtil.BlockCountX, GameUtil.BlockCountY];
        m_gridDatas = new GridData[GameUtil.BlockCountX, GameUtil.BlockCountY];
        m_dropLogic = new DropLogic(this);
        m_specialLayerPool = new GameSpecialLayerPool(this);
        m_random = new GameRandom("BlockArea", Environment.TickCount);
        for (int i = 0; i < m_colorEnumStr.Length; i++)
        {
            m_colorEnumStr[i] = ((TBlockColor)i).ToString();
        }
    }

    #region Stage

    /// <summary>
    /// Takes a copy of the stage to play: its maps built, its targets counted from 0, and the board's
    /// bounds and block size worked out from its cells.
    /// </summary>
    public void Init(StageData stage)
    {
        if (stage.RopeMap == null)
        {
            stage.Init(this);
        }
        PlayingStageData = new StageData(stage);
        PlayingStageData.Init(this);
        PlayingStageData.CollectTargets = new List<CollectData>();
        m_targetNeeds = new int[stage.CollectTargets.Count];
        for (int i = 0; i < stage.CollectTargets.Count; i++)
        {
            CollectData target = new CollectData(stage.CollectTargets[i]);
            m_targetNeeds[i] = target.CollectCount;
            target.CollectIndex = i;
            target.CollectCount = 0;
            target.UICount = 0;
            target.State = CollectState.Collecting;
            PlayingStageData.CollectTargets.Add(target);
        }

        BlockXStart = GameUtil.BlockCountX;
        BlockYStart = GameUtil.BlockCountY;
        BlockXEnd = -1;
        BlockYEnd = -1;
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (PlayingStageData.GridData[i, j] != 0)
                {
                    BlockXStart = Math.Min(BlockXStart, i);
                    BlockXEnd = Math.Max(BlockXEnd, i);
                    BlockYStart = Math.Min(BlockYStart, j);
                    BlockYEnd = Math.Max(BlockYEnd, j);
                }
            }
        }
        if (BlockXEnd < 0)
        {
            BlockXStart = BlockYStart = 0;
            BlockXEnd = BlockYEnd = 0;
        }

        // Boards wider or taller than nine cells are drawn smaller, so they keep the nine-cell width.
        int size = Math.Max(BlockXEnd - BlockXStart + 1, BlockYEnd - BlockYStart + 1);
        BlockScaleX = size > 9 ? 9f / size : 1f;
        BlockScaleY = BlockScaleX;
        CurBlockWidth = (GameUtil.BlockWidth > 0 ? GameUtil.BlockWidth : 80f) * BlockScaleX;
        CurBlockHeight = (GameUtil.BlockHeight > 0 ? GameUtil.BlockHeight : 80f) * BlockScaleY;
    }

    /// <summary>
    /// Fills the board: the stage's fixed blocks, random colours making no line elsewhere, the
    /// layers of the stage (cages, cage ice) and the HP of stones and nests. A seed of -1 takes the
    /// stage's seed, or a new one when the stage has none.
    /// </summary>
    public virtual void InitLogic(int seed = -1)
    {
        if (seed < 0)
        {
            seed = PlayingStageData.Seed > 0 ? PlayingStageData.Seed : new System.Random().Next(1, 100000);
        }
        PlayingStageData.Seed = seed;
        m_random = new GameRandom("BlockArea", seed);

        m_failReason = TGameFailReason.None;
        m_comboCount = 0;
        m_curHitID = 0;
        m_waitDropEnd = false;
        m_stepChanged = false;
        m_moveFrom.MakeItUnAvailable();
        m_moveTo.MakeItUnAvailable();
        m_touchMoveSelectPos.MakeItUnAvailable();
        m_clickMoveSelectPos.MakeItUnAvailable();
        m_helpBlocks.Clear();
        m_bShowTime = false;
        m_bEndGameAnimPlayed = false;
        m_bHurryAnimPlayed = false;
        m_restBombRainbowCount = 0;
        m_flyingStep = 0;
        NutCount = 0;
        HasSand = false;
        milkCreateState = new BlockCreateState(PlayingStageData.MilkBottleCreateConfig);

        Dictionary<int, int> cages = ReadLayer(PlayingStageData.Cage);
        Dictionary<int, int> cageIces = ReadLayer(PlayingStageData.DynamicCageIce);
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_gridDatas[i, j] == null)
                {
                    m_gridDatas[i, j] = new GridData();
                }
                GridData grid = m_gridDatas[i, j];
                grid.hitID = 0;
                grid.hasChangedByEat = false;
                grid.hasProcessThingsAround = false;
                if (PlayingStageData.GridData[i, j] == 0)
                {
                    continue;
                }

                PowerDownEnum pd = PlayingStageData.GetPowerDown(i, j);
                grid.HP = IsStone(pd) ? (int)pd : 0;

                if (pd >= PowerDownEnum.Nest1 && pd <= PowerDownEnum.Nest6)
                {
                    CreateBlock(i, j, false);
                    m_logicBlocks[i, j].ChangeColor(TBlockColor.Nest1 + (pd - PowerDownEnum.Nest1), 3);
                    continue;
                }
                if (!PlayingStageData.CheckGridFlag(i, j, GridFlag.GenerateCap) ||
                    PlayingStageData.CheckGridFlag(i, j, GridFlag.NotGenerateCap) ||
                    pd != PowerDownEnum.None)
                {
                    continue;
                }

                CreateBlock(i, j, true);
                LogicBlock block = m_logicBlocks[i, j];
                int key = Position.ToInt(i, j);
                int hp;
                if (cages.TryGetValue(key, out hp))
                {
                    block.cage = (TCage)hp;
                }
                if (cageIces.TryGetValue(key, out hp))
                {
                    block.cageIce = (TCageIce)hp;
                }
                if (block.IsNut())
                {
                    NutCount++;
                }
                if (block.IsSand())
                {
                    HasSand = true;
                }
                if (block.color == TBlockColor.Fruit)
                {
                    m_gameFruit.AddFixedupFruit();
                }
                block.InitLockState(PlayingStageData, i, j);
                block.RefreshBlockSprite(true);
                block.SetDepthByPosition(i, j);
                RefreshBlockPos(new Position(i, j));
            }
        }

        if (PlayingStageData.IsFishStage())
        {
            PlayingStageData.CheckFish();
        }
        m_dropLogic.InitLogic();
        m_specialLayerPool.Init();
        RefreshBlockCollectFlag();
        m_lastHelpTime = GetGameTimeSinceStartUp();
    }

    static Dictionary<int, int> ReadLayer(List<int> list)
    {
        Dictionary<int, int> map = new Dictionary<int, int>();
        for (int i = 0; i + 1 < list.Count; i += 2)
        {
            map[list[i]] = list[i + 1];
        }
        return map;
    }

    /// <summary>
    /// Frees every block and forgets the running move; the stage copy stays.
    /// </summary>
    public virtual void ClearLogic(bool RestartEffectClear = false)
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_logicBlocks[i, j] != null)
                {
                    MakeSpriteFree(i, j);
                }
            }
        }
        m_dropLogic.ClearLogic();
        timer.Clear();
        m_moveFrom.MakeItUnAvailable();
        m_moveTo.MakeItUnAvailable();
        m_waitDropEnd = false;
        m_stepChanged = false;
        m_helpBlocks.Clear();
        m_flyingAnimCount = 0;
        m_flyingStep = 0;
        m_hasFlyingAnim = false;
        if (!RestartEffectClear)
        {
            m_gameFlow = TGameFlow.EGameState_UnStart;
        }
    }

    #endregion

    #region Blocks

    public LogicBlock GetBlock(int x, int y)
    {
        return m_logicBlocks[x, y];
    }

    public LogicBlock GetBlock(Position p)
    {
        return m_logicBlocks[p.x, p.y];
    }

    /// <summary>
    /// Null for a position outside the board's arrays, unlike GetBlock.
    /// </summary>
    public LogicBlock GetBlockInArea(int x, int y)
    {
        if (!GameUtil.CheckPosAvailable(x, y))
        {
            return null;
        }
        return m_logicBlocks[x, y];
    }

    public void SetBlock(int x, int y, LogicBlock block)
    {
        m_logicBlocks[x, y] = block;
    }

    protected virtual LogicBlock NewBlock()
    {
        return new LogicBlock(this);
    }

    /// <summary>
    /// Puts a block at (x, y), reusing the one there. avoidLine picks a colour that makes no line
    /// with its neighbours; createY is the row it comes in from (DropLogic gives the row above a
    /// birth cell); isInit false marks a block born during play, which may come as a fruit at a
    /// gift birth cell; useStatic takes the stage's fixed block for the cell when it has one.
    /// </summary>
    public virtual void CreateBlock(int x, int y, bool avoidLine, int createY = -1, bool isInit = true, bool useStatic = true)
    {
        LogicBlock block = m_logicBlocks[x, y];
        if (block == null)
        {
            block = NewBlock();
            m_logicBlocks[x, y] = block;
        }
        block.Reset();
        block.Hp = 1;
        block.EatDuration = 0;
        block.eatLinePos = Position.UnAvailablePos;
        block.droppingFrom = new Position(x, createY >= 0 ? createY : y);
        block.DropingStartTime = GetGameTimeSinceStartUp();

        StageBlock stageBlock = null;
        int key = Position.ToInt(x, y);
        if (useStatic && PlayingStageData.StaticBlockMap.TryGetValue(key, out stageBlock) &&
            !PlayingStageData.FixedStageDynamicBlock.Contains(key))
        {
            TBlockColor color = stageBlock.BlockColor;
            if (color == TBlockColor.None)
            {
                color = RandomColor(x, y, avoidLine);
            }
            block.Change(stageBlock.Special, color, stageBlock.Hp > 0 ? stageBlock.Hp : 1, stageBlock.CageIce, stageBlock.Sand);
        }
        else if (!isInit && PlayingStageData.CheckGridFlag(x, y, GridFlag.GiftBirth) && CanCreateFruit())
        {
            m_gameFruit.AddFixedupFruit();
            block.ChangeColor(TBlockColor.Fruit);
        }
        else
        {
            block.ChangeColor(RandomColor(x, y, avoidLine));
        }
        block.CurState = BlockState.Normal;
        block.RefreshCollectFlag(PlayingStageData.CollectTargets);
        block.SetDepthByPosition(x, y);
        RefreshBlockPos(new Position(x, y));
    }

    bool CanCreateFruit()
    {
        int index;
        return PlayingStageData.IsFruitStage() && PlayingStageData.GiftTotalCount > 0 &&
               GameLogic.Singleton != null && m_gameFruit.CanGetFruit(out index);
    }

    /// <summary>
    /// A colour from the stage's weights, or from its first ColorCount - 1 colours. With avoidLine
    /// the colours that would finish a line here are left out while others remain.
    /// </summary>
    protected TBlockColor RandomColor(int x, int y, bool avoidLine)
    {
        List<TBlockColor> colors = new List<TBlockColor>();
        if (PlayingStageData.ColorWeightValues.Count > 0)
        {
            colors.AddRange(PlayingStageData.ColorWeightValues);
        }
        else
        {
            int count = Mathf.Clamp(PlayingStageData.ColorCount, 2, (int)TBlockColor.MaxColor);
            for (int i = 1; i < count; i++)
            {
                colors.Add((TBlockColor)i);
            }
        }

        if (avoidLine)
        {
            List<TBlockColor> allowed = colors.FindAll(c => !MakesLine(x, y, c));
            if (allowed.Count > 0)
            {
                colors = allowed;
            }
        }
        return colors[m_random.Range(0, colors.Count)];
    }

    TBlockColor MatchColor(int x, int y)
    {
        LogicBlock b = GetBlockInArea(x, y);
        return b != null && IsMatchable(b) ? b.color : TBlockColor.None;
    }

    bool MakesLine(int x, int y, TBlockColor c)
    {
        return (MatchColor(x - 1, y) == c && MatchColor(x - 2, y) == c) ||
               (MatchColor(x + 1, y) == c && MatchColor(x + 2, y) == c) ||
               (MatchColor(x - 1, y) == c && MatchColor(x + 1, y) == c) ||
               (MatchColor(x, y - 1) == c && MatchColor(x, y - 2) == c) ||
               (MatchColor(x, y + 1) == c && MatchColor(x, y + 2) == c) ||
               (MatchColor(x, y - 1) == c && MatchColor(x, y + 1) == c);
    }

    /// <summary>
    /// Takes the block off the board (its eating and dropping counts with it).
    /// </summary>
    public virtual void MakeSpriteFree(int x, int y)
    {
        LogicBlock block = m_logicBlocks[x, y];
        if (block == null)
        {
            return;
        }
        if (block.IsEating())
        {
            ChangeEatingCount(-1);
        }
        block.Reset();
        m_logicBlocks[x, y] = null;
    }

    public void MakeSpriteFree(Position p)
    {
        MakeSpriteFree(p.x, p.y);
    }

    /// <summary>
    /// DropLogic moved a block from one cell to another.
    /// </summary>
    public virtual void DropBlock(int fromX, int fromY, int toX, int toY)
    {
        m_waitDropEnd = true;
    }

    public virtual void RefreshBlockPos(Position p)
    {
    }

    public virtual void RefreshSandLayer(int x, int y)
    {
    }

    /// <summary>
    /// A box or cream on the cell locks the block under it (free false), or lets it go (free true).
    /// </summary>
    public virtual void SetBlockBoxOrCreamState(int x, int y, bool free)
    {
        LogicBlock block = m_logicBlocks[x, y];
        if (block == null || block.IsEating())
        {
            return;
        }
        if (free)
        {
            if (block.CurState == BlockState.Locked && block.cage == TCage.None)
            {
                block.CurState = BlockState.Normal;
            }
        }
        else
        {
            block.CurState = BlockState.Locked;
        }
    }

    public void RefreshBlockCollectFlag()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_logicBlocks[i, j] != null)
                {
                    m_logicBlocks[i, j].RefreshCollectFlag(PlayingStageData.CollectTargets);
                }
            }
        }
    }

    public int GetRandom(int max)
    {
        return m_random.Range(0, max);
    }

    #endregion

    #region Counters and flow

    public float GetGameTimeSinceStartUp()
    {
        return timer.GetGameTimeSinceStartUp();
    }

    public void ChangeDroppingCount(int i)
    {
        m_dropLogic.ChangeDroppingCount(i);
    }

    public void ChangeEatingCount(int i)
    {
        m_dropLogic.ChangeEatingCount(i);
    }

    public bool HasDropingOrEating()
    {
        return m_dropLogic.HasDropingOrEating();
    }

    public TGameFlow GetGameFlow()
    {
        return m_gameFlow;
    }

    public void SetGameFlow(TGameFlow flow)
    {
        m_gameFlow = flow;
        m_curGameFlowStartTime = GetGameTimeSinceStartUp();
        if (flow == TGameFlow.EGameState_Playing)
        {
            m_lastHelpTime = m_curGameFlowStartTime;
        }
    }

    public bool IsPlayingGameFlow()
    {
        return m_gameFlow == TGameFlow.EGameState_Playing || m_gameFlow == TGameFlow.EGameState_FTUE;
    }

    public bool IsFtueState()
    {
        return m_gameFlow == TGameFlow.EGameState_FTUE;
    }

    public TGameFailReason GetFailReason()
    {
        return m_failReason;
    }

    public void SetGameFailReason(TGameFailReason reason)
    {
        m_failReason = reason;
    }

    /// <summary>
    /// True when no step is left (counting the ones still flying in).
    /// </summary>
    public bool CheckLimit()
    {
        return PlayingStageData.StepLimit + m_flyingStep <= 0;
    }

    public void AddStep(int step)
    {
        PlayingStageData.StepLimit += step;
        OnStepChange(PlayingStageData.StepLimit);
    }

    /// <summary>
    /// Nothing is moving, falling, being eaten or waiting to be eaten.
    /// </summary>
    public bool IsDropAnimEnd()
    {
        return !m_moveFrom.IsAvailable() && m_dropLogic.CheckDropEnd() && !HasMovingEndBlock() &&
               m_specialLayerPool.IsMoveAble() && IsExtraMoveEnd();
    }

    /// <summary>
    /// Whether the board takes a move now.
    /// </summary>
    public bool IsMovable()
    {
        if (!IsPlayingGameFlow() || m_failReason != TGameFailReason.None)
        {
            return false;
        }
        if (PlayingStageData.StepLimit <= 0 || m_moveFrom.IsAvailable())
        {
            return false;
        }
        if (!EnableMoveWhenDroping && !IsDropAnimEnd())
        {
            return false;
        }
        return m_specialLayerPool.IsMoveAble();
    }

    /// <summary>
    /// Every target of the stage has all its pieces in (and the stage has targets).
    /// </summary>
    public bool IsStageFinish()
    {
        List<CollectData> targets = PlayingStageData.CollectTargets;
        if (targets.Count == 0)
        {
            return false;
        }
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].State != CollectState.Collected)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Out of steps with targets left and the board calm: the stage is lost.
    /// </summary>
    public void ProcessStageFaile()
    {
        if (!IsPlayingGameFlow() || m_failReason != TGameFailReason.None || IsStageFinish())
        {
            return;
        }
        if (!CheckLimit() || m_flyingAnimCount > 0 || m_hasFlyingAnim || !IsDropAnimEnd())
        {
            return;
        }
        m_failReason = TGameFailReason.StepLimit;
        ClearHelpPoint();
        OnStageFail();
    }

    /// <summary>
    /// Play goes on after a lost stage was bought back (its fail reason cleared and steps added).
    /// </summary>
    public void ProcessNest()
    {
        if (m_failReason != TGameFailReason.None)
        {
            return;
        }
        if (!IsPlayingGameFlow() && m_gameFlow != TGameFlow.EGameState_End)
        {
            return;
        }
        SetGameFlow(TGameFlow.EGameState_Playing);
        ProcessStageFaile();
    }

    protected virtual void OnStageFail()
    {
        ShowGameEndUI();
    }

    #endregion

    #region Collect targets

    public bool CanCollect(int collectIndex)
    {
        CollectData target = PlayingStageData.CollectTargets[collectIndex];
        return target.State == CollectState.Collecting && target.CollectCount < m_targetNeeds[collectIndex];
    }

    /// <summary>
    /// The first target of this colour that still takes pieces, or null.
    /// </summary>
    public CollectData FindColorCanCollect(TBlockColor color)
    {
        List<CollectData> targets = PlayingStageData.CollectTargets;
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].BlockColor == color && CanCollect(i))
            {
                return targets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A piece of this colour left the board at (x, y): it goes to its target if one takes it.
    /// </summary>
    protected void Collect(TBlockColor color, int x, int y, Position eatPos)
    {
        CollectData target = FindColorCanCollect(color);
        if (target != null)
        {
            AddCollect(x, y, target.CollectIndex, m_colorEnumStr[(int)color], eatPos);
        }
    }

    /// <summary>
    /// Counts the piece at once (BlockAreaGame's GameLogic flies it to its target first).
    /// </summary>
    protected virtual void AddCollect(int x, int y, int collectIndex, string spriteName, Position eatPos,
        float offsetY = 0, bool bShoot = false)
    {
        if (!IsPlayingGameFlow())
        {
            return;
        }
        PlayingStageData.CollectTargets[collectIndex].CollectCount += 1;
        ++m_flyingAnimCount;
        OnCollectFinished(collectIndex, PlayingStageData.GetStageType(), spriteName);
    }

    protected virtual void OnCollectFinished(int collectIndex, StageType stageType, string spriteName)
    {
        CollectData target = PlayingStageData.CollectTargets[collectIndex];
        target.UICount += 1;
        if (target.State == CollectState.Collecting && target.UICount >= m_targetNeeds[collectIndex])
        {
            target.State = CollectState.Collected;
        }
        m_flyingAnimCount = Mathf.Max(0, m_flyingAnimCount - 1);
    }

    public virtual void AddEatBlock(TBlockColor color)
    {
    }

    #endregion

    #region Input and exchange

    public void OnTap(Position p)
    {
        if (!p.IsAvailable() || OnTapUseItem(p))
        {
            return;
        }
        if (GlobalVars.UsingItem != PurchasedItem.None || !p.IsAvailable() || !GameUtil.CheckPosAvailable(p))
        {
            return;
        }
        if (!IsMovable())
        {
            return;
        }
        ClearHelpPoint();
        if (m_clickMoveSelectPos.IsAvailable() && IsNeighbour(m_clickMoveSelectPos, p))
        {
            Position from = m_clickMoveSelectPos;
            m_clickMoveSelectPos.MakeItUnAvailable();
            ShowSelectFrame(from, false);
            MoveBlockPair(from, p);
            return;
        }
        LogicBlock block = m_logicBlocks[p.x, p.y];
        if (block != null && block.CurState == BlockState.Normal && block.IsExchangeBlock() && m_clickMoveSelectPos != p)
        {
            if (m_clickMoveSelectPos.IsAvailable())
            {
                ShowSelectFrame(m_clickMoveSelectPos, false);
            }
            m_clickMoveSelectPos = p;
            ShowSelectFrame(p, true);
        }
        else if (m_clickMoveSelectPos.IsAvailable())
        {
            ShowSelectFrame(m_clickMoveSelectPos, false);
            m_clickMoveSelectPos.MakeItUnAvailable();
        }
    }

    public void OnDoubleTap(Position p)
    {
        if (!p.IsAvailable() || !GameUtil.CheckPosAvailable(p) || !IsMovable())
        {
            return;
        }
        LogicBlock block = m_logicBlocks[p.x, p.y];
        if (block != null && block.IsBombOrRainbow() && block.CurState == BlockState.Normal && !block.HasSpecialLayer())
        {
            ClearHelpPoint();
            BombExlodePositive(p);
        }
    }

    public void OnTouchBegin(Position p, int xOffset, int yOffset)
    {
        m_touchMoveSelectPos.MakeItUnAvailable();
        if (!p.IsAvailable() || !GameUtil.CheckPosAvailable(p) || !IsMovable())
        {
            return;
        }
        LogicBlock block = m_logicBlocks[p.x, p.y];
        if (block != null && block.IsExchangeBlock())
        {
            m_touchMoveSelectPos = p;
        }
    }

    /// <summary>
    /// A finger that leaves its block pulls it one cell that way.
    /// </summary>
    public void OnTouchMove(Position p, int xOffset, int yOffset)
    {
        if (!m_touchMoveSelectPos.IsAvailable() || !p.IsAvailable() || p == m_touchMoveSelectPos)
        {
            return;
        }
        Position from = m_touchMoveSelectPos;
        m_touchMoveSelectPos.MakeItUnAvailable();
        TDirection dir = GameUtil.GetDirByPosition(p.x, p.y, from);
        Position to = GameUtil.GoTo(from, dir, 1);
        if (m_clickMoveSelectPos.IsAvailable())
        {
            ShowSelectFrame(m_clickMoveSelectPos, false);
            m_clickMoveSelectPos.MakeItUnAvailable();
        }
        ClearHelpPoint();
        MoveBlockPair(from, to);
    }

    static bool IsNeighbour(Position a, Position b)
    {
        return Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y) == 1;
    }

    /// <summary>
    /// Starts the exchange of two neighbouring blocks; false when it may not be made.
    /// </summary>
    public bool MoveBlockPair(Position from, Position to)
    {
        if (!IsMovable() || !IsNeighbour(from, to) || !GameUtil.CheckPosAvailable(from) || !GameUtil.CheckPosAvailable(to))
        {
            return false;
        }
        LogicBlock b1 = m_logicBlocks[from.x, from.y];
        LogicBlock b2 = m_logicBlocks[to.x, to.y];
        if (b1 == null || b2 == null || !b1.IsExchangeBlock() || !b2.IsExchangeBlock())
        {
            return false;
        }
        if (b1.CurState != BlockState.Normal || b2.CurState != BlockState.Normal)
        {
            return false;
        }
        if (!IsDropAnimEnd() && !m_dropLogic.CheckMoveWhenDroping(from, to))
        {
            return false;
        }
        if (RopeBetween(from, to))
        {
            return false;
        }
        if (IsFtueState() && !CheckFTUEMove(from, to))
        {
            return false;
        }

        m_logicBlocks[from.x, from.y] = b2;
        m_logicBlocks[to.x, to.y] = b1;
        m_moveFrom = from;
        m_moveTo = to;
        m_moveBack = false;
        m_moveStartTime = GetGameTimeSinceStartUp();
        b1.SetDepthByPosition(to.x, to.y);
        b2.SetDepthByPosition(from.x, from.y);
        UpdateExchange();
        return true;
    }

    protected virtual bool CheckFTUEMove(Position from, Position to)
    {
        return true;
    }

    bool RopeBetween(Position a, Position b)
    {
        if (PlayingStageData.Ropes.Count == 0)
        {
            return false;
        }
        if (a.x == b.x)
        {
            Position lower = a.y > b.y ? a : b;
            return PlayingStageData.RopeMap[(int)TDirection.EDir_Up][lower.x, lower.y];
        }
        Position right = a.x > b.x ? a : b;
        return PlayingStageData.RopeMap[(int)TDirection.EDir_Left][right.x, right.y];
    }

    /// <summary>
    /// Moves the two exchanged blocks towards their new cells; once there, the exchange is judged.
    /// </summary>
    protected void UpdateExchange()
    {
        if (!m_moveFrom.IsAvailable())
        {
            return;
        }
        float t = (GetGameTimeSinceStartUp() - m_moveStartTime) / ExchangeTime;
        LogicBlock atTo = m_logicBlocks[m_moveTo.x, m_moveTo.y];
        LogicBlock atFrom = m_logicBlocks[m_moveFrom.x, m_moveFrom.y];
        if (t < 1f)
        {
            float rest = 1f - Mathf.Clamp01(t);
            SetMoveOffset(atTo, m_moveFrom, m_moveTo, rest);
            SetMoveOffset(atFrom, m_moveTo, m_moveFrom, rest);
            return;
        }

        SetMoveOffset(atTo, m_moveFrom, m_moveTo, 0);
        SetMoveOffset(atFrom, m_moveTo, m_moveFrom, 0);
        Position from = m_moveFrom;
        Position to = m_moveTo;
        m_moveFrom.MakeItUnAvailable();
        m_moveTo.MakeItUnAvailable();
        if (m_moveBack)
        {
            m_moveBack = false;
            return;
        }
        if (!ProcessExchange(from, to))
        {
            // No line: the blocks go back where they were.
            m_logicBlocks[from.x, from.y] = atTo;
            m_logicBlocks[to.x, to.y] = atFrom;
            atTo.SetDepthByPosition(from.x, from.y);
            atFrom.SetDepthByPosition(to.x, to.y);
            m_moveFrom = from;
            m_moveTo = to;
            m_moveBack = true;
            m_moveStartTime = GetGameTimeSinceStartUp();
            UpdateExchange();
        }
    }

    void SetMoveOffset(LogicBlock block, Position old, Position now, float rest)
    {
        if (block == null)
        {
            return;
        }
        block.x_move = (int)((old.x - now.x) * CurBlockWidth * rest);
        block.y_move = (int)((old.y - now.y) * CurBlockHeight * rest);
        RefreshBlockPos(now);
    }

    /// <summary>
    /// Judges a finished exchange (the block from "from" now stands at "to"): a special exchanged
    /// goes off, a line made is eaten; either way the move takes a step. False for no result.
    /// </summary>
    protected bool ProcessExchange(Position from, Position to)
    {
        LogicBlock moved = m_logicBlocks[to.x, to.y];
        LogicBlock other = m_logicBlocks[from.x, from.y];
        m_curHitID++;

        if (ProcessSpecialExchange(to, moved, from, other))
        {
            UseStep();
            return true;
        }

        CheckEatLineResult r1 = CheckEatLine(to);
        CheckEatLineResult r2 = CheckEatLine(from);
        if (!r1.result && !r2.result)
        {
            return false;
        }
        UseStep();
        if (r1.result)
        {
            EatLine(to, r1);
        }
        if (r2.result && m_logicBlocks[from.x, from.y] != null && !m_logicBlocks[from.x, from.y].IsEating())
        {
            EatLine(from, CheckEatLine(from));
        }
        return true;
    }

    bool ProcessSpecialExchange(Position a, LogicBlock ba, Position b, LogicBlock bb)
    {
        bool rainbowA = ba.color == TBlockColor.EatAColor;
        bool rainbowB = bb.color == TBlockColor.EatAColor;
        if (rainbowA && rainbowB)
        {
            ba.isBombExplode = true;
            bb.isBombExplode = true;
            for (int i = BlockXStart; i <= BlockXEnd; i++)
            {
                for (int j = BlockYStart; j <= BlockYEnd; j++)
                {
                    float delay = (Math.Abs(i - a.x) + Math.Abs(j - a.y)) * GetBombInterval();
                    EatCell(new Position(i, j), delay, a, true);
                }
            }
            return true;
        }
        if (rainbowA || rainbowB)
        {
            Position rainbowPos = rainbowA ? a : b;
            LogicBlock rainbow = rainbowA ? ba : bb;
            LogicBlock target = rainbowA ? bb : ba;
            if (target.IsBomb())
            {
                rainbow.isBombExplode = true;
                TBlockColor color = FindMostColor();
                for (int i = BlockXStart; i <= BlockXEnd; i++)
                {
                    for (int j = BlockYStart; j <= BlockYEnd; j++)
                    {
                        LogicBlock block = m_logicBlocks[i, j];
                        if (block != null && block.IsNormalBlockNoSpecialState() && block.CurState == BlockState.Normal && block.color == color)
                        {
                            block.ChangeColor(target.color);
                            EatCell(new Position(i, j), GetBombInterval() * 2, rainbowPos, true);
                        }
                    }
                }
                EatCell(a, 0, rainbowPos, true);
                EatCell(b, 0, rainbowPos, true);
                return true;
            }
            if (GameUtil.CanSpecialExchange(ba, bb))
            {
                rainbow.isBombExplode = true;
                EatAColor(rainbowPos, target.color);
                EatCell(rainbowPos, 0, rainbowPos, true);
                return true;
            }
            return false;
        }

        bool bombA = ba.IsBomb();
        bool bombB = bb.IsBomb();
        if (bombA && bombB)
        {
            ba.isBombExplode = true;
            bb.isBombExplode = true;
            int kindA = ba.color - TBlockColor.Bomb1;
            int kindB = bb.color - TBlockColor.Bomb1;
            List<Position> area = new List<Position>();
            if (kindA < 2 && kindB < 2)
            {
                area.AddRange(GetBombArea(0));
                area.AddRange(GetBombArea(1));
            }
            else if (kindA < 2 || kindB < 2)
            {
                for (int k = -1; k <= 1; k++)
                {
                    foreach (Position off in GetBombArea(0))
                    {
                        area.Add(new Position(off.x, off.y + k));
                    }
                    foreach (Position off in GetBombArea(1))
                    {
                        area.Add(new Position(off.x + k, off.y));
                    }
                }
            }
            else
            {
                area.AddRange(GetBombArea(3));
            }
            ExplodeArea(a, area, 0);
            EatCell(a, 0, a, true);
            EatCell(b, 0, a, true);
            OnBombPairExplode(a, ba.color, bb.color);
            return true;
        }
        if (bombA || bombB)
        {
            Position bombPos = bombA ? a : b;
            EatCell(bombPos, 0, bombPos, true);
            return true;
        }
        return false;
    }

    protected virtual void OnBombPairExplode(Position p, TBlockColor c1, TBlockColor c2)
    {
    }

    /// <summary>
    /// A move was made: one step less, and the per-step things of the stage count on.
    /// </summary>
    protected void UseStep()
    {
        PlayingStageData.StepLimit--;
        m_stepChanged = true;
        m_waitDropEnd = true;
        m_comboCount = 0;
        m_selfGrowIceEaten = false;
        milkCreateState.OnStepChange();
        if (PlayingStageData.IsFruitStage() && GameLogic.Singleton != null)
        {
            m_gameFruit.CountDownSpecialDropDown();
        }
        if (IsFtueState())
        {
            FTUEHideHighLight();
            EndFTUE();
        }
        OnStepUsed();
        OnStepChange(PlayingStageData.StepLimit);
        CountDownTimeBombs();
    }

    protected virtual void OnStepUsed()
    {
    }

    void CountDownTimeBombs()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && block.special == TSpecialBlock.TimeBomb && !block.IsEating())
                {
                    block.ChangeHP(block.Hp - 1);
                    if (block.Hp <= 0 && m_failReason == TGameFailReason.None)
                    {
                        m_failReason = TGameFailReason.TimeBombIsBombed;
                        timer.AddDelayFunc(1f, OnStageFail);
                    }
                }
            }
        }
    }

    #endregion

    #region Match check and eating

    /// <summary>
    /// A plain coloured block at rest (a cage or cage ice on it does not keep it out of a line).
    /// </summary>
    protected bool IsMatchable(LogicBlock b)
    {
        if (b.sand != TSand.None)
        {
            return false;
        }
        if (b.color <= TBlockColor.None || b.color >= TBlockColor.MaxColor)
        {
            return false;
        }
        if (b.special != TSpecialBlock.Normal && b.special != TSpecialBlock.RandomBox)
        {
            return false;
        }
        return b.CurState == BlockState.Normal || (b.CurState == BlockState.Locked && b.cage != TCage.None);
    }

    /// <summary>
    /// The lines of three or more through p: the special the block at p turns into (five in a line
    /// a colour eater, a cross of lines a bomb, four in a row a line bomb of that direction).
    /// </summary>
    public CheckEatLineResult CheckEatLine(Position p)
    {
        CheckEatLineResult r = new CheckEatLineResult();
        r.posToGenSpecial = p;
        LogicBlock b = GetBlockInArea(p.x, p.y);
        if (b == null || !IsMatchable(b))
        {
            return r;
        }
        int left, right, up, down;
        CountLine(p, out left, out right, out up, out down);
        int h = left + right + 1;
        int v = up + down + 1;
        if (h < 3 && v < 3)
        {
            return r;
        }
        r.result = true;
        r.genColor = TBlockColor.None;
        if (h >= 5 || v >= 5)
        {
            r.genColor = TBlockColor.EatAColor;
        }
        else if (h >= 3 && v >= 3)
        {
            r.genColor = TBlockColor.Bomb3;
        }
        else if (h == 4)
        {
            r.genColor = TBlockColor.Bomb1;
        }
        else if (v == 4)
        {
            r.genColor = TBlockColor.Bomb2;
        }
        r.genBomb = r.genColor != TBlockColor.None && b.CanGenerateBomb();
        r.genSpecial = TSpecialBlock.Normal;
        r.genHp = 1;
        r.sameColorCount = (h >= 3 ? h : 0) + (v >= 3 ? v : 0) - (h >= 3 && v >= 3 ? 1 : 0);
        r.countInSameDir = Math.Max(h, v);
        return r;
    }

    void CountLine(Position p, out int left, out int right, out int up, out int down)
    {
        TBlockColor c = m_logicBlocks[p.x, p.y].color;
        left = 0;
        while (MatchColor(p.x - left - 1, p.y) == c) left++;
        right = 0;
        while (MatchColor(p.x + right + 1, p.y) == c) right++;
        up = 0;
        while (MatchColor(p.x, p.y - up - 1) == c) up++;
        down = 0;
        while (MatchColor(p.x, p.y + down + 1) == c) down++;
    }

    /// <summary>
    /// Eats the line through pos when there is one.
    /// </summary>
    public void EatLine(Position pos)
    {
        CheckEatLineResult r = CheckEatLine(pos);
        if (r.result)
        {
            m_curHitID++;
            EatLine(pos, r);
        }
    }

    /// <summary>
    /// Eats the lines of r through pos, and hits what stands beside them; the block at pos turns
    /// into the special of r instead of being eaten.
    /// </summary>
    protected void EatLine(Position pos, CheckEatLineResult r)
    {
        int left, right, up, down;
        CountLine(pos, out left, out right, out up, out down);
        List<Position> cells = new List<Position>();
        cells.Add(pos);
        if (left + right + 1 >= 3)
        {
            for (int i = pos.x - left; i <= pos.x + right; i++)
            {
                if (i != pos.x) cells.Add(new Position(i, pos.y));
            }
        }
        if (up + down + 1 >= 3)
        {
            for (int j = pos.y - up; j <= pos.y + down; j++)
            {
                if (j != pos.y) cells.Add(new Position(pos.x, j));
            }
        }

        m_waitDropEnd = true;
        if (m_gameFlow == TGameFlow.EGameState_Playing || m_gameFlow == TGameFlow.EGameState_FTUE)
        {
            m_comboCount++;
        }

        for (int k = 0; k < cells.Count; k++)
        {
            Position c = cells[k];
            LogicBlock block = m_logicBlocks[c.x, c.y];
            HitAround(c, pos);
            if (k == 0 && r.genBomb)
            {
                // The special comes out of the line: the block stays and changes.
                EatGridUnder(c.x, c.y, pos);
                block.ChangeColor(r.genColor);
                block.CurState = BlockState.Normal;
                OnGenSpecial(c, r.genColor);
                continue;
            }
            if (block.cage != TCage.None || block.cageIce != TCageIce.None)
            {
                StripLayer(c, block);
                continue;
            }
            block.eatLinePos = pos;
            block.m_bEatByGenSpecial = r.genBomb;
            block.Eat();
        }
    }

    protected virtual void OnGenSpecial(Position pos, TBlockColor color)
    {
    }

    /// <summary>
    /// Takes one cage or cage-ice layer off a block, which is not eaten.
    /// </summary>
    void StripLayer(Position c, LogicBlock block)
    {
        if (block.cage != TCage.None)
        {
            block.cage = block.cage - 1;
            HitCageEffect(c, (int)block.cage);
            if (block.cage == TCage.None && block.CurState == BlockState.Locked && !PlayingStageData.IsLocked(c.x, c.y))
            {
                block.CurState = BlockState.Normal;
            }
        }
        else if (block.cageIce != TCageIce.None)
        {
            block.cageIce = block.cageIce - 1;
            HitCageIceEffect(c);
        }
        block.RefreshBlockSprite(false);
    }

    /// <summary>
    /// The obstacles on the four cells beside an eaten block are hit once per eat.
    /// </summary>
    protected void HitAround(Position c, Position eatPos)
    {
        HitObstacle(c.x - 1, c.y, c);
        HitObstacle(c.x + 1, c.y, c);
        HitObstacle(c.x, c.y - 1, c);
        HitObstacle(c.x, c.y + 1, c);
    }

    bool TakeHit(int x, int y)
    {
        GridData grid = m_gridDatas[x, y];
        if (grid == null || grid.hitID == m_curHitID)
        {
            return false;
        }
        grid.hitID = m_curHitID;
        return true;
    }

    /// <summary>
    /// Hits what stands on a cell beside an eat, or on a cell a bomb reaches: a box, cream, stone,
    /// flower, or a block that takes hits (step, nest, sand, nut).
    /// </summary>
    protected bool HitObstacle(int x, int y, Position from)
    {
        if (!GameUtil.CheckPosAvailable(x, y) || PlayingStageData.GridData[x, y] == 0 || !TakeHit(x, y))
        {
            return false;
        }
        Position p = new Position(x, y);
        StageData stage = PlayingStageData;

        if (stage.BoxMap[x, y] > 0)
        {
            int hp = stage.BoxMap[x, y] - 1;
            if (hp > 0)
            {
                stage.AddBox(p, hp);
            }
            else
            {
                stage.DelLayerData(stage.Box, stage.BoxMap, p);
                if (stage.CreamMap[x, y] == 0)
                {
                    SetBlockBoxOrCreamState(x, y, true);
                }
            }
            HitBoxEffect(p, hp);
            RefreshGrid(p);
            return true;
        }
        if (stage.CreamMap[x, y] > 0)
        {
            stage.DelLayerData(stage.Cream, stage.CreamMap, p);
            stage.CreamCount = Math.Max(0, stage.CreamCount - 1);
            SetBlockBoxOrCreamState(x, y, true);
            Collect(TBlockColor.SelfGrow, x, y, from);
            HitCreamEffect(p);
            RefreshGrid(p);
            return true;
        }

        PowerDownEnum pd = stage.GetPowerDown(x, y);
        if (IsStone(pd))
        {
            GridData grid = m_gridDatas[x, y];
            grid.HP--;
            stage.StoneCount = Math.Max(0, stage.StoneCount - 1);
            if (grid.HP <= 0)
            {
                stage.SetPowerDown(x, y, PowerDownEnum.None);
                Collect(TBlockColor.Stone1, x, y, from);
                m_waitDropEnd = true;
            }
            HitStoneEffect(p, pd, grid.HP);
            RefreshGrid(p);
            return true;
        }
        if (pd == PowerDownEnum.Flower)
        {
            HitFlower(p, from);
            return true;
        }

        LogicBlock block = m_logicBlocks[x, y];
        if (block == null || block.IsEating() || block.CurState != BlockState.Normal)
        {
            return false;
        }
        if (block.color == TBlockColor.Step)
        {
            HitBlockStep(p);
            return true;
        }
        if (block.IsNest() || block.color == TBlockColor.SandBlock || block.IsNut())
        {
            if (block.IsNest())
            {
                HitNestEffect(p, stage.GetPowerDown(x, y), block.Hp - 1);
            }
            else if (block.IsNut())
            {
                HitNutEffect(p);
            }
            if (block.Hp > 1)
            {
                block.ChangeHP(block.Hp - 1);
            }
            else
            {
                if (block.IsNest())
                {
                    stage.SetPowerDown(x, y, PowerDownEnum.None);
                }
                block.Hp = 0;
                block.eatLinePos = from;
                block.Eat();
            }
            return true;
        }
        return false;
    }

    protected static bool IsStone(PowerDownEnum pd)
    {
        return pd >= PowerDownEnum.Stone1 && pd <= PowerDownEnum.Stone6;
    }

    /// <summary>
    /// The jelly and the self-growing ice under a block that is eaten go with it.
    /// </summary>
    protected void EatGridUnder(int x, int y, Position eatPos)
    {
        StageData stage = PlayingStageData;
        Position p = new Position(x, y);
        bool changed = false;
        if (stage.CheckGridFlag(x, y, GridFlag.IceDouble))
        {
            stage.RemoveFlag(x, y, GridFlag.IceDouble);
            stage.AddFlag(x, y, GridFlag.Ice);
            HitIce2Effect(x, y);
            Collect(TBlockColor.Ice, x, y, eatPos);
            changed = true;
        }
        else if (stage.CheckGridFlag(x, y, GridFlag.Ice))
        {
            stage.RemoveFlag(x, y, GridFlag.Ice);
            HitIceEffect(x, y);
            Collect(TBlockColor.Ice, x, y, eatPos);
            changed = true;
        }
        if (stage.SelfGrowIceMap[x, y] > 0)
        {
            stage.DelLayerData(stage.SelfGrowIce, stage.SelfGrowIceMap, p);
            m_selfGrowIceEaten = true;
            HitSelfIceEffect(x, y);
            Collect(TBlockColor.SelfGrowIce, x, y, eatPos);
            changed = true;
        }
        if (changed)
        {
            stage.RefreshJellyCount();
            RefreshGrid(p);
        }
    }

    /// <summary>
    /// What a bomb does to a cell: the obstacle on it is hit, the block on it eaten (or stripped of
    /// one layer) after delay.
    /// </summary>
    protected void EatCell(Position q, float delay, Position from, bool byBomb)
    {
        if (!GameUtil.CheckPosAvailable(q) || PlayingStageData.GridData[q.x, q.y] == 0)
        {
            return;
        }
        m_waitDropEnd = true;
        StageData stage = PlayingStageData;
        if (stage.BoxMap[q.x, q.y] > 0 || stage.CreamMap[q.x, q.y] > 0 || stage.GetPowerDown(q.x, q.y) != PowerDownEnum.None)
        {
            if (!(m_logicBlocks[q.x, q.y] != null && m_logicBlocks[q.x, q.y].IsNest()))
            {
                HitObstacle(q.x, q.y, from);
                return;
            }
        }
        LogicBlock block = m_logicBlocks[q.x, q.y];
        if (block == null)
        {
            EatGridUnder(q.x, q.y, from);
            return;
        }
        if (block.IsEating())
        {
            return;
        }
        if (block.cage != TCage.None || block.cageIce != TCageIce.None)
        {
            StripLayer(q, block);
            return;
        }
        if (block.sand != TSand.None)
        {
            block.sand = block.sand - 1;
            block.RefreshBlockSprite(false);
            RefreshSandLayer(q.x, q.y);
            return;
        }
        if (block.color == TBlockColor.Step)
        {
            HitBlockStep(q);
            return;
        }
        if (block.color == TBlockColor.Fruit)
        {
            return;
        }
        if (block.IsNest() || block.color == TBlockColor.SandBlock || block.IsNut())
        {
            HitObstacle(q.x, q.y, from);
            return;
        }
        block.eatLinePos = from;
        block.Eat(delay);
    }

    /// <summary>
    /// Runs the eating blocks: when its time comes a block's eat starts (a bomb goes off then, the
    /// piece goes to its target, the jelly under it goes); when its eat is over it leaves the board
    /// and the blocks above fall.
    /// </summary>
    protected void ProcessEatingBlocks()
    {
        if (m_dropLogic.EatingBlockCount == 0)
        {
            return;
        }
        float now = GetGameTimeSinceStartUp();
        bool anyRemoved = false;
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block == null || !block.IsEating() || now < block.m_eatStartTime)
                {
                    continue;
                }
                if (!block.EatEffectPlayed)
                {
                    block.EatEffectPlayed = true;
                    OnEatStart(new Position(i, j), block);
                    block.PlayEatAnim();
                }
                if (m_logicBlocks[i, j] == block && now >= block.m_eatStartTime + block.EatDuration)
                {
                    MakeSpriteFree(i, j);
                    anyRemoved = true;
                }
            }
        }
        if (anyRemoved)
        {
            m_waitDropEnd = true;
            DropDown();
        }
    }

    protected virtual void OnEatStart(Position p, LogicBlock block)
    {
        Position eatPos = block.eatLinePos.IsAvailable() ? block.eatLinePos : p;
        if (block.IsBomb() && !block.isBombExplode)
        {
            block.isBombExplode = true;
            BombExplode(p, 0);
        }
        else if (block.color == TBlockColor.EatAColor && !block.isBombExplode)
        {
            block.isBombExplode = true;
            EatAColor(p, FindMostColor());
        }
        if (block.IsBombOrRainbow() && m_bShowTime)
        {
            m_restBombRainbowCount++;
        }
        if (block.color == TBlockColor.Fruit)
        {
            m_gameFruit.Eat();
        }
        TBlockColor color = GameUtil.FindCollectColor(block);
        if (color != TBlockColor.None && !block.IsBombOrRainbow())
        {
            Collect(block.IsNest() ? TBlockColor.Nest : (block.color == TBlockColor.Nut2 ? TBlockColor.Nut1 : color), p.x, p.y, eatPos);
        }
        EatGridUnder(p.x, p.y, eatPos);
        m_specialLayerPool.OnEat(p.x, p.y);
    }

    /// <summary>
    /// A colour eater eats every block of one colour.
    /// </summary>
    protected void EatAColor(Position p, TBlockColor color)
    {
        if (color == TBlockColor.None)
        {
            return;
        }
        m_curHitID++;
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && block.GetBlockColor() == color && !block.IsEating() && (i != p.x || j != p.y))
                {
                    float delay = (Math.Abs(i - p.x) + Math.Abs(j - p.y)) * GetBombInterval();
                    EatCell(new Position(i, j), delay, p, true);
                    HitAround(new Position(i, j), p);
                }
            }
        }
        OnEatAColor(p, color);
    }

    protected virtual void OnEatAColor(Position p, TBlockColor color)
    {
    }

    /// <summary>
    /// The commonest plain colour on the board.
    /// </summary>
    protected TBlockColor FindMostColor()
    {
        int[] counts = new int[(int)TBlockColor.MaxColor];
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && !block.IsEating() && IsMatchable(block))
                {
                    counts[(int)block.color]++;
                }
            }
        }
        int best = 0;
        for (int c = 1; c < counts.Length; c++)
        {
            if (counts[c] > counts[best])
            {
                best = c;
            }
        }
        return (TBlockColor)best;
    }

    protected static float GetBombInterval()
    {
        return CapsConfig.BombEffectInterval > 0 ? CapsConfig.BombEffectInterval : 0.05f;
    }

    /// <summary>
    /// The cells a bomb of kind index (Bomb1 = 0: its row, Bomb2: its column, Bomb3: the 3 x 3
    /// around it, Bomb4: the 5 x 5) reaches, as offsets; the configured areas when loaded.
    /// </summary>
    protected Position[] GetBombArea(int index)
    {
        if (CustomConfig.BombExplodeArea != null && index >= 0 && index < CustomConfig.BombExplodeArea.Length &&
            CustomConfig.BombExplodeArea[index] != null && CustomConfig.BombExplodeArea[index].Length > 0)
        {
            return CustomConfig.BombExplodeArea[index];
        }
        List<Position> area = new List<Position>();
        switch (index)
        {
            case 0:
                for (int dx = -GameUtil.BlockCountX; dx <= GameUtil.BlockCountX; dx++) area.Add(new Position(dx, 0));
                break;
            case 1:
                for (int dy = -GameUtil.BlockCountY; dy <= GameUtil.BlockCountY; dy++) area.Add(new Position(0, dy));
                break;
            default:
                int r = index == 2 ? 1 : 2;
                for (int dx = -r; dx <= r; dx++)
                {
                    for (int dy = -r; dy <= r; dy++)
                    {
                        area.Add(new Position(dx, dy));
                    }
                }
                break;
        }
        return area.ToArray();
    }

    void ExplodeArea(Position p, IEnumerable<Position> offsets, float delay)
    {
        m_curHitID++;
        HashSet<int> done = new HashSet<int>();
        foreach (Position off in offsets)
        {
            Position q = new Position(p.x + off.x, p.y + off.y);
            if (q == p || !GameUtil.CheckPosAvailable(q) || !done.Add(q.ToInt()))
            {
                continue;
            }
            float d = delay + Math.Max(Math.Abs(off.x), Math.Abs(off.y)) * GetBombInterval();
            EatCell(q, d, p, true);
        }
    }

    /// <summary>
    /// A bomb goes off: the cells of its area are eaten, the nearer first.
    /// </summary>
    protected virtual void BombExplode(Position position, float delay)
    {
        LogicBlock block = m_logicBlocks[position.x, position.y];
        if (block == null || !block.IsBomb())
        {
            return;
        }
        ExplodeArea(position, GetBombArea(block.color - TBlockColor.Bomb1), delay);
        BombExplodeEffect(position);
    }

    /// <summary>
    /// The player set off a bomb himself (a double tap): it takes a step.
    /// </summary>
    protected virtual void BombExlodePositive(Position p)
    {
        LogicBlock block = m_logicBlocks[p.x, p.y];
        if (block == null)
        {
            return;
        }
        m_curHitID++;
        UseStep();
        block.eatLinePos = p;
        block.Eat();
    }

    /// <summary>
    /// The hammer eats what is on a cell, and takes no step.
    /// </summary>
    public bool CanHammerEat(Position p)
    {
        if (!GameUtil.CheckPosAvailable(p) || PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return false;
        }
        LogicBlock block = m_logicBlocks[p.x, p.y];
        if (block != null && !block.IsEating())
        {
            return true;
        }
        StageData stage = PlayingStageData;
        return stage.BoxMap[p.x, p.y] > 0 || stage.CreamMap[p.x, p.y] > 0 || stage.GetPowerDown(p.x, p.y) != PowerDownEnum.None;
    }

    public void HammerEat(Position p)
    {
        if (!CanHammerEat(p))
        {
            return;
        }
        ClearHelpPoint();
        m_curHitID++;
        EatCell(p, 0, p, true);
    }

    protected virtual void HitFlower(Position pos, Position fromPos)
    {
        Collect(TBlockColor.Flower, pos.x, pos.y, fromPos);
    }

    /// <summary>
    /// A step block is eaten and its HP in steps is given.
    /// </summary>
    protected virtual void HitBlockStep(Position pos)
    {
        LogicBlock block = m_logicBlocks[pos.x, pos.y];
        block.Eat();
        AddStep(block.Hp);
    }

    #endregion

    #region Drop

    public virtual bool DropDown()
    {
        return m_dropLogic.DropDown();
    }

    protected bool HasMovingEndBlock()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_logicBlocks[i, j] != null && m_logicBlocks[i, j].CurState == BlockState.MovingEnd)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Blocks that reached their cell fall on when they can; the others come to rest, and the lines
    /// they make are eaten (a combo).
    /// </summary>
    protected void ProcessDropDownEnd()
    {
        m_dropLogic.needProcessDropDownEnd = false;
        List<Position> landed = new List<Position>();
        for (int j = BlockYEnd; j >= BlockYStart; j--)
        {
            for (int i = BlockXStart; i <= BlockXEnd; i++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block == null || block.CurState != BlockState.MovingEnd)
                {
                    continue;
                }
                if (m_dropLogic.CheckDropping(i, j))
                {
                    continue;
                }
                block.CurState = BlockState.Normal;
                block.IsAutoMoveEnd = false;
                block.x_move = 0;
                block.y_move = 0;
                m_dropLogic.ChangeDroppingCount(-1);
                landed.Add(new Position(i, j));
                OnBlockLanded(new Position(i, j), block);
            }
        }
        if (landed.Count == 0)
        {
            return;
        }
        DropDown();

        m_curHitID++;
        for (int k = 0; k < landed.Count; k++)
        {
            Position p = landed[k];
            LogicBlock block = m_logicBlocks[p.x, p.y];
            if (block == null || block.CurState != BlockState.Normal)
            {
                continue;
            }
            if (block.color == TBlockColor.Fruit && PlayingStageData.CheckGridFlag(p.x, p.y, GridFlag.GiftExit))
            {
                block.eatLinePos = p;
                block.Eat();
                continue;
            }
            CheckEatLineResult r = CheckEatLine(p);
            if (r.result)
            {
                EatLine(p, r);
            }
        }
    }

    protected virtual void OnBlockLanded(Position p, LogicBlock block)
    {
    }

    /// <summary>
    /// Whatever else (BlockAreaGame's transporters) must end before the board is calm.
    /// </summary>
    protected virtual bool IsExtraMoveEnd()
    {
        return true;
    }

    /// <summary>
    /// The board came to rest after a move: the step's growths, the combo, and then the end of the
    /// stage when the steps ran out, or a check that a move is still possible.
    /// </summary>
    protected virtual void OnDropEnd()
    {
        m_startWaittingAnimPlayEndStartTime = GetGameTimeSinceStartUp();
        m_specialLayerPool.OnDropEnd();
        bool stepChanged = m_stepChanged;
        if (stepChanged)
        {
            m_stepChanged = false;
            OnMoveEnd();
            if (!m_selfGrowIceEaten)
            {
                ProcessSelfGrowIce();
            }
        }
        CheckFish();
        if (m_comboCount >= 3)
        {
            ShowCombo(m_comboCount);
        }
        m_comboCount = 0;

        if (!IsPlayingGameFlow())
        {
            return;
        }
        CheckFTUEHold(stepChanged);
        m_lastHelpTime = GetGameTimeSinceStartUp();
        if (IsStageFinish())
        {
            return;
        }
        if (CheckLimit())
        {
            ProcessStageFaile();
            return;
        }
        if (!FindHelpMove(null) && IsDropAnimEnd())
        {
            AutoResort();
        }
    }

    protected virtual void OnMoveEnd()
    {
    }

    void CheckFish()
    {
        List<BearData> bears = PlayingStageData.BearGameList;
        for (int i = 0; i < bears.Count; i++)
        {
            BearData bear = bears[i];
            if (bear.IsCollect || GameLogic.Singleton == null)
            {
                continue;
            }
            bear.Refresh();
            if (bear.LeftUpsideBlock.Count == 0)
            {
                bear.IsCollect = true;
                CollectData target = FindColorCanCollect(TBlockColor.Fish);
                if (target != null)
                {
                    AddCollect(bear.StartPos.x, bear.StartPos.y, target.CollectIndex, "FishOnGround", bear.StartPos);
                }
            }
        }
    }

    /// <summary>
    /// When no self-growing ice was eaten in a step, the ice grows onto one free cell beside it.
    /// </summary>
    protected virtual bool ProcessSelfGrowIce()
    {
        StageData stage = PlayingStageData;
        if (stage.SelfGrowIce.Count == 0)
        {
            return false;
        }
        List<Position> free = new List<Position>();
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (stage.SelfGrowIceMap[i, j] == 0)
                {
                    continue;
                }
                for (int d = 0; d < 4; d++)
                {
                    Position n = GameUtil.GoTo(i, j, (TDirection)d, 1);
                    if (GameUtil.CheckPosAvailable(n) && stage.GridData[n.x, n.y] != 0 && stage.SelfGrowIceMap[n.x, n.y] == 0 &&
                        !stage.CheckGridFlag(n.x, n.y, GridFlag.Ice) && !stage.CheckGridFlag(n.x, n.y, GridFlag.IceDouble) &&
                        m_logicBlocks[n.x, n.y] != null && !free.Contains(n))
                    {
                        free.Add(n);
                    }
                }
            }
        }
        if (free.Count == 0)
        {
            return false;
        }
        Position p = free[m_random.Range(0, free.Count)];
        stage.AddSelfGrowIce(p, 1);
        RefreshGrid(p);
        return true;
    }

    #endregion

    #region Help and resort

    /// <summary>
    /// Looks for a move that makes a line or sets off a special; found gives its two cells.
    /// </summary>
    public bool FindHelpMove(List<Position> found)
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (TryHelpPair(new Position(i, j), new Position(i + 1, j), found) ||
                    TryHelpPair(new Position(i, j), new Position(i, j + 1), found))
                {
                    return true;
                }
            }
        }
        return false;
    }

    bool TryHelpPair(Position a, Position b, List<Position> found)
    {
        if (!GameUtil.CheckPosAvailable(b) || b.x > BlockXEnd || b.y > BlockYEnd)
        {
            return false;
        }
        LogicBlock ba = m_logicBlocks[a.x, a.y];
        LogicBlock bb = m_logicBlocks[b.x, b.y];
        if (ba == null || bb == null || ba.CurState != BlockState.Normal || bb.CurState != BlockState.Normal ||
            !ba.IsExchangeBlock() || !bb.IsExchangeBlock() || RopeBetween(a, b))
        {
            return false;
        }
        bool ok = ba.IsBombOrRainbow() || bb.IsBombOrRainbow();
        if (!ok)
        {
            m_logicBlocks[a.x, a.y] = bb;
            m_logicBlocks[b.x, b.y] = ba;
            ok = CheckEatLine(a).result || CheckEatLine(b).result;
            m_logicBlocks[a.x, a.y] = ba;
            m_logicBlocks[b.x, b.y] = bb;
        }
        if (ok && found != null)
        {
            found.Add(a);
            found.Add(b);
        }
        return ok;
    }

    /// <summary>
    /// Shows a possible move on the board.
    /// </summary>
    public void Help()
    {
        if (m_helpBlocks.Count == 0)
        {
            FindHelpMove(m_helpBlocks);
        }
        for (int k = 0; k < m_helpBlocks.Count; k++)
        {
            LogicBlock block = m_logicBlocks[m_helpBlocks[k].x, m_helpBlocks[k].y];
            if (block != null && block.CurState == BlockState.Normal)
            {
                block.PlayAnim(BlockAnimState.Help);
            }
        }
        m_lastHelpTime = GetGameTimeSinceStartUp();
    }

    public void ClearSaveHelpBlocks()
    {
        m_helpBlocks.Clear();
    }

    /// <summary>
    /// Stops showing the possible move, and waits again before the next one is shown.
    /// </summary>
    public void ClearHelpPoint()
    {
        for (int k = 0; k < m_helpBlocks.Count; k++)
        {
            LogicBlock block = m_logicBlocks[m_helpBlocks[k].x, m_helpBlocks[k].y];
            if (block != null && !block.IsEating())
            {
                block.PlayAnim(BlockAnimState.None);
            }
        }
        m_helpBlocks.Clear();
        m_lastHelpTime = GetGameTimeSinceStartUp();
    }

    /// <summary>
    /// No move is left: the plain blocks are shuffled until one is (and no line stands).
    /// </summary>
    protected void AutoResort()
    {
        List<Position> cells = new List<Position>();
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_logicBlocks[i, j] != null && m_logicBlocks[i, j].CanAutoResort())
                {
                    cells.Add(new Position(i, j));
                }
            }
        }
        List<TBlockColor> colors = new List<TBlockColor>();
        for (int k = 0; k < cells.Count; k++)
        {
            colors.Add(m_logicBlocks[cells[k].x, cells[k].y].color);
        }
        for (int tries = 0; tries < 100; tries++)
        {
            for (int k = colors.Count - 1; k > 0; k--)
            {
                int r = m_random.Range(0, k + 1);
                TBlockColor t = colors[k];
                colors[k] = colors[r];
                colors[r] = t;
            }
            for (int k = 0; k < cells.Count; k++)
            {
                m_logicBlocks[cells[k].x, cells[k].y].color = colors[k];
            }
            bool line = false;
            for (int k = 0; k < cells.Count && !line; k++)
            {
                line = CheckEatLine(cells[k]).result;
            }
            if (!line && FindHelpMove(null))
            {
                for (int k = 0; k < cells.Count; k++)
                {
                    m_logicBlocks[cells[k].x, cells[k].y].RefreshBlockSprite(true);
                }
                OnResort();
                return;
            }
        }
        m_failReason = TGameFailReason.CanNotResort;
        OnStageFail();
    }

    protected virtual void OnResort()
    {
    }

    #endregion

    #region Update

    /// <summary>
    /// One frame of the board: the clock (stopped while the game speed is 0), the exchange, the
    /// eating and falling blocks, the end of a move, the end of the stage and the help.
    /// </summary>
    public virtual void Update(float dt)
    {
        timer.Update(dt * CapsConfig.Instance.GameSpeed);
        if (m_gameFlow == TGameFlow.EGameState_UnStart)
        {
            return;
        }

        UpdateExchange();
        m_dropLogic.Update();
        ProcessEatingBlocks();
        if (m_dropLogic.needProcessDropDownEnd || (m_dropLogic.DropingBlockCount > 0 && HasMovingEndBlock()))
        {
            ProcessDropDownEnd();
        }
        RefreshMovingBlocks();

        if (m_waitDropEnd && IsDropAnimEnd() && !HasDropingOrEating())
        {
            m_waitDropEnd = false;
            OnDropEnd();
        }
        UpdateGameFlow();

        if (IsMovable() && IsDropAnimEnd() && m_helpBlocks.Count == 0 &&
            GetGameTimeSinceStartUp() - m_lastHelpTime > HelpInterval)
        {
            Help();
        }
    }

    public virtual void FixedUpdate()
    {
        m_dropLogic.FixedUpdate();
        m_specialLayerPool.TimerWork();
    }

    void RefreshMovingBlocks()
    {
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && (block.CurState == BlockState.Moving || block.x_move != 0 || block.y_move != 0))
                {
                    RefreshBlockPos(new Position(i, j));
                }
            }
        }
    }

    /// <summary>
    /// After a won stage: the show time, then every special left on the board goes off, then each
    /// step left turns a block into a bomb, those go off, and the end window comes.
    /// </summary>
    protected void UpdateGameFlow()
    {
        float now = GetGameTimeSinceStartUp();
        switch (m_gameFlow)
        {
            case TGameFlow.EGameState_StageTarget:
                break;
            case TGameFlow.EGameState_SugarCrushAnim:
                if (now - m_curGameFlowStartTime > 1.5f && IsDropAnimEnd())
                {
                    SetGameFlow(TGameFlow.EGameState_EndEatingSpecial);
                }
                break;
            case TGameFlow.EGameState_EndEatingSpecial:
                if (IsDropAnimEnd() && !HasDropingOrEating() && !EatAllSpecials())
                {
                    SetGameFlow(TGameFlow.EGameState_EndStepRewarding);
                    m_lastStepRewardTime = now;
                }
                break;
            case TGameFlow.EGameState_EndStepRewarding:
                if (PlayingStageData.StepLimit > 0)
                {
                    if (now - m_lastStepRewardTime > StepRewardInterval)
                    {
                        m_lastStepRewardTime = now;
                        Position p = FindPregameItemRandPos();
                        PlayingStageData.StepLimit--;
                        OnStepChange(PlayingStageData.StepLimit);
                        if (p.IsAvailable())
                        {
                            StepReward(p);
                        }
                    }
                }
                else if (now - m_lastStepRewardTime > 1f)
                {
                    SetGameFlow(TGameFlow.EGameState_EndStepBomb);
                }
                break;
            case TGameFlow.EGameState_EndStepBomb:
                if (IsDropAnimEnd() && !HasDropingOrEating() && !EatAllSpecials())
                {
                    SetGameFlow(TGameFlow.EGameState_End);
                    m_bEndGameAnimPlayed = true;
                    ShowGameEndUI();
                }
                break;
        }
    }

    /// <summary>
    /// A step left after a won stage becomes a line bomb or a bomb on a block.
    /// </summary>
    protected virtual void StepReward(Position p)
    {
        int r = m_random.Range(0, 10);
        m_logicBlocks[p.x, p.y].ChangeColor(r < 5 ? TBlockColor.Bomb1 : (r < 9 ? TBlockColor.Bomb2 : TBlockColor.Bomb3));
    }

    bool EatAllSpecials()
    {
        bool any = false;
        m_curHitID++;
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && block.IsBombOrRainbow() && block.CurState == BlockState.Normal && !block.HasSpecialLayer())
                {
                    block.eatLinePos = new Position(i, j);
                    block.Eat(any ? 0.2f : 0f);
                    any = true;
                    m_waitDropEnd = true;
                }
            }
        }
        return any;
    }

    /// <summary>
    /// A random plain block at rest (for an item, the energy's colour eater, a step reward).
    /// </summary>
    public Position FindPregameItemRandPos()
    {
        List<Position> cells = new List<Position>();
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                LogicBlock block = m_logicBlocks[i, j];
                if (block != null && block.IsNormalBlockNoSpecialState() && block.CurState == BlockState.Normal)
                {
                    cells.Add(new Position(i, j));
                }
            }
        }
        if (cells.Count == 0)
        {
            return Position.UnAvailablePos;
        }
        return cells[m_random.Range(0, cells.Count)];
    }

    public Position GetEnergyFullPosition()
    {
        return FindPregameItemRandPos();
    }

    #endregion

    #region Hooks for the view and the UI

    protected virtual void OnStepChange(int step)
    {
    }

    protected virtual void CheckFTUEHold(bool stepChange)
    {
    }

    protected virtual void ShowCombo(int comboCount)
    {
    }

    public virtual void CheckFTUE()
    {
    }

    protected virtual bool OnTapUseItem(Position p)
    {
        return false;
    }

    protected virtual void EndFTUE()
    {
    }

    protected virtual void FTUEHideHighLight()
    {
    }

    protected virtual void ShowGameEndUI()
    {
    }

    public virtual void HideUI()
    {
    }

    protected virtual void ShowSelectFrame(Position p, bool show)
    {
    }

    /// <summary>
    /// The stage data of a cell changed (jelly, box, cream, stone): its picture is rebuilt.
    /// </summary>
    protected virtual void RefreshGrid(Position p)
    {
    }

    public virtual void AddPartile(string effect, Position pos) { }
    public virtual void CollectGoldEffect(int i, int j) { }
    public virtual void BombExplodeEffect(Position position) { }
    public virtual void PlaneExplodeEffect(Position position, float delay) { }
    public virtual void AddGridFlash(Position pos, float delay = 0) { }
    public virtual void PlaneHitEffect(TBlockColor color, Position from, List<Position> to, float delay, Action<List<Position>> cb) { }
    public virtual void HitBoxEffect(Position pos, int hp) { }
    public virtual void HitCageEffect(Position pos, int hp) { }
    public virtual void HitCageIceEffect(Position pos) { }
    public virtual void HitCreamEffect(Position pos) { }
    public virtual void HitMultiColorEffect(Position pos, bool allClear) { }
    public virtual void HitNestEffect(Position pos, PowerDownEnum pd, int hp) { }
    public virtual void HitRoundStoneEffect(Position pos, PowerDownEnum pd) { }
    public virtual void HitRoundStoneBombEffect(Position pos) { }
    public virtual void HitStoneEffect(Position pos, PowerDownEnum pd, int hp) { }
    public virtual void HitNutEffect(Position pos) { }
    public virtual void PlaneStartEffect(Position pos) { }
    public virtual void HitIceEffect(int x, int y) { }
    public virtual void HitIce2Effect(int x, int y) { }
    public virtual void HitSelfIceEffect(int x, int y) { }

    #endregion
}
