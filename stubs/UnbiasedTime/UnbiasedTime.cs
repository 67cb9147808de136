// Stand-in for UnbiasedTime (Unbiased Time plug-in): the device clock as it is, moved on only by a test's own
// call (TestMoveClock), as time passing while the game is away.
using System;

public class UnbiasedTime
{
    static readonly UnbiasedTime s_instance = new UnbiasedTime();

    static TimeSpan s_moved;

    public static UnbiasedTime Instance { get { return s_instance; } }

    /// <summary>For tests only: the clock is moved on by this much.</summary>
    public static void TestMoveClock(TimeSpan by)
    {
        s_moved += by;
    }

    public DateTime Now()
    {
        return DateTime.Now + s_moved;
    }

    public DateTime UtcNow()
    {
        return DateTime.UtcNow + s_moved;
    }
}
