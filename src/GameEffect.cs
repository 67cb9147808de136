/*
 * Plays the board's visual effects: particles, trails that fly to the UI, camera focus and shake,
 * and the energy, milk, gold and step-reward sequences. The constructor stores the block area and
 * the pool, sets the static Instance to itself, and finds the CapsPool/GameEffectPool transform
 * that most effects are parented under. InitRes fills FlyEffectManager's free lists ahead of play,
 * sizing each list from the stage data so that effects the stage cannot show are not loaded. The
 * play methods turn grid cells into positions through the block area. Many of them finish inside a
 * timer or a tween's onFinished, so callers' callbacks run later, not on return.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameEffect
{
    /// <summary>
    /// Set to the most recently built instance; GameEnergy reaches the effects through it.
    /// </summary>
    public static GameEffect Instance;
    private GamePool m_gamePool;
    /// <summary>
    /// Parent transform for most spawned effects, found under the game area in the constructor.
    /// </summary>
    private Transform m_effectsPool;
    private Transform m_transform;
    private BlockAreaGame m_blockArea;

    public GameEffect(BlockAreaGame blockArea,Transform transform,GamePool gamePool)
    {
        m_blockArea = blockArea;
        m_gamePool = gamePool;
        Instance = this;
        m_transform = transform;
        m_effectsPool = GameState.Instance.GameArea.transform.Find( "CapsPool/GameEffectPool");

    }

    /// <summary>
    /// Each call registers a named particle with a count. The conditions below choose which effects
    /// the current stage preloads and how many of each.
    /// </summary>
    public void InitRes()
    {
        // 加载吃色块的粒子
        var colors = GetColors();
        // Loads one eat effect per colour in play, named by the colour's integer value, so colour
        // 3 loads "EatEffectColor3".
        for (int i = 0; i < colors.Count; ++i)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("EatEffectColor" + colors[i], m_transform, 10, true);
        }

        // 加载收集果子获得能量的抛物线
        FlyEffectManager.Singleton.AddParticleToFreeList("CollectFly", m_transform, 10, false);

        // 加载强制模式添加特殊块时的特效
        FlyEffectManager.Singleton.AddParticleToFreeList("AddSpecialEffect", m_transform, 10, false);

        // 加载炸弹
        for (int i = 1; i <= 4; ++i)
        {
            // Loads one instance each of Bomb1 to Bomb4, the names that EatBlockEffect plays for
            // bomb colours.
            FlyEffectManager.Singleton.AddParticleToFreeList("Bomb" + i, m_transform, 1);
        }

        // 加载吃一色扫描横排或竖排的效果
        FlyEffectManager.Singleton.AddParticleToFreeList("EatColorFlyEffect", m_transform, 5);

        // 重排特效
        if (GlobalVars.CurStageNum > 2)
        {
            // Only stages after the second preload the resort effect, with 30 instances.
            FlyEffectManager.Singleton.AddParticleToFreeList(CapsConfig.ResortInEffect, m_transform, 30, false);
        }

        // 拿一色块撞击出一色块时会出的特效
        FlyEffectManager.Singleton.AddParticleToFreeList("EatColorImpactEffect", m_transform, 2, false);

        bool hasFlower, hasPowerDown;
        // A single scan of the grid sets both flags.
        CheckGrid(out hasFlower, out hasPowerDown);

        if (hasFlower)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("cowshoot-Effect", m_transform, 10);
        }
        
        if (hasPowerDown)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("CageEffect1", m_transform, 10);
        }

        if (m_blockArea.NutCount > 0)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("EatNutEffect1", m_transform, 10);
        }

        if (GlobalVars.CurStageData.JellyCount > 0)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("JellyEffect", m_transform, 10);
        }

        if (GlobalVars.CurStageData.CreamCount > 0)
        {
            // The cream count scales with the stage's cream: 7 cream gives 7 / 2 + 1 = 4 under
            // integer division.
            FlyEffectManager.Singleton.AddParticleToFreeList("CreamEffect", m_transform, GlobalVars.CurStageData.CreamCount / 2 + 1);
        }

        if (GlobalVars.CurStageData.StoneCount > 0)
        {
            // 7 stones give 7 / 3 + 1 = 3 under integer division.
            FlyEffectManager.Singleton.AddParticleToFreeList("StoneEffect", m_transform, GlobalVars.CurStageData.StoneCount / 3 + 1);
        }

        if (m_blockArea.PlayingStageData.Box.Count > 0)
        {
            FlyEffectManager.Singleton.AddParticleToFreeList("BoxEffect1", m_transform, 5);
            FlyEffectManager.Singleton.AddParticleToFreeList("BoxEffect2", m_transform, 5);
        }

        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            // The four colour groups match the names PlayPetEnergyEffect builds from the
            // lower-cased colour plus "absorb" and "shrink".
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblue", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblueabsorb", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyblueshrink", m_transform, 4);

            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypink", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypinkabsorb", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergypinkshrink", m_transform, 4);

            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyred", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyredabsorb", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyredshrink", m_transform, 4);

            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellow", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellowabsorb", m_transform, 4);
            FlyEffectManager.Singleton.AddParticleToFreeList("PetEnergyyellowshrink", m_transform, 4);
        }

        bool[] hasCage = new bool[6];
        StageData stageData = GlobalVars.CurStageData;
        for (int i = 0; i < GameUtil.BlockCountX; ++i)
        {
            for (int j = 0; j < GameUtil.BlockCountY; ++j)
            {
                PowerDownEnum powerDown = stageData.GetPowerDown(i, j);
                if (powerDown >= PowerDownEnum.Cage1X1 && powerDown <= PowerDownEnum.Cage6X1)
                {
                    // A cage kind's index is its offset from Cage1X1, so Cage1X1 gives 0 and
                    // Cage6X1 gives 5, which fits the six-slot array.
                    int index = (int)powerDown - (int)PowerDownEnum.Cage1X1;
                    hasCage[index] = true;
                }
            }
        }

        // The castle manager keeps its own pool under m_effectsPool, and CollectGoldEffect later
        // takes its 20 CollectGoldEffect instances from it through AddNewEffect.
        CastleFlyEffectManager.Singleton.AddParticleToFreeList("CollectFly", m_effectsPool, 10, false); 
		CastleFlyEffectManager.Singleton.AddFreeNewEffect  ("CollectGoldEffect", m_effectsPool, 20);
    }

    /// <summary>
    /// Returns the integer colour values whose eat effects InitRes preloads.
    /// </summary>
    private List<int> GetColors()
    {
        var colors = new List<int>();

        var blockWeights = m_blockArea.PlayingStageData.ColorWeightValues;
        int colorCount = m_blockArea.PlayingStageData.ColorCount;

        // 如果没有配色块的权重信息，则用颜色数量作为基准，添加
        // 如果有权重信息，则用权重信息作为基准加载
        if (blockWeights.Count == 0)
        {
            // Without weights, colours start at 1 and stop below both 7 and colorCount, so
            // colorCount 5 gives 1, 2, 3, 4 and colorCount 1 gives none.
            for (int i = 1; i < 7 && i < colorCount; ++i)
            {
                colors.Add(i);
            }
        }

        else
        {
            // With weights, the set removes duplicates, so a colour listed many times is loaded
            // once. The order is the set's enumeration order.
            var colorSet = new HashSet<TBlockColor>();
            for (int i = 0; i < blockWeights.Count; ++i)
            {
                if (!colorSet.Contains(blockWeights[i]))
                {
                    colorSet.Add(blockWeights[i]);
                }
            }

            var enumerator = colorSet.GetEnumerator();
            while (enumerator.MoveNext())
            {
                colors.Add((int)enumerator.Current);
            }
        }
        
        return colors;
    }

    /// <summary>
    /// Scans every cell. hasFlower becomes true if any cell holds the Flower power-down, and
    /// hasPowerDown becomes true if any cell holds something other than None, so a flower sets both
    /// flags.
    /// </summary>
    private void CheckGrid( out bool hasFlower, out bool hasPowerDown)
    {
        hasFlower = false;
        hasPowerDown = false;

        for (int i = 0; i < GameUtil.BlockCountX; ++i)
        {
            for (int j = 0; j < GameUtil.BlockCountY; ++j)
            {
                if (m_blockArea.PlayingStageData.GetPowerDown(i,j) == PowerDownEnum.Flower)
                {
                    hasFlower = true;
                }

                if (m_blockArea.PlayingStageData.GetPowerDown(i, j) != PowerDownEnum.None)
                {
                    hasPowerDown = true;
                }
            }
        }
    }

    public void PlayStoneParticle( PowerDownEnum powerDownEnum,Position pos)
    {
        // Plays a single StoneEffect at the cell; the y position is computed from both pos.x and
        // pos.y.
        FlyEffectManager.Singleton.AddPartile("StoneEffect", string.Empty, m_blockArea.GetXPos(pos.x), m_blockArea.GetYPos(pos.x, pos.y), m_effectsPool,0,1);
    }

    public void PlayHitNestParticle(PowerDownEnum pd,Position pos)
    {
    }

    public void PlayPetEnergyEffect(TBlockColor color, Vector2 fromPos, System.Action callback)
    {
        UIGameHead gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        Vector2 toPos = Vector2.zero;
        // The target is the screen position of this colour's pet collect image in the game head.
        toPos = GameUtil.GetUIObjectScreenPos(gameHead.GetPetCollectImgTrans(color), gameHead.CurCamera);


        // Names are built from the lower-cased enum name, so an enum name Red gives PetEnergyred,
        // PetEnergyredabsorb and PetEnergyredshrink, which InitRes preloads in challenge mode.
        string effectName = "PetEnergy" + color.ToString().ToLower();
        var absorbPar = FlyEffectManager.Singleton.AddPartile(effectName + "absorb", string.Empty, (int)fromPos.x, -(int)fromPos.y, m_effectsPool);
        // The absorb particle at the source is stopped by the timer after one second.
        Timer.AddDelayFunc(1, () =>
        {
            absorbPar.Stop();
        });
        // The flight takes 1 second. On arrival, the caller's callback runs first, then a shrink
        // particle plays at the target and is stopped a second later.
        FlyEffectManager.Singleton.AddFlyPartile(effectName, fromPos, toPos, 1.0f, m_effectsPool, () =>
        {
            callback();
            var shrinkPar = FlyEffectManager.Singleton.AddPartile(effectName + "shrink", string.Empty, (int)toPos.x, -(int)toPos.y, m_effectsPool);
            Timer.AddDelayFunc(1, () =>
            {
                shrinkPar.Stop();
            });
        });
    }

    public void PlayEatColorImpactEffect( Position pos, TBlockColor colorToBomb, bool showFocusEffect)
    {
        FlyEffectManager.Singleton.AddPartile("EatColorImpactEffect", null, m_blockArea.GetXPos(pos), m_blockArea.GetYPos(pos), m_effectsPool,0,1);

        // Nothing past the impact particle plays when showFocusEffect is false. EatAColor gets a
        // stronger focus (0.4, 0.4, 0.13) than other colours (0.3, 0.3, 0.1), and both get the
        // same shake.
        if (showFocusEffect)
        {
            if (colorToBomb == TBlockColor.EatAColor)
            {
                CameraEffectManager.Singleton.AddForcusEffect(m_blockArea.GetXPos(pos), m_blockArea.GetYPos(pos), 0.4f, 0.4f, 0.13f);
            }
            else
            {
                CameraEffectManager.Singleton.AddForcusEffect(m_blockArea.GetXPos(pos), m_blockArea.GetYPos(pos), 0.3f, 0.3f, 0.1f);
            }
            CameraEffectManager.Singleton.AddShakeCameraEffect(0.08f, 0.08f, 8, 0.6f);
        }
    }

    public void PlayNutParticle(Position pos,CapBlock block)
    {
        // Nut2 uses EatNutEffect2, and every other colour uses EatNutEffect1, the effect InitRes
        // preloads when the stage has nuts.
        if (block.color == TBlockColor.Nut2)
        {
            FlyEffectManager.Singleton.AddPartile("EatNutEffect2", string.Empty, m_blockArea.GetXPos(pos), m_blockArea.GetYPos(pos), m_effectsPool,0,1);
        }

        else
        {
            FlyEffectManager.Singleton.AddPartile("EatNutEffect1", string.Empty, m_blockArea.GetXPos(pos), m_blockArea.GetYPos(pos), m_effectsPool, 0, 1);
        }
    }

    public void EatBlockEffect(LogicBlock block, int i, int j)
    {
        // Plain pieces of a normal colour get the per-colour eat effect, numbered from Block1 as 1.
        if (block.special == TSpecialBlock.Normal 
            && block.color > TBlockColor.None
            && block.color < TBlockColor.MaxColor)
        {
            // Exploded blocks skip the effect. The name suffix counts from Block1 as 1, so the
            // colour two values after Block1 gives suffix 3.
            if (!block.Exploded)
            {
                FlyEffectManager.Singleton.AddPartileWithScale(CustomConfig.EatEffect + ((int)block.color - (int)TBlockColor.Block1 + 1), 
                    string.Empty, m_blockArea.GetXPos(i), m_blockArea.GetYPos(i, j), m_effectsPool, 0, 0, Vector3.one);
            }
        }

        if (block.color >= TBlockColor.Bomb1 && block.color <= TBlockColor.Bomb4)
        {
            // Bomb1 to Bomb4 map to indexes 0 to 3 and play Bomb1 to Bomb4.
            int bombIndex = (int)(block.color) - (int)TBlockColor.Bomb1;
            FlyEffectManager.Singleton.AddPartile("Bomb" + (bombIndex + 1), 
                string.Empty, m_blockArea.GetXPos(i), m_blockArea.GetYPos(i, j), m_effectsPool, 0, 0);
        }

        if (block.color == TBlockColor.EatAColor)
        {
            FlyEffectManager.Singleton.AddPartileWithScale("EatEffect", 
                string.Empty, m_blockArea.GetXPos(i), m_blockArea.GetYPos(i, j), m_effectsPool, 0, 0, Vector3.one);
        }
    }


    /// <summary>
    /// Flies energy from the cell's block position to the energy icon in the game head through the
    /// manager's attractor. cb is handed to that flight; GameEnergy.BombExplode uses it to count
    /// the energy into the UI.
    /// </summary>
    public void EnergyGetEffect(int x, int y, UIGameHead gameHeadUI, System.Action cb)
    {
        Vector3 srcPos = new Vector3(m_blockArea.GetBlockX(x), -m_blockArea.GetBlockY(y), -1);
        Vector3 destPos = GameUtil.GetUIObjectScreenPos(gameHeadUI.GetEnergyTrans(), gameHeadUI.CurCamera);

        var attractor = CastleFlyEffectManager.Singleton.GetEnergyGetAttractor();
        attractor.attractorPos = destPos;
        attractor.fromPos = srcPos;
        CastleFlyEffectManager.Singleton.AddFlyPartileWithAttractor(attractor, "EnergyGet", cb);
    }

    /// <summary>
    /// Tweens a prefab from the energy icon to the cell. When the tween finishes, it destroys the
    /// prefab, plays EnergyFall, makes sure the cell has a block, turns that block into EatAColor
    /// and then calls callback.
    /// </summary>
    public void EnergyFullEffect(int x, int y, UIGameHead gameHeadUI, System.Action callback)
    {
        Vector3 destPos = new Vector3(m_blockArea.GetBlockX(x), -m_blockArea.GetBlockY(y), -1);
        GameObject obj = Util.LoadPrefabAtParent("Effects/EnergyInAir", m_effectsPool);
        obj.transform.localPosition = Vector3.one;
        HudFly hf = obj.GetComponent<HudFly>();
        hf.SetTp(gameHeadUI.GetEnergyTrans(), destPos);
        EventDelegate.Set(hf.tp.onFinished, () =>
        {
            Object.Destroy(obj);
            FlyEffectManager.Singleton.AddPartile("EnergyFall", string.Empty, m_blockArea.GetXPos(x), m_blockArea.GetYPos(x, y), m_effectsPool, 0, 1);

            // 生成一个五色块
            if (m_blockArea.GetBlock(x, y) == null)
            {
                // An empty cell gets a new block first, so the colour change below has a block to
                // act on.
                m_blockArea.CreateBlock(x, y, false);
            }
            
            var block = m_blockArea.GetBlock(x, y);
            block.ChangeColor(TBlockColor.EatAColor);
            block.SetDepthByPosition(0, -100);
            block.SetDepthByPosition(x, y);
            m_blockArea.Help();

            callback();
        });
    }

    public void MilkShootEffect(int i,int j,TBlockColor color, Position dest, System.Action cb)
    {
        // The shot starts 0.36 seconds after this call, and cb runs only when that shot's tween
        // ends.
        Timer.AddDelayFunc(0.36f, () =>
        {
            _MilkShootEffect(i, j, color, dest, cb);
        });
    }

    public void _MilkShootEffect(int i, int j, TBlockColor color, Position dest, System.Action cb)
    {
        var effect = CastleFlyEffectManager.Singleton.AddNewEffect("MilkShootEffect", m_effectsPool, m_blockArea.GetXPosF(i), -m_blockArea.GetYPosF(i, j));
        var tp = effect.obj.transform.FindChild<TweenPosition>("MoveBase");

        var destTrans = effect.obj.transform.Find("Dest");
        // The Dest child is placed on the target block's world position, and its local position
        // becomes the tween's end, so the tween ends on the target within the effect's own space.
        destTrans.position = m_blockArea.GetBlock(dest.x, dest.y).transform.position;
        tp.to = destTrans.localPosition;

        var be = effect.obj.GetComponent<BlockSpecial>();
        for (int k = 0; k < be.sprites.Length; ++k)
        {
            be.sprites[k].spriteName = color.ToString();
            // Sprites draw at 10000 + j * 10 + k, so row 3 with three sprites uses depths 10030 to
            // 10032.
            be.sprites[k].depth = 10000 + j * 10 + k;
        }

        // On arrival the effect is hidden rather than destroyed, and then cb runs.
        EventDelegate.Set(tp.onFinished, () =>
        {
            effect.obj.SetActive(false);
            cb();
        });

        GameUtil.SetParticleColor(effect.obj.transform, color);
    }

    /// <summary>
    /// Flies a coin from the cell to the collect-gold icon, using the same Dest-child method as the
    /// milk shot. On arrival it hides the coin, adds one to the head's gold, plays the end sound
    /// and shows a particle at the icon.
    /// </summary>
    public void CollectGoldEffect(int i,int j)
    {
        var gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        var dest = gameHead.GetCollectGoldTrans();
        var effect = CastleFlyEffectManager.Singleton.AddNewEffect("CollectGoldEffect", m_effectsPool, m_blockArea.GetXPosF(i), -m_blockArea.GetYPosF(i, j));
        var tp = effect.obj.transform.FindChild<TweenPosition>("MoveBase");

        var destTrans = effect.obj.transform.Find("Dest");
        destTrans.position = dest.position;
        tp.to = destTrans.localPosition;

        GameSound.Instance.PlaySoundNextFrame("31CoinFly");
        Vector2 goldSrcPos = GameUtil.GetUIObjectScreenPos(dest,gameHead.CurCamera);
        // The icon's landing position is worked out once, before the flight, and is shifted by the
        // game area's local x.
        goldSrcPos = new Vector2(goldSrcPos.x - GameState.Instance.GameArea.transform.localPosition.x, goldSrcPos.y);

        EventDelegate.Set(tp.onFinished, () =>
        {
            effect.obj.SetActive(false);
            gameHead.AddCollectGold();
            GameSound.Instance.PlaySoundNextFrame("32CoinFlyEnd");
            FlyEffectManager.Singleton.AddPartileWithScale("CollectGoldParticle", string.Empty, (int)goldSrcPos.x, -(int)goldSrcPos.y, m_effectsPool,0,0,Vector3.one);
        });
    }

	/// <summary>
	/// Reads the block at p. Bomb1 and Bomb2 always get a shock wave with index 0 or 1. Bomb3 and
	/// Bomb4 get focus and shake only when isShowTime is false, and Bomb4's are stronger.
	/// </summary>
	public void BombEffect (Position p,bool isShowTime)
	{
        CapBlock block = m_blockArea.GetBlock(p);
        int bombIndex = (int)(block.color) - (int)TBlockColor.Bomb1;

        if ((block.color == TBlockColor.Bomb1 || block.color == TBlockColor.Bomb2))
        {
            SingletonClass<CastleCameraEffectManager>.Singleton.AddShockWavesEffect((int)m_blockArea.GetBlockX(p.x), (int)m_blockArea.GetBlockY(p.y), bombIndex);
        }

        if (!isShowTime && block.color == TBlockColor.Bomb3)
        {
            CameraEffectManager.Singleton.AddForcusEffect(m_blockArea.GetXPos(p), m_blockArea.GetYPos(p), 0.15f, 0.4f, 0.13f);
            CameraEffectManager.Singleton.AddShakeCameraEffect(0.04f, 0.04f, 4, 0.6f);
        }

        if (!isShowTime && block.color == TBlockColor.Bomb4)
        {
            CameraEffectManager.Singleton.AddForcusEffect(m_blockArea.GetXPos(p), m_blockArea.GetYPos(p), 0.25f, 0.5f, 0.13f);
            CameraEffectManager.Singleton.AddShakeCameraEffect(0.06f, 0.06f, 6, 0.6f);
        }
	}

    /// <summary>
    /// Flies a sprite over 0.5 seconds and a particle over 1 second from the move counter to the
    /// block at pos. Half a second later it turns that block into a random special. If the cell has
    /// no block, it returns before any effect plays.
    /// </summary>
    public void StepRewardEffect(Position pos)
    {
        UIGameHead gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        Vector2 fromPos = Vector2.zero;
        fromPos = GameUtil.GetUIObjectScreenPos(gameHead.GetMoveStepTrans(), gameHead.CurCamera);

        Vector2 toPos = Vector2.zero;

        var block = m_blockArea.GetBlock(pos); 
        if (block == null|| block.transform == null)
        {
            return;
        }
        toPos = GameUtil.GetUIObjectScreenPos(block.transform, gameHead.CurCamera);
        
        FlyEffectManager.Singleton.AddFlyEffect(EffectSprite.UISingleSpriteOnUI, "EndRewardEffect", fromPos, toPos, 0.5f, 0);
		FlyEffectManager.Singleton.AddFlyPartile ("EndRewardEffect", fromPos, toPos, 1.0f, m_effectsPool);
        Util.PlaySound("37StepReward");


        // 延迟0.5秒生成效果
        Timer.AddDelayFunc(0.5f, () =>
        {
            // Unity's integer Random.Range excludes the upper bound, so randInt runs from 0 to 9:
            // 0 to 4 give Bomb1, 5 to 8 give Bomb2 and 9 gives Bomb3.
            int randInt = Random.Range(0, 10);
            // 50% 横 40% 竖 10% 炸弹
            if (randInt < 5)
            {
                block.ChangeColor(TBlockColor.Bomb1);
            }
            else if (randInt < 9)
            {
                block.ChangeColor(TBlockColor.Bomb2);
            }
            else
            {
                block.ChangeColor(TBlockColor.Bomb3);
            }
            
            FlyEffectManager.Singleton.AddPartile(CapsConfig.AddSpecialEffect, 
                string.Empty, m_blockArea.GetXPos(pos.x), m_blockArea.GetYPos(pos.x, pos.y), m_effectsPool,0,1);
        });
    }
}
