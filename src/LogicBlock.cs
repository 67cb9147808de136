/*
 * Holds the gameplay state of one board block on top of the inherited color, special type, layers
 * and Hp: a BlockState, eat timing, drop flags and explosion flags. Eat and Reset keep the owning
 * area's dropping, eating, nut and milk counters in step with the state changes they make. The Is
 * and Can predicates classify a block for swapping, reshuffling, bomb creation and clearing. The
 * empty virtual methods are visual hooks that do nothing at this level.
 */
using System.Collections.Generic;
using UnityEngine;

public class LogicBlock : BlockData
{
    public BlockArea m_myArea;

    public float m_eatStartTime;
    public bool m_bEatByGenSpecial;
    public float EatDuration;

    public Position droppingFrom;
    public float DropingStartTime;

    public int x_move;
    public int y_move;

    public bool IsCollectBlock;
    public bool isBombExplode;
    public bool isPlaneExplode;
    public int GiftIndex;

    public Position eatLinePos;

    public bool Exploded;

    public bool PlayEatEffectImmediately;
    public bool EatProgressAdded;

    protected bool m_isEatAniPlayed;
    public bool EatEffectPlayed;
    public bool isDropping;

    public LogicBlock(BlockArea blockArea)
    {
        this.m_myArea = blockArea;
    }

    /// <summary>
    /// The copy runs before the area is assigned, so the new block belongs to the given area rather
    /// than the source's.
    /// </summary>
    public LogicBlock(LogicBlock copy, BlockArea blockArea)
    {
        this.DeepCopy(copy);
        this.m_myArea = blockArea;
    }

    protected BlockState m_curState;

    public BlockState CurState
    {
        get { return this.m_curState; }
        set { this.m_curState = value; }
    }

    private bool m_isAutoMoveEnd;
    public bool IsAutoMoveEnd
    {
        get { return this.m_isAutoMoveEnd; }
        set { this.m_isAutoMoveEnd = value; }
    }

    public void DeepCopy(LogicBlock copy)
    {
        // Base fields are copied first through the inherited Copy, then this class's own state.
        this.ShallowCopy(copy);

        this.m_eatStartTime = copy.m_eatStartTime;
        this.m_bEatByGenSpecial = copy.m_bEatByGenSpecial;
        this.EatDuration = copy.EatDuration;

        this.droppingFrom = copy.droppingFrom;
        this.DropingStartTime = copy.DropingStartTime;

        this.IsAutoMoveEnd = copy.IsAutoMoveEnd;

        this.x_move = copy.x_move;
        this.y_move = copy.y_move;

        this.IsCollectBlock = copy.IsCollectBlock;
        this.isBombExplode = copy.isBombExplode;
        this.isPlaneExplode = copy.isPlaneExplode;
        this.GiftIndex = copy.GiftIndex;

        this.eatLinePos = copy.eatLinePos;

        this.Exploded = copy.Exploded;
        this.PlayEatEffectImmediately = copy.PlayEatEffectImmediately;
        this.EatProgressAdded = copy.EatProgressAdded;
        this.m_isEatAniPlayed = copy.m_isEatAniPlayed;
        this.m_curState = copy.m_curState;
    }

    public void ShallowCopy(BlockData copy)
    {
        this.Copy(copy);
    }

    //逻辑层把关卡给出的block数据转换成CurState改变背景色块状态
    public void InitLockState(StageData stageData, int x, int y)
    {
        //堆叠在一起的话两个block都会进这个函数，而前面的已经变成eating状态了，所以加个判断
        if (this.m_curState != BlockState.Eating && 
            stageData.IsLocked(x,y) == true ||
            this.cage != TCage.None)
        {
            // Because && binds tighter than ||, a cage locks the block in any state; the Eating
            // check guards only the stage's own lock test.
            this.m_curState = BlockState.Locked;
        }
    }

    virtual public void Reset()
    {
        // A dropping block is taken off the area's dropping count before its state is cleared, so
        // the count stays balanced.
        if (this.IsDroping())
            this.m_myArea.ChangeDroppingCount(-1);

        this.x_move = 0;
        this.y_move = 0;

        this.m_bEatByGenSpecial = false;
        this.isPlaneExplode = false;

        this.special = TSpecialBlock.Normal;
        this.m_curState = BlockState.None;
        this.m_eatStartTime = 0;
        this.isBombExplode = false;
        this.Exploded = false;

        this.cageIce = TCageIce.None;
        this.sand = TSand.None;
        this.cage = TCage.None;
    }

    virtual public void Eat(float delay = 0)
    {
        //已经在被吃的话，就将开始时间提前一下
        if (this.IsEating())
        {
            // Eating an already eating block only pulls its start time earlier, never later, and
            // skips all counting below; e.g. start 5.0, now 4.0 with delay 0.5 gives 4.5.
            if (this.m_eatStartTime > (this.m_myArea.GetGameTimeSinceStartUp() + delay))
            {
                this.m_eatStartTime = (this.m_myArea.GetGameTimeSinceStartUp() + delay);
            }
            return;
        }
        if (this.IsDroping())
        {
            // Going from dropping to eating lowers the dropping count, matching the check in
            // Reset.
            this.m_myArea.ChangeDroppingCount(-1);
        }

        if (this.color == TBlockColor.Nut1 && this.Hp == 0)
        {
            // Only a Nut1 whose Hp is 0 lowers the area's nut count.
            this.m_myArea.NutCount--;
        }
            
        if (this.color == TBlockColor.MilkBottle)
        {
            this.m_myArea.milkCreateState.currentNum--;
        }

        this.CurState = BlockState.Eating;
        this.m_eatStartTime = this.m_myArea.GetGameTimeSinceStartUp() + delay;
        this.m_myArea.ChangeEatingCount(1);

        TGameFlow flow = this.m_myArea.GetGameFlow();
        // The eaten color is reported to the area except in the End flow or for a block with no
        // color.
        if (flow != TGameFlow.EGameState_End && this.color != TBlockColor.None)
            this.m_myArea.AddEatBlock(this.color);

        // A RandomBox block also reports a RandomBox entry, except during the two end-of-game
        // reward flows named here.
        if (flow != TGameFlow.EGameState_EndStepRewarding &&
            flow != TGameFlow.EGameState_EndEatingSpecial &&
            this.special == TSpecialBlock.RandomBox)
            this.m_myArea.AddEatBlock(TBlockColor.RandomBox);
    }

    public bool IsEating()
    {
        return this.m_curState == BlockState.Eating;
    }

    public bool IsDroping()
    {
        // A block counts as dropping while Moving or MovingEnd, or while flagged as
        // auto-move-ended and not Locked.
        return this.m_curState == BlockState.Moving ||
               this.m_curState == BlockState.MovingEnd ||
               (this.IsAutoMoveEnd && this.m_curState != BlockState.Locked);
    }

    public bool IsDropdownable()
    {
        // Nests and caged blocks never fall; otherwise the block must be Normal, MovingEnd, or
        // auto-move-ended and unlocked.
        if (this.IsNest())
            return false;
        if (this.cage != TCage.None)
            return false;
        return this.m_curState == BlockState.Normal ||
               this.m_curState == BlockState.MovingEnd ||
               (this.IsAutoMoveEnd && this.m_curState != BlockState.Locked);
    }

    public bool IsBomb()
    {
        // Relies on Bomb1 to Bomb4 being contiguous in the enum; the Nest and color ranges below
        // rely on the same ordering.
        return this.color >= TBlockColor.Bomb1 && this.color <= TBlockColor.Bomb4;
    }

    public bool IsBombOrRainbow()
    {
        return this.IsBomb() || this.color == TBlockColor.EatAColor;
    }

    public bool IsNest()
    {     
        // A nest covered by ice, sand or a cage is not treated as a nest.
        return !this.HasSpecialLayer() && this.color >= TBlockColor.Nest1 && this.color <= TBlockColor.Nest6;
    }

    public bool IsNormalBlock()
    {
        // Plain colors are the enum values strictly between None and MaxColor.
        return this.special == TSpecialBlock.Normal && this.color > TBlockColor.None && this.color < TBlockColor.MaxColor;
    }

    public bool IsNormalBlockNoSpecialState()
    {
        return (!this.HasSpecialLayer())
            && this.special == TSpecialBlock.Normal
            && this.color > TBlockColor.None
            && this.color < TBlockColor.MaxColor;
    }

    public bool IsEatAColorExchange()
    {
        return IsNormalBlock() || IsNut() || special == TSpecialBlock.RandomBox;
    }

    public bool HasSpecialLayer()
    {
        return this.cageIce != TCageIce.None ||
               this.sand != TSand.None||
               this.cage != TCage.None;
    }

    public bool IsExchangeBlock()
    {
        // Any ice, sand or cage layer rules out a swap before color or special type is looked at.
        if (HasSpecialLayer())
        {
            return false;
        }

        if (IsNormalBlock() || IsBomb() || IsNut())
        {
            return true;
        }

        if (special == TSpecialBlock.RandomBox)
        {
            return true;
        }

        if (color == TBlockColor.Fruit || color == TBlockColor.EatAColor || color == TBlockColor.Step)
        {
            return true;
        }
            
        if (color == TBlockColor.MilkBottle)
        {
            return true;
        }

        return false;
    }

    public bool IsNut()
    {
        return this.color == TBlockColor.Nut1 || this.color == TBlockColor.Nut2;
    }

    public bool IsSand()
    {
        return this.color == TBlockColor.SandBlock || this.sand != TSand.None;
    }

    public bool IsSandOrJewel()
    {
        return this.color == TBlockColor.SandBlock || this.color == TBlockColor.SandJewel || this.sand != TSand.None;
    }

    public bool IsClearThingsAround()
    {
        return this.IsBombOrRainbow() ||
               this.IsSand() ||
               this.special == TSpecialBlock.Plane;
    }

    virtual public void RefreshBlockSprite(bool refreshCollectIndex = true)
    {
    }

    virtual public void SetDepthByPosition(int x, int y)
    {
    }

    virtual public void SetBlockPos(Vector3 pos)
    {
    }

    /// <summary>
    /// A call with only a color binds to this overload rather than the next, since C# prefers a
    /// candidate that needs no default argument; it leaves special type, layers and Hp untouched.
    /// </summary>
    virtual public void ChangeColor(TBlockColor color)
    {
        this.color = color;
    }

    virtual public void ChangeColor(TBlockColor color, int hp = -9999)
    {
        // Resets the special type to Normal and, through ChangeSpecial, clears ice and sand but
        // keeps any cage.
        ChangeSpecial(TSpecialBlock.Normal, color, hp);
    }

    public void ChangeSpecial(TSpecialBlock special, TBlockColor color, int hp = -9999)
    {
        //清掉冰块和沙子层
        this.Change(special, color, hp, TCageIce.None, TSand.None);
    }

    public void Change(StageBlock stageBlock)
    {
        this.Change(stageBlock.Special, stageBlock.BlockColor, stageBlock.Hp, stageBlock.CageIce, stageBlock.Sand);
    }
    
    virtual public void Change(TSpecialBlock special, TBlockColor color, int hp, TCageIce cageIce, TSand sand)
    {
        this.special = special;
        this.color = color;
        this.cageIce = cageIce;
        this.sand = sand;
        // -9999 is a sentinel meaning keep the current Hp.
        if (hp != -9999)
            this.Hp = hp;
    }

    virtual public void ChangeHP(int hp)
    {
        if (hp != -9999)
            this.Hp = hp;
    }

    virtual public void ShowRandomColorState(bool b) { }

    virtual public void SetBaseDepth(int depth) { }

    public void RefreshCollectFlag(List<CollectData> listToCollects)
    {
        // Starts false, so an empty list leaves the block uncollected; null entries are skipped
        // and the first match ends the scan.
        this.IsCollectBlock = false;
        int len = listToCollects.Count;
        for (int i = 0; i < len; i++)
        {
            CollectData cd = listToCollects[i];
            if (cd == null)
                continue;

            // Normal-special blocks match by color, and TimeBomb specials match a TimeBomb target.
            if (cd.BlockColor == this.color && this.special == TSpecialBlock.Normal)
            {
                this.IsCollectBlock = true;
                break;
            }
            else if (cd.BlockColor == TBlockColor.TimeBomb && this.special == TSpecialBlock.TimeBomb)
            {
                this.IsCollectBlock = true;
                break;
            }
        }
    }

    public TBlockColor GetBlockColor()
    {
        // A sand-covered block reports no color; only Eating, Normal and Locked blocks report
        // theirs, so moving blocks report None.
        if (this.sand != TSand.None)
        {
            return TBlockColor.None;
        }
        if (this.m_curState == BlockState.Eating || this.m_curState == BlockState.Normal || this.m_curState == BlockState.Locked)
        {
            return this.color;
        }
        return TBlockColor.None;
    }

    virtual public void CreateShadowObj(){}

    virtual public void PlayEatAnim()
    {
        if(!this.m_isEatAniPlayed)
        {
            // Runs once per block; a preset nonzero EatDuration is kept, while zero falls back to
            // the configured eat time.
            this.m_isEatAniPlayed = true;
            if (this.EatDuration == 0)
                this.EatDuration = CapsConfig.Instance.EatTime;
        }
    }

    virtual public void PlayAnim(BlockAnimState anim) { }

    static public bool Compare(LogicBlock b1, LogicBlock b2)
    {
        // Two nulls compare equal; otherwise only color and special type are compared, not Hp or
        // layers.
        if (b1 == null && b2 == null)
            return true;
        if (b1 == null || b2 == null)
            return false;
        return b1.color == b2.color && b1.special == b2.special;
    }

    public bool CanGenerateBomb()
    {
        // Layered blocks never qualify; a Plane qualifies only while it is being eaten.
        if((sand != TSand.None)||(cageIce != TCageIce.None) || (cage != TCage.None))
            return false;
        return special == TSpecialBlock.Normal ||
               (special == TSpecialBlock.Plane && IsEating()) ||
               (special == TSpecialBlock.TimeBomb);
    }

    public bool CanAutoResort()
    {
        // Only a Normal-state block with Normal special type and no cover may be reshuffled; nuts,
        // nests, sand, fruit, step and milk bottle blocks are excluded below.
        if (this.m_curState != BlockState.Normal)
            return false;
        if (this.special != TSpecialBlock.Normal)
            return false;
        if (this.IsNut())
            return false;
        if (this.IsNest())
            return false;
        if (this.IsSand())
            return false;
        if (this.cageIce != TCageIce.None || this.cage != TCage.None)
            return false;
        if (color == TBlockColor.Fruit || this.color == TBlockColor.Step)
            return false;
        
        if (color == TBlockColor.MilkBottle)
            return false;
        return true;
    }

    virtual public void ForceSetDepth(int x, int y)
    {
    }

    virtual public void SetVisible(bool b)
    {
    }
}
