/// <summary>
/// The daily challenge: whether it is open to the player, today's chances, and the score and
/// progress of the challenge being played (sent by RankManager when it ends).
/// </summary>
public static class ChallengeManager
{
    /// <summary>
    /// 1 once the player has reached CapsConfig.OpenChallengeStageNum (saved as "HasOpenChallenge").
    /// </summary>
    public static int HasOpenChallenge;

    /// <summary>
    /// One a reward level: 1 while its reward can still be got today.
    /// </summary>
    public static int[] CanGetChallengeRewardLevelToday = new int[0];

    public static int CurrChallengeProgress;
    public static int CurrChallengeScore;

    /// <summary>
    /// On the first login of a day: every reward level can be got again, and a player with no
    /// challenge chance left gets today's one (an Item_Challenge).
    /// </summary>
    public static void RefreshChallengeChance()
    {
        for (int i = 0; i < CanGetChallengeRewardLevelToday.Length; i++)
        {
            CanGetChallengeRewardLevelToday[i] = 1;
        }
        DB.SetIntArray("CanGetChallengeRewardLevelToday", CanGetChallengeRewardLevelToday);

        if (GameUserItemManager.Instance != null && GameUserItemManager.Instance.GetItemCount(PurchasedItem.Item_Challenge) == 0)
        {
            GameUserItemManager.Instance.AddItem(PurchasedItem.Item_Challenge, 1);
            GameUserItemManager.Instance.Save();
        }
    }

    /// <summary>
    /// Queues the challenge notice, shown on the map when no other window is up.
    /// </summary>
    public static void PopStartChallenge()
    {
        if (HasOpenChallenge != 1 || UIWindowManager.Singleton == null)
        {
            return;
        }
        GlobalVars.InvokeStarterStep(StarterStep.ShowChallengeNotice);
        GlobalVars.SetPopWindowInMap(UIWindowManager.Singleton.GetUIWindow<UIChallengeNotice>());
    }
}
