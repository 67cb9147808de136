/*
 * Builds, places and tears down the UI sprites that draw one board cell at (m_x, m_y): the grid
 * tile, flash, ice and related ground layers, box, cream, power-down objects, multi-colour blocks,
 * ropes, milk, portals and the fruit exit. One of the two board constructors must run first,
 * because Init caches the board, the template holder and the GridPool parent that every other
 * method uses. Refresh reads this cell's entries in the board's playing StageData and rebuilds
 * most layers by cloning templates. The highlight methods move layer depths up by 10000 and back.
 * ResetByAutoMove and the two Transporter setters take over and move the block-level layers
 * (layer1, transporter grid, multi-colour, box) when a block travels between cells.
 */
using System;
using UnityEngine;

/// <summary>
/// 对方块管理系统的一个大型封装，与方块的绑定都要通过这个类
/// </summary>
public class GridSprites
{
    /// <summary>
    /// Set by SetHighLight and SetBlockHighLight; HideHighLight returns at once while it is false,
    /// so depths are only lowered after a highlight.
    /// </summary>
    public bool IsHighLight;
    /// <summary>
    /// Background grid tile; Refresh may leave it null when CustomConfig.GameZoneGridSpace skips
    /// this cell.
    /// </summary>
    public GridSpriteLayer layer0;
    /// <summary>
    /// Indexed by (int)TDirection; Refresh only creates sprites for the Up and Left slots.
    /// </summary>
    public UISprite[] ropes = new UISprite[4];
    public UISprite layerFish;
    public UISprite layerTranspoter;
    public FramedSprite transpoterFramedSprite;
    public GridSpriteLayer layerTranspoterGrid;   // 在ColorBlock图层上的传送门精灵管理
    public Transform layerMultiColor;             // 双色块的管理
    public UISprite layerBox;
    public GridSpriteLayer layerMilk;
    public GridFlash layerFlash;
    public GridSpriteLayer layerIce;
    /// <summary>
    /// Block-level sprite (cream, stone, flower or another power-down) that the auto-move and
    /// transporter methods carry with the block.
    /// </summary>
    public GridSpriteLayer layer1;
    public bool hasFish = false;
    public GameObject portal;
    public GameObject portal2;
    public GameObject fruitExit;

    /// <summary>
    /// Cell coordinates, set only in Init; the copy constructor leaves both at 0.
    /// </summary>
    private int m_x = 0;
    private int m_y = 0;

    private GridData m_gridData;
    private BlockArea m_blockArea;
    private IBlockAreaGame m_blockAreaGame;
    private GameObject gameAreaObject;
    /// <summary>
    /// Template holder taken from the board; Init fills its gridInstance, gridImg and rope slots
    /// only when they are still null.
    /// </summary>
    private GridSpritesInstance m_gridSpriteInstance;
    /// <summary>
    /// The "GridPool" child of the game area object, parent of the flash, most layer1 objects and
    /// the fruit exit.
    /// </summary>
    private Transform m_gridParent;

    /// <summary>
    /// The live game board is passed both as the BlockArea and as the IBlockAreaGame.
    /// </summary>
    public GridSprites(BlockAreaGame blockArea, int x, int y, GridData gridData)
    {
        Init(blockArea, blockArea, blockArea.gridSpritesInstance, x, y, gridData);
    }

    /// <summary>
    /// Same wiring as the game-board constructor, for the AI debug board.
    /// </summary>
    public GridSprites(BlockAreaAIDebug blockArea, int x, int y, GridData gridData)
    {
        Init(blockArea, blockArea, blockArea.gridSpritesInstance, x, y, gridData);
    }

    /// <summary>
    /// Copies only the four block-level layer references, the same fields ResetByAutoMove reads
    /// back from an AutoMoveBlock's gridSpriteCopy; Init is not called, so board references stay
    /// null and other methods cannot be used on such a copy.
    /// </summary>
    public GridSprites(GridSprites copy)
    {
        layer1 = copy.layer1;
        layerTranspoterGrid = copy.layerTranspoterGrid;
        layerMultiColor = copy.layerMultiColor;
        layerBox = copy.layerBox;
    }

    /// <summary>
    /// Has an empty body, so the box branches in Refresh add no shadow.
    /// </summary>
    private void CreateBigShadowSprite(string spriteName, float scale, Transform parent)
    {
    }

    /// <summary>
    /// Always returns false, so Refresh always falls through to its power-down switch.
    /// </summary>
    private bool RefreshBigPowerDown(PowerDownEnum pd)
    {
        return false;
    }

    void RefreshExternal()
    {
    }

    /// <summary>
    /// Stores coordinates and board references, then resolves transforms by path. If a path is
    /// missing, Find returns null and the .gameObject access throws. gridImg and rope are looked up
    /// under GameState.Instance.GameArea, not under this board's own game area object.
    /// </summary>
    void Init(BlockArea blockArea, IBlockAreaGame blockAreaGame, GridSpritesInstance gridSpriteInstance, int x, int y, GridData gridData)
    {
        m_gridSpriteInstance = gridSpriteInstance;

        m_x = x;
        m_y = y;
        m_gridData = gridData;

        m_blockArea = blockArea;
        m_blockAreaGame = blockAreaGame;

        gameAreaObject = m_blockAreaGame.GetGameAreaObject();
        m_gridParent = gameAreaObject.transform.Find("GridPool");

        if (m_gridSpriteInstance.gridInstance == null)
        {
            m_gridSpriteInstance.gridInstance = gameAreaObject.transform.Find("GridPool/GridInstance").gameObject;
        }
        if (m_gridSpriteInstance.gridImg == null)
        {
            Transform bg = GameState.Instance.GameArea.transform.Find("GridBgPanel");
            m_gridSpriteInstance.gridImg = bg.transform.Find("GameZoneGrid").gameObject;
        }
        if (m_gridSpriteInstance.rope == null)
        {
            m_gridSpriteInstance.rope = GameState.Instance.GameArea.transform.Find("CapsPool/Rope").gameObject;
        }
    }

    /// <summary>
    /// Destroys every layer this cell owns, portals and fruit exit included, and nulls each field,
    /// so a second call finds nothing to destroy. transpoterFramedSprite is only cleared, not
    /// destroyed.
    /// </summary>
    public void DestoryLayers()
    {
        DestroyGridSpriteLayer(ref layer0);
        DestroyGridSpriteLayer(ref layer1);
        DestroyGridSpriteLayer(ref layerFlash);
        DestroyGridSpriteLayer(ref layerIce);
        DestroyGridSpriteLayer(ref layerMilk);
        ReleasePortal();

        DestroySprite(ref layerTranspoter);
        DestroySprite(ref layerFish);
        ReleaseFruitExit();

        if (layerMultiColor != null)
        {
            GameObject.Destroy(layerMultiColor.gameObject);
            layerMultiColor = null;
        }

        if (layerTranspoterGrid != null)
        {
            GameObject.Destroy(layerTranspoterGrid.gameObject);
            layerTranspoterGrid = null;
        }
        transpoterFramedSprite = null;

        for (int i = 0; i < ropes.Length; i++)
        {
            DestroySprite(ref ropes[i]);
        }
        DestroySprite(ref layerBox);
    }

    /// <summary>
    /// The ref parameter clears the caller's field, so the null checks elsewhere see the sprite as
    /// gone even though Unity destroys the object only at the end of the frame.
    /// </summary>
    private void DestroySprite(ref UISprite sprite)
    {
        if (sprite != null)
        {
            GameObject.Destroy(sprite.gameObject);
            sprite = null;
        }
    }

    /// <summary>
    /// Overload for GridSpriteLayer fields; destruction goes through GridSpriteLayer.Destroy.
    /// </summary>
    private void DestroyGridSpriteLayer(ref GridSpriteLayer sprite)
    {
        if (sprite != null)
        {
            GridSpriteLayer.Destroy(sprite);
            sprite = null;
        }
    }

    /// <summary>
    /// Overload for Transform fields such as layerMultiColor; destroys the whole GameObject.
    /// </summary>
    private void DestroyGridSpriteLayer(ref Transform sprite)
    {
        if (sprite != null)
        {
            GameObject.Destroy(sprite.gameObject);
            sprite = null;
        }
    }

    private void DestroyGridSpriteLayer(ref GridFlash sprite)
    {
        if (sprite != null)
        {
            GameObject.Destroy(sprite.gameObject);
            sprite = null;
        }
    }

    public void RemoveMultiColor()
    {
        if (layerMultiColor != null)
        {
            GameObject.Destroy(layerMultiColor.gameObject);
            layerMultiColor = null;
        }
    }

    /// <summary>
    /// The first call clones the multi-colour template under the cap instance's parent. Every call
    /// then re-places it, re-bases the child sprite depths and renames the colour sprites from the
    /// stage's FixedMultiBlock data.
    /// </summary>
    public void UpdateMultiColor()
    {
        //The first call
        if (layerMultiColor == null)
        {
            var tmp = GameObject.Instantiate(m_gridSpriteInstance.multiColorInstance.gameObject) as GameObject;
            tmp.transform.parent = m_blockAreaGame.GetCapInstance().parent;
            Vector3 scale2 = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY);
            tmp.transform.localScale = scale2;
            tmp.SetActive(true);
            layerMultiColor = tmp.transform;
        }

        Transform tran = layerMultiColor;
        // The Y offset is negated, so higher row indices sit lower on screen.
        tran.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
        tran.localScale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);

        // Expects the template's first child to hold the colour sprites.
        Transform colorChild = tran.GetChild(0);
        for (int i = 0; i < colorChild.childCount; i++)
        {
            UISprite sprite = colorChild.GetChild(i).GetComponent<UISprite>();
            if (sprite != null)
            {
                // Keeps only the last digit of each depth and adds the cell's base depth; if
                // GetBaseDepth returned 500, a depth of 23 would become 503.
                sprite.depth = (sprite.depth % 10) + GameUtil.GetBaseDepth(m_x, m_y);
            }
        }

        StageData playingStageData = m_blockArea.PlayingStageData;
        if (playingStageData.FixedMultiBlock == null || playingStageData.FixedMultiBlock[m_x, m_y] == null)
        {
            m_blockAreaGame.InitMultiBlock(m_x, m_y);
        }

        StageBlockMulti multiBlock = playingStageData.FixedMultiBlock[m_x, m_y];
        for (int i = 0; i < multiBlock.colors.Length; i++)
        {
            // Child i is found by the name "Color" + (i + 1); a colour enum value of 2 at index 0
            // gives Color1 the sprite "MultiColor3_2". Each colour needs a matching child, or the
            // lookup result is null.
            UISprite sprite = colorChild.FindChild<UISprite>("Color" + (i + 1));
            sprite.spriteName = "MultiColor3_" + (int)multiBlock.colors[i];
        }
    }

    /// <summary>
    /// Replaces layer1 with a fresh cream layer under the cap instance's parent at depth offset
    /// 125, then sets the Animator bool "born". The cream template must carry an Animator
    /// component.
    /// </summary>
    public void CreateCream()
    {
        GridSpriteLayer.Destroy(layer1);

        layer1 = new GridSpriteLayer(m_gridSpriteInstance.GetCreamInstance(), "Cream_" + m_x + "_" + m_y);
        layer1.spriteName = "Cream1";

        SetGridLayer1Parent(m_x, m_y, m_blockAreaGame.GetCapInstance().parent, 125);

        layer1.gameObject.SetActive(true);

        Animator animator = layer1.gameObject.GetComponent<Animator>();
        animator.SetBool("born", true);
    }

    /// <summary>
    /// Does nothing while layer1 is null. Position uses the x and y arguments, but depth always
    /// uses this cell's own base depth.
    /// </summary>
    void SetGridLayer1Parent(int x, int y, Transform parent, int depth)
    {
        if (layer1 != null)
        {
            layer1.transform.parent = parent;
            layer1.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(x), -m_blockAreaGame.GetYPosF(y), 0);//兼容性修改
            layer1.transform.localScale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);
            // Width and height use the fixed GameUtil block size, not the board's current block
            // size.
            layer1.width = (int)GameUtil.BlockWidth;//这里调用layer1.width的set方法，会自动调用SetDirty()函数
            layer1.height = (int)GameUtil.BlockHeight;
            layer1.depth = GameUtil.GetBaseDepth(m_x, m_y) + depth;
            layer1.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Destroys the ground and block layers first, then recreates them from the StageData maps in a
    /// fixed order. Portals, fish, transporter and fruit exit are left alone. Later steps can
    /// assign layer1 or layerIce again.
    /// </summary>
    public void Refresh()
    {
        DestroyGridSpriteLayer(ref layer0);
        DestroyGridSpriteLayer(ref layer1);
        DestroyGridSpriteLayer(ref layerFlash);
        DestroyGridSpriteLayer(ref layerIce);
        DestroyGridSpriteLayer(ref layerMilk);
        DestroyGridSpriteLayer(ref layerMultiColor);
        DestroySprite(ref layerBox);

        for (int i = 0; i < ropes.Length; i++)
        {
            DestroySprite(ref ropes[i]);
        }

        //1、创建layer0
        GameObject obj = null;
        // layer0 was just destroyed, so this check always passes here.
        if (layer0 == null)
        {
            // With GameZoneGridSpace on, only cells where exactly one coordinate is odd get a
            // tile: (0,1) and (1,0) do, (0,0) and (1,1) do not.
            if (!CustomConfig.GameZoneGridSpace || ((m_x % 2 == 0 && m_y % 2 != 0) || (m_x % 2 != 0 && m_y % 2 == 0)))
            {
                layer0 = new GridSpriteLayer(m_gridSpriteInstance.gridImg.gameObject, "Grid(" + m_x + "," + m_y + ")");
                // Scale is copied from the grid template, not taken from the board's block scale.
                layer0.transform.localScale = m_gridSpriteInstance.gridInstance.transform.localScale;
                layer0.gameObject.SetActive(true);
            }
        }

        if (layerFlash == null)
        {
            // The flash is cloned under the template's parent, moved under GridPool, sized to the
            // current block size, and left inactive.
            obj = Util.CopyObject(m_gridSpriteInstance.gridFlashInstance.gameObject, m_gridSpriteInstance.gridInstance.transform.parent);
            layerFlash = obj.GetComponent<GridFlash>();
            layerFlash.transform.parent = m_gridParent;
            layerFlash.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
            layerFlash.sprite.spriteName = "GridFlash";
            layerFlash.name = "GridFlash";
            layerFlash.gameObject.SetActive(false);

            layerFlash.sprite.width = (int)m_blockArea.CurBlockWidth;
            layerFlash.sprite.height = (int)m_blockArea.CurBlockHeight;
        }

        StageData playingStageData = m_blockArea.PlayingStageData;
        ///4、Create Ice
        if (playingStageData.CheckGridFlag(m_x, m_y, GridFlag.Ice))
        {
            if (layerIce == null)
            {
                layerIce = new GridSpriteLayer(m_gridSpriteInstance.gridInstance, "GridIce(" + m_x + "," + m_y + ")");
                RefreshIceLayerSprite();

                if (playingStageData.BearGameList.Count > 0)
                {
                    for (int i = 0; i < playingStageData.BearGameList.Count; i++)
                    {
                        BearData b = playingStageData.BearGameList[i];
                        if (b.LeftUpsideBlock.Contains(Position.ToInt(m_x, m_y)))
                        {
                            RefreshIceLayerSprite();
                        }
                    }
                }

                SetGridIceParam();
            }
        }
        else if (playingStageData.CheckGridFlag(m_x, m_y, GridFlag.IceDouble))
        {
            if (layerIce == null)
            {
                layerIce = new GridSpriteLayer(m_gridSpriteInstance.gridInstance, "GridIce(" + m_x + "," + m_y + ")");
                layerIce.spriteName = "IceDouble";
                SetGridIceParam();
                layerIce.width = (int)GameUtil.BlockWidth;
                layerIce.height = (int)GameUtil.BlockHeight;
            }
        }
        else if (playingStageData.SelfGrowIceMap[m_x, m_y] > 0)
        {
            // Self-grow ice only needs a positive count in SelfGrowIceMap; the count does not pick
            // the sprite.
            layerIce = new GridSpriteLayer(m_gridSpriteInstance.gridInstance, "SelfGrowIce(" + m_x + "," + m_y + ")");
            layerIce.spriteName = "SelfGrowIce";
            SetGridIceParam();
            layerIce.width = (int)GameUtil.BlockWidth;
            layerIce.height = (int)GameUtil.BlockHeight;
        }
        else if (layerIce != null)
        {
            layerIce.gameObject.SetActive(false);
        }

        if (layer0 != null)
        {
            layer0.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x),
                                               -m_blockAreaGame.GetYPosF(m_y),
                                                0);
            layer0.depth = 0;
        }

        PowerDownEnum powerDown = playingStageData.GetPowerDown(m_x, m_y);

        ///7、Box
        if (playingStageData.BoxMap[m_x, m_y] > 0 && playingStageData.BoxMap[m_x, m_y] < 10)
        {
            layerBox = CreateLayerUISprite("Box", "Box" + playingStageData.BoxMap[m_x, m_y], 126, 1f);
            m_blockArea.SetBlockBoxOrCreamState(m_x, m_y, false);

            CreateBigShadowSprite("BoxShadow", 1f, layerBox.transform);
        }

        ///7、Box
        if (playingStageData.BoxMap[m_x, m_y] > 10)
        {
            // Splitting into tens and units and joining them again gives back the same digits: 23
            // gives n1 = 2, n2 = 3 and "Box23".
            int n1 = playingStageData.BoxMap[m_x, m_y] / 10;
            int n2 = playingStageData.BoxMap[m_x, m_y] % 10;
            layerBox = CreateLayerUISprite("Box", "Box" + n1 + n2, 126, 1f);
            m_blockArea.SetBlockBoxOrCreamState(m_x, m_y, false);
            CreateBigShadowSprite("BoxShadow", 1f, layerBox.transform);
        }

        ///2、Create Cream
        if (playingStageData.CreamMap[m_x, m_y] != 0)
        {
            // No sprite name is set, so the cream template's own sprite is used. MakePixelPerfect
            // then overrides the block-size width and height set by SetGridLayer1Parent.
            layer1 = new GridSpriteLayer(m_gridSpriteInstance.GetCreamInstance(), "Cream1(" + m_x + "," + m_y + ")");
            SetGridLayer1Parent(m_x, m_y, m_gridParent, 125);
            layer1.MakePixelPerfect();

            m_blockArea.SetBlockBoxOrCreamState(m_x, m_y, false);
        }

        /// 3、Create PowerDown
        if (powerDown >= PowerDownEnum.Stone1 && powerDown <= PowerDownEnum.Stone6)
        {
            layer1 = new GridSpriteLayer(m_gridSpriteInstance.powerDownInstance, "Stone(" + m_x + "," + m_y + ")");
            string spriteName = "Stone1HP" + m_gridData.HP;
            layer1.spriteName = spriteName;
            SetGridLayer1Parent(m_x, m_y, m_gridParent, 5);
        }
        else if (powerDown == PowerDownEnum.Flower)
        {
            layer1 = new GridSpriteLayer(m_gridSpriteInstance.GetFlowerInstance(), "Flower(" + m_x + "," + m_y + ")");
            layer1.spriteName = "Cow";
            SetGridLayer1Parent(m_x, m_y, m_gridParent, 5);
            layer1.MakePixelPerfect();//兼容性修改
        }
        else if (powerDown == PowerDownEnum.MultiColor)
        {
            // The multi-colour block is built, but hidden while the cell holds any box value.
            UpdateMultiColor();
            if (playingStageData.BoxMap[m_x, m_y] != 0)
            {
                layerMultiColor.gameObject.SetActive(false);
            }
        }
        else if (!RefreshBigPowerDown(powerDown))
        {
            switch (powerDown)
            {
                case PowerDownEnum.None:
                case PowerDownEnum.CageOld:
                case PowerDownEnum.CageDoubleOld:
                    break;
                default:
                    // Power-downs from HP_1 through StoneHP_1 draw nothing. Every other value gets
                    // a sprite named after the enum member, parented beside the grid template.
                    if (powerDown < PowerDownEnum.HP_1 || powerDown > PowerDownEnum.StoneHP_1)
                    {
                        string powerDownName = powerDown.ToString();

                        layer1 = new GridSpriteLayer(m_gridSpriteInstance.powerDownInstance, powerDownName + "(" + m_x + "," + m_y + ")");
                        layer1.spriteName = powerDownName;
                        SetGridLayer1Parent(m_x, m_y, m_gridSpriteInstance.gridInstance.transform.parent, 5);
                    }
                    break;
            }
        }

        /// 5、Create Rope
        for (TDirection dir = TDirection.EDir_Up; dir <= TDirection.EDir_Left; dir++)
        {
            if (dir == TDirection.EDir_Right || dir == TDirection.EDir_Down)
            {
                continue;
            }
            else if (playingStageData.RopeMap[(int)dir][m_x, m_y])
            {
                // Ropes are parented with the blocks under the cap instance's parent, not under
                // GridPool.
                UISprite sprite = UIToolkits.Instantiate(m_gridSpriteInstance.rope.gameObject).transform.GetComponent<UISprite>();
                sprite.gameObject.SetActive(true);
                sprite.transform.parent = m_blockAreaGame.GetCapInstance().transform.parent;
                sprite.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
                sprite.transform.localScale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);
                sprite.transform.localEulerAngles = Vector3.zero;
                sprite.name = "Rope(" + m_x + "," + m_y + ")" + dir.ToString();
                if (dir == TDirection.EDir_Up)
                {
                    // An Up rope sits half a block above the cell centre; a Left rope is turned 90
                    // degrees and sits half a block to the left.
                    sprite.transform.LocalPositionY(sprite.transform.localPosition.y + m_blockArea.CurBlockHeight / 2);
                }
                else if (dir == TDirection.EDir_Down)
                {
                    sprite.transform.LocalPositionY(sprite.transform.localPosition.y - m_blockArea.CurBlockHeight / 2);
                }
                else if (dir == TDirection.EDir_Left)
                {
                    sprite.transform.localEulerAngles = new Vector3(0, 0, 90);
                    sprite.transform.LocalPositionX(sprite.transform.localPosition.x - m_blockArea.CurBlockWidth / 2);
                }
                else if (dir == TDirection.EDir_Right)
                {
                    sprite.transform.localEulerAngles = new Vector3(0, 0, 90);
                    sprite.transform.LocalPositionX(sprite.transform.localPosition.x + m_blockArea.CurBlockWidth / 2);
                }
                ropes[(int)dir] = sprite;
            }
        }

        /// 8. Milk contaminant
        if (m_blockArea.PlayingStageData.MilkMap[m_x, m_y])
        {
            // Milk shares the "GridIce(...)" object name and depth 4 with the ice layer, but keeps
            // its own field.
            layerMilk = new GridSpriteLayer(m_gridSpriteInstance.gridInstance, "GridIce(" + m_x + "," + m_y + ")");
            layerMilk.spriteName = "Milk";
            layerMilk.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
            layerMilk.transform.localScale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);
            layerMilk.width = (int)GameUtil.BlockWidth;
            layerMilk.height = (int)GameUtil.BlockHeight;
            layerMilk.depth = 4;
        }

        ///9、Create PlaneApron
        if (playingStageData.PlaneApronMap[m_x, m_y] > 0)
        {
            // The PlaneApron value picks the sprite, e.g. 2 gives "PlaneApron2". It is stored in
            // the layerIce slot.
            layerIce = new GridSpriteLayer(m_gridSpriteInstance.gridInstance, "GridIce(" + m_x + "," + m_y + ")");
            layerIce.spriteName = "PlaneApron" + playingStageData.PlaneApronMap[m_x, m_y];
            SetGridIceParam();
            layerIce.width = (int)GameUtil.BlockWidth;
            layerIce.height = (int)GameUtil.BlockHeight;
        }
    }

    /// <summary>
    /// A positive hp that is not a multiple of 10 renames the sprite: 21 gives "Box21". A zero, a
    /// negative value or a value such as 20 destroys the box.
    /// </summary>
    public void RefreshBoxLayer(int hp)
    {
        if (layerBox != null)
        {
            if (hp > 0 && hp % 10 != 0)
            {
                layerBox.spriteName = "Box" + hp;
            }
            else
            {
                DestroySprite(ref layerBox);
            }
        }
    }

    /// <summary>
    /// Clones the power-down template beside the grid template. Depth is the given offset plus the
    /// cell's base depth, and size is the current block size times scale: a current width of 80
    /// with scale 1 gives 80.
    /// </summary>
    private UISprite CreateLayerUISprite(string name, string spriteName, int depth, float scale)
    {
        GameObject newObj = Util.CopyObject(m_gridSpriteInstance.powerDownInstance, m_gridSpriteInstance.gridInstance.transform.parent);
        newObj.gameObject.SetActive(true);
        UISprite sprite = newObj.GetComponent<UISprite>();
        sprite.name = name + "(" + m_x + "," + m_y + ")";
        sprite.spriteName = spriteName;
        sprite.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
        sprite.depth = depth + GameUtil.GetBaseDepth(m_x, m_y);
        sprite.width = (int)(m_blockArea.CurBlockWidth * scale);
        sprite.height = (int)(m_blockArea.CurBlockHeight * scale);
        return sprite;
    }

    /// <summary>
    /// Reads GameLogic.Singleton's stage data instead of this board's. If neither ice flag is set,
    /// the old sprite name stays and only the size is reset. layerIce must not be null.
    /// </summary>
    public void RefreshIceLayerSprite()
    {
        if (GameLogic.Singleton.PlayingStageData.CheckGridFlag(m_x, m_y, GridFlag.Ice))
        {
            layerIce.spriteName = "Ice";
        }
        else if (GameLogic.Singleton.PlayingStageData.CheckGridFlag(m_x, m_y, GridFlag.IceDouble))
        {
            layerIce.spriteName = "IceDouble";
        }
        layerIce.width = (int)GameUtil.BlockWidth;
        layerIce.height = (int)GameUtil.BlockHeight;
    }

    void SetGridIceParam()
    {
        //因为Ice用的layer0做为参考设置的，layer0是DrawCall=5优化后的，Width是设置成1，所以这里的Ice，设置要用scale了
        float s = m_blockArea.CurBlockWidth / GameUtil.BlockWidth;
        layerIce.depth = 4;
        layerIce.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
        layerIce.transform.localScale = new Vector3(s, s, 1);
    }

    /// <summary>
    /// Lifts grid-level layers by 10000 above normal depths, then lifts block-level layers via
    /// SetBlockHighLight. The "&lt; 10000" checks keep repeated calls from adding twice.
    /// </summary>
    public void SetHighLight()
    {
        IsHighLight = true;
        if (layer0 != null && layer0.depth < 10000)
        {
            layer0.depth = layer0.depth + 10000;
        }

        if (layerIce != null && layerIce.depth < 10000)
        {
            layerIce.depth = layerIce.depth + 10000;
        }

        if (layerMilk != null && layerMilk.depth < 10000)
        {
            layerMilk.depth = layerMilk.depth + 10000;
        }

        if (layerTranspoter != null && layerTranspoter.depth < 10000)
        {
            layerTranspoter.depth = layerTranspoter.depth + 10000;
        }

        if (layerFish != null && layerFish.depth < 10000)
        {
            layerFish.depth = layerFish.depth + 10000;
        }

        if (layerTranspoterGrid != null && layerTranspoterGrid.depth < 10000)
        {
            layerTranspoterGrid.depth = layerTranspoterGrid.depth + 10000;
        }

        SetBlockHighLight();
    }

    /// <summary>
    /// Lifts only layer1 and the box, so a block can be highlighted without its ground layers.
    /// </summary>
    public void SetBlockHighLight()
    {
        IsHighLight = true;

        if (layer1 != null && layer1.depth < 10000)
        {
            layer1.depth = layer1.depth + 10000;
        }

        if (layerBox != null && layerBox.depth < 10000)
        {
            layerBox.depth = layerBox.depth + 10000;
        }
    }

    /// <summary>
    /// Lowers only depths above 10000, so a depth of 4 goes to 10004 and back to 4, while a depth
    /// of exactly 10000 stays.
    /// </summary>
    public void HideHighLight()
    {
        if (!IsHighLight)
        {
            return;
        }
        IsHighLight = false;

        if (layer0 != null && layer0.depth > 10000)
        {
            layer0.depth = layer0.depth - 10000;
        }

        if (layer1 != null && layer1.depth > 10000)
        {
            layer1.depth = layer1.depth - 10000;
        }

        if (layerIce != null && layerIce.depth > 10000)
        {
            layerIce.depth = layerIce.depth - 10000;
        }

        if (layerMilk != null && layerMilk.depth > 10000)
        {
            layerMilk.depth = layerMilk.depth - 10000;
        }

        if (layerTranspoter != null && layerTranspoter.depth > 10000)
        {
            layerTranspoter.depth = layerTranspoter.depth - 10000;
        }

        if (layerFish != null && layerFish.depth > 10000)
        {
            layerFish.depth = layerFish.depth - 10000;
        }

        if (layerTranspoterGrid != null && layerTranspoterGrid.depth > 10000)
        {
            layerTranspoterGrid.depth = layerTranspoterGrid.depth - 10000;
        }

        if (layerBox != null && layerBox.depth > 10000)
        {
            layerBox.depth = layerBox.depth - 10000;
        }
    }

    /// <summary>
    /// Takes over the block-level layers carried by the moving block and re-bases their depths on
    /// the destination cell. It then writes the carried box and cream HP into the stage maps at
    /// autoMove.to and restores normal scale.
    /// </summary>
    public void ResetByAutoMove(AutoMoveBlock autoMove)
    {
        layer1 = autoMove.gridSpriteCopy.layer1;
        layerMultiColor = autoMove.gridSpriteCopy.layerMultiColor;
        layerBox = autoMove.gridSpriteCopy.layerBox;
        layerTranspoterGrid = autoMove.gridSpriteCopy.layerTranspoterGrid;

        int baseDepth = GameUtil.GetBaseDepth(autoMove.to.x, autoMove.to.y);

        if (layer1 != null)
        {
            // Keeps the last two digits of the depth: a depth of 1125 with a new base of 2000
            // would become 2025.
            layer1.depth = (layer1.depth % 100) + baseDepth;
        }

        if (layerBox != null)
        {
            layerBox.depth = (layerBox.depth % 100) + baseDepth;
        }

        m_blockArea.PlayingStageData.BoxMap[autoMove.to.x, autoMove.to.y] = autoMove.boxHp;
        m_blockArea.PlayingStageData.CreamMap[autoMove.to.x, autoMove.to.y] = autoMove.creamHp;

        SetScaleTransporter(Vector3.one);
    }

    /// <summary>
    /// Prefers the grid tile and falls back to layer1; returns null if neither exists.
    /// </summary>
    public Transform GetLayerTrans()
    {
        if (layer0 != null && layer0.transform != null)
        {
            return layer0.transform;
        }
        else if (layer1 != null && layer1.transform != null)
        {
            return layer1.transform;
        }

        return null;
    }

    /// <summary>
    /// Clones the given object under GridPool at this cell's position and board scale;
    /// ReleaseFruitExit destroys it.
    /// </summary>
    public void CreateFruitExit(GameObject fruitObj)
    {
        fruitExit = GameObject.Instantiate(fruitObj);
        fruitExit.transform.parent = m_gridParent;
        fruitExit.transform.localPosition = new Vector3(m_blockAreaGame.GetXPosF(m_x), -m_blockAreaGame.GetYPosF(m_y), 0);
        fruitExit.transform.localScale = new Vector3(m_blockArea.BlockScaleX, m_blockArea.BlockScaleY, 1);
    }

    public void ReleaseFruitExit()
    {
        if (fruitExit != null)
        { 
            GameObject.Destroy(fruitExit);
            fruitExit = null;
        }
    }

    /// <summary>
    /// Destroys both portal objects and the transporter layers, nulling each field.
    /// </summary>
    public void ReleasePortal()
    {
        if (portal != null)
        {
            GameObject.Destroy(portal);
            portal = null;
        }
        if (portal2 != null)
        {
            GameObject.Destroy(portal2);
            portal2 = null;
        }
        if (layerTranspoterGrid != null)
        {
            GridSpriteLayer.Destroy(layerTranspoterGrid);
            layerTranspoterGrid = null;
        }
        if (layerTranspoter != null)
        {
            GameObject.Destroy(layerTranspoter.gameObject);
            layerTranspoter = null;
        }
    }

    /// <summary>
    /// layer1, the transporter grid and the multi-colour block get scale times BlockScaleX on every
    /// axis, so (0.5, 0.5, 0.5) with BlockScaleX 0.8 gives 0.4. The box gets the raw scale, so
    /// Vector3.one restores every layer to board scale.
    /// </summary>
    public void SetScaleTransporter(Vector3 scale)
    {
        if (layer1 != null)
        {
            layer1.SetScale(scale * m_blockArea.BlockScaleX);
        }
        if (layerTranspoterGrid != null)
        {
            layerTranspoterGrid.SetScale(scale * m_blockArea.BlockScaleX);
        }
        if (layerMultiColor != null)
        {
            layerMultiColor.localScale = scale * m_blockArea.BlockScaleX;
        }
        if (layerBox != null)
        {
            layerBox.transform.localScale = scale;
        }
    }

    /// <summary>
    /// pos is applied as a local position, so these layers only land together where they share a
    /// parent; layer1, the box and the multi-colour block can have different parents.
    /// </summary>
    public void SetPositionTransporter(Vector3 pos)
    {
        if (layer1 != null)
        {
            layer1.transform.localPosition = pos;
        }
        if (layerTranspoterGrid != null)
        {
            layerTranspoterGrid.transform.localPosition = pos;
        }

        if (layerMultiColor != null)
        {
            layerMultiColor.transform.localPosition = pos;
        }
        if (layerBox != null)
        {
            layerBox.transform.localPosition = pos;
        }
    }
}
