/*
 * Draws one game block: it borrows a shadow from the area's pool, attaches particle prefabs for
 * the EatAColor and bomb colours, and moves the block to a high sprite depth while highlighted.
 * Shadows come from m_blockArea.m_gamePool and go back to it, so CreateShadowObj releases any
 * shadow it holds before taking a new one. RefreshBlockSprite and RefreshHp run the base refresh
 * first, then replace the body sprite or add particles for particular colours.
 */
using UnityEngine;

public class CapBlock : BlockInGame
{
    public CapBlock(BlockAreaGame blockArea)
        : base(blockArea)
    {
    }

    /// <summary>
    /// Hides the held shadow, returns it to the pool and clears the reference, so a second call
    /// does nothing.
    /// </summary>
    public void FreeShadowObject()
    {
        if (m_shadowObj != null)
        {
            m_shadowObj.gameObject.SetActive(false);
            m_blockArea.m_gamePool.AddFreeShadowObj(m_shadowObj);
            m_shadowObj = null;
        }
    }

    public override void CreateShadowObj()
    {
        // Releasing first stops a repeated call from keeping the shadow it borrowed earlier.
        FreeShadowObject();
        m_shadowObj = m_blockArea.m_gamePool.GetFreeShadowObj();
        m_shadowObj.SetActive(true);
        var shadowBlock = m_shadowObj;
        shadowBlock.body.spriteName = m_bodySprite.spriteName;
    }

    public override void SetScale(Vector3 scale)
    {
        // Only scale.x is used: it is multiplied by the area's horizontal block scale and applied
        // to both x and y, with z fixed at 1. For example, BlockScaleX 0.5 and scale.x 2 give (1,
        // 1, 1).
        float xScale = m_blockArea.BlockScaleX * scale.x;
        transform.localScale = new Vector3(xScale, xScale, 1);
    }

    public override void RefreshBlockSprite(bool refreshCollectIndex = true)
    {
        base.RefreshBlockSprite(refreshCollectIndex);
        if (color == TBlockColor.EatAColor)
        {
            if (m_eatAColorInstance == null)
            {
                // The prefab is loaded once and cached in m_eatAColorInstance, and later refreshes
                // reuse it.
                m_eatAColorInstance = Resources.Load("Effects/EatAColorParticle") as GameObject;
            }
            if (m_attachParticle == null)
            {
                m_attachParticle = Util.CreateObject(m_anim.transform, "AttachParticle").transform;
            }
            // A new copy of the prefab is parented under the AttachParticle child on every refresh
            // of this colour.
            var obj = Util.CopyObject(m_eatAColorInstance, m_attachParticle);
            var blockSpecial = obj.GetComponent<BlockSpecial>();
        }

        else if (IsBomb())
        {
            // Bomb colours are read as consecutive enum values, so Bomb1 gives index 0 and loads
            // Effects/BombParticle1, and Bomb3 gives index 2 and loads BombParticle3.
            int bombIdex = (int)(color) - (int)(TBlockColor.Bomb1);

            if (m_bombInstance[bombIdex] == null)
            {
                m_bombInstance[bombIdex] = Resources.Load("Effects/BombParticle" + (bombIdex + 1)) as GameObject;
            }

            if (m_attachParticle == null)
            {
                m_attachParticle = Util.CreateObject(m_anim.transform, "AttachParticle").transform;
            }


            Util.CopyObject(m_bombInstance[bombIdex], m_attachParticle);

        }
    }

    public bool IsEditorStaticBlock()
    {
        return IsNut() || IsSand() || IsBombOrRainbow() || color == TBlockColor.Fruit || color == TBlockColor.Step
            || color == TBlockColor.MilkBottle;
    }

    /// <summary>
    /// Depth is raised to 10000 only on the first call, because the flag stops later calls from
    /// setting it again.
    /// </summary>
    public void SetHighLight()
    {
        if (!m_isHighLight)
        {
            SetBaseDepth(10000);
        }
        m_isHighLight = true;
    }

    /// <summary>
    /// Restores the depth for grid cell x, y, but only when the block is highlighted.
    /// </summary>
    public void HideHighLight(int x, int y)
    {
        if (m_isHighLight)
        {
            m_isHighLight = false;
            SetDepthByPosition(x, y);
        }
    }

    public override void RefreshHp()
    {
        base.RefreshHp();

        if (IsNest())
        {
            // Nest sprites are named from the colour's enum name and the hit points, so an enum
            // name X with Hp 2 gives "XHP2".
            m_bodySprite.spriteName = string.Format("{0}HP{1}", this.color.ToString(), Hp);

        }

        if (color == TBlockColor.SandBlock)
        {
            m_bodySprite.spriteName = "SandBlock" + Hp;
        }
    }

    public override void ShowRandomColorState(bool b)
    {
        if (b)
        {
            // True hides the body by setting the sprite name "None". False rebuilds the body
            // through RefreshBlockSprite.
            m_bodySprite.spriteName = "None";
        }
        else
        {
            RefreshBlockSprite();
        }
    }

}
