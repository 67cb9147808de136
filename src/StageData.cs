/*
 * Holds one level's layout and rules as read from JSON, plus grids derived from them for the game
 * logic. Loading picks a file name from config and player state, then deserializes the text twice
 * so a second instance (Copy) can get its own random bear layout. Init(int) widens the grids and
 * computes counts. Init(BlockArea) builds the lookup grids (drop flags, rope sides, box, cream and
 * other layer maps) that the query and edit methods read. The edit methods keep each flat pair
 * list and its grid map in step, the flag and power-down setters recompute CanDropDown per cell,
 * and DeepCopy rebuilds the containers it copies so the two instances can be edited apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class StageData
{
    /// <summary>
    /// Field initializers still apply: GridData and PowerDownData are zeroed at board size and the
    /// lists are empty, while the derived grids stay null until Init(BlockArea) runs.
    /// </summary>
    public StageData()
    {
    }

    /* 深拷贝一个StageData对象 */
    public StageData(StageData copy)
    {
        // DeepCopy fills every copied member; the Copy field and the save config are not carried
        // over, so they stay null.
        DeepCopy(copy);
    }

    #region DeepCopy
    /// <summary>
    ///  深拷贝
    /// </summary>
    public void DeepCopy(StageData copy)
    {
        // Value fields are assigned directly, lists go through CopyList and board grids go through
        // CopyArray2, so each container is new even where its elements are shared.
        CreamCount = copy.CreamCount;
        MushroomCreatorCount = copy.MushroomCreatorCount;
        JellyCount = copy.JellyCount;
        StoneCount = copy.StoneCount;
        SeedAndNestCount = copy.SeedAndNestCount;
        // CopyList returns a new list holding the same elements, so BearData objects are shared
        // with the source and are not cloned.
        BearGameList = CopyList(copy.BearGameList);
        ColorWeightValues = CopyList(copy.ColorWeightValues);
        GiftTotalCount = copy.GiftTotalCount;
        StepLimit = copy.StepLimit;
        ColorCount = copy.ColorCount;
        Seed = copy.Seed;
        GiftMaxInScreen = copy.GiftMaxInScreen;
        GiftMinInScreen = copy.GiftMinInScreen;
        GiftInitCount = copy.GiftInitCount;
        GiftCreateSpace = copy.GiftCreateSpace;
        WindmillMinCount = copy.WindmillMinCount;
        WindmillCrateSpace = copy.WindmillCrateSpace;
        WindmillHp = copy.WindmillHp;
        // Reset first so a source without RandBoxConfig leaves this one null too; when present it
        // is cloned element by element.
        RandBoxConfig = null;
        if (copy.RandBoxConfig != null)
        {
            RandBoxConfig = new int[copy.RandBoxConfig.Length];
            for (var i = 0; i < RandBoxConfig.Length; i++)
            {
                RandBoxConfig[i] = copy.RandBoxConfig[i];
            }
        }

        FixupStageInit = copy.FixupStageInit;
        BearCount = copy.BearCount;
        EnergyLevel = copy.EnergyLevel;
        // CopyArray2 always allocates the full board size, whatever the source's dimensions.
        GridData = CopyArray2(copy.GridData);
        PowerDownData = CopyArray2(copy.PowerDownData);
        CollectTargets = CopyList(copy.CollectTargets);
        // Each Portal is rebuilt through its copy constructor, so editing a portal on one instance
        // does not reach the other.
        CopyPortal(ref PortalToMap, copy.PortalToMap);
        CopyPortal(ref PortalFromMap, copy.PortalFromMap);
        CopyPortal(ref TransporterToMap, copy.TransporterToMap);
        CopyPortal(ref TransporterFromMap, copy.TransporterFromMap);
        // Keys keep their values, and each bear list becomes a new list over the same BearData
        // objects.
        BearSourceMap = new Dictionary<int, List<BearData>>();
        foreach (KeyValuePair<int, List<BearData>> keyValuePair in copy.BearSourceMap)
        {
            BearSourceMap.Add(keyValuePair.Key, CopyList(keyValuePair.Value));
        }

        StaticBlockMap = new Dictionary<int, StageBlock>();

        foreach (KeyValuePair<int, StageBlock> keyValuePair in copy.StaticBlockMap)
        {
            // StageBlock values are cloned through the copy constructor.
            var stageBlock = new StageBlock(keyValuePair.Value);
            StaticBlockMap.Add(keyValuePair.Key, stageBlock);
        }

        ColorWeights = CopyList(copy.ColorWeights);
        FixedMultiBlock = null;
        if (copy.FixedMultiBlock != null)
        {
            // Dimensions come from the source array rather than the board size, and empty cells
            // stay null in the new array.
            int w = copy.FixedMultiBlock.GetLength(0);
            int h = copy.FixedMultiBlock.GetLength(1);
            FixedMultiBlock = new StageBlockMulti[w, h];
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < h; j++)
                {
                    if (copy.FixedMultiBlock[i, j] != null)
                    {
                        FixedMultiBlock[i, j] = new StageBlockMulti(copy.FixedMultiBlock[i, j]);
                    }
                }
            }
        }

        IsHardStage = copy.IsHardStage;
        Ropes = CopyList(copy.Ropes);
        Box = CopyList(copy.Box);
        Cage = CopyList(copy.Cage);
        Cream = CopyList(copy.Cream);
        DynamicCageIce = CopyList(copy.DynamicCageIce);
        // When the source has no config, this instance keeps whatever MilkBottleCreateConfig it
        // already held; the same holds for RandboxCreateConfig below.
        if (copy.MilkBottleCreateConfig != null)
        {
            MilkBottleCreateConfig = new StageBlockCreateConfig(copy.MilkBottleCreateConfig);
        }

        if (copy.RandboxCreateConfig != null)
        {
            RandboxCreateConfig = new StageBlockCreateConfig(copy.RandboxCreateConfig);
        }

        PlaneApron = CopyList(copy.PlaneApron);
        SelfGrowIce = CopyList(copy.SelfGrowIce);
        // The derived grids, RopeMap and FixedStageDynamicBlock are read from the source without
        // null checks, so the source must already have been through Init(BlockArea).
        GridFlagBirth = CopyArray2(copy.GridFlagBirth);
        GridFlagPortalEnd = CopyArray2(copy.GridFlagPortalEnd);
        CanDropDown = CopyArray2(copy.CanDropDown);
        SpecialStaticBlocksMap = CopyArray2(copy.SpecialStaticBlocksMap);
        BoxMap = CopyArray2(copy.BoxMap);
        CreamMap = CopyArray2(copy.CreamMap);
        MilkMap = CopyArray2(copy.MilkMap);
        PlaneApronMap = CopyArray2(copy.PlaneApronMap);
        SelfGrowIceMap = CopyArray2(copy.SelfGrowIceMap);
        // One grid per TDirection value below EDir_MAX, each copied at board size.
        RopeMap = new bool[(int) TDirection.EDir_MAX][,];
        for (var i = 0; i < RopeMap.Length; i++)
        {
            RopeMap[i] = CopyArray2(copy.RopeMap[i]);
        }

        // Rebuilt as a new set holding the same ints.
        FixedStageDynamicBlock = new HashSet<int>();
        foreach (var it in copy.FixedStageDynamicBlock)
        {
            FixedStageDynamicBlock.Add(it);
        }
    }

    /// <summary>
    /// Shallow copy: a new list holding the same element values, so data must not be null because
    /// its Count is read directly.
    /// </summary>
    private List<T> CopyList<T>(List<T> data)
    {
        var newData = new List<T>();
        for (var i = 0; i < data.Count; i++)
        {
            newData.Add(data[i]);
        }

        return newData;
    }

    /// <summary>
    /// Copies the top-left BlockCountX by BlockCountY cells into a new grid of exactly that size,
    /// so data must be at least that large in both dimensions.
    /// </summary>
    private T[,] CopyArray2<T>(T[,] data)
    {
        var newData = new T[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (var j = 0; j < GameUtil.BlockCountY; j++)
            {
                newData[i, j] = data[i, j];
            }
        }

        return newData;
    }

    /// <summary>
    /// ref lets the method replace the caller's field with a fresh dictionary, and each value is
    /// cloned with the Portal copy constructor.
    /// </summary>
    private void CopyPortal(ref Dictionary<int, Portal> toMap, Dictionary<int, Portal> fromMap)
    {
        toMap = new Dictionary<int, Portal>();
        foreach (KeyValuePair<int, Portal> keyValuePair in fromMap)
        {
            var portal = new Portal(keyValuePair.Value);
            toMap.Add(keyValuePair.Key, portal);
        }
    }
    #endregion

    #region Json变量

    /// <summary>
    /// 棉花糖数量
    /// </summary>
    [JsonIgnore] public int CreamCount { get; set; }

    /// <summary>
    /// 蘑菇母体数量
    /// </summary>
    [JsonIgnore] public int MushroomCreatorCount { get; set; }

    #endregion


    #region 关卡数据

    [JsonIgnore] public int JellyCount = 0;                //记录本关果冻的数量
    [JsonIgnore] public int StoneCount = 0;                //记录本关石头的实际数量
    [JsonIgnore] public int SeedAndNestCount = 0;          //记录种子和鸟巢的实际数量
    /// <summary>
    /// The bears chosen by CreateRandomBear; each call clears and rebuilds it, and it is not
    /// written to JSON.
    /// </summary>
    [JsonIgnore] public List<BearData> BearGameList = new List<BearData>();
    /// <summary>
    /// Filled by Init(int) so that color i appears ColorWeights[i-1] times.
    /// </summary>
    [JsonIgnore] public List<TBlockColor> ColorWeightValues = new List<TBlockColor>();            //生成颜色的权重

    public int StepLimit;                                  //最大步数
    public int ColorCount = 7;                             //颜色种类
    public int Seed;                                       //随机数种子

    #region 糖果熊相关属性

    /// <summary>
    /// 存在于场景的糖果熊最大值
    /// </summary>
    [JsonProperty("NutMaxCount")] public int GiftMaxInScreen = 3;

    /// <summary>
    /// 场景中糖果熊的最小数量
    /// </summary>
    [JsonProperty("NutMinCount")] public int GiftMinInScreen = 0;

    /// <summary>
    /// 起始糖果熊个数
    /// </summary>
    [JsonProperty("NutInitCount")] public int GiftInitCount = 1;

    /// <summary>
    /// 行动步数时间间隔
    /// </summary>
    [JsonProperty("NutStep")] public int GiftCreateSpace = 10;

    /// <summary>
    /// 一共产生的糖果熊总数量
    /// </summary>
    [JsonIgnore] public int GiftTotalCount;

    #endregion

    #region 风车虫相关属性

    /// <summary>
    /// 风车最小数量
    /// </summary>
    public int WindmillMinCount;

    /// <summary>
    /// 风车出现的时间间隔
    /// </summary>
    public int WindmillCrateSpace;

    /// <summary>
    /// 风车每次产生的HP值
    /// </summary>
    public int WindmillHp;

    #endregion

    /// <summary>
    /// 随机方块生成配置
    /// </summary>
    public int[] RandBoxConfig = null;

    /// <summary>
    /// Serialized as UseColorArray. When it equals 1, Init(BlockArea) skips marking StaticBlockMap
    /// cells in SpecialStaticBlocksMap.
    /// </summary>
    [JsonProperty("UseColorArray")] public int FixupStageInit;

    /// <summary>
    /// 熊的数量
    /// </summary>
    public int BearCount;

    /// <summary>
    /// 给玩家使用道具的一种里程碑
    /// </summary>
    public int EnergyLevel;

    /// <summary>
    /// 棋盘的格子
    /// </summary>
    [JsonProperty("GridData1")] public int[,] GridData = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];


    /// <summary>
    ///  block掉落时需要附加的特殊属性，真正的类型是PowerDownEnum
    ///  1~6          石头
    ///  10~15        种子和鸟巢
    ///  30~34        箱子
    ///  51~52        传送带
    /// </summary>
    [JsonProperty("PowerDownData1")] public int[,] PowerDownData = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];


    /// <summary>
    /// 关卡收集目标
    /// </summary>
    public List<CollectData> CollectTargets = new List<CollectData>();

    /// <summary>
    /// 传送器 从某个方块  → 传送器，
    /// </summary>
    [JsonProperty("StagePortalToMap")] public Dictionary<int, Portal> PortalToMap = new Dictionary<int, Portal>();

    /// <summary>
    /// 传送器  传送器 → 某个方块
    /// </summary>
    [JsonProperty("StagePortalFromMap")] public Dictionary<int, Portal> PortalFromMap = new Dictionary<int, Portal>();

    /// <summary>
    /// 传送带 从某个方块  → 传送带
    /// </summary>
    [JsonProperty("StageTransporterToMap")] public Dictionary<int, Portal> TransporterToMap = new Dictionary<int, Portal>();

    /// <summary>
    /// 传送带  传送带→ 某个方块
    /// </summary>
    [JsonProperty("StageTransporterFromMap")] public Dictionary<int, Portal> TransporterFromMap = new Dictionary<int, Portal>();

    /// <summary>
    /// Every BearData in these lists is a candidate for CreateRandomBear, and a non-empty map makes
    /// IsFishStage true.
    /// </summary>
    [JsonProperty("StageBearSourceMap")] public Dictionary<int, List<BearData>> BearSourceMap = new Dictionary<int, List<BearData>>();

    /// <summary>
    /// Keys are packed positions; Init(BlockArea) unpacks each one with Position.FromInt to mark
    /// SpecialStaticBlocksMap.
    /// </summary>
    [JsonProperty("StageStaticBlockMap")] public Dictionary<int, StageBlock> StaticBlockMap = new Dictionary<int, StageBlock>();

    /// <summary>
    /// Weight per color, where index 0 belongs to color value 1; Init(int) expands it into
    /// ColorWeightValues.
    /// </summary>
    public List<int> ColorWeights = new List<int>();

    /// <summary>
    /// 固定的多格结构 数组列 数组行
    /// </summary>
    public StageBlockMulti[,] FixedMultiBlock;

    public bool IsHardStage; //是否是困难关卡

    /// <summary>
    /// Flat list of pairs: a packed position, then a bit set where 1 marks a rope on the up side
    /// and 8 marks one on the left side. Init(BlockArea) turns it into RopeMap.
    /// </summary>
    [JsonProperty("StageRopes")] public List<int> Ropes = new List<int>(); //位置 方向

    /// <summary>
    /// Flat pairs of packed position and hp, mirrored into BoxMap by Init(BlockArea) and AddBox.
    /// </summary>
    public List<int> Box = new List<int>();

    /// <summary>
    /// Uses the same position and hp pair layout as Box, but no grid map is kept alongside it.
    /// </summary>
    public List<int> Cage = new List<int>();

    public List<int> Cream = new List<int>(); //         棉花糖位置和血量

    /// <summary>
    /// Position and hp pairs like Cage, kept only as a list.
    /// </summary>
    public List<int> DynamicCageIce = new List<int>();

    public StageBlockCreateConfig MilkBottleCreateConfig; //牛奶瓶配置

    public StageBlockCreateConfig RandboxCreateConfig; //随机盒子配置

    /// <summary>
    /// Position and value pairs mirrored into PlaneApronMap.
    /// </summary>
    public List<int> PlaneApron = new List<int>();

    /// <summary>
    /// Position and value pairs mirrored into SelfGrowIceMap; RemoveAllIce deletes the entry for a
    /// cell.
    /// </summary>
    public List<int> SelfGrowIce = new List<int>();

    #endregion



    #region 逻辑用到的关卡数据结构(内部转换数据用)

    /// <summary>
    /// Cache of the Birth bit of GridData for each cell, kept in step by AddFlag, RemoveFlag and
    /// RemoveAllFlags.
    /// </summary>
    [JsonIgnore] public bool[,] GridFlagBirth;

    /// <summary>
    /// The same kind of cache for the PortalEnd bit.
    /// </summary>
    [JsonIgnore] public bool[,] GridFlagPortalEnd;

    [JsonIgnore] public bool[,] CanDropDown; // 这个格子可以掉落

    [JsonIgnore] public bool[,] SpecialStaticBlocksMap; // true为StaticBlockMap占位置

    /// <summary>
    /// Indexed first by TDirection, then by cell; Init(BlockArea) allocates each grid one larger
    /// than the board in both dimensions.
    /// </summary>
    [JsonIgnore] public bool[][,] RopeMap;

    /// <summary>
    /// Box hp per cell, with 0 for none; a positive value locks the cell for IsLocked.
    /// </summary>
    [JsonIgnore] public int[,] BoxMap;
    /// <summary>
    /// Cream hp per cell; positive values lock the cell and are counted into CreamCount.
    /// </summary>
    [JsonIgnore] public int[,] CreamMap;
    [JsonIgnore] public bool[,] MilkMap;
    /// <summary>
    /// Plane apron value per cell, taken from the PlaneApron pairs.
    /// </summary>
    [JsonIgnore] public int[,] PlaneApronMap;

    /// <summary>
    /// Self-grow ice value per cell, taken from the SelfGrowIce pairs.
    /// </summary>
    [JsonIgnore] public int[,] SelfGrowIceMap;

    /// <summary>
    /// Reset to empty at the end of Init(BlockArea); DeepCopy copies its contents.
    /// </summary>
    [JsonIgnore] public HashSet<int> FixedStageDynamicBlock;

    #endregion


    /// <summary>
    /// Builds every derived grid from the loaded fields, and the order matters. The flag caches and
    /// CanDropDown must exist before CheckDataUpdate calls RemoveAllFlags, and CreamMap and BoxMap
    /// must exist before it calls AddCream and AddBox. CalcSelfGrownCount runs afterwards, so
    /// CreamCount is recounted from the final CreamMap.
    /// </summary>
    public void Init(BlockArea blockArea = null)
    {
        MilkMap = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        GridFlagBirth = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        GridFlagPortalEnd = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        CanDropDown = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        SpecialStaticBlocksMap = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (var j = 0; j < GameUtil.BlockCountY; j++)
            {
                // The flag caches are read straight from GridData bits. A cell can drop only when
                // its GridData is non-zero and it has no power-down code.
                GridFlagBirth[i, j] = CheckGridFlag(i, j, GridFlag.Birth);
                GridFlagPortalEnd[i, j] = CheckGridFlag(i, j, GridFlag.PortalEnd);
                CanDropDown[i, j] = GridData[i, j] != 0 && PowerDownData[i, j] == 0;
            }
        }

        if (FixupStageInit != 1)
        {
            var pos = new Position();
            // Each static block key is a packed position, and pos is reused for every unpack.
            foreach (int intPos in StaticBlockMap.Keys)
            {
                pos.FromInt(intPos);
                SpecialStaticBlocksMap[pos.x, pos.y] = true;
            }
        }

        // Every bear candidate gets the given block area, which is null when Init is called
        // without one.
        foreach (var bearData in BearSourceMap.Values)
        {
            for (var i = 0; i < bearData.Count; i++)
            {
                bearData[i].m_blockArea = blockArea;
            }
        }

        //Ropes相关数据结构
        RopeMap = new bool[(int) TDirection.EDir_MAX][,];
        for (var i = 0; i < (int) TDirection.EDir_MAX; i++)
        {
            RopeMap[i] = new bool[GameUtil.BlockCountX + 1, GameUtil.BlockCountY + 1];
        }

        var p = new Position();
        // Reads Ropes two entries at a time; the Count / 2 bound ignores an odd trailing entry.
        for (var i = 0; i < Ropes.Count / 2; i++)
        {
            p.FromInt(Ropes[i * 2]);
            var dir = Ropes[i * 2 + 1];
            // A rope on a cell's up side is also the down side of the cell above, so it is
            // recorded for both. For example, bits 9 at (3,4) set Up and Left at (3,4), Down at
            // (3,3) and Right at (2,4). Cells at y 0 or x 0 skip the neighbour.
            var up = (dir & 1) == 1;    //绳子向上
            var left = (dir & 8) == 8;  //绳子向左
            if (up)
            {
                RopeMap[(int) TDirection.EDir_Up][p.x, p.y] = true;
                if (p.y - 1 >= 0)
                {
                    RopeMap[(int) TDirection.EDir_Down][p.x, p.y - 1] = true;
                }
            }

            if (left)
            {
                RopeMap[(int) TDirection.EDir_Left][p.x, p.y] = true;
                if (p.x - 1 >= 0)
                {
                    RopeMap[(int) TDirection.EDir_Right][p.x - 1, p.y] = true;
                }
            }
        }

        // Each layer map starts zeroed and takes the value from each position and hp pair; if a
        // position repeats, the later pair's value wins.
        BoxMap = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < Box.Count / 2; i++)
        {
            p.FromInt(Box[i * 2]);
            BoxMap[p.x, p.y] = Box[i * 2 + 1];
        }

        CreamMap = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < Cream.Count / 2; i++)
        {
            p.FromInt(Cream[i * 2]);
            CreamMap[p.x, p.y] = Cream[i * 2 + 1];
        }

        PlaneApronMap = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < PlaneApron.Count / 2; i++)
        {
            p.FromInt(PlaneApron[i * 2]);
            PlaneApronMap[p.x, p.y] = PlaneApron[i * 2 + 1];
        }

        SelfGrowIceMap = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (var i = 0; i < SelfGrowIce.Count / 2; i++)
        {
            p.FromInt(SelfGrowIce[i * 2]);
            SelfGrowIceMap[p.x, p.y] = SelfGrowIce[i * 2 + 1];
        }

        CheckDataUpdate();
        CalcSelfGrownCount();

        FixedStageDynamicBlock = new HashSet<int>();
    }

    /// <summary>
    /// 将旧格式的PowerDown数据(棉花糖、笼子、箱子)转换为层数据
    /// </summary>
    private void CheckDataUpdate()
    {
        // Each old power-down code is cleared with SetPowerDown, which also recomputes
        // CanDropDown. Old cream also wipes every grid flag of the cell and leaves only
        // NotGenerateCap.
        for (var i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (var j = 0; j < GameUtil.BlockCountY; j++)
            {
                var pd = GetPowerDown(i, j);
                if (pd == PowerDownEnum.CreamOld)
                {
                    AddCream(new Position(i, j), 1);
                    SetPowerDown(i, j, PowerDownEnum.None);
                    RemoveAllFlags(i, j);
                    AddFlag(i, j, GridFlag.NotGenerateCap);
                }

                if (pd == PowerDownEnum.CageOld)
                {
                    AddCage(new Position(i, j), 1);
                    SetPowerDown(i, j, PowerDownEnum.None);
                }

                if (pd == PowerDownEnum.CageDoubleOld)
                {
                    AddCage(new Position(i, j), 2);
                    SetPowerDown(i, j, PowerDownEnum.None);
                }

                if (pd >= PowerDownEnum.Box1 && pd <= PowerDownEnum.Box5)
                {
                    // Hp is the code's offset from Box1 plus one, so Box1 gives 1 and Box5 gives
                    // 5.
                    AddBox(new Position(i, j), (int) (pd - PowerDownEnum.Box1 + 1));
                    SetPowerDown(i, j, PowerDownEnum.None);
                }
            }
        }
    }


    #region GridData

    /// <summary>
    /// True when any bit of flag is set in the cell's GridData.
    /// </summary>
    public bool CheckGridFlag(int x, int y, GridFlag flag)
    {
        if ((GridData[x, y] & (int) flag) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets the bits of flag and refreshes the matching cache when flag is exactly Birth or
    /// PortalEnd. It then recomputes CanDropDown with the same rule Init(BlockArea) uses.
    /// </summary>
    public void AddFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] |= (int) flag;
        if (flag == GridFlag.Birth)
        {
            GridFlagBirth[x, y] = true;
        }

        if (flag == GridFlag.PortalEnd)
        {
            GridFlagPortalEnd[x, y] = true;
        }

        CanDropDown[x, y] = GridData[x, y] != 0 && PowerDownData[x, y] == 0;
    }


    /// <summary>
    /// Casts the raw number to GridFlag. A value that combines several bits sets them all in
    /// GridData, but a cache is updated only when the value equals Birth or PortalEnd exactly.
    /// </summary>
    public void AddFlag(int x, int y, int flag)
    {
        AddFlag(x, y, (GridFlag) flag);
    }

    /// <summary>
    /// Clears the bits of flag and refreshes the caches and CanDropDown the same way AddFlag does.
    /// </summary>
    public void RemoveFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] &= ~(int) flag;
        if (flag == GridFlag.Birth)
        {
            GridFlagBirth[x, y] = false;
        }

        if (flag == GridFlag.PortalEnd)
        {
            GridFlagPortalEnd[x, y] = false;
        }

        CanDropDown[x, y] = GridData[x, y] != 0 && PowerDownData[x, y] == 0;
    }

    /// <summary>
    /// Leaves the cell with GridData 0, which forces CanDropDown to false whatever the cell's
    /// power-down code is.
    /// </summary>
    public void RemoveAllFlags(int x, int y)
    {
        GridData[x, y] = 0;
        GridFlagBirth[x, y] = false;
        GridFlagPortalEnd[x, y] = false;
        CanDropDown[x, y] = false;
    }


    /// <summary>
    /// 结合关卡数据，检测这个位置是否可以正常掉落
    /// </summary>
    public bool CheckDropAble(int x, int y)
    {
        // Codes 0 and 20 both count as droppable here, whereas CanDropDown needs code 0.
        return PowerDownData[x, y] == 0 || PowerDownData[x, y] == 20;
    }

    /// <summary>
    /// 检测这个位置是否能够成为被传送带转移的block
    /// </summary>
    public bool CheckBlockTransporter(int x, int y)
    {
        // Accepts a cell with no power-down, code 20, the conveyor codes 51 and 52, or any cell
        // locked by a box or cream whatever its code.
        var powerdata = PowerDownData[x, y];
        if (powerdata == 0)
        {
            return true;
        }

        if (powerdata == 20)
        {
            return true;
        }

        if (powerdata >= 51 && powerdata <= 52)
        {
            return true;
        }

        if (IsLocked(x, y))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 查检四周 是否可以消除
    /// </summary>
    public bool CanClearAround(int x, int y)
    {
        // A box or cream lock stops clearing from neighbouring matches before the power-down code
        // is looked at.
        if (IsLocked(x, y))
        {
            return false;
        }

        PowerDownEnum pd = (PowerDownEnum) PowerDownData[x, y];
        // Cells with a nest code from Nest1 through Nest6 are not cleared by matches
        // next to them.
        if (pd >= PowerDownEnum.Nest1 && pd <= PowerDownEnum.Nest6)
        {
            return false;
        }

        return true;
    }

    #endregion

    #region PowerDownData

    public void SetPowerDown(int x, int y, PowerDownEnum block)
    {
        // Writing the code also recomputes CanDropDown so the cache keeps up with the grid;
        // writing PowerDownData directly would skip that step.
        PowerDownData[x, y] = (int) block;
        CanDropDown[x, y] = GridData[x, y] != 0 && PowerDownData[x, y] == 0;
    }

    public PowerDownEnum GetPowerDown(int x, int y)
    {
        return (PowerDownEnum) PowerDownData[x, y];
    }

    #endregion

    /// <summary>
    /// Returns StageType.Normal for every instance and reads no field.
    /// </summary>
    public StageType GetStageType()
    {
        return StageType.Normal;
    }

    /// <summary>
    /// True when either windmill setting is positive.
    /// </summary>
    public bool IsNutStage()
    {
        return (WindmillMinCount > 0 || WindmillCrateSpace > 0);
    }

    /// <summary>
    /// True when GiftMaxInScreen is positive; the field defaults to 3, so this holds unless the
    /// data sets it to 0 or less.
    /// </summary>
    public bool IsFruitStage()
    {
        return GiftMaxInScreen > 0;
    }

    /// <summary>
    /// True when BearSourceMap has any key.
    /// </summary>
    public bool IsFishStage()
    {
        return BearSourceMap.Count > 0;
    }


    /// <summary>
    /// Zeroes both grids explicitly. The derived grids stay null, so Init(BlockArea) is still
    /// needed before the queries that read them.
    /// </summary>
    public static StageData CreateStageData()
    {
        var stageData = new StageData();
        for (var i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (var j = 0; j < GameUtil.BlockCountY; j++)
            {
                stageData.GridData[i, j] = 0;
                stageData.PowerDownData[i, j] = 0;
            }
        }

        return stageData;
    }


    /// <summary>
    /// 统计棉花糖和蘑菇母体的数量
    /// 
    /// 放在Init调用
    /// </summary>
    public void CalcSelfGrownCount()
    {
        //统计蘑菇母体的数量
        CreamCount = 0;
        MushroomCreatorCount = 0;
        // Both counts were reset above, so any increment AddCream made earlier is replaced by the
        // number of cells whose CreamMap value is above 0.
        for (int x = 0; x < GameUtil.BlockCountX; x++)
        {
            for (int y = 0; y < GameUtil.BlockCountY; y++)
            {
                //统计Cream数量
                if (CreamMap[x, y] > 0)
                {
                    CreamCount++;
                }

                //统计蘑菇母体数量
                PowerDownEnum powerDown = GetPowerDown(x, y);
                if (powerDown == PowerDownEnum.SelfGrowCreator)
                {
                    MushroomCreatorCount++;
                }
            }
        }
    }


    public int CalcStoneCount()
    {
        // Reset before summing so repeated calls give the same total, which is also stored in
        // StoneCount. Example: one Stone2 cell, one Stone6 cell and one MultiColor cell give 2 + 6
        // + 3 = 11.
        StoneCount = 0;
        for (int x = 0; x < GameUtil.BlockCountX; x++)
        {
            for (int y = 0; y < GameUtil.BlockCountY; y++)
            {
                PowerDownEnum powerDown = GetPowerDown(x, y);
                if (powerDown >= PowerDownEnum.Stone1 && powerDown <= PowerDownEnum.Stone6)
                {
                    // Stone codes add their level as a count: Stone1 adds 1 and Stone6 adds 6. A
                    // MultiColor cell adds 3.
                    StoneCount += (int) (powerDown - PowerDownEnum.Stone1 + 1);
                }

                if (powerDown == PowerDownEnum.MultiColor)
                {
                    StoneCount += 3;
                }
            }
        }

        return StoneCount;
    }


    public int CalcSeedAndNestCount()
    {
        // Counts one per cell holding Flower or any code from Nest1 to Nest6, whatever the nest
        // level.
        SeedAndNestCount = 0;
        for (int x = 0; x < GameUtil.BlockCountX; x++)
        {
            for (int y = 0; y < GameUtil.BlockCountY; y++)
            {
                PowerDownEnum powerDown = GetPowerDown(x, y);
                if (powerDown == PowerDownEnum.Flower ||
                    powerDown >= PowerDownEnum.Nest1 &&
                    powerDown <= PowerDownEnum.Nest6)
                {
                    SeedAndNestCount++;
                }
            }
        }

        return SeedAndNestCount;
    }

    /// <summary>
    /// An Ice cell counts 1 and an IceDouble cell counts 2; a cell with both bits logs an error and
    /// counts 3. Example: four Ice cells and two IceDouble cells give 4 + 2 * 2 = 8.
    /// </summary>
    public void RefreshJellyCount()
    {
        int singleJelly = 0;
        int doubleJelly = 0;
        JellyCount = 0;
        bool isOverlap = false;
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                isOverlap = false;
                if (CheckGridFlag(i, j, GridFlag.Ice))
                {
                    singleJelly++;
                    isOverlap = true;
                }

                if (CheckGridFlag(i, j, GridFlag.IceDouble))
                {
                    if (isOverlap)
                    {
                        Debug.LogError("Jelly overlaps in " + i + " " + j);
                    }

                    doubleJelly++;
                }
            }
        }

        JellyCount = singleJelly + doubleJelly * 2;
    }


    /// <summary>
    /// Returns the stored value, which changes only when RefreshJellyCount runs.
    /// </summary>
    public int GetJellyCount()
    {
        return JellyCount;
    }

    /// <param name="levelnum">关卡数据名相同的第几关</param>
    public void Init(int levelnum)
    {
        // Grids read from a smaller board are widened to board size: old cells keep their indexes
        // and new cells stay 0. On a 9 by 9 board, for instance, a 7 by 8 grid keeps its 56 cells
        // and gains zero cells at x 7 and 8 and at y 8.
        if (GridData.GetLength(0) < GameUtil.BlockCountX || GridData.GetLength(1) < GameUtil.BlockCountY)
        {
            var arrow = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
            for (var y = 0; y < GridData.GetLength(1); y++)
            {
                for (var x = 0; x < GridData.GetLength(0); x++)
                {
                    arrow[x, y] = GridData[x, y];
                }
            }

            GridData = arrow;
        }

        if (PowerDownData.GetLength(0) < GameUtil.BlockCountX || PowerDownData.GetLength(1) < GameUtil.BlockCountY)
        {
            var arrow = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
            for (var y = 0; y < PowerDownData.GetLength(1); y++)
            {
                for (var x = 0; x < PowerDownData.GetLength(0); x++)
                {
                    arrow[x, y] = PowerDownData[x, y];
                }
            }

            PowerDownData = arrow;
        }

        // Adds the CollectCount of every Fruit target onto GiftTotalCount's current value.
        for (var i = 0; i < CollectTargets.Count; i++)
        {
            if (CollectTargets[i].BlockColor == TBlockColor.Fruit)
            {
                GiftTotalCount += CollectTargets[i].CollectCount;
            }
        }

        StoneCount = CalcStoneCount();
        SeedAndNestCount = CalcSeedAndNestCount();
        // Expands the weights into a list where color i is repeated ColorWeights[i-1] times, so
        // weights [2, 0, 1] yield colors 1, 1, 3. Entries are appended after anything
        // ColorWeightValues already holds.
        for (var i = 1; i <= ColorWeights.Count; i++)
        {
            for (var j = 0; j < ColorWeights[i - 1]; j++)
            {
                ColorWeightValues.Add((TBlockColor) i);
            }
        }

        RefreshJellyCount();
    }


    /// <summary>
    /// Clears IsUse on every candidate bear, then runs the picker once for each seed from 1 through
    /// 10, the same range LoadStageData draws from. Each run rebuilds BearGameList and BearCount.
    /// </summary>
    public void CheckFish()
    {
        foreach (var t in BearSourceMap.Keys)
        {
            var bearData = BearSourceMap[t];
            for (var i = 0; i < bearData.Count; i++)
            {
                bearData[i].IsUse = false;
            }
        }

        for (var i = 1; i < 11; i++)
        {
            CreateRandomBear(new System.Random(i));
        }
    }

    /// <summary>
    /// Picks non-overlapping bears, largest first. All candidates are pooled and BearCount is set
    /// to the pool size. Each round draws a random bear from those tied at the largest remaining
    /// size. The first draw is always kept; a later one is kept only if none of its cells is
    /// already covered by a kept bear. Every drawn bear leaves the pool, a rejected draw steps i
    /// back so it does not use up a round, and the loop stops once the pool is empty.
    /// </summary>
    private void CreateRandomBear(System.Random seed)
    {
        List<BearData> bearDatas = new List<BearData>();
        foreach (var t in BearSourceMap.Keys)
        {
            bearDatas.AddRange(BearSourceMap[t]);
        }

        BearCount = bearDatas.Count;
        bearDatas = bearDatas.OrderByDescending(p => p.BearSize).ToList();
        BearGameList.Clear();
        for (var i = 0; i < BearCount; i++)
        {
            if (bearDatas.Count == 0)
            {
                break;
            }

            var max = bearDatas.Max(p => p.BearSize);
            var maxSizeList = bearDatas.Where(p => p.BearSize == max).ToList();
            var temp = maxSizeList[seed.Next(0, maxSizeList.Count)];
            if (BearGameList.Count == 0)
            {
                temp.IsUse = true;
                BearGameList.Add(temp);
                bearDatas.Remove(temp);
            }
            else
            {
                // A bear covers Range.x by Range.y cells starting at StartPos, and both rectangles
                // are turned into packed positions and compared. Example: a kept 2 by 2 bear at
                // (0,0) covers (1,1), so a 2 by 2 bear drawn at (1,1) is rejected, while a 1 by 1
                // bear at (4,4) is kept.
                for (var j = 0; j < BearGameList.Count; j++)
                {
                    var tempBear = BearGameList[j];
                    var list1 = new List<int>();
                    var list2 = new List<int>();
                    for (var w = 0; w < tempBear.Range.x; w++)
                    {
                        for (var h = 0; h < tempBear.Range.y; h++)
                        {
                            list1.Add(Position.ToInt(tempBear.StartPos.x + w, tempBear.StartPos.y + h));
                        }
                    }

                    for (var w = 0; w < temp.Range.x; w++)
                    {
                        for (var h = 0; h < temp.Range.y; h++)
                        {
                            list2.Add(Position.ToInt(temp.StartPos.x + w, temp.StartPos.y + h));
                        }
                    }

                    var isbreak = false;
                    for (var h = 0; h < list2.Count; h++)
                    {
                        if (list1.Contains(list2[h]))
                        {
                            temp.IsUse = false;
                            isbreak = true;
                            break;
                        }

                        // IsUse ends true only when this candidate shares no cell with any kept
                        // bear checked so far; the first overlap sets it to false and leaves both
                        // loops.
                        temp.IsUse = true;
                    }

                    if (isbreak)
                    {
                        break;
                    }
                }

                if (temp.IsUse)
                {
                    BearGameList.Add(temp);
                    bearDatas.Remove(temp);
                }
                else
                {
                    bearDatas.Remove(temp);
                    i--;
                }
            }
        }
    }

    #region 文件读写相关内容

    //关卡存档文件名  关卡编号 (是否有改动 或 绑定）后综合 存档 读取文件
    private static string GetStageFileName(int levelNum)
    {
        // Resolves the name in layers. First comes an explicit LevelMap entry for the number, else
        // "Level" plus the number. Next comes an easy (E) or hard (H) entry when HardScoresMap is
        // non-empty, then a B or C entry for AB test groups 1 and 2. Each layer applies only if
        // its key exists in LevelMap.
        var levelNumStr = levelNum.ToString();
        string fileName;
        if (CapsConfig.Instance.LevelMap.ContainsKey(levelNumStr))
        {
            fileName = CapsConfig.Instance.LevelMap[levelNumStr].fileName; //绑定了一个明确的文件
        }
        else
        {
            fileName = "Level" + levelNum;
        }

        if (CapsConfig.Instance.HardScoresMap.Count > 0)
        {
            LevelMapItem v = null;  //对于该关卡是简单还是困难的动态检测 
            // Hard level 0 tries the E key and hard level 2 or above tries the H key; hard level 1
            // keeps the name chosen so far.
            if ((int) LocalUser.Current.GetHardLevel() == 0)
            {
                if (CapsConfig.Instance.LevelMap.TryGetValue(levelNum + "E", out v))
                {
                    levelNumStr += "E";
                    fileName = v.fileName;
                }
            }
            else if ((int) LocalUser.Current.GetHardLevel() >= 2)
            {
                if (CapsConfig.Instance.LevelMap.TryGetValue(levelNum + "H", out v))
                {
                    levelNumStr += "H";
                    fileName = v.fileName;
                }
            }
        }

        // The AB suffix goes after any E or H suffix. For level 12 at hard level 2 in group 1, the
        // lookup uses "12HB" if "12H" exists and "12B" otherwise.
        if (GlobalVars.ABTest == 1) //实验B组 加载B的改动关卡
        {
            LevelMapItem v = null;
            if (CapsConfig.Instance.LevelMap.TryGetValue(levelNumStr + "B", out v))
            {
                levelNumStr += "B";
                fileName = v.fileName;
            }
        }
        else if (GlobalVars.ABTest == 2) //实验C组
        {
            LevelMapItem v = null;
            if (CapsConfig.Instance.LevelMap.TryGetValue(levelNumStr + "C", out v))
            {
                levelNumStr += "C";
                fileName = v.fileName;
            }
        }

        return fileName;
    }


    private static string LoadFileWindowsPlayer(string fileName)
    {
        string text = null;
        // The path is relative to the process working directory. A missing file returns null, and
        // both callers then fall back to other sources.
        var filePath = "LevelData/" + fileName + ".txt";
        if (File.Exists(filePath))
        {
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var fileBytes = new byte[fileStream.Length];
            fileStream.Read(fileBytes, 0, fileBytes.Length);

            // Skips a leading UTF-8 byte order mark (EF BB BF) before decoding.
            if (fileBytes[0] == 0xEF && fileBytes[1] == 0xBB && fileBytes[2] == 0xBF)
            {
                text = System.Text.Encoding.UTF8.GetString(fileBytes, 3, fileBytes.Length - 3);
            }
            else
            {
                text = System.Text.Encoding.UTF8.GetString(fileBytes);
            }
        }

        return text;
    }

    /// <summary>
    /// 只用到CollectTargets，直接截取反序列化即可，不然每次转化格式重新生成所有字段数据结构很浪费
    /// </summary>
    public static List<CollectData> LoadStageTarget(int levelNum)
    {
        var fileName = GetStageFileName(levelNum);
        string text = null;

        //Windows平台先从LevelData目录读取关卡数据
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            text = LoadFileWindowsPlayer(fileName);
        }

        if (string.IsNullOrEmpty(text))
        {
            text = Util.LoadText(fileName);
        }

        // Cuts out the CollectTargets array text and deserializes only that. The cut runs from the
        // key, to the first '[' after it, to the first ']' after that, inclusive. The array
        // content must therefore hold no ']' before its end, and null is returned when any marker
        // is missing.
        int indexSt = text.IndexOf("\"CollectTargets\"");
        if (indexSt == -1)
        {
            return null;
        }

        int indexStr2 = text.IndexOf("[", indexSt);
        if (indexStr2 == -1)
        {
            return null;
        }

        int indexEnd = text.IndexOf("]", indexStr2);
        if (indexEnd == -1)
        {
            return null;
        }

        text = text.Substring(indexStr2, indexEnd - indexStr2 + 1);
        return JsonConvert.DeserializeObject<List<CollectData>>(text);
    }

    /// <summary>
    /// 从关卡数据中读取数据
    /// </summary>
    public static StageData LoadStageData(int levelNum)
    {
        // On a Windows player build the LevelData file is tried first. Otherwise, or when that
        // file is absent or empty, ConfigOperator reads the named config.
        var fileName = GetStageFileName(levelNum);
        StageData rs = null;
        string text;
        //Windows平台先从LevelData目录读取关卡数据
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            text = LoadFileWindowsPlayer(fileName);
            if (!string.IsNullOrEmpty(text))
            {
                rs = JsonConvert.DeserializeObject<StageData>(text);
                // Deserializing the same text a second time gives Copy its own objects,
                // independent of rs, without needing DeepCopy.
                rs.Copy = JsonConvert.DeserializeObject<StageData>(text);
            }
        }

        var config = new ConfigOperator(fileName);
        if (rs == null)
        {
            rs = config.ReadAs<StageData>();
            if (rs != null)
            {
                rs.Copy = config.ReadAs<StageData>();
            }
        }

        // When nothing loads, an empty StageData is still initialized and returned so the caller
        // gets an instance, though its Copy stays null.
        if (rs == null)
        {
            Debug.LogError("关卡数据读取错误!");
            rs = new StageData();
            rs.Init(levelNum);
            return rs;
        }

        // Init(BlockArea) is not called here, so the derived grids are still null when this
        // returns.
        rs.Init(levelNum);
        rs.Copy.Init(levelNum);
        if (rs.Copy.IsFishStage())
        {
            // seed.Next(1, 11) returns 1 through 10, matching the seeds CheckFish runs; only Copy
            // gets a bear layout here.
            var seed = new System.Random();
            rs.Copy.CreateRandomBear(new System.Random(seed.Next(1, 11)));
        }

        return rs;
    }

    public void SaveStageData(int levelNum)
    {
        // Fields marked JsonIgnore, including Copy and the derived grids, are left out, and
        // renamed fields use their JsonProperty names. The save always goes to "Level" plus the
        // number, not to a name chosen by GetStageFileName.
        var text = JsonConvert.SerializeObject(this, Formatting.Indented);
        _config = new ConfigOperator("Level" + levelNum);
        _config.Save(text);
        Debug.Log("Level " + levelNum + " Saved");
    }

    /// <summary>
    /// Holds the operator from the latest SaveStageData call.
    /// </summary>
    private ConfigOperator _config;

    #endregion
    
    /// <summary>
    /// 关卡数据的副本，用于重新随机熊的分布
    /// </summary>
    [JsonIgnore]
    public StageData Copy;

    #region 增加特殊障碍物逻辑接口

    /// <summary>
    /// 添加绳子，同时更新RopeMap和Ropes
    /// </summary>
    public void AddRope(int x, int y, TDirection dir)
    {
        // Marks RopeMap[dir] only at this cell; the neighbouring Down or Right entry is derived
        // when Init(BlockArea) rebuilds from Ropes. The cell's Ropes bit set then gains bit 1 for
        // Up or 8 for Left, or a new pair is appended, so adding Left where Up exists turns 1 into
        // 9.
        var pos = new Position(x, y);
        RopeMap[(int) dir][pos.x, pos.y] = true;
        var j = pos.ToInt();
        bool exist = false;
        for (int i = 0; i < Ropes.Count / 2; i++)
        {
            if (j == Ropes[i * 2])
            {
                int value = Ropes[i * 2 + 1];
                if (dir == TDirection.EDir_Up)
                {
                    value |= 1;
                }

                if (dir == TDirection.EDir_Left)
                {
                    value |= 8;
                }

                Ropes[i * 2 + 1] = value;
                exist = true;
                break;
            }
        }

        if (!exist)
        {
            Ropes.Add(j);
            int value = 0;
            if (dir == TDirection.EDir_Up)
            {
                value |= 1;
            }

            if (dir == TDirection.EDir_Left)
            {
                value |= 8;
            }

            Ropes.Add(value);
        }
    }

    /// <summary>
    /// Clears RopeMap[dir] at the cell, then masks off the up bit with 0xFE or the left bit with
    /// 0xF7. When no bits remain, the pair is removed value first so that index i * 2 still points
    /// at the position. Returns false when the cell has no Ropes entry.
    /// </summary>
    public bool DelRope(int x, int y, TDirection dir)
    {
        var pos = new Position(x, y);
        RopeMap[(int) dir][pos.x, pos.y] = false;
        var j = pos.ToInt();
        for (int i = 0; i < Ropes.Count / 2; i++)
        {
            if (j == Ropes[i * 2])
            {
                int value = Ropes[i * 2 + 1];
                if (dir == TDirection.EDir_Up)
                {
                    value &= 0xFE;
                }

                if (dir == TDirection.EDir_Left)
                {
                    value &= 0xF7;
                }

                if (value == 0)
                {
                    Ropes.RemoveAt(i * 2 + 1);
                    Ropes.RemoveAt(i * 2);
                }
                else
                {
                    Ropes[i * 2 + 1] = value;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The box hp goes into both the Box pairs and BoxMap.
    /// </summary>
    public void AddBox(Position p, int hp)
    {
        AddLayerData(Box, BoxMap, p, hp);
    }

    /// <summary>
    /// Cage has no grid map, so passing null keeps AddLayerData to the list only.
    /// </summary>
    public void AddCage(Position p, int hp)
    {
        AddLayerData(Cage, null, p, hp);
    }

    /// <summary>
    /// Bumps CreamCount on each call so it stays current without a rescan; CalcSelfGrownCount later
    /// recounts it from CreamMap.
    /// </summary>
    public void AddCream(Position p, int hp)
    {
        AddLayerData(Cream, CreamMap, p, hp);
        CreamCount += 1;
    }

    public void AddSelfGrowIce(Position p, int hp)
    {
        AddLayerData(SelfGrowIce, SelfGrowIceMap, p, hp);
    }

    public void AddPlaneApron(Position p, int hp)
    {
        AddLayerData(PlaneApron, PlaneApronMap, p, hp);
    }

    public void AddDynamicCageIce(Position p, int hp)
    {
        AddLayerData(DynamicCageIce, null, p, hp);
    }

    /// <summary>
    /// 删除所有的特殊层障碍
    /// </summary>
    public void DelSpecialLayers(Position p)
    {
        // Removes the box, cage, cream, dynamic cage ice and plane apron entries at p; self-grow
        // ice is left for RemoveAllIce. CalcSelfGrownCount then rescans so CreamCount matches the
        // cleared CreamMap.
        DelLayerData(Box, BoxMap, p);
        DelLayerData(Cage, null, p);
        DelLayerData(Cream, CreamMap, p);
        DelLayerData(DynamicCageIce, null, p);
        DelLayerData(PlaneApron, PlaneApronMap, p);
        CalcSelfGrownCount(); //重新计算所有的蘑菇数量
    }

    /// <summary>
    /// Writes the map cell when a map is given, then overwrites the value of an existing pair for
    /// the packed position or appends a new pair. A position therefore appears at most once when it
    /// is added only through here.
    /// </summary>
    private void AddLayerData(List<int> list, int[,] map, Position p, int value)
    {
        if (map != null)
        {
            map[p.x, p.y] = value;
        }

        int j = p.ToInt();
        for (int i = 0; i < list.Count / 2; i++)
        {
            if (j == list[i * 2])
            {
                list[i * 2 + 1] = value;
                return;
            }
        }

        list.Add(j);
        list.Add(value);
    }

    /// <summary>
    /// Zeroes the map cell and removes the first pair for the position. The value is removed before
    /// the position so that index i * 2 still points at the position; a missing position leaves the
    /// list unchanged.
    /// </summary>
    public void DelLayerData(List<int> list, int[,] map, Position p)
    {
        if (map != null)
        {
            map[p.x, p.y] = 0;
        }

        int j = p.ToInt();
        for (int i = 0; i < list.Count / 2; i++)
        {
            if (j == list[i * 2])
            {
                list.RemoveAt(i * 2 + 1);
                list.RemoveAt(i * 2);
                return;
            }
        }
    }

    /// <summary>
    /// 格子是否被箱子或棉花糖锁住
    /// </summary>
    public bool IsLocked(int x, int y)
    {
        // Either map with a positive hp locks the cell. Both maps come from Init(BlockArea), so it
        // must have run first.
        return (BoxMap[x, y] > 0 || CreamMap[x, y] > 0);
    }

    /// <summary>
    /// 检测该位置是否可以掉落，可选择是否检测指定方向的绳子
    /// </summary>
    /// <returns>返回true 是可以掉落</returns>
    public bool CheckPosCanDropDown(int x, int y, bool checkRopes = true, TDirection dir = TDirection.EDir_Up)
    {
        // Rejects cells with GridData 0, any power-down code, a rope on the given side, cream and
        // boxes, in that order. The rope test runs only when Ropes is non-empty and checkRopes is
        // true, and dir defaults to Up.
        if (GridData[x, y] == 0)
        {
            return false;
        }

        if (PowerDownData[x, y] != 0)
        {
            return false;
        }

        if (Ropes.Count > 0)
        {
            if (checkRopes && RopeMap[(int) dir][x, y])
            {
                return false;
            }
        }

        if (CreamMap[x, y] > 0)
        {
            return false;
        }

        if (BoxMap[x, y] > 0)
        {
            return false;
        }

        return true;
    }

    #endregion

    public void RemoveAllIce(Position p)
    {
        // Clears both ice flags, which also updates CanDropDown through RemoveFlag, and then
        // deletes the self-grow ice layer at p.
        RemoveFlag(p.x, p.y, GridFlag.Ice);
        RemoveFlag(p.x, p.y, GridFlag.IceDouble);
        DelLayerData(SelfGrowIce, SelfGrowIceMap, p);
    }
}
