using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stage's pool of block views: cap blocks and their drop shadows are hidden and kept when
/// freed and given out again, instead of being made and destroyed for each block. It also counts
/// the pieces collected off the board (flowers, fish) into the player's statistics.
/// (GameObjectPool is the application's pool of loaded prefabs; this one holds the board's own
/// objects.)
/// </summary>
public class GamePool
{
    private readonly BlockAreaGame m_blockArea;
    private readonly Stack<CapBlock> m_freeCapBlocks = new Stack<CapBlock>();
    private readonly Stack<ShadowBlock> m_freeShadows = new Stack<ShadowBlock>();
    private GameObject m_shadowInstance;

    public GamePool(BlockAreaGame blockArea)
    {
        m_blockArea = blockArea;
    }

    /// <summary>
    /// Finds the shadow that the others are copied from ("ShadowInstance" in the caps pool) and
    /// forgets the shadows of the last stage.
    /// </summary>
    public void InitFreeShadowObj()
    {
        m_freeShadows.Clear();
        Transform instance = m_blockArea.m_capsPool.Find("ShadowInstance");
        m_shadowInstance = instance.gameObject;
        m_shadowInstance.SetActive(false);
    }

    public ShadowBlock GetFreeShadowObj()
    {
        if (m_freeShadows.Count > 0)
        {
            return m_freeShadows.Pop();
        }
        return new ShadowBlock(m_shadowInstance);
    }

    /// <summary>
    /// Keeps a shadow that its block no longer shows (already hidden by the block).
    /// </summary>
    public void AddFreeShadowObj(ShadowBlock shadow)
    {
        if (shadow != null && !m_freeShadows.Contains(shadow))
        {
            m_freeShadows.Push(shadow);
        }
    }

    /// <summary>
    /// A kept cap block, shown again, or a new one.
    /// </summary>
    public CapBlock GetFreeCapBlock()
    {
        CapBlock block = m_freeCapBlocks.Count > 0 ? m_freeCapBlocks.Pop() : new CapBlock(m_blockArea);
        block.transform.gameObject.SetActive(true);
        return block;
    }

    /// <summary>
    /// Hides the block (its shadow goes back to the pool) and keeps it for GetFreeCapBlock.
    /// </summary>
    public void MakeSpriteFree(CapBlock block)
    {
        if (block == null || m_freeCapBlocks.Contains(block))
        {
            return;
        }
        block.FreeShadowObject();
        block.transform.gameObject.SetActive(false);
        m_freeCapBlocks.Push(block);
    }

    /// <summary>
    /// At the start of a stage: keeps at least a row of free cap blocks ready, so the first blocks
    /// that drop in are not made during play.
    /// </summary>
    public void CheckFreeCapBlock()
    {
        while (m_freeCapBlocks.Count < GameUtil.BlockCountX)
        {
            CapBlock block = new CapBlock(m_blockArea);
            block.transform.gameObject.SetActive(false);
            m_freeCapBlocks.Push(block);
        }
    }

    /// <summary>
    /// Counts a piece of this colour collected off the board in the player's statistics.
    /// </summary>
    public void AddEatBlock(TBlockColor color)
    {
        if (LocalUser.Current != null && LocalUser.Current.GameStatistics != null)
        {
            LocalUser.Current.GameStatistics.AddEatBlock(color);
        }
    }
}
