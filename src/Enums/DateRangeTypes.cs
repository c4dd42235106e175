namespace net.xBei.Enums;

/// <summary>
/// 日期范围
/// </summary>
public enum DateRangeTypes
{
    /// <summary>
    /// Values are implicit and start at 0, so inserting or reordering members shifts every later
    /// number.
    /// </summary>
    All,
    Today,
    Yesterday,
    InWeek,
    LastWeek,
    InMonth,
    LastMonth,
    InYear,
    LastYear,
}

/// <summary>
/// 日期切片
/// </summary>
public enum DateSliceTypes
{
    Day,
    Week,
    Month,
    Year,
}
