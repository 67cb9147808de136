/*
 * Records one block's move through a portal, from its source cell to its target cell, along with
 * its hit points and the box and cream values read from the stage maps at the source cell.
 */
using PelroLin.Tools;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class AutoMoveBlockLogic
{
    public Position from;
    public Position to;
    public LogicBlock block;
    public int HP;
    public int boxHp;
    public int creamHp;

    public AutoMoveBlockLogic(BlockArea blockArea, Portal portal, LogicBlock block, int hp)
    {
        from = portal.from;
        to = portal.to;
        this.block = block;
        HP = hp;
        boxHp = blockArea.PlayingStageData.BoxMap[from.x, from.y];
        creamHp = blockArea.PlayingStageData.CreamMap[from.x, from.y];
    }

    /// <summary>
    /// Rebuilds the record against another block area: the positions, HP and box value come from
    /// the copy, but the block is looked up again in blockArea at the source cell.
    /// </summary>
    public AutoMoveBlockLogic(AutoMoveBlockLogic copy, BlockArea blockArea)
    {
        from = copy.from;
        to = copy.to;
        HP = copy.HP;
        boxHp = copy.boxHp;
        block = blockArea.GetBlock(from.x, from.y);
    }
}
