using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;

/// <summary>
/// The statistics of the stage being played (one a board): the collections of the current move,
/// whether the player chose to play on when asked twice, and the play time, wins and fails counted
/// into the player's statistics for the stage. GALevelProgressEvent reports the stage's end to
/// analytics.
/// </summary>
public class GameStat
{
    /// <summary>
    /// Pieces collected so far in this stage.
    /// </summary>
    public int getCollectCurrentStep;

    /// <summary>
    /// The player chose to play on at the second quit confirmation.
    /// </summary>
    public bool secondConfirm;

    private StatisticsData.StageStatistics m_stage;
    private bool m_timing;

    /// <summary>
    /// When the stage's logic is set up: the counts start again.
    /// </summary>
    public void InitLogic()
    {
        getCollectCurrentStep = 0;
        secondConfirm = false;
        m_stage = null;
        m_timing = false;
    }

    /// <summary>
    /// When play starts: the stage's play time starts.
    /// </summary>
    public void GameStart()
    {
        m_stage = CurrentStage();
        if (m_stage != null)
        {
            m_stage.StartPlay();
            m_timing = true;
        }
    }

    /// <summary>
    /// When the stage's targets are all met: the play time stops (the win animations are not
    /// counted).
    /// </summary>
    public void ProcessStageFinished()
    {
        StopTiming();
    }

    /// <summary>
    /// When the stage ends: counts the win or the fail for the stage and saves the statistics.
    /// </summary>
    public void GameEnd(bool win)
    {
        StopTiming();
        if (m_stage == null)
        {
            return;
        }
        if (win)
        {
            m_stage.WinCount++;
        }
        else
        {
            m_stage.FaileCount++;
        }
        LocalUser.Current.GameStatistics.Save();
    }

    /// <summary>
    /// Reports that the current stage was completed or failed, e.g. "Progression:Complete:Stage012".
    /// </summary>
    public static void GALevelProgressEvent(GAProgressionStatus status)
    {
        GA_Wrapper.AddDesignEvent(string.Format("Progression:{0}:Stage{1:D3}", status, GlobalVars.CurStageNum));
    }

    private void StopTiming()
    {
        if (m_timing)
        {
            m_stage.EndPlay();
            m_timing = false;
        }
    }

    private static StatisticsData.StageStatistics CurrentStage()
    {
        if (LocalUser.Current == null || LocalUser.Current.GameStatistics == null)
        {
            return null;
        }
        return LocalUser.Current.GameStatistics.GetStageStatistics();
    }
}
