/*
 * Drives the on-screen look of one board block on top of LogicBlock's game state: it clones a
 * template object, rebuilds its NGUI sprites when the state changes, and stacks their draw depths
 * from the board position. Change, ChangeColor and ChangeHP update the base logic first, then call
 * RefreshBlockSprite or RefreshHp to redraw. RefreshBlockSprite clears every overlay, then
 * recreates only the overlays the current color, special, cage ice, sand and cage need, through
 * CheckSprite and CheckHpTrans. SetBaseDepth, SetSandDepth and the lazy creators all read
 * m_currDepth, so overlays created after the depth is set still land at the right depth. Init runs
 * in both constructors and must succeed, because almost every method dereferences m_staticAnim,
 * m_anim and m_bodySprite.
 */
using UnityEngine;
/// <summary>
/// 设为InGame而不是Game是为了与以前项目的代码相区分
/// </summary>
public class BlockInGame : LogicBlock
{
    /// <summary>
    /// Overlay sprites indexed by SpriteIndex; a null slot means that overlay is absent. Its length
    /// (Max = 8) matches the eight entries of Depth and IsBGLayer, which are indexed the same way.
    /// </summary>
    protected UISprite[] sprites = new UISprite[(int)SpriteIndex.Max];
    public Transform transform;
    /// <summary>
    /// Last fill fraction applied by SetCut; it starts at 1, meaning the body is fully shown.
    /// </summary>
    protected float m_cut = 1.0f;
    protected Animation m_anim;
    protected Animation m_staticAnim;
    protected UISprite m_bodySprite;
    protected Transform m_bodyParticle;
    protected Transform m_attachParticle;
    protected NumberDrawer m_hpDrawer;
    private BlockSpecial blockSpecial;
    /// <summary>
    /// 模拟的阴影
    /// </summary>
    public ShadowBlock m_shadowObj;
    public GameSandLayer.SandSprites attachSandSprites;

    protected static GameObject m_eatAColorInstance;
    private const float TotalHeight = 67;
    private const float AttachmentYOffset = -4;
    private const float AttachmentHeight = 80;

    public float m_resortEffectStartTime;
    public int m_invisibleBeforeY;

    /// <summary>
    /// Depth offsets per SpriteIndex, added to m_currDepth. The body sits at offset 8, so NestBase
    /// (7) and CageIce2 (6) draw beneath it, while Light, CageIce, Cage and the two sand sprites
    /// draw above it.
    /// </summary>
    protected static int[] Depth = { 9, 7, 21, 6, 123, 124, 22, 5 };
    protected int m_currDepth;
    /// <summary>
    /// Only the Shadow slot is a background layer; its depth is the absolute value 5 and does not
    /// follow the board position.
    /// </summary>
    protected static bool[] IsBGLayer = { false, false, false, false, false, false, false, true };
    protected bool m_isHighLight;

    /// <summary>
    /// Four static bomb prefabs shared by all blocks and filled by InitBombInstance.
    /// </summary>
    protected static GameObject[] m_bombInstance = new GameObject[4];

    protected enum SpriteIndex
    {
        Light = 0,
        NestBase = 1,
        CageIce = 2,
        CageIce2 = 3,
        SandLayer = 4,
        SandLayerHp = 5,
        Cage = 6,
        Shadow = 7,
        Max = 8,
    }

    protected BlockAreaGame m_blockArea;
    public BlockInGame(BlockAreaGame blockArea)
        : base(blockArea)
    {
        m_blockArea = blockArea;

        // m_blockArea is assigned only in this constructor. CheckSprite, CheckHpTrans, the
        // SandBlock path of _RefreshBlockSprite and the Plane shadow all read it, so they depend
        // on blocks built this way.
        Init(blockArea.capInstance);
    }

    public BlockInGame(BlockArea blockArea, Transform capInstance)
        : base(blockArea)
    {
        Init(capInstance);
    }

    private void Init(Transform capInstance)
    {
        // The clone is placed under the template's parent and must contain the child path
        // StaticAnim/AnimTrans/Body; the three lookups below follow that path.
        this.transform = Util.CopyObject(capInstance.gameObject, capInstance.parent).transform;
        m_staticAnim = transform.FindChild<Animation>("StaticAnim");
        m_anim = m_staticAnim.transform.FindChild<Animation>("AnimTrans");
        m_bodySprite = m_anim.transform.FindChild<UISprite>("Body");
    }

    public static void InitBombInstance()
    {
        for (int i = 0; i < m_bombInstance.Length; i++)
        {
            if (m_bombInstance[i] == null)
            {
                // For i = 0..3 this loads BombParticle1 through BombParticle4; slots that are
                // already filled are skipped, so repeated calls load nothing.
                m_bombInstance[i] = Resources.Load("Effects/BombParticle" + (i + 1)) as GameObject;
            }
        }

        if (m_eatAColorInstance == null)
        {
            m_eatAColorInstance = Resources.Load("Effects/EatAColorParticle") as GameObject;
        }
    }

    public override void ForceSetDepth(int x, int y)
    {
        // The sentinel -9999 defeats SetBaseDepth's equality check, so every depth is rewritten
        // even when the computed depth is unchanged.
        m_currDepth = -9999;
        SetDepthByPosition(x, y);
    }
    public override void SetDepthByPosition(int x, int y)
    {
        SetBaseDepth(GameUtil.GetBaseDepth(x, y));
    }

    public override void SetBaseDepth(int depth)
    {
        // Returning early means sprites created later cannot rely on this method; CheckSprite and
        // CheckHpTrans set their own depths for that reason.
        if (m_currDepth == depth)
            return;
        m_currDepth = depth;
        m_bodySprite.depth = m_currDepth + 8;
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] != null)
            {
                if (IsBGLayer[i])
                {
                    // Example: with m_currDepth = 100, Cage gets 122 and Light gets 109, while
                    // Shadow stays at 5.
                    sprites[i].depth = Depth[i];
                }
                else
                {
                    sprites[i].depth = m_currDepth + Depth[i];
                }
            }
        }

        if (m_hpDrawer != null)
        {
            for (int i = 0; i < m_hpDrawer.m_numbers.Length; i++)
            {
                // HP digits sit at offset 11, above the body (8) and Light (9).
                m_hpDrawer.m_numbers[i].depth = m_currDepth + 11;
            }
        }

        // This runs after the generic depths so that, on sand, it can override the body, sand and
        // HP depths.
        SetSandDepth();
        ResetSpecialDepth();
    }

    private void ResetSpecialDepth()
    {
        if (blockSpecial != null)
        {
            for (int i = 0; i < blockSpecial.sprites.Length; i++)
            {
                // Sprites of the special object take consecutive depths upward from m_currDepth,
                // so index i gets m_currDepth + i.
                blockSpecial.sprites[i].depth = m_currDepth + i;
            }
        }
    }

    public override void RefreshBlockSprite(bool refreshCollectIndex = true)
    {
        if (refreshCollectIndex)
            RefreshCollectFlag(m_myArea.PlayingStageData.CollectTargets);

        if (blockSpecial != null)
            GameObject.Destroy(blockSpecial.gameObject);

        // All overlays are cleared first, so that no stale overlay from a previous state survives.
        // Each branch below then recreates only what it needs.
        DestroySprites();
        m_staticAnim.Stop();
        this.m_staticAnim.transform.localScale = Vector3.one;
        this.m_staticAnim.transform.localPosition = Vector3.zero;
        this.m_staticAnim.transform.localRotation = Quaternion.Euler(0, 0, 0);

        // The color branches below are mutually exclusive; the Plane, cage ice, sand and cage
        // checks after them are independent and can stack on any of them.
        if (color == TBlockColor.EatAColor)
        {
            CheckSprite(SpriteIndex.Light);
            sprites[(int)SpriteIndex.Light].spriteName = "EatAColor_light";
            _RefreshBlockSprite();
            m_staticAnim.Play("EatAColor");
        }
        else if (IsBomb())
        {
            CheckSprite(SpriteIndex.Light);
            sprites[(int)SpriteIndex.Light].spriteName = color.ToString() + "_light";
            _RefreshBlockSprite();
			this.PlayAnim(BlockAnimState.None);
            m_staticAnim.Play(color.ToString());
        }
        else if (IsNest())
        {
            // Example: with Hp 3 the body sprite becomes the color name followed by "HP3".
            m_bodySprite.spriteName = string.Format("{0}HP{1}", color.ToString(), Hp);
            CheckSprite(SpriteIndex.NestBase);
            sprites[(int)SpriteIndex.NestBase].spriteName = "Bottle-Base";
            // Both particles go under the shared BodyParticle holder, with the particle color
            // reset.
            LoadBodyParticle("MilkChangeReadyParticle", true);
            LoadBodyParticle("MilkChangeStartParticle", true);
            
        }
        else if (color == TBlockColor.Step)
        {
            // The HP drawer has to exist before RefreshHp at the end writes the Step count into
            // it.
            CheckHpTrans();
            _RefreshBlockSprite();
            m_hpDrawer.transform.localPosition = new Vector3(7, 0);
            m_hpDrawer.transform.localScale = Vector3.one;
        }
        else if (color == TBlockColor.MilkBottle)
        {
            _RefreshBlockSprite();
			this.PlayAnim(BlockAnimState.None);
        }
        else if (special == TSpecialBlock.RandomBox)
        {
            // The numeric color value picks the art, so color 2 gives "RandBox2". This branch
            // skips _RefreshBlockSprite, so m_anim is not reactivated here.
            m_bodySprite.spriteName = "RandBox" + (int)color;
        }
        else
        {
            _RefreshBlockSprite();
        }

        if (special == TSpecialBlock.Plane)
        {
            CheckHpTrans();
            // This overrides whatever body sprite the color branch set, and moves the HP digits to
            // the plane's corner.
            m_bodySprite.spriteName = "Plane" + (int)color;
            m_hpDrawer.transform.localPosition = new Vector3(20, -33);
            m_hpDrawer.transform.localScale = Vector3.one;

            // The shadow is cloned from the shadow template rather than the light template. As a
            // background layer, it takes the absolute depth 5.
            CheckSprite(SpriteIndex.Shadow, m_blockArea.blockShadowInstance);
            sprites[(int)SpriteIndex.Shadow].transform.localPosition = Vector3.zero;

            CheckSprite(SpriteIndex.Light);
            sprites[(int)SpriteIndex.Light].spriteName = "Plane_light";
            sprites[(int)SpriteIndex.Light].gameObject.SetActive(false);
        }
        // CageIce2 shows both ice sprites, while CageIce1 shows only the first.
        if (cageIce == TCageIce.CageIce1 || cageIce == TCageIce.CageIce2)
        {
            CheckSprite(SpriteIndex.CageIce);
            sprites[(int)SpriteIndex.CageIce].spriteName = "CageIce1";
        }
        if (cageIce == TCageIce.CageIce2)
        {
            CheckSprite(SpriteIndex.CageIce2);
            sprites[(int)SpriteIndex.CageIce2].spriteName = "CageIce2";
        }
        // The comparison relies on TSand values above None meaning sand is present; the HP sprite
        // name carries the numeric value, such as "SandBlock2".
        if (sand > TSand.None)
        {
            CheckSprite(SpriteIndex.SandLayer);
            sprites[(int)SpriteIndex.SandLayer].spriteName = "SandLayer";
            CheckSprite(SpriteIndex.SandLayerHp);
            sprites[(int)SpriteIndex.SandLayerHp].spriteName = "SandBlock" + (int)sand;
        }

        if (cage > TCage.None)
        {
            CheckSprite(SpriteIndex.Cage);
            sprites[(int)SpriteIndex.Cage].spriteName = "Cage" + (int)cage;
        }

        // RefreshHp writes only for Step blocks and Plane specials, and both of those paths have
        // just created m_hpDrawer.
        RefreshHp();
    }

    /// <summary>
    /// Requires m_hpDrawer to exist whenever the color is Step or the special is Plane; ChangeHP
    /// calls this after updating the base HP.
    /// </summary>
    public virtual void RefreshHp()
    {
        if (color == TBlockColor.Step)
        {
            m_hpDrawer.SetNumberRapid(Hp);
        }
        else if (special == TSpecialBlock.Plane)
        {
            m_hpDrawer.SetNumberRapid(Hp);
        }
    }

    public void _RefreshBlockSprite(bool refreshCollectIndex=true)
    {
        m_anim.gameObject.SetActive(true);
        if (color == TBlockColor.Fruit)
        {
            m_bodySprite.spriteName = color.ToString() + "1";
        }
        else if (color == TBlockColor.SandBlock)
        {
            if (Hp == 1)
            {
                // If GetRandom(100) yields 0 to 99, then i / 20 picks SandEmpty0 to SandEmpty4;
                // for example, 57 gives SandEmpty2.
                int i = m_blockArea.GetRandom(100);
                m_bodySprite.spriteName = "SandEmpty" + i / 20;
            }
            else
            {
                m_bodySprite.spriteName = "SandBlock" + Hp;
            }
        }
        else
        {
            m_bodySprite.spriteName = color.ToString();
        }
    }

    public float GetCut()
    {
        return m_cut;
    }

    public void SetCut(float percent, Position shadowPos)
    {
        // An exact float comparison makes a repeated call with the same fraction do nothing.
        if (m_cut == percent)
            return;

        m_bodySprite.fillAmount = percent;
        if (shadowPos.IsAvailable())
        {
            // The shadow shows the complement of the body fill, so a body at 0.3 leaves the shadow
            // at 0.7. This path requires m_shadowObj to be set and m_myArea to be a BlockAreaGame.
            float percent2 = 1 - percent;
            BlockAreaGame blockArea = (BlockAreaGame)m_myArea;

            m_shadowObj.transform.localPosition = new Vector3(blockArea.GetXPosF(shadowPos), -(y_move + blockArea.GetYPosF(shadowPos.y +1)), 0);
            m_shadowObj.body.fillAmount = percent2;
        }

        m_cut = percent;
    }

    public override void Eat(float delay = 0)
    {
        // The state is saved before base.Eat so that a second Eat while already eating does not
        // clear the flags and replay the eat animation and effect.
        BlockState curStateBackup = m_curState;
        base.Eat(delay);
        if (curStateBackup == BlockState.Eating)
            return;

        EatEffectPlayed = false;
        m_isEatAniPlayed = false;
        
    }

    /// <summary>
    /// Animations can leave the body and both animation transforms offset, scaled or rotated; this
    /// method returns them all to identity.
    /// </summary>
    public void ResetTransfrom()
    {
        m_bodySprite.color = new Color(1, 1, 1, 1);
        m_bodySprite.transform.localScale = Vector3.one;
        m_bodySprite.transform.localPosition = Vector3.zero;
        m_anim.transform.localScale = Vector3.one;
        m_anim.transform.localPosition = Vector3.zero;
        m_anim.transform.localRotation = Quaternion.Euler(0, 0, 0);
        m_staticAnim.transform.localScale = Vector3.one;
        m_staticAnim.transform.localPosition = Vector3.zero;
        m_staticAnim.transform.localRotation = Quaternion.Euler(0, 0, 0);
        this.m_bodySprite.transform.localEulerAngles = Vector3.zero;
    }

    public override void Reset()
    {
        base.Reset();
        this.PlayEatEffectImmediately = false;
        m_invisibleBeforeY = -1;
        SetScale(Vector3.one);
        m_anim.Stop();
        m_bodySprite.color = new Color(1, 1, 1, 1);
        m_bodySprite.spriteName = string.Empty;
        EatProgressAdded = false;
        // The block-area scale replaces the Vector3.one applied by SetScale a few lines earlier.
        transform.localScale = new Vector3(m_myArea.BlockScaleX, m_myArea.BlockScaleY);
        ResetTransfrom();
        isBombExplode = false;
        DestroySprites();
        if (attachSandSprites != null)
        {
            attachSandSprites.Destroy();
            attachSandSprites = null;
        }
        this.transform.gameObject.SetActive(true);
    }

    /// <summary>
    /// Removes every overlay sprite, the special object, the HP drawer and both particle holders.
    /// </summary>
    private void DestroySprites()
    {
        for (int i = 0; i < sprites.Length; i++)
        {
            if (sprites[i] != null)
            {
                GameObject.Destroy(sprites[i].gameObject);
                sprites[i] = null;
            }
        }

        GameUtil.DestroyIf(ref blockSpecial);
        GameUtil.DestroyIf(ref m_hpDrawer);
        GameUtil.DestroyIf(ref m_bodyParticle);
        GameUtil.DestroyIf(ref m_attachParticle);
    }

    /// <summary>
    /// A block is selectable only in the Normal state, and only when it is not a nest or sand and
    /// carries no cage ice or cage.
    /// </summary>
    public bool SelectAble()
    {
        if (m_curState != BlockState.Normal)
        {
            return false;
        }

        if (IsNest())
        {
            return false;
        }

        if (IsSand())
        {
            return false;
        }

        if (cageIce != TCageIce.None || cage != TCage.None)
        {
            return false;
        }
        return true;
    }

    public virtual void SetScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    public float GetScale()
    {
        // Reports only the x scale.
        return transform.localScale.x;
    }

    public override void SetBlockPos(Vector3 pos)
    {
        transform.localPosition = pos;
    }

    public void SetHPColor(UISprite sprite)
    {
        sprite.color = NGUIMath.HexToColor(0XFFFFD3FF);
    }

    public override void ChangeColor(TBlockColor color)
    {
        // Both overloads route through ChangeSpecial with a Normal special, so a color change also
        // sets the special to Normal.
        ChangeSpecial(TSpecialBlock.Normal, color, -9999);
    }

    public override void ChangeColor(TBlockColor color, int hp = -9999)
    {
        ChangeSpecial(TSpecialBlock.Normal, color, hp);
    }

    public override void ChangeHP(int hp)
    {
        base.ChangeHP(hp);
        RefreshHp();
    }

    public override void Change(TSpecialBlock special, TBlockColor color, int hp,
        TCageIce cageIce, TSand sand)
    {
        base.Change(special, color, hp, cageIce, sand);
        RefreshBlockSprite();
    }

    public Vector2 GetSize()
    {
        return new Vector2(m_bodySprite.width, m_bodySprite.height);
    }

	private void CheckSprite(SpriteIndex index)
	{
        CheckSprite(index, m_blockArea.blockLightInstance);
	}



    private void CheckSprite(SpriteIndex index, Transform trans)
    {
        if (sprites[(int)index] == null)
        {
            // The overlay becomes a child of the body sprite, so it follows the body's transforms
            // and animations. Its depth is set at once, because SetBaseDepth does nothing until
            // the depth changes.
            sprites[(int)index] = Util.CopyObject(trans.gameObject, m_bodySprite.transform).GetComponent<UISprite>();
            sprites[(int)index].gameObject.SetActive(true);
            sprites[(int)index].depth = IsBGLayer[(int)index] ? Depth[(int)index] : m_currDepth + Depth[(int)index];
            sprites[(int)index].name = index.ToString();
        }
    }



    public override void PlayEatAnim()
    {
        if (!m_isEatAniPlayed)
        {
            m_isEatAniPlayed = true;
            // A zero EatDuration falls back to the configured eat time.
            if (EatDuration == 0)
            {
                EatDuration = CapsConfig.Instance.EatTime;
            }

            if (color == TBlockColor.EatAColor)
            {
                m_anim.Play(GameEnumHelper.Instance.GetBlockAnimStateStr(BlockAnimState.RainbowEatAnim));
            }
            else
            {
                m_anim.Play(GameEnumHelper.Instance.GetBlockAnimStateStr(BlockAnimState.Eat));
            }
           
        }
    }


	public override void PlayAnim(BlockAnimState anim)
	{
		// None stops the animation and then restores the transforms the animation may have moved.
		if (anim == BlockAnimState.None)
		{
			m_anim.Stop();
			ResetTransfrom();
		}
		else
		{
			m_anim.Play(GameEnumHelper.Instance.GetBlockAnimStateStr(anim));
		}
	}

    public void StopAnim()
    {
        PlayAnim(BlockAnimState.None);
    }

    public void LoadBodyParticle(string name, bool resetParticleColor = false)
    {
        // A null or empty name removes the particle holder along with every particle under it.
        if (string.IsNullOrEmpty(name))
        {
            GameUtil.DestroyIf(ref m_bodyParticle);
            return;
        }
        if (m_bodyParticle == null)
        {
            m_bodyParticle = Util.CreateObject(m_bodySprite.transform, "BodyParticle").transform;
        }
        GameObject particle = Util.LoadPrefabAtParent("Effects/" + name, m_bodyParticle);
        if (resetParticleColor)
        {
            GameUtil.SetParticleColor(particle.transform, color - 36 + 1);
        }
    }


    private void CheckHpTrans()
    {
        if (m_hpDrawer == null)
        {
            // The drawer is cloned under the body sprite, and its digits get offset 11 at creation
            // because SetBaseDepth may not run again.
            m_hpDrawer = Util.CopyObject(m_blockArea.blockHp.gameObject, m_bodySprite.transform).GetComponent<NumberDrawer>();
            m_hpDrawer.gameObject.SetActive(true);
            m_hpDrawer.name = "HP";
            for (int i = 0; i < m_hpDrawer.m_numbers.Length; i++)
            {
                m_hpDrawer.m_numbers[i].depth = m_currDepth + 11;
            }
        }
    }

    public int GetDepth()
    {
        return m_currDepth;
    }

    public void SetSandDepth()
    {
        if (attachSandSprites != null)
        {
            // On sand the order runs upward from the attached sand (120) to the body (121), HP
            // digits (122), SandLayer (123) and SandLayerHp (124). The last two match their Depth
            // table offsets.
            attachSandSprites.SetDepth(m_currDepth + 120);
            m_bodySprite.depth = m_currDepth + 121;

            if (sprites[(int)SpriteIndex.SandLayerHp] != null)
            {
                sprites[(int)SpriteIndex.SandLayerHp].depth = m_currDepth + 124;
            }

            if (sprites[(int)SpriteIndex.SandLayer] != null)
            {
                sprites[(int)SpriteIndex.SandLayer].depth = m_currDepth + 123;
            }

            if (m_hpDrawer != null)
            {
                for (int i = 0; i < m_hpDrawer.m_numbers.Length; i++)
                {
                    m_hpDrawer.m_numbers[i].depth = m_currDepth + 122;
                }
            }
        }
    }

    public override void SetVisible(bool b)
    {
        base.SetVisible(b);
        // Visibility toggles the whole cloned object, hiding the body and every child overlay
        // together.
        transform.gameObject.SetActive(b);
    }

    public Transform GetAnimTrans()
    {
        return m_anim.transform;
    }
}
