/*
 * Computes statistics over calendar ranges and time slices. GetDateRange turns a DateRangeTypes
 * value into a [start, end) pair of UTC instants anchored on local midnight for a minute offset,
 * and the StatisticsByDateRange methods call a compute delegate once per range with those bounds.
 * GetDatesBySlice yields Unix-second bucket starts between two stamps, and StatisticsByDateSlice
 * collects raw data once for the whole span, then groups it into those buckets through an
 * aggregate delegate.
 */
using net.xBei.Enums;

namespace net.xBei.Helper;

public static class DateRangeHelper
{
    /// <summary>
    /// A null or empty range list is replaced by just All, whose bounds reach compute as null,
    /// null; duplicate range types make building the dictionary throw.
    /// </summary>
    public static Task<Dictionary<DateRangeTypes, T>> StatisticsByDateRangeAsync<T>(this IEnumerable<DateRangeTypes> ranges, Func<DateRangeTypes, DateTime?, DateTime?, Task<T>> compute, int timezoneOffset = 0)
        => (ranges == null || !ranges.Any() ? [DateRangeTypes.All] : ranges).ToDictionaryAsync(rangeType => rangeType, async rangeType =>
        {
            var range = GetDateRange(rangeType, timezoneOffset);
            return await compute(rangeType, range?[0], range?[1]);
        });

    public static Dictionary<DateRangeTypes, T> StatisticsByDateRange<T>(this IEnumerable<DateRangeTypes> ranges, Func<DateRangeTypes, DateTime?, DateTime?, T> compute, int timezoneOffset = 0)
        => (ranges == null || !ranges.Any() ? [DateRangeTypes.All] : ranges).ToDictionary(rangeType => rangeType, rangeType =>
        {
            var range = GetDateRange(rangeType, timezoneOffset);
            return compute(rangeType, range?[0], range?[1]);
        });

    /// <summary>
    /// collect runs once for the whole span; each bucket covers keys from its slice start up to the
    /// next slice start, and the last bucket is open up to long.MaxValue. For daily slices starting
    /// at 0 with data keys 10 and 90000, key 0 gets the aggregate of 10 and key 86400 gets 90000. A
    /// bucket with no data still calls aggregate, with an empty sequence.
    /// </summary>
    public static Dictionary<long, T> StatisticsByDateSlice<T>(this DateSliceTypes slice, long start, long end, Func<long, long, Dictionary<long, T>> collect, Func<IEnumerable<T>, T> aggregate)
    {
        var result = new Dictionary<long, T>();
        var dates = slice.GetDatesBySlice(start, end).ToArray();
        var data = collect(start, end);
        for (var i = 0; i < dates.Length; i++)
        {
            long rs = dates[i];
            long re = i + 1 < dates.Length ? dates[i + 1] : long.MaxValue;
            result[rs] = aggregate(data.Where(t => t.Key >= rs && t.Key < re).Select(t => t.Value));
        }
        return result;
    }

    #region 方法

    public static DateTime[] GetDateRange(this DateRangeTypes type, int timezoneOffset = 0)
    {
        // Shifting by -offset, taking the date and shifting back yields local midnight as a UTC
        // instant. With offset -480 and UtcNow at 20:00, the shifted time is 04:00 the next day,
        // its date is midnight, and adding -480 minutes gives 16:00 UTC of the original day.
        DateTime now = DateTime.UtcNow.AddMinutes(-timezoneOffset).Date.AddMinutes(timezoneOffset);
        switch (type)
        {
            case DateRangeTypes.Today:
                return [now, now.AddDays(1)];
            case DateRangeTypes.Yesterday:
                return [now.AddDays(-1), now];
            case DateRangeTypes.InWeek:
                {
                    // DayOfWeek counts Sunday as 0, so the week runs from the Sunday on or before
                    // now for seven days.
                    var start = now.AddDays(-((int)now.DayOfWeek));
                    return [start, start.AddDays(7)];
                }
            case DateRangeTypes.LastWeek:
                {
                    var end = now.AddDays(-((int)now.DayOfWeek));
                    return [end.AddDays(-7), end];
                }
            case DateRangeTypes.InMonth:
                {
                    // Subtracting Day - 1 days lands on the first day of now's month while keeping
                    // now's time of day.
                    var start = now.AddDays(1 - now.Day);
                    return [start, start.AddMonths(1)];
                }
            case DateRangeTypes.LastMonth:
                {
                    var start = now.AddDays(1 - now.Day);
                    return [start.AddMonths(-1), start];
                }
            case DateRangeTypes.InYear:
                {
                    var start = now.AddDays(1 - now.DayOfYear);
                    return [start, start.AddYears(1)];
                }
            case DateRangeTypes.LastYear:
                {
                    var start = now.AddDays(1 - now.DayOfYear);
                    return [start.AddYears(-1), start];
                }
            // Null means no bounds; callers read it with ?[0] and ?[1] so compute receives null
            // start and end.
            case DateRangeTypes.All:
                return null;
            default:
                throw new ArgumentOutOfRangeException("type");
        }
    }
    /// <summary>
    /// A lazy iterator: nothing is computed until enumerated. The first value is always the exact
    /// start stamp, not rounded down; later values keep start's time of day, and values after end
    /// are not yielded. An unknown slice type yields nothing.
    /// </summary>
    public static IEnumerable<long> GetDatesBySlice(this DateSliceTypes type, long start, long end)
    {
        DateTime dateStart = start.FromUnixStamp();
        DateTime dateEnd = end.FromUnixStamp();

        switch (type)
        {
            case DateSliceTypes.Day:
                while (dateStart <= dateEnd)
                {
                    yield return dateStart.ToUnixStampDateTime();
                    dateStart = dateStart.AddDays(1);
                }
                break;
            case DateSliceTypes.Week:
                yield return dateStart.ToUnixStampDateTime();
                // Jumps to the next Sunday: from Wednesday (3) it adds 4 days, and from Sunday (0)
                // it adds a full 7.
                dateStart = dateStart.AddDays(7 - (int)dateStart.DayOfWeek);
                while (dateStart <= dateEnd)
                {
                    yield return dateStart.ToUnixStampDateTime();
                    dateStart = dateStart.AddDays(7);
                }
                break;
            case DateSliceTypes.Month:
                yield return dateStart.ToUnixStampDateTime();
                // Moves to the first day of the following month, so only the first slice can start
                // mid-month.
                dateStart = dateStart.AddDays(1 - dateStart.Day).AddMonths(1);
                while (dateStart <= dateEnd)
                {
                    yield return dateStart.ToUnixStampDateTime();
                    dateStart = dateStart.AddMonths(1);
                }
                break;
            case DateSliceTypes.Year:
                yield return dateStart.ToUnixStampDateTime();
                dateStart = dateStart.AddDays(1 - dateStart.DayOfYear).AddYears(1);
                while (dateStart <= dateEnd)
                {
                    yield return dateStart.ToUnixStampDateTime();
                    dateStart = dateStart.AddYears(1);
                }
                break;
            default:
                break;
        }
    }

    #endregion
}
