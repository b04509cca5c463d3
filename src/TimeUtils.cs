using UnityEngine;
using System;
using System.Globalization;

///<summary>
/// TimeUtils helps to manage time and date easier.
/// Refer to http://msdn.microsoft.com/en-us/library/zdtaw1bw%28v=vs.110%29.aspx
/// for custom date time formats
/// </summary>
public class TimeUtils
{
    /// <summary>
    /// Parse a DateTime to string format which is "dd/MM/yyyy" (Day/Month/Year).
    /// </summary>
    /// <returns>The date.</returns>
    /// <param name="date">Date.</param>
    public static string ParseDate(DateTime date)
    {
        // Invariant culture keeps '/' and digits the same on every device.
        string format = "dd/MM/yyyy"; //Day/Month/Year
        return ParseFormat(date, format);
    }

    /// <summary>
    /// Parse a DateTime to string format which is "HH:mm:ss".
    /// </summary>
    /// <returns>The time.</returns>
    /// <param name="date">Date.</param>
    public static string ParseTime(DateTime date)
    {
        string format = "HH:mm:ss";
        return ParseFormat(date, format);
    }

    /// <summary>
    /// Parse a DateTime to string format custom.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="date">Date.</param>
    /// <param name="format">Format. Refer to http://msdn.microsoft.com/en-us/library/zdtaw1bw%28v=vs.110%29.aspx </param>
    public static string ParseFormat(DateTime date, string format)
    {
        return date.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses the time with the file name format.
    /// </summary>
    /// <returns>The time with file name format.</returns>
    /// <param name="date">Date.</param>
    public static string ParseFormatForSave(DateTime date)
    {
        // E.g. 2 Mar 2021 14:05:09 gives "2021_03_02_14_05_09": sortable and with no ':' or '/'
        // for file names.
        string format = "yyyy_MM_dd_HH_mm_ss";
        return ParseFormat(date, format);
    }
}
