/*
 * Checks DatetimeHelper: day boundaries and time setting in a given time zone, parsing of offset
 * strings, Unix seconds, date ranges per DateRangeTypes, slicing a span into day, week, month or
 * year starts, and grouping per range or per slice. The range tests read the clock, so they
 * compare against values built from UtcNow.
 */
using net.xBei.Enums;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class DateTests
{
    /// <summary>
    /// Unix seconds of UTC midnight on the given day.
    /// </summary>
    static long Stamp(int year, int month, int day) => new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc).ToUnixStampDateTime();

    [Fact]
    public void DaysTimesZonesAndStamps()
    {
        var evening = new DateTime(2024, 1, 1, 20, 0, 0, DateTimeKind.Utc);
        // 20:00 UTC is 04:00 on 2 January at UTC+8, the default here, whose local midnight is
        // 16:00 on 1 January UTC; true gives the next local midnight, and timeZone 0 gives UTC
        // midnight.
        Assert.Equal(new DateTime(2024, 1, 1, 16, 0, 0), evening.FixUtcDay());
        Assert.Equal(new DateTime(2024, 1, 2, 16, 0, 0), evening.FixUtcDay(true));
        Assert.Equal(new DateTime(2024, 1, 1, 0, 0, 0), evening.FixUtcDay(timeZone: 0));
        // The test expects an hour of -1 to give 23.
        Assert.Equal(new DateTime(2024, 1, 1, 23, 59, 30), evening.SetTime(-1, 59, 30));
        // Signed hh:mm keeps its sign, while a bare number of minutes is taken with the opposite
        // sign, as in -480 for UTC+8.
        Assert.Equal((480, 480, -330), (DatetimeHelper.GetTimeZoneOffsetMinutes("+08:00"), DatetimeHelper.GetTimeZoneOffsetMinutes("-480"), DatetimeHelper.GetTimeZoneOffsetMinutes("-05:30")));
        Assert.True("+330".TryGetTimeZoneOffset(out int? minutes));
        Assert.Equal(-330, minutes);
        Assert.True("+05:30".TryGetTimeZoneOffset(out TimeSpan offset));
        Assert.Equal(TimeSpan.FromMinutes(330), offset);
        // A bare 8 is neither form and is refused.
        Assert.False("8".TryGetTimeZoneOffset(out TimeSpan _));
        // Both inputs come out as signed hh:mm, -480 turning into +08:00.
        Assert.Equal(("+08:00", "-05:30"), (DatetimeHelper.FixTimeZone("-480"), DatetimeHelper.FixTimeZone("-05:30")));
        // 1704067200 is 2024-01-01T00:00:00Z and FromUnixStamp gives it back; a null stamp gives
        // default.
        Assert.Equal(1704067200, Stamp(2024, 1, 1));
        Assert.Equal(new DateTime(2024, 1, 1), 1704067200L.FromUnixStamp());
        Assert.Equal(default, ((long?)null).FromUnixStamp());
    }

    [Fact]
    public void RangesForEachType()
    {
        // Each range is half-open, its end being the start of the next period.
        var today = DateTime.UtcNow.Date;
        var r = Enum.GetValues<DateRangeTypes>().Where(t => t != DateRangeTypes.All).ToDictionary(t => t, t => t.GetDateRange());
        Assert.Null(DateRangeTypes.All.GetDateRange());
        Assert.Equal([today, today.AddDays(1)], r[DateRangeTypes.Today]);
        Assert.Equal([today.AddDays(-1), today], r[DateRangeTypes.Yesterday]);
        // Weeks start on Sunday, and today must fall inside the current one.
        Assert.Equal(DayOfWeek.Sunday, r[DateRangeTypes.InWeek][0].DayOfWeek);
        Assert.InRange(today, r[DateRangeTypes.InWeek][0], r[DateRangeTypes.InWeek][1].AddDays(-1));
        Assert.Equal([r[DateRangeTypes.InWeek][0].AddDays(-7), r[DateRangeTypes.InWeek][0]], r[DateRangeTypes.LastWeek]);
        Assert.Equal([new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, 1).AddMonths(1)], r[DateRangeTypes.InMonth]);
        Assert.Equal([new DateTime(today.Year, today.Month, 1).AddMonths(-1), new DateTime(today.Year, today.Month, 1)], r[DateRangeTypes.LastMonth]);
        Assert.Equal([new DateTime(today.Year, 1, 1), new DateTime(today.Year + 1, 1, 1)], r[DateRangeTypes.InYear]);
        Assert.Equal([new DateTime(today.Year - 1, 1, 1), new DateTime(today.Year, 1, 1)], r[DateRangeTypes.LastYear]);
        // The offset is minutes with the opposite sign, -840 meaning UTC+14, and the start is the
        // local midnight shifted back to UTC; e.g. at 12:00 UTC it is 02:00 next day at UTC+14,
        // whose midnight is 10:00 UTC today.
        foreach (var offset in new[] { -840, 720 }) // 至少其一的本地日期与UTC日期不同
            Assert.Equal(DateTime.UtcNow.AddMinutes(-offset).Date.AddMinutes(offset), DateRangeTypes.Today.GetDateRange(offset)[0]);
        // A value outside the enum throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => ((DateRangeTypes)99).GetDateRange());
    }

    [Fact]
    public void SlicesForEachType()
    {
        // Each list starts at the start stamp itself and adds every period start up to the end,
        // the end day included for days; 3 January 2024 is a Wednesday, so the Sundays 7 and 14
        // follow, and 21 lies past 20.
        Assert.Equal([Stamp(2024, 1, 1), Stamp(2024, 1, 2), Stamp(2024, 1, 3)], DateSliceTypes.Day.GetDatesBySlice(Stamp(2024, 1, 1), Stamp(2024, 1, 3)));
        Assert.Equal([Stamp(2024, 1, 3), Stamp(2024, 1, 7), Stamp(2024, 1, 14)], DateSliceTypes.Week.GetDatesBySlice(Stamp(2024, 1, 3), Stamp(2024, 1, 20)));
        // Month and year slices likewise begin at the start day and then at each first of the
        // month or of January.
        Assert.Equal([Stamp(2024, 1, 15), Stamp(2024, 2, 1), Stamp(2024, 3, 1)], DateSliceTypes.Month.GetDatesBySlice(Stamp(2024, 1, 15), Stamp(2024, 3, 10)));
        Assert.Equal([Stamp(2023, 6, 1), Stamp(2024, 1, 1)], DateSliceTypes.Year.GetDatesBySlice(Stamp(2023, 6, 1), Stamp(2024, 3, 1)));
    }

    [Fact]
    public async Task Statistics()
    {
        // An empty list of types yields one entry for All with null bounds.
        var all = new List<DateRangeTypes>().StatisticsByDateRange((type, start, end) => (type, start, end));
        Assert.Equal((DateRangeTypes.All, (DateTime?)null, (DateTime?)null), all[DateRangeTypes.All]);
        var today = DateTime.UtcNow.Date;
        // The delegate receives each range's start, so today and yesterday come back in the order
        // given.
        var ranges = await new[] { DateRangeTypes.Today, DateRangeTypes.Yesterday }.StatisticsByDateRangeAsync((type, start, end) => Task.FromResult(start));
        Assert.Equal([today, today.AddDays(-1)], ranges.Values);

        // Each stamped value is summed into the slice whose span holds it: 20 and 31 January give
        // 1+2=3, February has none so 0, and 5 March gives 4; the keys are the slice starts.
        var sums = DateSliceTypes.Month.StatisticsByDateSlice(Stamp(2024, 1, 15), Stamp(2024, 3, 10),
            (start, end) => new Dictionary<long, int> { [Stamp(2024, 1, 20)] = 1, [Stamp(2024, 1, 31)] = 2, [Stamp(2024, 3, 5)] = 4 },
            values => values.Sum());
        Assert.Equal([3, 0, 4], sums.Values);
        Assert.Equal(Stamp(2024, 2, 1), sums.Keys.ElementAt(1));
    }
}
