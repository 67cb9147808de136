/// <summary>
/// The names of the Timer stopwatches (Timer.StartTicker / LogTick).
/// </summary>
public static class TimerString
{
    public const string Test = "Test";
}
