/*
 * Connects BlockArea's rules to what is on the screen. The constructor finds the block templates
 * in the loaded game area and hides them, shares the CapBlock grid with the base, and builds the
 * pool, transporter, energy and sand helpers. Cell positions turn into game-area points here, with
 * y drawn negated, and touch points turn back into cells. The overridden hooks of the rules drive
 * the transporters, the energy meter and the effects. Grid flashes are queued with a start time
 * and shown in Update. gameEffect, m_selectFrame and m_uiCamera are left for the owner to set, and
 * the hooks call gameEffect without a null check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board on the screen: BlockArea's rules over CapBlocks from the pool, drawn in the game area
/// ("GameArea", with its "CapsPool" and "GridPool"), with the grid pictures, the transporters, the
/// sand, the energy meter and the effects, and the game's UI windows told of steps, combos and the
/// end of the stage. BlockAreaGameMain (the editor) and GameLogic (the game) build on it.
/// </summary>
public class BlockAreaGame : BlockArea, IBlockAreaGame
{
    /// <summary>
    /// This is the same array object as the base's m_logicBlocks (set in the constructor), so a
    /// block placed through either one is seen by both.
    /// </summary>
    public CapBlock[,] m_blocks;
    /// <summary>
    /// Holds one picture per cell whose GridData is non-zero. Every other cell is null, and each
    /// loop below checks for that.
    /// </summary>
    public GridSprites[,] m_gridBackImage;

    public GameObject gameAreaObject;
    public Transform m_capsPool;
    public Transform m_effectsPool;
    /// <summary>
    /// This is optional. When it is null, ShowSelectFrame does nothing and ClearLogic skips hiding
    /// it.
    /// </summary>
    public Transform m_selectFrame;
    /// <summary>
    /// When this is null, TranslateTouch treats screen pixels as game-area units, with the game
    /// area centred on the screen.
    /// </summary>
    public Camera m_uiCamera;

    /// <summary>
    /// The templates are hidden in the constructor, so the templates themselves never show on the
    /// board.
    /// </summary>
    public Transform capInstance;
    public Transform blockHp;
    public Transform blockLightInstance;
    public Transform blockShadowInstance;
    public GridSpritesInstance gridSpritesInstance;

    public GamePool m_gamePool;
    public GameEffect gameEffect;
    public GameZone m_gameZone;
    public GameTransporter m_gameTransporter;
    public GameEnergy m_gameEnergy;
    protected GameSandLayer m_sandLayer;
    protected GameStat m_gameStat = new GameStat();

    protected UIGameHead m_gameHead;
    protected UIGameMenu m_gameMenu;
    protected UIBloomingTime m_bloomingTimeUI;
    protected UIWindow m_showTimeUI;

    /// <summary>
    /// Asked in the tutorial whether a move may start at (and end on) a cell.
    /// </summary>
    public Func<Position, bool> TriggerFTUECheckMoveFrom;
    /// <summary>
    /// The check goes with TriggerFTUECheckMoveFrom, and a null delegate puts no limit on the move
    /// (see CheckFTUEMove).
    /// </summary>
    public Func<Position, bool> TriggerFTUECheckMoveTo;

    /// <summary>
    /// Each flash waits until its startTime, then shows for 0.3 s. UpdateGridFlash removes it once
    /// it is done.
    /// </summary>
    private readonly List<ShowingGridFlash> m_showingGridFlash = new List<ShowingGridFlash>();

    /// <summary>
    /// The game area must be loaded (GameState.Instance.GameArea): the templates the blocks and the
    /// grid are copied from are found in it here.
    /// </summary>
    public BlockAreaGame()
    {
        m_blocks = new CapBlock[GameUtil.BlockCountX, GameUtil.BlockCountY];
        // The base's rules read and write this very array, so the base's logic and the drawing
        // here always point at the same blocks.
        m_logicBlocks = m_blocks;
        m_gridBackImage = new GridSprites[GameUtil.BlockCountX, GameUtil.BlockCountY];

        gameAreaObject = GameState.Instance.GameArea;
        // Find throws nothing when a child is missing; it returns null, and the next line would
        // then fail. The area must therefore contain CapsPool with these children.
        m_capsPool = gameAreaObject.transform.Find("CapsPool");
        capInstance = m_capsPool.Find("CapInstance");
        capInstance.gameObject.SetActive(false);
        blockHp = m_capsPool.Find("BlockHp");
        blockHp.gameObject.SetActive(false);
        blockLightInstance = m_capsPool.Find("BlockLight");
        blockLightInstance.gameObject.SetActive(false);
        blockShadowInstance = m_capsPool.Find("BlockShadow");
        blockShadowInstance.gameObject.SetActive(false);
        gridSpritesInstance = new GridSpritesInstance(gameAreaObject.transform);

        m_gamePool = new GamePool(this);
        m_gameTransporter = new GameTransporter(this);
        m_gameEnergy = new GameEnergy(this);
        m_sandLayer = new GameSandLayer(this);

        // The UI windows are looked up once here, and the show-time window is created anew for
        // each board.
        m_gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        m_gameMenu = UIWindowManager.Singleton.GetUIWindow<UIGameMenu>();
        m_bloomingTimeUI = UIWindowManager.Singleton.GetUIWindow<UIBloomingTime>();
        m_showTimeUI = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIShowTime", UIWindowManager.Anchor.Center);
    }

    /// <summary>
    /// Takes the stage the player chose: GlobalVars.CurStageNum's data, loaded into
    /// GlobalVars.CurStageData (first play and retry alike).
    /// </summary>
    public void Init()
    {
        // The data is loaded again on each call instead of reusing GlobalVars.CurStageData.
        GlobalVars.CurStageData = StageData.LoadStageData(GlobalVars.CurStageNum);
        Init(GlobalVars.CurStageData);
    }

    public override void InitLogic(int seed = -1)
    {
        // Flashes queued in the round before are dropped before the base resets the board.
        m_showingGridFlash.Clear();
        base.InitLogic(seed);
        m_gameTransporter.InitLogic();
        // The fruit data is reset only while a GameLogic exists.
        if (GameLogic.Singleton != null)
        {
            m_gameFruit.ResetFruitData();
        }
        m_gameEnergy.InitLogic();
        // The energy meter is reset first, then given the stored fail count.
        m_gameEnergy.SetFailTime(DB.GetInt("FailTimes"));
    }

    public override void ClearLogic(bool RestartEffectClear = false)
    {
        base.ClearLogic(RestartEffectClear);
        // The help point and the select frame are cleared along with the base's state, so no hint
        // or frame is left from the round before.
        ClearHelpPoint();
        m_showingGridFlash.Clear();
        if (m_selectFrame != null)
        {
            m_selectFrame.gameObject.SetActive(false);
        }
    }

    public override void Update(float dt)
    {
        base.Update(dt);
        // Before the game starts, only the base update runs: the transporters, the energy meter
        // and the flashes all wait.
        if (m_gameFlow == TGameFlow.EGameState_UnStart)
        {
            return;
        }
        m_gameTransporter.Update();
        // When the transporters finish their drop, this raises the same flag that OnDropEnd raises
        // while they are still moving.
        if (m_gameTransporter.UpdateDropEnd())
        {
            m_waitDropEnd = true;
        }
        // The same BombEnergy check guards OnMoveEnd and BombExplode, so without that config the
        // meter is never touched.
        if (CustomConfig.BombEnergy != null)
        {
            m_gameEnergy.Update();
        }
        UpdateGridFlash();
    }

    #region Blocks

    protected override LogicBlock NewBlock()
    {
        // New blocks come from the pool, and MakeSpriteFree gives them back to it.
        return m_gamePool.GetFreeCapBlock();
    }

    /// <summary>
    /// This hides the base's GetBlock with a CapBlock return. A call made through a BlockArea
    /// reference still reaches the base's version.
    /// </summary>
    public new CapBlock GetBlock(int x, int y)
    {
        return m_blocks[x, y];
    }

    public new CapBlock GetBlock(Position p)
    {
        return m_blocks[p.x, p.y];
    }

    public CapBlock[,] GetBlocks()
    {
        return m_blocks;
    }

    public BlockInGame GetGameBlock(int x, int y)
    {
        return m_blocks[x, y];
    }

    public override void MakeSpriteFree(int x, int y)
    {
        // The block is taken before the base call, so the pool still gets it back if the base
        // empties the cell.
        CapBlock block = m_blocks[x, y];
        base.MakeSpriteFree(x, y);
        if (block != null)
        {
            m_gamePool.MakeSpriteFree(block);
        }
    }

    public override void RefreshBlockPos(Position p)
    {
        CapBlock block = m_blocks[p.x, p.y];
        if (block != null)
        {
            // The x_move and y_move offsets are added before the y is negated, so a positive
            // y_move moves the block down on the screen.
            block.SetBlockPos(new Vector3(GetXPosF(p.x) + block.x_move, -(GetYPosF(p.y) + block.y_move), 0));
        }
    }

    public override void RefreshSandLayer(int x, int y)
    {
        // The sand layer is refreshed only on stages that have sand.
        if (HasSand)
        {
            m_sandLayer.Refresh(x, y);
        }
    }

    /// <summary>
    /// A block under a box is also hidden until the box is gone.
    /// </summary>
    public override void SetBlockBoxOrCreamState(int x, int y, bool free)
    {
        base.SetBlockBoxOrCreamState(x, y, free);
        CapBlock block = m_blocks[x, y];
        // A block that is being eaten is left alone. Any other block shows when the cell is freed
        // or holds no box.
        if (block != null && !block.IsEating())
        {
            block.SetVisible(free || PlayingStageData.BoxMap[x, y] == 0);
        }
    }

    public override void AddEatBlock(TBlockColor color)
    {
        m_gamePool.AddEatBlock(color);
    }

    public void InitMultiBlock(int x, int y)
    {
        if (PlayingStageData.FixedMultiBlock == null)
        {
            PlayingStageData.FixedMultiBlock = new StageBlockMulti[GameUtil.BlockCountX, GameUtil.BlockCountY];
        }
        if (PlayingStageData.FixedMultiBlock[x, y] == null)
        {
            StageBlockMulti multi = new StageBlockMulti();
            // Each of the three colours is picked by RandomColor for this cell, with false passed
            // as its third argument.
            multi.colors = new TBlockColor[3];
            for (int i = 0; i < multi.colors.Length; i++)
            {
                multi.colors[i] = RandomColor(x, y, false);
            }
            PlayingStageData.FixedMultiBlock[x, y] = multi;
        }
    }

    #endregion

    #region Positions

    /// <summary>
    /// The x of a column's centre in the game area, the board's middle at 0.
    /// </summary>
    public float GetXPosF(int x)
    {
        // The centre is the mean of the first and last column. Example: with columns 0..8 and a
        // width of 80, the centre is 4, so x=0 gives -320 and x=8 gives 320. With columns 0..7 the
        // centre is 3.5, so x=0 gives -280.
        return (x - (BlockXStart + BlockXEnd) * 0.5f) * CurBlockWidth;
    }

    public float GetXPosF(Position p)
    {
        return GetXPosF(p.x);
    }

    /// <summary>
    /// The depth of a row's centre below the board's middle (drawn at minus this).
    /// </summary>
    public float GetYPosF(int y)
    {
        // Example: with rows 0..8 and a height of 80, y=0 gives -320, so row 0 is drawn at +320,
        // at the top.
        return (y - (BlockYStart + BlockYEnd) * 0.5f) * CurBlockHeight;
    }

    /// <summary>
    /// The x is ignored, because every column shares its row's depth.
    /// </summary>
    public float GetYPosF(int x, int y)
    {
        return GetYPosF(y);
    }

    public float GetYPosF(Position p)
    {
        return GetYPosF(p.y);
    }

    public int GetXPos(int x)
    {
        // The cast truncates toward zero. Example: with a width of 75 and columns 0..7, x=0 gives
        // -262.5, which becomes -262.
        return (int)GetXPosF(x);
    }

    public int GetXPos(Position p)
    {
        return GetXPos(p.x);
    }

    public int GetYPos(int y)
    {
        return (int)GetYPosF(y);
    }

    public int GetYPos(int x, int y)
    {
        return GetYPos(y);
    }

    public int GetYPos(Position p)
    {
        return GetYPos(p.y);
    }

    /// <summary>
    /// A cell's place on the screen's layer: the game area's offset added.
    /// </summary>
    public float GetBlockX(int x)
    {
        // The area's local x is added as it stands.
        return GetXPosF(x) + gameAreaObject.transform.localPosition.x;
    }

    public float GetBlockY(int y)
    {
        // The area's local y is subtracted because GetYPosF counts downward. The result is the
        // negative of the y on the layer.
        return GetYPosF(y) - gameAreaObject.transform.localPosition.y;
    }

    /// <summary>
    /// The cell of the grid under a screen point, unavailable off the grid.
    /// </summary>
    public Position TranslateTouch(Vector2 pos)
    {
        int xOffset;
        int yOffset;
        return TranslateTouch(pos, out xOffset, out yOffset);
    }

    /// <summary>
    /// Also gives the point's offset from the cell's centre, in game-area units (y up).
    /// </summary>
    public Position TranslateTouch(Vector2 pos, out int xOffset, out int yOffset)
    {
        Vector3 local;
        if (m_uiCamera != null)
        {
            // With a camera, the screen point is taken into world space and then into the game
            // area's local space, so the area's scale and rotation are taken into account.
            Vector3 world = m_uiCamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0));
            local = gameAreaObject.transform.InverseTransformPoint(world);
        }
        else
        {
            // Without a camera, the point is measured from the screen centre and the area's offset
            // is taken off, with no scaling.
            local = new Vector3(pos.x - Screen.width * 0.5f, pos.y - Screen.height * 0.5f, 0) - gameAreaObject.transform.localPosition;
        }
        // This undoes GetXPosF and GetYPosF, with the y negated back to counting downward.
        float fx = local.x / CurBlockWidth + (BlockXStart + BlockXEnd) * 0.5f;
        float fy = -local.y / CurBlockHeight + (BlockYStart + BlockYEnd) * 0.5f;
        // RoundToInt picks the nearest cell. Unity rounds exact halves to the even number.
        int x = Mathf.RoundToInt(fx);
        int y = Mathf.RoundToInt(fy);
        // Example: with a width of 80 and a centre of 4, a local.x of 100 gives fx=5.25, so x=5
        // and xOffset=20. A local.y of -100 gives fy=5.25, so y=5 and yOffset=-20, meaning 20
        // below the centre.
        xOffset = (int)((fx - x) * CurBlockWidth);
        yOffset = (int)((y - fy) * CurBlockHeight);
        // The offsets are set even when the cell is unavailable.
        if (!GameUtil.CheckPosAvailable(x, y))
        {
            return Position.UnAvailablePos;
        }
        return new Position(x, y);
    }

    public GameObject GetGameAreaObject()
    {
        return gameAreaObject;
    }

    public Transform GetCapInstance()
    {
        return capInstance;
    }

    #endregion

    #region Grid pictures

    public void InitBackImages()
    {
        // Only cells inside the board's bounds that have grid get a picture. A picture that
        // already exists is kept, so repeated calls add nothing twice.
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (PlayingStageData.GridData[i, j] != 0 && m_gridBackImage[i, j] == null)
                {
                    m_gridBackImage[i, j] = new GridSprites(this, i, j, m_gridDatas[i, j]);
                }
            }
        }
    }

    public void ReleaseBackImages()
    {
        // This walks the whole array rather than the board's bounds, so pictures outside the
        // current bounds are released too.
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].DestoryLayers();
                    m_gridBackImage[i, j] = null;
                }
            }
        }
    }

    public void RefreshBackImage(Position p)
    {
        if (m_gridBackImage[p.x, p.y] != null)
        {
            m_gridBackImage[p.x, p.y].Refresh();
        }
    }

    /// <summary>
    /// When the rules ask for a grid refresh, only the cell's picture is redrawn.
    /// </summary>
    protected override void RefreshGrid(Position p)
    {
        RefreshBackImage(p);
    }

    public void ClearPortalGameObject()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].ReleasePortal();
                }
            }
        }
    }

    /// <summary>
    /// The fruit exits at the cells flagged GiftExit.
    /// </summary>
    public void InitFruitExitSprites()
    {
        // If the resource is missing, the method returns quietly and no exits are made.
        GameObject exit = Resources.Load("Effects/FruitExit") as GameObject;
        if (exit == null)
        {
            return;
        }
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_gridBackImage[i, j] != null && PlayingStageData.CheckGridFlag(i, j, GridFlag.GiftExit))
                {
                    m_gridBackImage[i, j].CreateFruitExit(exit);
                }
            }
        }
    }

    public void DestoryFruitExitSprites()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_gridBackImage[i, j] != null)
                {
                    m_gridBackImage[i, j].ReleaseFruitExit();
                }
            }
        }
    }

    /// <summary>
    /// The fish of the stage's bears, lying on the ground at their corner cell.
    /// </summary>
    public void GenerateFishObject()
    {
        ClearGroundFish();
        Transform fishInstance = m_capsPool.Find("FishInstance");
        // The template is hidden, and each copy is activated on its own.
        fishInstance.gameObject.SetActive(false);
        List<BearData> bears = PlayingStageData.BearGameList;
        for (int i = 0; i < bears.Count; i++)
        {
            Position p = bears[i].StartPos;
            // Bears that are already collected, start positions off the grid, and cells without a
            // picture are all skipped.
            if (bears[i].IsCollect || !GameUtil.CheckPosAvailable(p) || m_gridBackImage[p.x, p.y] == null)
            {
                continue;
            }
            GameObject obj = Util.CopyObject(fishInstance.gameObject, fishInstance.parent);
            obj.SetActive(true);
            obj.name = "Fish(" + p.x + "," + p.y + ")";
            // The fish is centred over the bear's Range by moving (Range-1)/2 cells. Example: a
            // 2x2 bear at (3,4) gets its fish at the centre point of cells 3.5 and 4.5.
            obj.transform.localPosition = new Vector3(GetXPosF(p.x) + CurBlockWidth * (bears[i].Range.x - 1) * 0.5f,
                -(GetYPosF(p.y) + CurBlockHeight * (bears[i].Range.y - 1) * 0.5f), 0);
            UISprite sprite = obj.GetComponent<UISprite>();
            sprite.spriteName = "FishOnGround";
            sprite.depth = GameBGDepth.Cat;
            // The sprite is kept on the cell's picture so ClearGroundFish can find it and destroy
            // it.
            m_gridBackImage[p.x, p.y].layerFish = sprite;
            m_gridBackImage[p.x, p.y].hasFish = true;
        }
    }

    public void ClearGroundFish()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                GridSprites grid = m_gridBackImage[i, j];
                if (grid != null && grid.layerFish != null)
                {
                    // Unity destroys the object at the end of the frame, but the reference is
                    // dropped right away.
                    UnityEngine.Object.Destroy(grid.layerFish.gameObject);
                    grid.layerFish = null;
                    grid.hasFish = false;
                }
            }
        }
    }

    protected override void ShowSelectFrame(Position p, bool show)
    {
        if (m_selectFrame == null)
        {
            return;
        }
        m_selectFrame.gameObject.SetActive(show);
        if (show)
        {
            m_selectFrame.localPosition = new Vector3(GetXPosF(p.x), -GetYPosF(p.y), 0);
        }
    }

    void UpdateGridFlash()
    {
        float now = GetGameTimeSinceStartUp();
        // The loop goes backward, so RemoveAt does not shift entries that have not been visited
        // yet.
        for (int i = m_showingGridFlash.Count - 1; i >= 0; i--)
        {
            ShowingGridFlash flash = m_showingGridFlash[i];
            GridSprites grid = m_gridBackImage[flash.pos.x, flash.pos.y];
            // A flash whose start time has not yet come is kept as it is.
            if (now < flash.startTime)
            {
                continue;
            }
            // A cell with no picture or no flash layer cannot show its flash, so the entry is
            // dropped.
            if (grid == null || grid.layerFlash == null)
            {
                m_showingGridFlash.RemoveAt(i);
                continue;
            }
            // Example: AddGridFlash with a delay of 0.2 at t=10 shows from 10.2 until the first
            // update at or after 10.5. That update hides it and removes it.
            bool show = now - flash.startTime < 0.3f;
            grid.layerFlash.gameObject.SetActive(show);
            if (!show)
            {
                m_showingGridFlash.RemoveAt(i);
            }
        }
    }

    #endregion

    #region The rules' hooks

    protected override bool IsExtraMoveEnd()
    {
        return m_gameTransporter.IsAutoProtalMoveEnd();
    }

    /// <summary>
    /// The transporters move once the board is calm after a step, before the step is over.
    /// </summary>
    protected override void OnDropEnd()
    {
        // The transporters are told first. If they are still moving, the base's end of the drop is
        // held back and the flag is raised for Update to handle.
        m_gameTransporter.OnDropEnd();
        if (!m_gameTransporter.IsAutoProtalMoveEnd())
        {
            m_waitDropEnd = true;
            return;
        }
        base.OnDropEnd();
    }

    protected override void OnStepUsed()
    {
        // Each used step marks the transporters to move at the next drop end.
        m_gameTransporter.SetNeedMove();
    }

    protected override void OnMoveEnd()
    {
        if (CustomConfig.BombEnergy != null)
        {
            m_gameEnergy.FinishAddEnergy();
        }
    }

    protected override void BombExplode(Position position, float delay)
    {
        // The block is read before the base call, so its type and colour are still known after the
        // explosion.
        LogicBlock block = m_blocks[position.x, position.y];
        base.BombExplode(position, delay);
        // Energy is added only for a bomb that explodes while the game is being played, and only
        // when BombEnergy is configured.
        if (block != null && block.IsBomb() && CustomConfig.BombEnergy != null && IsPlayingGameFlow())
        {
            m_gameEnergy.BombExplode(position, block.color);
        }
    }

    protected override void OnEatStart(Position p, LogicBlock block)
    {
        base.OnEatStart(p, block);
        gameEffect.EatBlockEffect(block, p.x, p.y);
    }

    protected override void OnBlockLanded(Position p, LogicBlock block)
    {
        block.PlayAnim(BlockAnimState.DropDown);
    }

    protected override void OnEatAColor(Position p, TBlockColor color)
    {
        // The third argument is false during show time.
        gameEffect.PlayEatColorImpactEffect(p, TBlockColor.EatAColor, !m_bShowTime);
    }

    protected override void OnBombPairExplode(Position p, TBlockColor c1, TBlockColor c2)
    {
        gameEffect.PlayEatColorImpactEffect(p, c1, !m_bShowTime);
    }

    protected override void OnGenSpecial(Position pos, TBlockColor color)
    {
        AddPartile(CapsConfig.AddSpecialEffect, pos);
    }

    protected override bool CheckFTUEMove(Position from, Position to)
    {
        // Both delegates must allow the move, and a null delegate counts as allowing it.
        if (TriggerFTUECheckMoveFrom != null && !TriggerFTUECheckMoveFrom(from))
        {
            return false;
        }
        return TriggerFTUECheckMoveTo == null || TriggerFTUECheckMoveTo(to);
    }

    protected override void StepReward(Position p)
    {
        gameEffect.StepRewardEffect(p);
    }

    protected override void OnResort()
    {
        Util.PlaySound("40Restart");
        // A sound plays and the stage-target window shows in its auto-resort mode.
        UIStageTarget.Show(UIStageTarget.TargetMode.AutoResort);
    }

    #endregion

    #region Effects

    public override void AddPartile(string effect, Position pos)
    {
        // The effect is placed in m_effectsPool at the cell's integer position. Only the row
        // matters for y.
        FlyEffectManager.Singleton.AddPartile(effect, string.Empty, GetXPos(pos.x), GetYPos(pos.x, pos.y), m_effectsPool, 0, 1);
    }

    public override void CollectGoldEffect(int i, int j)
    {
        gameEffect.CollectGoldEffect(i, j);
    }

    /// <summary>
    /// Lights a cell's flash for a moment, after delay.
    /// </summary>
    public override void AddGridFlash(Position pos, float delay = 0)
    {
        ShowingGridFlash flash = new ShowingGridFlash();
        flash.pos = pos;
        // The start is stored as an absolute game time, so the delay only moves the start.
        flash.startTime = GetGameTimeSinceStartUp() + delay;
        m_showingGridFlash.Add(flash);
    }

    public override void HitBoxEffect(Position pos, int hp)
    {
        // A box that still has hp gets BoxEffect1. At hp 0 or less it gets BoxEffect2.
        AddPartile(hp > 0 ? "BoxEffect1" : "BoxEffect2", pos);
    }

    public override void HitCreamEffect(Position pos)
    {
        AddPartile("CreamEffect", pos);
    }

    public override void HitStoneEffect(Position pos, PowerDownEnum pd, int hp)
    {
        gameEffect.PlayStoneParticle(pd, pos);
    }

    public override void HitNestEffect(Position pos, PowerDownEnum pd, int hp)
    {
        gameEffect.PlayHitNestParticle(pd, pos);
    }

    public override void HitNutEffect(Position pos)
    {
        // The nut effect needs the block in the cell, so nothing plays on an empty cell.
        if (m_blocks[pos.x, pos.y] != null)
        {
            gameEffect.PlayNutParticle(pos, m_blocks[pos.x, pos.y]);
        }
    }

    public override void HitCageEffect(Position pos, int hp)
    {
        AddPartile("CageEffect1", pos);
    }

    public override void HitIceEffect(int x, int y)
    {
        AddPartile("JellyEffect", new Position(x, y));
    }

    /// <summary>
    /// Both levels of ice play the same effect.
    /// </summary>
    public override void HitIce2Effect(int x, int y)
    {
        AddPartile("JellyEffect", new Position(x, y));
    }

    #endregion
}
