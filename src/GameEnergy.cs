/*
 * Tracks the energy meter that bombs fill. Each bomb adds a configured amount, which shows in the
 * UI when its flight lands, and each step can add a percentage bonus once all its flights have
 * landed. Every 100 energy turns a board cell into an EatAColor block through
 * GameEffect.EnergyFullEffect. The constructor reads per-stage failure bonuses from config, and
 * InitLogic resets the counters and takes the head UI's animator before play. In each step,
 * BombExplode runs once per bomb and FinishAddEnergy closes the step; Update then spends full
 * energy once nothing is flying, dropping, eating or moving.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameEnergy
{
    /// <summary>
    /// One row of the failure bonus: FinishAddEnergy adds plus percent, choosing a row by comparing
    /// the fail count with failTime.
    /// </summary>
    public struct FailPlus
    {
        public int failTime;
        public int plus;
    }

    public static GameEnergy Singleton;

    private int m_curEnergy;
    private int m_curStepEnergy;
    private int m_curStepPlusEnergy;        // 每一步最后补的部分
    private int m_multiBombEnergyPlus;
    private int m_bombCount;
    /// <summary>
    /// Maps a stage number to its FailPlus rows in config order; FinishAddEnergy's search walks the
    /// rows in that order.
    /// </summary>
    private Dictionary<int, FailPlus[]> m_failPlus = new Dictionary<int, FailPlus[]>();
    private List<Position> m_bombList = new List<Position>();
    private int m_failTime;
    private bool m_level4FirstEnergyFull;
    /// <summary>
    /// Number of energy flights still in the air; the step bonus and the full check both wait until
    /// it is zero.
    /// </summary>
    private int m_flyingEnergy;
    private UIGameHead m_gameHead;
    private Animator m_energyAni;
    private bool readyCheckEnergyFull;
    private TGameFlow m_lastGameFlow;
    public bool isEnergyFull;
    public bool MilkShootSignal;
    private BlockArea m_blockArea;

    public GameEnergy(BlockArea blockArea)
    {
        m_blockArea = blockArea;
        Singleton = this;

        // Each config row is a stage number followed by pipe-separated pairs, so "3" with
        // "2,10|5,20" gives two rows for stage 3. A repeated stage number makes Dictionary.Add
        // throw.
        CapsConfig.LoadConfigFile("BombEnergyPlus", (values) =>
        {
            int level = int.Parse(values[0]);
            string[] failPlusStr = values[1].Split('|');
            FailPlus[] failPluses = new FailPlus[failPlusStr.Length];
            for (int i = 0; i < failPlusStr.Length; ++i)
            {
                string[] failPlus = failPlusStr[i].Split(',');
                failPluses[i].failTime = int.Parse(failPlus[0]);
                failPluses[i].plus = int.Parse(failPlus[1]);
            }
            m_failPlus.Add(level, failPluses);
        });
    }

    public void DeepCopy( GameEnergy copy)
    {

    }

    public void InitLogic()
    {
        m_curEnergy = 0;
        m_curStepEnergy = 0;
        m_multiBombEnergyPlus = 0;
        m_level4FirstEnergyFull = false;
        m_bombList.Clear();
        m_gameHead = UIWindowManager.Singleton.GetUIWindow<UIGameHead>();
        m_energyAni = m_gameHead.GetEnergyAni();
        m_energyAni.SetInteger("state", 0);
        m_energyAni.SetBool("full", false);
        m_flyingEnergy = 0;
        m_curStepPlusEnergy = 0;
        isEnergyFull = false;
        MilkShootSignal = false;
    }

    public void Update()
    {
        // The full check runs once per flag and only when no energy is flying, the animator is
        // ready, no milk shot is pending, nothing is dropping or eating, CheckLimit is false, and
        // auto portal moves are done.
        if (m_flyingEnergy == 0 && readyCheckEnergyFull && EnergyAnimController.IsReady && 
            !MilkShootSignal && !m_blockArea.HasDropingOrEating()&&
            !m_blockArea.CheckLimit() && GameTransporter.Singleton.IsAutoProtalMoveEnd())
        {
            CheckEnergy();
            readyCheckEnergyFull = false;
        }
    }

    public void SetFailTime(int failTime)
    {
        m_failTime = failTime;
    }

    public void BombExplode(Position p, TBlockColor color)
    {
        // 不能重复波及，如果波及到重复地方返回
        for (int i = 0; i < m_bombList.Count; ++i)
        {
            if (m_bombList[i] == p)
            {
                return;
            }
        }
        m_bombList.Add(p);

        int bombIndex = (int)(color) - (int)(TBlockColor.Bomb1);
        // The step's bonus percent is the largest among this step's bombs, not their sum.
        int plus = CustomConfig.BombEnergyPlus[GlobalVars.CurStageData.EnergyLevel][bombIndex];
        if (plus > m_multiBombEnergyPlus)
        {
            m_multiBombEnergyPlus = plus;
        }
        m_flyingEnergy++;

        int add = AddEnergy(color);
        // m_curEnergy already includes add, but the UI value rises only when the flight lands.
        GameEffect.Instance.EnergyGetEffect(p.x, p.y, m_gameHead, () =>
        {
            GetEnergyParticleFlyToDestination(add);
            m_flyingEnergy--;
            m_gameHead.currentEnergy += add;
            CheckLastFlyEnergy();
            CheckEnergyFullState();
        });

        m_bombCount++;
    }

    private int AddEnergy(TBlockColor color)
    {
        int bombIndex = (int)(color) - (int)(TBlockColor.Bomb1);
        int add = CustomConfig.BombEnergy[GameLogic.Singleton.PlayingStageData.EnergyLevel][bombIndex];

        m_curStepEnergy += add;
        m_curEnergy += add;
        return add;
    }

    /// <summary>
    /// Closes a step, and does nothing if no bomb exploded. A single bomb drops the multi-bomb
    /// bonus, then the early-stage and failure bonuses are added, and that percent of the step's
    /// energy becomes the pending bonus: 60 energy at 25 percent gives 15.
    /// </summary>
    public void FinishAddEnergy()
    {
        if (m_bombCount == 0)
        {
            return;
        }

        if (m_bombCount <= 1)
        {
            m_multiBombEnergyPlus = 0;
        }

        if (GlobalVars.CurStageNum <= CustomConfig.BombEnergyExtraPlus[0] &&
            GameLogic.Singleton.PlayingStageData.StepLimit < CustomConfig.BombEnergyExtraPlus[1])
        {
            m_multiBombEnergyPlus += CustomConfig.BombEnergyExtraPlus[2];
        }

        if (m_failPlus.ContainsKey(GlobalVars.CurStageNum))
        {
            FailPlus[] failPluses = m_failPlus[GlobalVars.CurStageNum];
            if (m_failTime >= failPluses[0].failTime)
            {
                int index = 0;
                // Takes the first row whose failTime is not below m_failTime, or the last row if
                // none qualifies. With rows at 2 and 5, three failures pick the row at 5 and nine
                // failures pick the last row.
                while (index < failPluses.Length && failPluses[index].failTime < m_failTime)
                {
                    index++;
                }

                if (index >= failPluses.Length)
                {
                    index = failPluses.Length - 1;
                }
                m_multiBombEnergyPlus += failPluses[index].plus;
            }
        }

		if (m_multiBombEnergyPlus > 0)
		{
			float bouns_multi = m_multiBombEnergyPlus / 100.0f;
			m_curStepPlusEnergy = (int)(m_curStepEnergy * bouns_multi);
		}

        // Also called after each landing, so the pending bonus is added by whichever comes last.
        CheckLastFlyEnergy();
        m_curStepEnergy = 0;
        m_bombList.Clear();
        m_multiBombEnergyPlus = 0;
        m_bombCount = 0;
    }

    // 每一步最后比较关键的时候，关于各种加乘的计算
    private void CheckLastFlyEnergy()
    {
        if (m_flyingEnergy == 0 && m_curStepPlusEnergy > 0)
        {
            m_curEnergy += m_curStepPlusEnergy;
            m_gameHead.currentEnergy += m_curStepPlusEnergy;
            m_curStepEnergy = 0;
            m_curStepPlusEnergy = 0;
            CheckEnergyFullState();
        } 

        // Only raises the flag; the conversion waits for Update's other conditions.
        if (m_flyingEnergy == 0 && m_curEnergy >= 100)
        {
            readyCheckEnergyFull = true;
        }
    }
    
    private void CheckEnergyFullState()
    {
        if (m_curEnergy >= 100 && GameLogic.Singleton.IsPlayingGameFlow())
        {
            m_energyAni.SetBool("full", true);
            isEnergyFull = true;
            Util.PlaySound("16EnergyFull");
            return;
        }
    }

    /// <summary>
    /// Spends 100 energy per call, even when the chosen cell is not available. The effect's
    /// callback calls this method again, so 230 energy makes two blocks one after the other and
    /// leaves 30.
    /// </summary>
    private bool CheckEnergy()
    {
        bool hasFullBlock = false;

        if (m_curEnergy >= 100)
        {
            Position position;
            if (GlobalVars.CurStageNum == 4 && !m_level4FirstEnergyFull)
            {
                // 第四关比较特殊，第一次充满的位置没有Curtain
                m_level4FirstEnergyFull = true;
                position = new Position(5, 8);
            }
            else
            {
                position = GameLogic.Singleton.GetEnergyFullPosition();
            }

            m_curEnergy -= 100;
            hasFullBlock = true;
            if (position.IsAvailable())
            {
                GameEffect.Instance.EnergyFullEffect(position.x, position.y, m_gameHead, () =>
                {
                    // 如果在EnergyFullEffect内部调用CheckEnergy，m_curEnergy会一直加，是不对的
                    if (!CheckEnergy())
                    {
                        isEnergyFull = false;
                    }
                });
            }
        }

        m_gameHead.ForceSetEnergy(m_curEnergy);
        m_gameHead.RefreshEnergy();

        if (m_curEnergy < 100)
        {
            m_energyAni.SetBool("full", false);
            m_energyAni.SetInteger("state", 0);
        }
        return hasFullBlock;
    }

    public void GetEnergyParticleFlyToDestination(int add)
    {
        // Gains above 40 set animator state 2; smaller gains set state 1.
        if (add > 40)
        {
            m_energyAni.SetInteger("state", 2);
        }
		else
		{
			m_energyAni.SetInteger("state", 1);
		}
        m_gameHead.RefreshEnergy();
    }

    public virtual void PlaneExplode(Position p, TBlockColor color) { }

    public bool IsEnergyFull()
    {
        return isEnergyFull;
    }

}
