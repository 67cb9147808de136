using System;
using System.Collections.Generic;

/// <summary>
/// Small conversions used across the game: enum and text to int, text to date and to int arrays,
/// sums of int lists.
/// </summary>
public static class TypeExtend
{
    /// <summary>
    /// The enum's number, e.g. PurchasedItem.None gives 30.
    /// </summary>
    public static int ToInt(this Enum value)
    {
        return Convert.ToInt32(value);
    }

    /// <summary>
    /// The number written in the text; throws FormatException when it is not one.
    /// </summary>
    public static int ToInt(this string value)
    {
        return int.Parse(value.Trim());
    }

    /// <summary>
    /// Any convertible value (a JSON value, a boxed number...) as an int.
    /// </summary>
    public static int ToInt(object value)
    {
        return Convert.ToInt32(value);
    }

    /// <summary>
    /// The date written by DateTime.ToString (current culture).
    /// </summary>
    public static DateTime ToDate(this string value)
    {
        return Convert.ToDateTime(value);
    }

    /// <summary>
    /// "1|2|3" with separator "|" gives [1, 2, 3]; empty entries are skipped, an empty text gives an
    /// empty array.
    /// </summary>
    public static int[] ParseStringToIntArray(this string value, string separator)
    {
        return Util.ParseStringToIntArray(value, new string[] { separator });
    }

    /// <summary>
    /// Rows split by '|', values in a row by ',': "1,2|3" gives [[1, 2], [3]]; an empty text gives
    /// null.
    /// </summary>
    public static int[][] StringToIntArray2(this string value)
    {
        return Util.StringToIntArray2(value);
    }

    public static int Sum(this List<int> values)
    {
        int sum = 0;
        for (int i = 0; i < values.Count; i++)
        {
            sum += values[i];
        }
        return sum;
    }

    public static int Sum(this int[] values)
    {
        int sum = 0;
        for (int i = 0; i < values.Length; i++)
        {
            sum += values[i];
        }
        return sum;
    }
}
