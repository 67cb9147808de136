using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// The application clock. BaseApplication advances the game time and the system time by the frame
/// time each frame, then calls Update, which runs the delayed calls that are due. (PrivateTimer is
/// another thing: one call, owned and updated by the object that waits for it.)
/// </summary>
public static class Timer
{
    /// <summary>
    /// Seconds of play since the start, and the last frame's share of it.
    /// </summary>
    public static float s_currentGameTime;
    public static float s_deltaGameTime;

    /// <summary>
    /// Seconds since the start, and the last frame's share of it; the delayed calls go by it.
    /// </summary>
    public static float s_currentTime;
    public static float s_deltaTime;

    private class DelayFunc
    {
        public float time;
        public Action func;
    }

    private static readonly object s_lock = new object();
    private static List<DelayFunc> s_delayFuncs = new List<DelayFunc>();
    private static Dictionary<string, Stopwatch> s_tickers = new Dictionary<string, Stopwatch>();

    /// <summary>
    /// Runs func once, on the first Update at which delay seconds of s_currentTime have passed.
    /// </summary>
    public static void AddDelayFunc(float delay, Action func)
    {
        if (func == null)
        {
            return;
        }
        lock (s_lock)
        {
            s_delayFuncs.Add(new DelayFunc { time = s_currentTime + delay, func = func });
        }
    }

    /// <summary>
    /// Runs the delayed calls that are due, in the order they were added. A call added by one of
    /// them waits for a later Update even when it is due at once.
    /// </summary>
    public static void Update()
    {
        List<DelayFunc> due = null;
        lock (s_lock)
        {
            for (int i = 0; i < s_delayFuncs.Count; i++)
            {
                if (s_delayFuncs[i].time <= s_currentTime)
                {
                    if (due == null)
                    {
                        due = new List<DelayFunc>();
                    }
                    due.Add(s_delayFuncs[i]);
                    s_delayFuncs.RemoveAt(i);
                    i--;
                }
            }
        }
        if (due == null)
        {
            return;
        }
        for (int i = 0; i < due.Count; i++)
        {
            try
            {
                due[i].func();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }

    public static float GetGameTimeSinceStartUp()
    {
        return s_currentGameTime;
    }

    /// <summary>
    /// Real seconds since the application started.
    /// </summary>
    public static float GetSysTimeSinceStartUp()
    {
        return UnityEngine.Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Starts (or restarts) the stopwatch named key; LogTick logs the time since.
    /// </summary>
    public static void StartTicker(string key)
    {
        lock (s_lock)
        {
            s_tickers[key] = Stopwatch.StartNew();
        }
    }

    public static void LogTick(string key, string message)
    {
        Stopwatch watch;
        lock (s_lock)
        {
            if (!s_tickers.TryGetValue(key, out watch))
            {
                return;
            }
        }
        UnityEngine.Debug.Log(string.Format("[{0}] {1}: {2} ms", key, message, watch.ElapsedMilliseconds));
    }
}
