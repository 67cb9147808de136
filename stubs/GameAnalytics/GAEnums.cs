// Stand-in for GameAnalyticsSDK.GAProgressionStatus and GAResourceFlowType (GameAnalytics SDK).
namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Start = 1,
        Complete = 2,
        Fail = 3
    }

    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }
}
