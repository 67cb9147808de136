/*
 * Formatting helpers for the game UI: countdown strings, int arrays as comma-separated text, and
 * Chinese numerals. The three countdown overloads that return clock text share the static
 * m_lastSecond. The first call seeds it, and later calls lower it whenever the count has dropped
 * by at least one second. Two of the overloads report that drop through secondChange, so all three
 * count against the same stored value.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;


public class StringHelper
{
    /// <summary>
    /// Last countdown value in seconds seen by any of the countdown overloads; 0 means it has not
    /// been seeded yet.
    /// </summary>
    private static long m_lastSecond = 0;

    public static string GetQQGroupStr()
    {
        return Localization.Get("UIQQGroup");
    }

    /// <summary>
    /// Example: 1 day 3 hours 20 minutes gives "1" + TxtDays + "3" + TxtHours + "20" + TxtMin.
    /// </summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        // Days are shown whenever nonzero, together with hours and minutes.
        // Under a minute gives "1Min", and zero gives empty.
        if(span.Days>0)
        {
            return span.Days + Localization.Get("TxtDays") + span.Hours + Localization.Get("TxtHours") + span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Hours > 0)
        {
            return span.Hours + Localization.Get("TxtHours") + span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Minutes > 0)
        {
            return span.Minutes + Localization.Get("TxtMin");
        }
        else if (span.Seconds > 0)
        {
            return "1Min";
        }
        else return string.Empty;

    }

    /// <summary>
    /// Splits on commas and pipes, skipping empty entries, into an array of exactly arraySize whose
    /// missing entries stay 0. Example: "3|5,,7" with size 4 gives [3,5,7,0]. A parse failure, or
    /// more entries than arraySize, returns an all-zero array instead.
    /// </summary>
    public static int[] TransStringToIntArray(string str, int arraySize)
    {
        int[] array = null;
        try
        {
            string[] arrayString = str.Split(new char[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries);
            array = new int[arraySize];
            for (int i = 0; i < arrayString.Length; i++)
            {
                array[i] = Convert.ToInt32(arrayString[i]);
            }
            return array;
        }
        catch
        {
            return new int[arraySize];
        }
        
    }

    /// <summary>
    /// Joins with commas, so [3,0,7] gives "3,0,7". A null or empty array, or a current user with
    /// no available stages, gives "0".
    /// </summary>
    public static string TransArrayIntToString(int[] arrays)
    {
        if (LocalUser.Current.StageAvailableCount > 0 && arrays != null)
        {
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < arrays.Length; i++)
            {
                if (sBuilder.Length > 0) { sBuilder.Append(","); }
                sBuilder.Append(arrays[i]);
            }
            if (sBuilder.Length > 0)
            {
                return sBuilder.ToString();
            }
            else
            {
                return "0";
            }
        }
        else
        {
            return "0";
        }
    }

    /// <summary>
    /// Builds Chinese numeral text for 0 to 999; larger numbers return empty. Example: 105 splits
    /// into g=1, s=0, b=5 and takes the hundreds form with the zero marker before the units digit.
    /// Zero gives empty because the digit lookup has no case for 0.
    /// </summary>
    public static string GetChineseNumber(int number)
    {
        string str = string.Empty;
        if (number > 999)
        {
            return str;
        }
        int g = number / 100;
        int s = (number % 100) / 10;
        int b = number % 10;
        if (number >= 100)
        {
            if (s == 0 && b == 0)
            {
                str = GetChineseSingleNumber(g) + "百";
            }
            else if (s == 0 && b != 0)
            {
                str = GetChineseSingleNumber(g) + "百零" + GetChineseSingleNumber(b);
            }
            else
            {
                str = GetChineseSingleNumber(g) + "百" + GetChineseSingleNumber(s) + "十" + GetChineseSingleNumber(b);
            }

        }
        else if (number >= 10)
        {
            // A tens digit of 1 is written as the tens character alone, so 15 has no leading one;
            // a units digit of 0 adds nothing, as with 20.
            if (s == 1)
            {
                str = ("十" + GetChineseSingleNumber(b));
            }
            else
            {
                str = GetChineseSingleNumber(s) + "十" + GetChineseSingleNumber(b);
            }
        }
        else
        {
            str = GetChineseSingleNumber(b);
        }
        return str;
    }

    /// <summary>
    /// Maps 1 to 9 to a single character; 0 and every other value map to empty.
    /// </summary>
    private static string GetChineseSingleNumber(int number)
    {
        switch (number)
        {
            case 1:
                return "一";
            case 2:
                return "二";
            case 3:
                return "三";
            case 4:
                return "四";
            case 5:
                return "五";
            case 6:
                return "六";
            case 7:
                return "七";
            case 8:
                return "八";
            case 9:
                return "九";
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Counts down to the next midnight of GlobalVars.ServerTime. Example: 22:58:55 leaves 3725 s,
    /// which gives hour 1, min 2, second 5 and "01:02:05". secondChange is true when the count has
    /// fallen by at least a second since m_lastSecond was last updated.
    /// </summary>
    public static string GetTimeCountDownString(out long leftSecond,out bool secondChange)
    {
        leftSecond = 0;
        secondChange = false;
        DateTime nextDay = GlobalVars.ServerTime.Date.AddDays(1);
        long totalSecond = (long)(nextDay - GlobalVars.ServerTime).TotalSeconds;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalSecond;
        }
        long hour = totalSecond / 3600;
        long min = (totalSecond / 60) % 60;
        long second = totalSecond - (hour * 3600) - (min * 60);
        // second is negative only when the total is negative, which gives "00:00:00" and
        // leftSecond 0.
        if (second < 0)
        {
            leftSecond = 0;
            return "00:00:00";
        }
        else
        {
            leftSecond = totalSecond;
            if (m_lastSecond-totalSecond >= 1)
            {
                m_lastSecond = totalSecond;
                secondChange = true;
            }
            return hour.ToString("D2") + ":" + min.ToString("D2") + ":" + second.ToString("D2");
        }
    }

    /// <summary>
    /// Works like the server-time overload but counts from start to end; an end before start shows
    /// "00:00:00".
    /// </summary>
    public static string GetTimeCountDownString(DateTime start,DateTime end, out long leftSecond, out bool secondChange)
    {
        leftSecond = 0;
        secondChange = false;
        DateTime nextDay = end;
        long totalSecond = (long)(nextDay - start).TotalSeconds;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalSecond;
        }
        long hour = totalSecond / 3600;
        long min = (totalSecond / 60) % 60;
        long second = totalSecond - (hour * 3600) - (min * 60);
        if (second < 0)
        {
            leftSecond = 0;
            return "00:00:00";
        }
        else
        {
            leftSecond = totalSecond;
            if (m_lastSecond - totalSecond >= 1)
            {
                m_lastSecond = totalSecond;
                secondChange = true;
            }
            return hour.ToString("D2") + ":" + min.ToString("D2") + ":" + second.ToString("D2");
        }
    }

    /// <summary>
    /// Formats a seconds count directly; with showHour false only minutes and seconds are shown and
    /// hours are dropped, so 3725 gives "02:05". It lowers m_lastSecond like the other overloads
    /// but reports nothing.
    /// </summary>
    public static string GetTimeCountDownString(int leftTime, bool showHour = true)
    {
        long totalSecond = leftTime;
        if (m_lastSecond == 0)
        {
            m_lastSecond = totalSecond;
        }
        long hour = totalSecond / 3600;
        long min = (totalSecond / 60) % 60;
        long second = totalSecond - (hour * 3600) - (min * 60);
        if (second < 0)
        {
            return showHour ? "00:00:00" : "00:00";
        }
        else
        {
            if (m_lastSecond - totalSecond >= 1)
            {
                m_lastSecond = totalSecond;
            }
            if (showHour)
                return hour.ToString("D2") + ":" + min.ToString("D2") + ":" + second.ToString("D2");
            else
                return min.ToString("D2") + ":" + second.ToString("D2");
        }
    }
}
