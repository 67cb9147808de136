/*
 * Tracks lives, called hearts, as static state kept in local storage: a count capped at
 * MaxHeartCount, the time regeneration counts from, and an optional end time for free hearts.
 * ReadHeart loads and clamps the stored values, then calls RefreshHeart. RefreshHeart grants one
 * heart per full interval elapsed and moves GetHeartTime forward by exactly the time used, so the
 * leftover time carries over. EnterStage spends a heart unless free hearts are active and records
 * that it did, so ExitStageRecoverHeart can refund it.
 */
using UnityEngine;
using System;

public class HeartManager
{
    public static int HeartCount = 5;
    public static int MaxHeartCount = 5;

    /// <summary>
    /// Marks the start of the current regeneration period.
    /// </summary>
    public static DateTime GetHeartTime;

    public static DateTime freeHeartEndTime;
    static bool isFreeHeartEndTimeLoaded;

    private static readonly int NewPlayerGiftId = 9;

    /// <summary>
    /// Set only when EnterStage actually spent a heart.
    /// </summary>
    static bool isRedueceHeartTemporary = false;

	public static string HeartEvent;

    public static int GetHeartInterval()
    {
        // For example, a configured 1800 seconds with a pet reduction of 300 gives 1500.
        // RefreshHeart divides by this value, so it must stay positive.
        int interval = CapsConfig.Instance.GetHeartInterval;

        if (PetManager.Singleton != null)
        {
            interval -= PetManager.Singleton.GetReduceHeartInterval();
        }

        return interval;
    }

    //这是具体的加血操作
    public static void AddHeart(int count)
    {
        // Clamps at the maximum and saves the count, but leaves GetHeartTime unchanged.
        HeartCount += count;
        if (HeartCount > MaxHeartCount)
        {
            HeartCount = MaxHeartCount;
        }
        DB.SetInt("HeartCount", HeartCount);
    }

    //这才是加血的逻辑处理
    public static void RefreshHeart()
    {
        // Nothing regenerates at full hearts. The clock is restarted by UseHeart when the first
        // heart is spent.
        if (HeartCount < MaxHeartCount)
        {
            var sendTime = GlobalVars.TimeUtcNow - GetHeartTime;
            var heartInterval = GetHeartInterval();
            // If the clock reads earlier than GetHeartTime, the start is reset to now, so moving
            // the clock backward earns nothing.
            if (sendTime.TotalSeconds < 0) //采用了调整客户端时间获得无限回血的方法
            {
                GetHeartTime = GlobalVars.TimeUtcNow;
                DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
                sendTime = GlobalVars.TimeUtcNow - GetHeartTime;
            }
            if (sendTime.TotalSeconds > heartInterval)
            {
                // With an interval of 1800 and 4000 seconds elapsed, this gives 2 hearts.
                // GetHeartTime then moves forward 3600 seconds, leaving 400 toward the next heart.
                // Hearts beyond the maximum are clamped away, but the time still advances by the
                // full count.
                int count = (int)sendTime.TotalSeconds / heartInterval;
                AddHeart(count);
                if (GameEnviroment.Instance.EnableGA)
                {
                        GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Source, "Heart", count, "Func", "RecoverHeart");
                }
                GetHeartTime = GetHeartTime.AddSeconds(count * heartInterval);
                DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
            }
        }
    }

    //血的读取
    public static void ReadHeart()
    {
        // The stored count is clamped to the range 0 through MaxHeartCount.
        if (DB.HasKey("HeartCount"))
        {
            HeartCount = DB.GetInt("HeartCount");
            if (HeartCount > MaxHeartCount)
            {
                HeartCount = MaxHeartCount;
            }
            else if (HeartCount < 0)
                HeartCount = 0;

            var time = DB.GetString("GetHeartTime");

            if (time == string.Empty)
            {
                GetHeartTime = GlobalVars.TimeUtcNow;
                DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
            }
            else
            {
                // An unparsable stored time is logged and replaced with now.
                try
                {
                    GetHeartTime = Convert.ToDateTime(time);
                }
                catch (Exception ex)
                {
                    Debug.Log(ex.ToString());

                    GetHeartTime = GlobalVars.TimeUtcNow;
                    DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
                }
            }
        }
        else
        {
            // With no stored count, hearts start full and the clock starts now; neither value is
            // written to storage here.
            HeartCount = MaxHeartCount;
            GetHeartTime = GlobalVars.TimeUtcNow;
        }

        RefreshHeart();
    }

    //血的消耗
    public static void UseHeart()
    {
        if (GameEnviroment.Instance.EnableGA)
        {
            if (GlobalVars.CurAppFlow == TAppFlow.RiddleScreen || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InRiddle", "PlayRiddle");
            }
            else
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Heart", 1, "InGame", "PlaySingleGame");
            }
        }

        //血满的时候使用第一滴血寄出时间 后面的时间累计
        if (HeartCount == MaxHeartCount)
        {
            if (GetHeartTime > GlobalVars.TimeUtcNow && GameEnviroment.Instance.EnableGA)
            {
                GameAnalyticsSDK.Wrapper.GA_Wrapper.AddDesignEvent("Cheated To Get Heart");
            }
            GetHeartTime = GlobalVars.TimeUtcNow;
            DB.SetString("GetHeartTime", Convert.ToString(GetHeartTime));
        }

        HeartCount--;
        DB.SetInt("HeartCount", HeartCount);
        LocalUser.Current.GameStatistics.TotalUseHeart +=1;
    }

    //看现在血是否够用
    public static bool CanUseHeart()
    {
        return HeartCount > 0;
    }


    //看 限时无限血 有没有过期
    public static bool IsFreeHeart()
    {
        // The stored end time is parsed only once and cached. The invariant culture matches the
        // one used to write it.
        if (!isFreeHeartEndTimeLoaded && DB.HasKey("FreeHeartEndTime"))
        {
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"), System.Globalization.CultureInfo.InvariantCulture);
            isFreeHeartEndTimeLoaded = true;
        }

        if (isFreeHeartEndTimeLoaded)
        {
            // Once the end time passes, the stored key and the cache are cleared, so later calls
            // return false without parsing.
            if (GlobalVars.TimeUtcNow.CompareTo(freeHeartEndTime) >= 0)
            {
                DB.DeleteKey("FreeHeartEndTime");
				freeHeartEndTime = DateTime.MinValue;
				isFreeHeartEndTimeLoaded = false;
            }
            else
            {
                return true;
            }
        }
        return false;
    }
    //设置 限时无限血 的时间
    public static void StartFreeHeart(int lastMinute)
    {
        // Replaces any running free period. The refill to full is held in memory only, until
        // AddHeart or UseHeart next writes the count.
        freeHeartEndTime = GlobalVars.TimeUtcNow.AddMinutes(lastMinute);
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void StartFreeHeart1(int lastHours)
    {
        // Extends any remaining time: with 2 hours left, adding 3 gives 5 hours from now. An
        // expired end time is moved to now first, so adding 3 then gives 3 hours from now.
        if (DB.HasKey("FreeHeartEndTime"))
        {
            freeHeartEndTime = DateTime.Parse(DB.GetString("FreeHeartEndTime"), System.Globalization.CultureInfo.InvariantCulture);
            if (freeHeartEndTime < GlobalVars.TimeUtcNow)
            {
                freeHeartEndTime = GlobalVars.TimeUtcNow;
            }
            freeHeartEndTime = freeHeartEndTime.AddHours(lastHours);
        }
        else
        {
            freeHeartEndTime = GlobalVars.TimeUtcNow.AddHours(lastHours);

        }
        HeartCount = MaxHeartCount;
        DB.SetString("FreeHeartEndTime", freeHeartEndTime.ToString(System.Globalization.CultureInfo.InvariantCulture));

    }




    public static string GetFreeHeartRestTimeStr()
    {
        var ts = freeHeartEndTime - GlobalVars.TimeUtcNow;
        // Days are not shown, so 25 hours left appears as 01:00:00.
        string timeStr = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
        return timeStr;
    }

    public static void EnterStage()
    {
        isRedueceHeartTemporary = false;
        if (!IsFreeHeart())
        {
            isRedueceHeartTemporary = true;
			HeartEvent = "EnterGame";
            UseHeart();
        }
    }

    public static void ExitStageRecoverHeart()
    {
        // The flag is cleared after the refund, so each EnterStage can be refunded at most once.
        if (isRedueceHeartTemporary)
        {
            AddHeart(1);
            isRedueceHeartTemporary = false;
        }
    }
}
