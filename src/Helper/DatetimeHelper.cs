/*
 * Date and time utilities: snapping a UTC instant to the start or end of a local day, replacing
 * the time-of-day parts, converting loosely typed values to DateTime, parsing time-zone offset
 * strings and converting to and from Unix timestamps. Offset strings come in two forms, "+hh:mm"
 * and a signed minute count, and the signed-minute form is read with its sign inverted. The Unix
 * helpers all measure from UNIX_EPOCH in UTC.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace net.xBei.Helper;

/// <summary>
/// 时间日期帮助类
/// </summary>
public static class DatetimeHelper
{
    /// <summary>
    /// Shifts into local time by timeZone hours, takes that local date and shifts back. With
    /// timeZone 8, 20:00 UTC is 04:00 local the next day, so the start is 16:00 UTC of the original
    /// day; with end true the result is 24 hours later.
    /// </summary>
    public static DateTime FixUtcDay(this DateTime dateTime, bool end = false, int timeZone = 8)
         => end ? dateTime.AddHours(timeZone).Date.AddDays(1).AddHours(-timeZone) : dateTime.AddHours(timeZone).Date.AddHours(-timeZone);
    public static DateTime SetTime(this DateTime dateTime, int hours, int minutes, int seconds)
         => dateTime.SetHours(hours).SetMinutes(minutes).SetSeconds(seconds);
    public static DateTime SetHours(this DateTime dateTime, int hours)
    {
        // Values outside ±24 are reduced modulo 24 and negatives wrap, so 25 becomes 1 and -1
        // becomes 23. Exactly 24 passes through unchanged and moves the result to midnight of the
        // next day.
        hours = hours is <= 24 and >= -24 ? hours : hours % 24;
        hours = hours < 0 ? 24 + hours : hours;
        return dateTime.AddHours(hours - dateTime.Hour);
    }
    public static DateTime SetMinutes(this DateTime dateTime, int minutes)
    {
        // Same reduction as SetHours with base 60: 61 becomes 1 and -5 becomes 55, while exactly
        // 60 rolls over into the next hour.
        minutes = minutes is <= 60 and >= -60 ? minutes : minutes % 60;
        minutes = minutes < 0 ? 60 + minutes : minutes;
        return dateTime.AddMinutes(minutes - dateTime.Minute);
    }
    public static DateTime SetSeconds(this DateTime dateTime, int seconds)
    {
        seconds = seconds is <= 60 and >= -60 ? seconds : seconds % 60;
        seconds = seconds < 0 ? 60 + seconds : seconds;
        return dateTime.AddSeconds(seconds - dateTime.Second);
    }
    public static DateTime GetDateTime(this object? data, DateTime dv)
    {
        if (data is null || data is DBNull) return dv;
        if (data is DateTime d) return d;
        if (data is string str)
        {
            return DateTime.TryParse(str, out var dt) ? dt : dv;
        }
        // A long is read as DateTime ticks, not as a Unix timestamp; values outside the DateTime
        // tick range fall back to dv.
        if (data is long num) return (num < DateTime.MinValue.Ticks || num > DateTime.MaxValue.Ticks) ? dv : new DateTime(num);
        return dv;
    }

    private static readonly Regex regTimeZone = new Regex(@"^([+-])(\d{2}):(\d{2})$", RegexOptions.Compiled);
    /// <summary>
    /// Matches a sign followed by any number of digits, read as a count of minutes.
    /// </summary>
    private static readonly Regex regTimeZone2 = new Regex(@"^([+-])(\d+)$", RegexOptions.Compiled);
    /// <summary>
    /// 验证timeZoneOffset是否合法
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static bool IsValidTimeZone(string v)
    {
        if (string.IsNullOrWhiteSpace(v)) return false;
        return regTimeZone.IsMatch(v) || regTimeZone2.IsMatch(v);
    }
    /// <summary>
    /// 获取timeZoneOffset偏移分钟数
    /// </summary>
    /// <param name="offsetStr"></param>
    /// <returns></returns>
    public static int GetTimeZoneOffsetMinutes(string offsetStr)
    {
        var match = regTimeZone.Match(offsetStr);
        if (match.Success)
        {
            // "-05:30" gives -(5*60 + 30) = -330. This method runs no IsValidTimeZone check before
            // matching.
            return (match.Groups[1].Value == "-" ? -1 : 1) * (MathHelper.GetInt(match.Groups[2].Value, 0) * 60 + MathHelper.GetInt(match.Groups[3].Value, 0));
        }
        match = regTimeZone2.Match(offsetStr);
        // The signed-minute form is inverted: "-480" gives 480 and "+60" gives -60.
        return (match.Groups[1].Value == "-" ? 1 : -1) * MathHelper.GetInt(match.Groups[2].Value, 0);
    }
    /// <summary>
    /// 尝试获取timeZoneOffset偏移分钟数
    /// </summary>
    /// <param name="offsetStr"></param>
    /// <param name="minutes"></param>
    /// <returns></returns>
    public static bool TryGetTimeZoneOffset(this string offsetStr, [NotNullWhen(true)] out int? minutes)
    {
        minutes = null;
        if (!IsValidTimeZone(offsetStr)) return false;
        var match = regTimeZone.Match(offsetStr);
        if (match.Success)
        {
            minutes = (match.Groups[1].Value == "-" ? -1 : 1) * (MathHelper.GetInt(match.Groups[2].Value, 0) * 60 + MathHelper.GetInt(match.Groups[3].Value, 0));
            return minutes.HasValue;
        }
        match = regTimeZone2.Match(offsetStr);
        minutes = (match.Groups[1].Value == "-" ? 1 : -1) * MathHelper.GetInt(match.Groups[2].Value, 0);
        return minutes.HasValue;
    }
    /// <summary>
    /// 尝试获取timeZoneOffset偏移时间
    /// </summary>
    /// <param name="offsetStr"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    public static bool TryGetTimeZoneOffset(this string offsetStr, out TimeSpan offset)
    {
        offset = default;
        if (!IsValidTimeZone(offsetStr)) return false;
        var match = regTimeZone.Match(offsetStr);
        if (match.Success)
        {
            var minutes = (match.Groups[1].Value == "-" ? -1 : 1) * (MathHelper.GetInt(match.Groups[2].Value, 0) * 60 + MathHelper.GetInt(match.Groups[3].Value, 0));
            offset = TimeSpan.FromMinutes(minutes);
            return true;
        }
        match = regTimeZone2.Match(offsetStr);
        offset = TimeSpan.FromMinutes((match.Groups[1].Value == "-" ? 1 : -1) * MathHelper.GetInt(match.Groups[2].Value, 0));
        return true;
    }
    /// <summary>
    /// 修正时区格式
    /// </summary>
    /// <param name="offsetStr"></param>
    /// <returns></returns>
    public static string FixTimeZone(string offsetStr)
    {
        if (regTimeZone.IsMatch(offsetStr)) return offsetStr;
        var match = regTimeZone2.Match(offsetStr);
        var timeZone = (match.Groups[1].Value == "-" ? 1 : -1) * MathHelper.GetInt(match.Groups[2].Value, 0);
        var timeZoneAbs = Math.Abs(timeZone);
        return $"{(timeZone < 1 ? "-" : "+")}{timeZoneAbs / 60:00}:{timeZoneAbs % 60:00}";
    }

    #region Unix 时间戳


    /// <summary>
    /// 国际标准时间
    /// </summary>
    public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// 获取Unix时间戳秒数
    /// </summary>
    /// <returns></returns>
    public static long GetUnixTimestampSeconds()
    {
        return DateTime.UtcNow.ToUnixStampDateTime();
    }

    /// <summary>
    /// 获取Unix时间戳毫秒数
    /// </summary>
    /// <returns></returns>
    public static long GetUnixTimestampMilliseconds()
    {
        return DateTime.UtcNow.ToUnixTimestampMilliseconds();
    }

    /// <summary>
    /// 传入时间获取Unix时间戳秒数
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public static long ToUnixStampDateTime(this DateTime dateTime)
    {
        // ToUniversalTime treats a Local or Unspecified value as local time, so only Utc-kind
        // values are used unchanged; the fractional part of the seconds is truncated by the cast.
        return (long)(dateTime.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
    }
    public static long ToUnixTimestampMilliseconds(this DateTime dateTime)
    {
        return (long)(dateTime.ToUniversalTime() - UNIX_EPOCH).TotalMilliseconds;
    }
    /// <summary>
    /// 传入Unix时间戳秒数获取时间
    /// </summary>
    /// <param name="timestamp"></param>
    /// <returns></returns>
    public static DateTime FromUnixStamp(this long? timestamp)
    {
        // A null timestamp gives default(DateTime) rather than the epoch.
        return timestamp == null ? default : UNIX_EPOCH.Add(TimeSpan.FromSeconds(timestamp.Value));
    }

    /// <summary>
    /// 传入Unix时间戳秒数获取时间
    /// </summary>
    /// <param name="timestamp"></param>
    /// <returns></returns>
    public static DateTime FromUnixStamp(this long timestamp)
    {
        // The result carries UTC kind from UNIX_EPOCH, so passing it back to ToUnixStampDateTime
        // returns the same number of seconds.
        return UNIX_EPOCH.Add(TimeSpan.FromSeconds(timestamp));
    }
    #endregion
}
