/*
 * Snapshots the editor state of a BlockArea: a copy of its stage data and a per-cell copy of every
 * block, with empty cells left null in the BlockCountX by BlockCountY array.
 */
using UnityEngine;

public class GameEditRecord
{
    public StageData stageData;
    public BlockData[,] blocks;

    public GameEditRecord(BlockArea blockArea)
    {
        stageData = new StageData(blockArea.PlayingStageData) ;
        blocks = new BlockData[GameUtil.BlockCountX, GameUtil.BlockCountY];
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                BlockData block = blockArea.GetBlock(i, j);
                if (block != null)
                {
                    blocks[i, j] = new BlockData(block);
                }
            }
        }
    }
}
