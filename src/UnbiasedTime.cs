using System;

/// <summary>
/// The clock the game's timers use: overrideTime once it is set, otherwise the system clock.
/// </summary>
public static class UnbiasedTime
{
    public static DateTime overrideTime;

    public static DateTime Now
    {
        get { return overrideTime != default(DateTime) ? overrideTime : DateTime.Now; }
    }
}
