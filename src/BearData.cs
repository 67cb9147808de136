/*
 * Describes a rectangular board region by its top-left StartPos and Range, serialized with
 * Newtonsoft.Json except the runtime flags and block-area link. Refresh scans that rectangle in
 * the playing stage data and rebuilds LeftUpsideBlock with the packed positions of cells still
 * covered by ice, double ice, cream or a stone-type power-down.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class BearData
{
    /// <summary>
    /// 使用的范围，不包含U型障碍物
    /// </summary>
    public Position Range;

    /// <summary>
    /// 大嘴猫的2*2范围的左上角坐标
    /// </summary>
    public Position StartPos;

    /// <summary>
    /// 大嘴猫范围内包含U型障碍物的宽高
    /// </summary>
    public int BearSize;

    [JsonIgnore] 
	public bool IsUse;

    public List<int> LeftUpsideBlock;


    [JsonIgnore]
    public bool IsCollect;

    [JsonIgnore]
    public BlockArea m_blockArea;

    public BearData()
    {
        LeftUpsideBlock = new List<int>();
    }
    public BearData(BlockArea blockArea)
    {
        LeftUpsideBlock = new List<int>();
        m_blockArea = blockArea;
    }

    /// <summary>
    /// Copies every field, but LeftUpsideBlock is the same list object as the source's, so a
    /// Refresh on either instance rewrites the list both of them see.
    /// </summary>
    public BearData(BearData copy)
    {
        Range = copy.Range;
        StartPos = copy.StartPos;
        BearSize = copy.BearSize;
        IsUse = copy.IsUse;

        LeftUpsideBlock = copy.LeftUpsideBlock;
        IsCollect = copy.IsCollect;
        m_blockArea = copy.m_blockArea;
    }

    public void Refresh()
    {
        LeftUpsideBlock.Clear();
        var stageData = GameLogic.Singleton.PlayingStageData;

        // Both bounds are inclusive: StartPos (2,3) with Range (2,2) visits x 2..3 and y 3..4,
        // four cells in all.
        for (int x = StartPos.x; x <= StartPos.x + Range.x - 1; x++)
        {
            for (int y = StartPos.y; y <= StartPos.y + Range.y - 1; y++)
            {
                if(stageData.CheckGridFlag(x, y, GridFlag.Ice) || 
					stageData.CheckGridFlag(x, y, GridFlag.IceDouble) || 
					stageData.CreamMap[x, y] > 0 || 
					(stageData.PowerDownData[x, y] >= (int)PowerDownEnum.Stone1 && 
						stageData.PowerDownData[x, y] <= (int)PowerDownEnum.RoundStone2))
                {
                    LeftUpsideBlock.Add(Position.ToInt(x, y));
                }
            }
        }
    }


}
