/// <summary>
/// Moves blocks down the board of one BlockArea and animates their fall. DropDown settles the grid
/// logically in passes: straight falls and spawning at Birth cells for every column, then one
/// portal move or else one diagonal move, repeating until nothing more moves; each moved block is
/// marked Moving with a start time and origin. Update then turns elapsed time into per-frame pixel
/// offsets until each block lands. Counters of dropping and eating blocks, plus per-column slope
/// and swap locks, decide when diagonal fills and player swaps are allowed and when dropping has
/// ended.
/// </summary>
public class DropLogic
{
    /// <summary>
    /// True while some column holds a falling or eating block or an empty spawning Birth cell;
    /// CheckDropEnd treats that as still dropping.
    /// </summary>
    public bool m_bSlopeLocked;
    /// <summary>
    /// Chooses which upper diagonal DropDownIndirect tries first: upper-left when true, upper-right
    /// when false; DropDown flips it after every call that moved a block, so diagonal fills
    /// alternate sides.
    /// </summary>
    private bool m_bDropFromLeft = true;
    /// <summary>
    /// Set true here whenever a block lands or a column's slope lock changes; this class clears it
    /// only in ClearLogic.
    /// </summary>
    public bool needProcessDropDownEnd = false;

    /// <summary>
    /// Adjusted through ChangeDroppingCount and ChangeEatingCount; FixedUpdate recounts them from
    /// the grid if they stay nonzero and unchanged for more than three seconds.
    /// </summary>
    public int EatingBlockCount = 0;
    public int DropingBlockCount = 0;
    /// <summary>
    /// Game time of the last ChangeDroppingCount call, the start of the three-second recount
    /// window.
    /// </summary>
    float m_droppingCountChangeStartTime;
    float m_eatingCountChangeStartTime;
    /// <summary>
    /// Per column, the row bound for diagonal fills: CheckPosCanDropIndirect allows a row only if
    /// it is less than this value; 10 is stored when nothing in the column locks it.
    /// </summary>
    private int[] m_slopeDropLock = new int[GameUtil.BlockCountX];

    //记录每一列中当前正在掉落的方块最下面在哪一行.
    private int[] m_swapLock = new int[GameUtil.BlockCountX];

    BlockArea m_blockArea;
    public DropLogic(BlockArea blockArea)
    {
        m_blockArea = blockArea;
    }

    /// <summary>
    /// Copies another instance's drop state into this one, the lock arrays element by element so
    /// the two never share them; m_blockArea stays this instance's own.
    /// </summary>
    public void DeepCopy(DropLogic copy)
    {
        m_bDropFromLeft = copy.m_bDropFromLeft;

        EatingBlockCount = copy.EatingBlockCount;
        DropingBlockCount = copy.DropingBlockCount;

        for (int i = 0; i < m_slopeDropLock.Length; ++i)
        {
            m_slopeDropLock[i] = copy.m_slopeDropLock[i];
        }
        m_bSlopeLocked = copy.m_bSlopeLocked;
        for (int i = 0; i < m_swapLock.Length; ++i)
        {
            m_swapLock[i] = copy.m_swapLock[i];
        }
        m_droppingCountChangeStartTime = copy.m_droppingCountChangeStartTime;
        m_eatingCountChangeStartTime = copy.m_eatingCountChangeStartTime;
    }

    /// <summary>
    /// Must run before the first DropDown so every column starts with slope lock 10 and swap lock
    /// -1.
    /// </summary>
    public void InitLogic()
    {
        for (int i = 0; i < GameUtil.BlockCountX; ++i)
        {
            m_slopeDropLock[i] = 10;
            m_swapLock[i] = -1;
        }
    }

    /// <summary>
    /// Resets counters and flags only; the lock arrays keep their values until the next
    /// UpdateSlopeLock, UpdateSwapLock or InitLogic.
    /// </summary>
    public void ClearLogic()
    {
        m_bSlopeLocked = false;
        needProcessDropDownEnd = false;
        DropingBlockCount = 0;

        EatingBlockCount = 0;
    }






    /// <summary>
    /// Per frame, while anything is dropping, advances the pixel offsets of every Moving block in
    /// the area toward its destination cell.
    /// </summary>
    public void Update()
    {
        if (DropingBlockCount > 0)
        {

            for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; i++)
            {

                for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; j++)
                {
                    LogicBlock block = m_blockArea.GetBlock(i, j);
                    if (block == null)
                    {
                        continue;
                    }

                    if ((block.CurState == BlockState.Moving))
                    {
                        ProcessDropOffSet(block.droppingFrom, new Position(i, j));
                    }
                }
            }
        }

    }



    /// <summary>
    /// A counter that is nonzero and has not changed for more than three seconds of game time is
    /// rebuilt by scanning the grid for blocks actually dropping or eating.
    /// </summary>
    public void FixedUpdate()
    {
        if (DropingBlockCount != 0)
        {

            //重新开始进行一次掉落物体总数的确认, 这里主要是为了修正DropLock和Eat消除块.
            if (m_blockArea.GetGameTimeSinceStartUp() - m_droppingCountChangeStartTime > 3.0f)
            {
                RefreshDropingBlockCount();
            }
        }

        if (EatingBlockCount != 0)
        {
            //重新开始进行一次吃食物物体总数的确认, 这里主要是为了修正DropLock和Eat消除块.
            if (m_blockArea.GetGameTimeSinceStartUp() - m_eatingCountChangeStartTime > 3.0f)
            {
                RefreshEatingBlockCount();
            }
        }

    }

    /// <summary>
    /// Derives a Moving block's offsets from the time since its DropingStartTime. Offsets stay
    /// negative, behind the destination, while the block travels; once y_move reaches 0 the block
    /// lands.
    /// </summary>
    void ProcessDropOffSet(Position from, Position to)
    {
        LogicBlock instance = m_blockArea.GetBlock(to.x, to.y);
        float diffTime = m_blockArea.GetGameTimeSinceStartUp() - instance.DropingStartTime;
        // Blocks spawned with a staggered start time still in the future are left untouched until
        // that time arrives.
        if (diffTime < 0)
        {
            return;
        }

        if (from.x != to.x)
        {

            // Diagonal slide: x_move starts at -(to.x - from.x) cell widths and shrinks linearly
            // at SlideSpeed, so moving one column right it goes from -width toward 0.
            instance.x_move = (int)(((to.x - from.x) * (diffTime * CapsConfig.Instance.SlideSpeed * m_blockArea.CurBlockWidth - m_blockArea.CurBlockWidth)));

        }
        if (from.x - to.x == 0)
        {
            // Accelerating straight fall: y_move = (DropSpeed·t + DropAcc·t²)·height −
            // rows·height, so a block falling from row 2 to row 5 lands once DropSpeed·t +
            // DropAcc·t² reaches 3.
            instance.y_move = (int)(CapsConfig.Instance.DropSpeed * diffTime * m_blockArea.CurBlockHeight + diffTime * diffTime * CapsConfig.Instance.DropAcc * m_blockArea.CurBlockHeight - (to.y - from.y) * m_blockArea.CurBlockHeight);

        }
        else
        {
            // A diagonal slide covers exactly one row, so y_move runs from -height to 0, reaching
            // it at t = 1 / SlideSpeed.
            instance.y_move = (int)((CapsConfig.Instance.SlideSpeed * diffTime * m_blockArea.CurBlockHeight - m_blockArea.CurBlockHeight));
        }

        // Landing clears the offsets, marks MovingEnd, snaps depth and position, refreshes the
        // sand layer and raises needProcessDropDownEnd.
        if (instance.y_move >= 0)
        {
            instance.x_move = 0;
            instance.y_move = 0;
            instance.CurState = BlockState.MovingEnd;
            instance.SetDepthByPosition(to.x, to.y);

            m_blockArea.RefreshBlockPos(to);
            m_blockArea.RefreshSandLayer(to.x, to.y);
            needProcessDropDownEnd = true;
        }
    }

    public bool HasDropingOrEating()
    {
        return DropingBlockCount != 0 || EatingBlockCount != 0;
    }

    /// <summary>
    /// Returns whether any block moved. Locks are recomputed first and after each pass, so the
    /// diagonal checks of the next pass see blocks that have just started falling.
    /// </summary>
    public bool DropDown()
    {
        bool anyDroped = false;
        bool redoLoop = true;
        bool stopStaright = false;

        UpdateSlopeLock();
        UpdateSwapLock();

        // Repeats while a portal or diagonal move happened, since each such move can empty a cell
        // that lets more blocks fall straight.
        while (redoLoop)
        {
            stopStaright = false;
            redoLoop = false;

            int first = 0;
            var x = first;
            // Makes BlockXEnd + 2 steps starting at column 0 and wrapping to BlockXStart after
            // BlockXEnd; with columns 0..8 it visits 0..8 and then 0 again, after the later
            // columns have moved.
            for (int i = 0; i <= m_blockArea.BlockXEnd + 1; ++i)
            {
                if (DropDownStraight(x))
                {
                    anyDroped = true;
                }
                ++x;
                if (x > m_blockArea.BlockXEnd)
                {
                    x = m_blockArea.BlockXStart;
                }
            }


            x = first;
            // Stops at the first portal move; stopStaright then skips the diagonal loop, so the
            // next pass retries straight falls first.
            for (int i = 0; i <= m_blockArea.BlockXEnd + 1; ++i)
            {
                if (DropDownPortal(x))
                {
                    anyDroped = true;
                    stopStaright = true;
                    redoLoop = true;
                    break;
                }
                ++x;
                if (x > m_blockArea.BlockXEnd)
                {
                    x = m_blockArea.BlockXStart;
                }
            }

            x = first;
            // At most one diagonal move per pass; the pass is then redone so straight falls take
            // precedence over further diagonal ones.
            if(stopStaright == false)
            for (int i = 0; i <= m_blockArea.BlockXEnd + 1; ++i)
            {
                if (DropDownIndirect(x))
                {
                    anyDroped = true;
                    redoLoop = true;
                    break;
                }
                ++x;
                if (x > m_blockArea.BlockXEnd)
                {
                    x = m_blockArea.BlockXStart;
                }
            }

            UpdateSlopeLock();
            UpdateSwapLock();



        }

        if (anyDroped)
        {
            m_bDropFromLeft = !m_bDropFromLeft;
        }
        return anyDroped;
    }

    /// <summary>
    /// For each column, scans top to bottom and locks at the first falling or eating block, or at
    /// an empty spawning Birth cell; m_bSlopeLocked ends true if any column locked.
    /// </summary>
    void UpdateSlopeLock()
    {
        m_bSlopeLocked = false;
        for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; ++i)
        {
            for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; ++j)
            {

                LogicBlock instance = m_blockArea.GetBlock(i, j);
                if (instance != null)
                {
                    if (instance.IsDroping() || instance.IsEating())
                    {
                        // Rounds the block's visual row: at row 5 with y_move = -1.5 cell heights,
                        // -1.5 + 1 truncates to 0, giving 5; with -2.5 heights it gives 4.
                        int t = j + (int)(instance.y_move / m_blockArea.CurBlockHeight + 1f);
                        if (m_slopeDropLock[i] != t)
                        {
                            needProcessDropDownEnd = true;
                        }
                        m_slopeDropLock[i] = t;
                        m_bSlopeLocked = true;
                        break;
                    }
                }
                else if (m_blockArea.PlayingStageData.CheckGridFlag(i, j, GridFlag.Birth) && m_blockArea.PlayingStageData.CheckGridFlag(i, j, GridFlag.GenerateCap) && m_blockArea.PlayingStageData.CheckDropAble(i, j))
                {
                    if (m_slopeDropLock[i] != j)
                    {
                        needProcessDropDownEnd = true;
                    }
                    m_slopeDropLock[i] = j;
                    m_bSlopeLocked = true;
                    break;
                }


                // A column whose scan reaches row BlockYEnd - 1 without breaking is reset to 10;
                // each change of a lock raises needProcessDropDownEnd.
                if (j == (m_blockArea.BlockYEnd - 1))
                {
                    if (m_slopeDropLock[i] != 10)
                    {
                        needProcessDropDownEnd = true;
                    }
                    m_slopeDropLock[i] = 10;
                }
            }
        }
    }

    /// <summary>
    /// 根据正在掉落或正在吃的方块, 设置m_swapLock
    /// </summary>
    public void UpdateSwapLock()
    {
        // Scans bottom to top, so the stored row is the lowest falling or eating block in the
        // column, or -1 when there is none.
        for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; ++i)
        {
            m_swapLock[i] = -1;
            for (int j = m_blockArea.BlockYEnd; j >= m_blockArea.BlockYStart; j--)
            {
                LogicBlock instance = m_blockArea.GetBlock(i, j);
                if (instance != null)
                {
                    if (instance.IsDroping() || instance.IsEating())
                    {
                        if (m_swapLock[i] < j)
                        {
                            m_swapLock[i] = j;
                        }
                        break;
                    }
                }
            }
        }
    }



    /// <summary>
    /// Scratch positions reused by each CheckDropping call.
    /// </summary>
    Position current = new Position();
    Position leftDown = new Position();
    Position rightDown = new Position();
    /// <summary>
    /// Two phases for one column: move each droppable block to the lowest empty cell straight below
    /// it, then fill empty Birth cells with new blocks.
    /// </summary>
    bool DropDownStraight(int x)
    {
        bool anyDroped = false;
        Position toPos = new Position();
        // Bottom to top, so lower blocks vacate their cells before the blocks above look for room.
        for (int j = GameUtil.BlockCountY - 1; j >= 0; --j)
        {
            LogicBlock blockFrom = m_blockArea.GetBlock(x, j);
            if (blockFrom != null && blockFrom.IsDropdownable())
            {
                bool canDrop = false;
                var k = j;
                if (CheckPosCanDropDown(x, k + 1))
                {
                    k++;
                    while (CheckPosCanDropDown(x, k + 1))
                    {
                        k++;
                    }

                    toPos.Set(x, k);
                    canDrop = true;
                }
                if (canDrop)
                {
                    m_blockArea.SetBlock(toPos.x, toPos.y, blockFrom);
                    LogicBlock blockTo = m_blockArea.GetBlock(toPos.x, toPos.y);
                    // A block not yet falling starts a new fall here and is counted once; an
                    // already falling block keeps its start time and origin so its curve
                    // continues, unless it was sliding diagonally or lands on a PortalEnd, where
                    // the straight-fall formula needs a fresh origin.
                    if (!blockTo.IsDroping())
                    {
                        ChangeDroppingCount(1);
                        blockTo.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();
                        blockTo.droppingFrom.Set(x, j);
                    }
                    else
                    {
                        if (blockTo.droppingFrom.x != toPos.x || m_blockArea.PlayingStageData.CheckGridFlag(toPos.x, toPos.y, GridFlag.PortalEnd))
                        {
                            blockTo.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();
                            blockTo.droppingFrom.Set(x, j);
                        }
                    }
                    blockTo.CurState = BlockState.Moving;

                    m_blockArea.SetBlock(x, j, null);
                    m_blockArea.DropBlock(x, j, toPos.x, toPos.y);
                    anyDroped = true;
                }
            }


        }

        for (int j = GameUtil.BlockCountY - 1; j >= 0; --j)
        {
            // Spawns only on a Birth cell that is empty and has no power-down on it.
            if (m_blockArea.PlayingStageData.CheckGridFlag(x, j, GridFlag.Birth) && m_blockArea.PlayingStageData.GetPowerDown(x, j) == PowerDownEnum.None && m_blockArea.GetBlock(x, j) == null)
            {
                // createYPoint holds the Birth row during the CreateBlock calls below and is reset
                // to 0 afterwards.
                m_blockArea.createYPoint = j;
                var k = j;
                while (CheckPosCanDropDown(x, k + 1))
                {
                    k++;
                }
                // Fills from the lowest reachable row k up to the Birth row j, each block starting
                // one row above j; with j = 0 and k = 3, blocks at rows 3, 2, 1, 0 start after 0,
                // 1, 2 and 3 CreateBlockInterval, so the lowest falls first.
                for (int l = k; l >= j; --l)
                {
                    m_blockArea.CreateBlock(x, l, false, j - 1, false, false);
                    LogicBlock anotherInstance = m_blockArea.GetBlock(x, l);
                    if (!anotherInstance.IsDroping())
                    {
                        ChangeDroppingCount(1);
                    }
                    anotherInstance.CurState = BlockState.Moving;
                    anotherInstance.droppingFrom.Set(x, j - 1);
                    anotherInstance.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp() + (k - l) * CustomConfig.CreateBlockInterval;

                    //新创建出的方块立刻在ProcessDropOffSet中检查掉落位置.
                    anotherInstance.y_move = -1000;
                    anyDroped = true;
                }
                m_blockArea.createYPoint = 0;
            }
        }

        return anyDroped;
    }

    /// <summary>
    /// Looks top to bottom for an empty PortalEnd cell whose paired entrance holds a droppable
    /// block, and moves at most one block through per call.
    /// </summary>
    bool DropDownPortal(int x)
    {
        bool anyDroped = false;
        Position fromPos = new Position();
        Position toPos = new Position();
        bool dropFromPortal = false;

        for (int j = 0; j < GameUtil.BlockCountY; j++)
        {
            toPos = new Position(x,j);

            // 从PortalEnd查找始端
            if (CheckPosCanDropDown(x,j) && m_blockArea.PlayingStageData.CheckGridFlag(x, j, GridFlag.PortalEnd))
            {
                // PortalToMap is keyed by the exit position's packed int; the entry's from is the
                // entrance cell.
                fromPos = m_blockArea.PlayingStageData.PortalToMap[toPos.ToInt()].from;

                // 可以下落到终端, 才进行网格操作.
                LogicBlock blockFrom = m_blockArea.GetBlock(fromPos.x, fromPos.y);
                if (blockFrom != null && blockFrom.IsDropdownable())
                {
                    anyDroped = true;
                    dropFromPortal = true;
                    break;
                }
            }
        }

        if (anyDroped)
        {
            LogicBlock blockFrom = m_blockArea.GetBlock(fromPos.x, fromPos.y);
            m_blockArea.SetBlock(x, toPos.y, blockFrom);
            if (!blockFrom.IsDroping())
            {
                ChangeDroppingCount(1);
            }

            blockFrom.CurState = BlockState.Moving;
            if (dropFromPortal)
            {
                // Animated as if falling from the cell just above the exit, so the straight-fall
                // formula covers one row.
                blockFrom.droppingFrom.Set(x, toPos.y - 1);
                blockFrom.CreateShadowObj();
            }

            m_blockArea.SetBlock(fromPos.x, fromPos.y, null);
            m_blockArea.DropBlock(fromPos.x, fromPos.y, x, toPos.y);
            blockFrom.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Fills at most one empty cell per call diagonally from above, trying the preferred side
    /// first.
    /// </summary>
    bool DropDownIndirect(int x)
    {
        bool anyDroped = false;
        Position fromPos = new Position();
        Position toPos = new Position();

        for (int j = 0; j < GameUtil.BlockCountY; j++)
        {
            toPos = new Position(x, j);
            // Ropes are not checked here; RopeStopIndirect handles them for the diagonal path.
            if (CheckPosCanDropDown(x, j, false))
            {

                // Rows at or below the column's slope lock are skipped, so a cell that a falling
                // block will still reach is not filled from the side.
                if(CheckPosCanDropIndirect(x, j) == false)
                {
                    continue;
                }



                TDirection leftDir = TDirection.EDir_LeftUp;
                TDirection rightDir = TDirection.EDir_UpRight;
                if (!m_bDropFromLeft)
                {
                    leftDir = TDirection.EDir_UpRight;
                    rightDir = TDirection.EDir_LeftUp;
                }

                Position to = new Position(x, j);
                fromPos = GameUtil.GoTo(to, leftDir, 1);

                bool leftRopeStop = false;
                bool rightRopeStop = false;
                // Both sides are tested for ropes before choosing; if both paths are cut the cell
                // is skipped, otherwise fromPos goes back to the preferred side.
                if (m_blockArea.PlayingStageData.Ropes.Count > 0)
                {
                    var backUpFromPos = fromPos;
                    if (RopeStopIndirect(fromPos, to, leftDir))
                    {
                        leftRopeStop = true;
                    }
                    fromPos = GameUtil.GoTo(to, rightDir, 1);
                    if (RopeStopIndirect(fromPos, to, rightDir))
                    {
                        rightRopeStop = true;
                    }
                    if (leftRopeStop && rightRopeStop)
                    {
                        continue;
                    }
                    fromPos = backUpFromPos;
                }



                LogicBlock blockFrom = m_blockArea.GetBlockInArea(fromPos.x, fromPos.y);
                // Preferred side first, else the other; the source must be in the area, droppable
                // and not rope-blocked.
                if (leftRopeStop == false && blockFrom != null && blockFrom.IsDropdownable())
                {
                    anyDroped = true;
                    break;
                }
                else
                {
                    fromPos = GameUtil.GoTo(to, rightDir, 1);
                    blockFrom = m_blockArea.GetBlockInArea(fromPos.x, fromPos.y);
                    if (rightRopeStop == false && blockFrom != null && blockFrom.IsDropdownable())
                    {
                        anyDroped = true;
                        break;
                    }
                }
            }
        }

        if (anyDroped)
        {
            LogicBlock blockFrom = m_blockArea.GetBlock(fromPos.x, fromPos.y);
            m_blockArea.SetBlock(x, toPos.y, blockFrom);
            if (!blockFrom.IsDroping())
            {
                ChangeDroppingCount(1);
            }
            blockFrom.CurState = BlockState.Moving;
            // The origin is the diagonal neighbour, so ProcessDropOffSet applies the slide
            // formulas to this block.
            blockFrom.droppingFrom.Set(fromPos.x, fromPos.y);
            blockFrom.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();

            m_blockArea.SetBlock(fromPos.x, fromPos.y, null);
            m_blockArea.DropBlock(fromPos.x, fromPos.y, x, toPos.y);

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// True when row y is above the column's slope lock; a lock of 5 allows rows 0 to 4.
    /// </summary>
    public bool CheckPosCanDropIndirect(int x, int y)
    {
        return m_slopeDropLock[x] > y;
    }

    /// <summary>
    /// Decides whether rope segments cut the diagonal path from fromPos into pos: a corner closed
    /// on either cell, a horizontal line across both (fromPos bottom and pos top), or a vertical
    /// line across both (facing sides). Returns false with no ropes or with either position off the
    /// board.
    /// </summary>
    public bool RopeStopIndirect(Position fromPos, Position pos, TDirection fromDir)
    {
        if (m_blockArea.PlayingStageData.Ropes.Count == 0)
        {
            return false;
        }

        if (!GameUtil.CheckPosAvailable(fromPos) || !GameUtil.CheckPosAvailable(pos))
        {
            return false;
        }

        // EDir_LeftUp means fromPos is up-left of pos; the EDir_UpRight branch mirrors the left
        // and right checks.
        if (fromDir == TDirection.EDir_LeftUp)
        {
            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Down) && HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Right))
            {
                return true;
            }

            if (HasRopes(pos.x, pos.y, TDirection.EDir_Up) && HasRopes(pos.x, pos.y, TDirection.EDir_Left))
            {
                return true;
            }

            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Down) && HasRopes(pos.x, pos.y, TDirection.EDir_Up))
            {
                return true;
            }

            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Right) && HasRopes(pos.x, pos.y, TDirection.EDir_Left))
            {
                return true;
            }
        }
        else if (fromDir == TDirection.EDir_UpRight)
        {
            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Down) && HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Left))
            {
                return true;
            }

            if (HasRopes(pos.x, pos.y, TDirection.EDir_Up) && HasRopes(pos.x, pos.y, TDirection.EDir_Right))
            {
                return true;
            }

            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Down) && HasRopes(pos.x, pos.y, TDirection.EDir_Up))
            {
                return true;
            }

            if (HasRopes(fromPos.x, fromPos.y, TDirection.EDir_Left) && HasRopes(pos.x, pos.y, TDirection.EDir_Right))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasRopes(int x, int y, TDirection dir)
    {
        // RopeMap is indexed first by direction, then by cell.
        return m_blockArea.PlayingStageData.RopeMap[(int)dir][x, y];
    }


    /// <summary>
    /// 检查能否继续掉落
    /// </summary>
    public bool CheckDropping(int i, int j)
    {
        // A free cell straight below wins and moves the block at once through KeepDroping; the
        // diagonal cases only report that a move is possible and move nothing.
        current.Set(i, j);
        leftDown.Set(i - 1, j  + 1);
        rightDown.Set(i + 1, j  + 1);

        if (CheckPosCanDropDown(i, j + 1))
        {
            KeepDroping(i, j);
            return true;
        }
        else if (CheckPosCanDropDown(leftDown.x, leftDown.y, false) && CheckPosCanDropIndirect(leftDown.x, leftDown.y) && !RopeStopIndirect(current, leftDown, TDirection.EDir_UpRight))
        {
            // Lower-left is reachable: empty, above its slope lock, and the path from current,
            // which is up-right of it, is not rope-blocked.
            return true;
        }
        else if (CheckPosCanDropDown(rightDown.x, rightDown.y, false) && CheckPosCanDropIndirect(rightDown.x, rightDown.y) && !RopeStopIndirect(current, rightDown, TDirection.EDir_LeftUp))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Single-block form of the straight-fall phase in DropDownStraight, with the same rules for
    /// restarting the fall timing.
    /// </summary>
    public bool KeepDroping(int x, int y)
    {
        bool anyDroped = false;
        Position toPos = new Position();
        LogicBlock blockFrom = m_blockArea.GetBlock(x, y);
        if (blockFrom != null && blockFrom.IsDropdownable())
        {
            bool canDrop = false;
            var k = y;
            if (CheckPosCanDropDown(x, k + 1))
            {
                k++;
                while (CheckPosCanDropDown(x, k + 1))
                {
                    k++;
                }

                toPos.Set(x, k);
                canDrop = true;
            }
            if (canDrop)
            {
                m_blockArea.SetBlock(toPos.x, toPos.y, blockFrom);
                if (!blockFrom.IsDroping())
                {
                    ChangeDroppingCount(1);
                    blockFrom.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();
                    blockFrom.droppingFrom.Set(x, y);
                }
                else
                {
                    if (blockFrom.droppingFrom.x != toPos.x || m_blockArea.PlayingStageData.CheckGridFlag(toPos.x, toPos.y, GridFlag.PortalEnd))
                    {
                        blockFrom.DropingStartTime = m_blockArea.GetGameTimeSinceStartUp();
                        blockFrom.droppingFrom.Set(x, y);
                    }
                }
                blockFrom.CurState = BlockState.Moving;

                m_blockArea.SetBlock(x, y, null);
                m_blockArea.DropBlock(x, y, toPos.x, toPos.y);
                anyDroped = true;
            }
        }

        return anyDroped;
    }

    /// <summary>
    /// Only a nonzero counter is rebuilt; a zero counter is left as it is.
    /// </summary>
    public void RefreshDropingBlockCount()
    {
        if (DropingBlockCount != 0)
        {
            DropingBlockCount = 0;
            for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; i++)
            {
                for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; j++)
                {
                    LogicBlock block = m_blockArea.GetBlock(i, j);
                    if (block != null && block.IsDroping())
                    {
                        ++DropingBlockCount;
                    }
                }
            }
        }
    }

    public void RefreshEatingBlockCount()
    {
        if (EatingBlockCount != 0)
        {
            EatingBlockCount = 0;
            for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; i++)
            {
                for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; j++)
                {
                    LogicBlock block = m_blockArea.GetBlock(i, j);
                    if (block != null && block.IsEating())
                    {
                        ++EatingBlockCount;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every change restamps the time that FixedUpdate's three-second recount measures from.
    /// </summary>
    public void ChangeDroppingCount(int i)
    {

        DropingBlockCount += i;
        m_droppingCountChangeStartTime = m_blockArea.GetGameTimeSinceStartUp();
    }

    public void ChangeEatingCount(int i)
    {

        EatingBlockCount += i;
        m_eatingCountChangeStartTime = m_blockArea.GetGameTimeSinceStartUp();
    }

    /// <summary>
    /// Refuses a swap if either cell is at or above the lowest falling block in its column: with
    /// m_swapLock[3] = 6, a swap involving (3,4) is refused and (3,7) allowed; -1 allows every row.
    /// </summary>
    public bool CheckMoveWhenDroping(Position p, Position clickMoveSelectPos)
    {
        if (p.y <= m_swapLock[p.x] || clickMoveSelectPos.y <= m_swapLock[clickMoveSelectPos.x])
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Dropping has ended only with no counted drops or eats and no column slope-locked.
    /// </summary>
    public bool CheckDropEnd()
    {
        return DropingBlockCount == 0 && EatingBlockCount == 0 && !m_bSlopeLocked;
    }

    /// <summary>
    /// Off-board or occupied cells fail; otherwise the stage data decides, optionally checking
    /// ropes on the side given by dir.
    /// </summary>
    public bool CheckPosCanDropDown(int x, int y, bool checkRopes = true, TDirection dir = TDirection.EDir_Up)
    {
        if (!GameUtil.CheckPosAvailable(x, y))
        {
            return false;
        }

        if (m_blockArea.GetBlock(x, y) != null)
        {
            return false;
        }

        return m_blockArea.PlayingStageData.CheckPosCanDropDown(x, y, checkRopes, dir);
    }
}
