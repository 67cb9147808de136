using UnityEngine;

/// <summary>
/// The sand drawn over the blocks that carry sand (a sand layer, or a sand block): each such block
/// holds its SandSprites, which go with it when it falls and are dropped when its sand is gone.
/// </summary>
public class GameSandLayer : IGameSandLayer
{
    /// <summary>
    /// The sand picture of one block, drawn just under the block's body.
    /// </summary>
    public class SandSprites
    {
        private GameObject m_obj;
        private UISprite m_sprite;

        public SandSprites(GameObject template, Transform parent)
        {
            m_obj = Util.CopyObject(template, parent);
            m_obj.name = "Sand";
            m_obj.SetActive(true);
            m_obj.transform.localPosition = Vector3.zero;
            m_sprite = m_obj.GetComponent<UISprite>();
        }

        public void SetDepth(int depth)
        {
            if (m_sprite != null)
            {
                m_sprite.depth = depth;
            }
        }

        public void Destroy()
        {
            if (m_obj != null)
            {
                Object.Destroy(m_obj);
                m_obj = null;
            }
        }
    }

    private readonly BlockAreaGame m_blockArea;
    private GameObject m_sandInstance;

    public GameSandLayer(BlockAreaGame blockArea)
    {
        m_blockArea = blockArea;
    }

    GameObject SandInstance
    {
        get
        {
            if (m_sandInstance == null)
            {
                m_sandInstance = m_blockArea.m_capsPool.Find("SandInstance").gameObject;
                m_sandInstance.SetActive(false);
            }
            return m_sandInstance;
        }
    }

    /// <summary>
    /// Gives every sand block of the new board its sand.
    /// </summary>
    public void Init()
    {
        for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; i++)
        {
            for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; j++)
            {
                Refresh(i, j);
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                CapBlock block = m_blockArea.m_blocks[i, j];
                if (block != null && block.attachSandSprites != null)
                {
                    block.attachSandSprites.Destroy();
                    block.attachSandSprites = null;
                }
            }
        }
    }

    /// <summary>
    /// The block at (x, y) gets its sand when it carries sand and has none drawn, and loses it when it
    /// carries none.
    /// </summary>
    public void Refresh(int x, int y)
    {
        CapBlock block = m_blockArea.m_blocks[x, y];
        if (block == null)
        {
            return;
        }
        if (block.IsSand() && block.attachSandSprites == null)
        {
            block.attachSandSprites = new SandSprites(SandInstance, block.transform);
            block.ForceSetDepth(x, y);
        }
        else if (!block.IsSand() && block.attachSandSprites != null)
        {
            Remove(x, y);
        }
    }

    public void Remove(int x, int y)
    {
        CapBlock block = m_blockArea.m_blocks[x, y];
        if (block != null && block.attachSandSprites != null)
        {
            block.attachSandSprites.Destroy();
            block.attachSandSprites = null;
        }
    }

    /// <summary>
    /// The editor put sand on a cell.
    /// </summary>
    public void EditorAddSand(int x, int y)
    {
        Refresh(x, y);
    }
}
