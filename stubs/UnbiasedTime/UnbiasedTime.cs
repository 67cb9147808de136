// Stand-in for UnbiasedTime (Unbiased Time plug-in): the device clock as it is.
using System;

public class UnbiasedTime
{
    static readonly UnbiasedTime s_instance = new UnbiasedTime();

    public static UnbiasedTime Instance { get { return s_instance; } }

    public DateTime Now()
    {
        return DateTime.Now;
    }

    public DateTime UtcNow()
    {
        return DateTime.UtcNow;
    }
}
