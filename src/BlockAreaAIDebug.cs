using UnityEngine;

/// <summary>
/// Shows a board that is played apart from the game (the AI's copy) in a game area of its own: the
/// rules of BlockArea on plain LogicBlocks, with the grid pictures of GridSprites.
/// </summary>
public class BlockAreaAIDebug : BlockArea, IBlockAreaGame
{
    public GridSpritesInstance gridSpritesInstance;
    private readonly GameObject m_gameAreaObject;

    public BlockAreaAIDebug(GameObject gameAreaObject)
    {
        m_gameAreaObject = gameAreaObject;
        gridSpritesInstance = new GridSpritesInstance(gameAreaObject.transform);
    }

    public GameObject GetGameAreaObject()
    {
        return m_gameAreaObject;
    }

    public Transform GetCapInstance()
    {
        return m_gameAreaObject.transform.Find("CapsPool/CapInstance");
    }

    public float GetXPosF(int x)
    {
        return (x - (BlockXStart + BlockXEnd) * 0.5f) * CurBlockWidth;
    }

    public float GetYPosF(int y)
    {
        return (y - (BlockYStart + BlockYEnd) * 0.5f) * CurBlockHeight;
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
            multi.colors = new TBlockColor[] { TBlockColor.Block1, TBlockColor.Block2, TBlockColor.Block3 };
            PlayingStageData.FixedMultiBlock[x, y] = multi;
        }
    }

    /// <summary>
    /// Its blocks are logic only: none is drawn as a BlockInGame.
    /// </summary>
    public BlockInGame GetGameBlock(int x, int y)
    {
        return GetBlock(x, y) as BlockInGame;
    }
}
