/*
 * Short in-game overlay that shows the stage's collect targets in GameStart mode or the
 * auto-resort board in AutoResort mode, and hides itself after about 1.5 seconds. Show stores the
 * mode before ShowWindow, so that OnShow and later OnHideEffectPlayOver can branch on it. In
 * GameStart mode, the end of the hide effect puts the game into the Playing state and checks FTUE.
 * The other modes show neither board.
 */
using UnityEngine;

public class UIStageTarget : UIWindow
{
    private float m_time;
    private Transform m_autoResortBoard;
    private Transform m_targetBoard;
    private Transform[] m_targetBoards = new Transform[4];
    /// <summary>
    /// Same layout as in UIStageInfo: board k holds k+1 target slots.
    /// </summary>
    private Transform[,] m_targetItems = new Transform[4, 4];

    private TargetMode m_mode;
    public enum TargetMode
    {
        AutoResort = 0,
        GameFailed = 1,
        SugarCrush = 2,
        ChallengeStart = 3,
        GameStart = 4,
    }

    public UIStageTarget()
    {
       
    }

    public override void OnCreate()
    {
        base.OnCreate();
        m_targetBoard = GetChildComponent<Transform>("TargetBoard");
        m_autoResortBoard = GetChildComponent<Transform>("AutoResortBoard");
        var target = GetChildComponent<Transform>("TargetItem");
        // Exactly four child boards are expected under TargetItem.
        for (int num = 0; num < 4; num++)
        {
            m_targetBoards[num] = target.GetChild(num);
            for (int count = 0; count < num + 1; count++)
            {
                m_targetItems[num, count] = m_targetBoards[num].Find("Item" + (count + 1));
            }
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        m_autoResortBoard.gameObject.SetActive(false);
        m_targetBoard.gameObject.SetActive(false);
        if (m_mode == TargetMode.GameStart)
        {
            m_targetBoard.gameObject.SetActive(true);
            for (int num = 0; num < m_targetBoards.Length; num++)
            {
                m_targetBoards[num].gameObject.SetActive(false);
            }
            var targets = GlobalVars.CurStageData.CollectTargets;
            // With no targets, OnShow returns here and the board stays empty.
            if (targets.Count == 0)
            {
                return;
            }
            int n = targets.Count - 1;
            m_targetBoards[n].gameObject.SetActive(true);
            for (int count = 0; count < targets.Count; count++)
            {
                // Reuses UIStageInfo's static helper to set each slot's icon and count.
                UIStageInfo.RefreshTargetItem(m_targetItems[n, count], targets[count]);
            }
        }
        else if (m_mode == TargetMode.AutoResort)
        {
            m_autoResortBoard.gameObject.SetActive(true);
        }

        m_time = 0f;
    }

    public override void OnShowEffectPlayOver()
    {
        base.OnShowEffectPlayOver();

        UIGameBackground background = UIWindowManager.Singleton.GetUIWindow<UIGameBackground>();
        // The game background is scaled only once the show effect has finished.
        background.Scale();
    }

    public override void OnHideEffectPlayOver()
    {
        base.OnHideEffectPlayOver();
        if (m_mode == TargetMode.GameStart)
        {
            // Play begins only after the target overlay has fully hidden, and only when the
            // overlay was opened for GameStart.
            GameLogic.Singleton.SetGameFlow(TGameFlow.EGameState_Playing);
            GameLogic.Singleton.CheckFTUE();
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        m_time += Time.deltaTime;
        // Time piles up from Time.deltaTime each frame; after more than 1.5 seconds, the window
        // hides itself.
        if (m_time > 1.5f)
        {
            HideWindow(true);
        }
    }

    public static void Show(TargetMode mode)
    {
        UIStageTarget now = UIWindowManager.Singleton.GetUIWindow<UIStageTarget>();
        // The mode has to be set before ShowWindow, because OnShow reads it.
        now.m_mode = mode;
        now.ShowWindow();
    }
}
