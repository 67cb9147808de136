/*
 * Animates one block and its grid sprite as they travel through a portal from one cell to another.
 * The constructor stores the portal endpoints and picks between a slide to a neighbouring cell and
 * a jump to a distant one. Update is called repeatedly with a progress value from 0 to 1 to set
 * offsets and scale. MoveEnd then clears the offsets, restores full scale and reports whether the
 * block was put into MovingEnd.
 */
using UnityEngine;

/// <summary>
/// 自动移动的方块
/// </summary>
public class AutoMoveBlock : AutoMoveBlockLogic
{
    public CapBlock block;

    public bool bGap;

    public PowerDownEnum blockEnum;

    public GridSprites gridSprite;

    public GridSprites gridSpriteCopy;

    private BlockAreaGame m_blockArea;

    public AutoMoveBlock(BlockAreaGame blockArea, Portal portal, CapBlock block, GridSprites sprite, int hp) : base(blockArea, portal, block, hp)
    {
        m_blockArea = blockArea;
        gridSprite = sprite;

        gridSpriteCopy = new GridSprites(gridSprite);

        from = portal.from;
        to = portal.to;
        this.block = block;

        HP = hp;
        blockEnum = GameLogic.Singleton.PlayingStageData.GetPowerDown(portal.from.x, portal.from.y);

        // Cells count as distant when their Manhattan distance is 2 or more, for example (0,0) to
        // (0,2); cells that share an edge give 1 and slide instead.
        if (Mathf.Abs(from.x - to.x) + Mathf.Abs(from.y - to.y) > 1.5f)
            bGap = true;
        else
            bGap = false;
    }

    /// <summary>
    /// 自动移动结束
    /// </summary>
    public bool MoveEnd()
    {
        bool flag = false;

        if (block != null)
        {
            // The flag reports the MovingEnd switch, made only when the block is neither dropping
            // nor locked; offsets and transform are reset either way.
            if (!block.IsDroping() && block.CurState != BlockState.Locked)
            {
                block.CurState = BlockState.MovingEnd;
                flag = true;
            }

            block.IsAutoMoveEnd = true;

            block.ResetTransfrom();

            block.x_move = 0;
            block.y_move = 0;
        }

        block?.SetScale(Vector3.one);
        gridSprite?.SetScaleTransporter(Vector3.one);

        return flag;
    }

    public void ResetScale(Transform trans)
    {
        var scale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 0);
        trans.localScale = scale;
    }

    public void Update(float lerp)
    {
        if (bGap)
        {

            // A jump shrinks in the first half and grows in the second: lerp 0.25 gives scale 0.5,
            // 0.5 gives 0, and 0.75 gives 0.5 again at the destination.
            if (lerp < 0.5f)
            {
                var scale = new Vector3(
                    1.0f - lerp * 2.0f,
                    1.0f - lerp * 2.0f,
                    1.0f);
                block?.SetScale(scale);
                gridSprite?.SetScaleTransporter(scale);
            }
            else
            {
                var scale = new Vector3((lerp - 0.5f) * 2.0f, (lerp - 0.5f) * 2.0f, 1.0f);
                // The full offset is applied at once, while the scale is near zero. Both axes use
                // the block width.
                float x = (to.x - from.x) * m_blockArea.CurBlockWidth;
                float y = (to.y - from.y) * m_blockArea.CurBlockWidth;

                if (block != null)
                {
                    block.x_move = (int)x;
                    block.y_move = (int)y;
                    block.SetScale(scale);
                }

                if (gridSprite != null)
                {
                    SetGridSpritePos(from, x, y);
                    gridSprite?.SetScaleTransporter(scale);
                }
            }
        }
        else
        {
            //X
            if (from.x != to.x)
            {
                float x = Mathf.Lerp(0, m_blockArea.GetXPosF(to.x) - m_blockArea.GetXPosF(from.x), lerp);
                if (block != null)
                    block.x_move = (int)x;
                if (gridSprite != null)
                    SetGridSpritePos(from, x, 0);
            }

            //Y
            if (from.y != to.y)
            {
                float y = Mathf.Lerp(0, m_blockArea.GetYPosF(to) - m_blockArea.GetYPosF(from), lerp);
                if (block != null)
                    block.y_move = (int)y;
                if (gridSprite != null)
                    SetGridSpritePos(from, 0, y);
            }
        }
    }

    private void SetGridSpritePos(Position p, float ox, float oy)
    {
        // The grid Y position is negated for screen space, so the Y offset is subtracted as well.
        var vPos = new Vector3(m_blockArea.GetXPosF(p) + ox, -m_blockArea.GetYPosF(p) - oy);
        gridSprite.SetPositionTransporter(vPos);
    }
}
