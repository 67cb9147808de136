using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board's outline under the blocks: each cell of the board whose side borders a cell off the
/// board gets a border sprite ("ZoneEdge" plus the sides it has, as bits Up 1, Right 2, Down 4,
/// Left 8), copied from the template "GridBgPanel/GameZoneEdge" of the game area.
/// </summary>
public class GameZone
{
    private readonly BlockAreaGame m_blockArea;
    private readonly bool m_inGame;
    private readonly Transform m_bgPanel;
    private Transform m_edgeInstance;
    private int[,] m_angles = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
    private readonly List<GameObject> m_edges = new List<GameObject>();
    private Vector3 m_scale = Vector3.one;

    public GameZone(BlockAreaGame blockArea, bool inGame)
    {
        m_blockArea = blockArea;
        m_inGame = inGame;
        m_bgPanel = blockArea.gameAreaObject.transform.Find("GridBgPanel");
    }

    public void InitRes(float scaleX, float scaleY)
    {
        m_scale = new Vector3(scaleX, scaleY, 1);
        if (m_edgeInstance == null)
        {
            m_edgeInstance = m_bgPanel.Find("GameZoneEdge");
            m_edgeInstance.gameObject.SetActive(false);
        }
    }

    public void InitLogic()
    {
        m_bgPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Works out, for every cell of the board, the sides it borders the outside with.
    /// </summary>
    public void ProcessAngles4Dir()
    {
        StageData stage = m_blockArea.PlayingStageData;
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                int mask = 0;
                if (stage.GridData[i, j] != 0)
                {
                    for (int d = 0; d < 4; d++)
                    {
                        Position n = GameUtil.GoTo(i, j, (TDirection)d, 1);
                        if (!GameUtil.CheckPosAvailable(n) || stage.GridData[n.x, n.y] == 0)
                        {
                            mask |= 1 << d;
                        }
                    }
                }
                m_angles[i, j] = mask;
            }
        }
    }

    /// <summary>
    /// Puts the border sprites of the sides found by ProcessAngles4Dir.
    /// </summary>
    public void PrepareBackground()
    {
        ReleaseEdges();
        if (m_edgeInstance == null)
        {
            return;
        }
        for (int i = m_blockArea.BlockXStart; i <= m_blockArea.BlockXEnd; i++)
        {
            for (int j = m_blockArea.BlockYStart; j <= m_blockArea.BlockYEnd; j++)
            {
                if (m_angles[i, j] == 0)
                {
                    continue;
                }
                GameObject edge = Util.CopyObject(m_edgeInstance.gameObject, m_edgeInstance.parent);
                edge.name = "Edge(" + i + "," + j + ")";
                edge.SetActive(true);
                edge.transform.localPosition = new Vector3(m_blockArea.GetXPosF(i), -m_blockArea.GetYPosF(j), 0);
                edge.transform.localScale = m_scale;
                UISprite sprite = edge.GetComponent<UISprite>();
                if (sprite != null)
                {
                    sprite.spriteName = "ZoneEdge" + m_angles[i, j];
                }
                m_edges.Add(edge);
            }
        }
    }

    public void ReleaseAngles()
    {
        ReleaseEdges();
        m_angles = new int[GameUtil.BlockCountX, GameUtil.BlockCountY];
    }

    void ReleaseEdges()
    {
        for (int i = 0; i < m_edges.Count; i++)
        {
            Object.Destroy(m_edges[i]);
        }
        m_edges.Clear();
    }

    /// <summary>
    /// Draws the outline again after the board's cells changed (the editor).
    /// </summary>
    public void Refresh()
    {
        ReleaseAngles();
        ProcessAngles4Dir();
        PrepareBackground();
    }

    public void Hide()
    {
        ReleaseEdges();
        if (m_inGame)
        {
            m_bgPanel.gameObject.SetActive(false);
        }
    }
}
