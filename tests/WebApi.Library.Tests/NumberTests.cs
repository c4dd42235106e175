using System.Globalization;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class NumberTests
{
    enum Color { Red = 1, Blue = 2 }

    [Fact]
    public void NumbersFromEachType()
    {
        // Fractions are cut toward zero (5.9 gives 5). Text that is not a number, and null, give
        // the default.
        Assert.Equal([12, 3, 4, 5, 5, 6, 7, 9, -1, -1], new object?[] { "12", 3u, 4, 5ul, 5.9f, 6.9d, 7.9m, 9L, "x", null }.Select(o => o.GetInt(-1)));
        Assert.Equal([9000000000L, 2, 2, -1], new object[] { "9000000000", 2.7d, 2u, new object() }.Select(o => o.GetLong(-1)));
        Assert.Equal([1.5m, 2.25m, 3m, -1m], new object[] { "1.5", 2.25d, 3L, DateTime.Now }.Select(o => o.GetDecimal(-1)));
        // At most two decimals, with trailing zeros dropped: 3f gives "3".
        Assert.Equal(("3.14", "3"), (3.14159f.ToString(2), 3f.ToString(2)));
        // Values outside the int range give the default instead of wrapping.
        Assert.Equal([-1, -1, -1], new object[] { 3000000000u, 5000000000L, 5000000000ul }.Select(o => o.GetInt(-1)));
        Assert.Equal(-1, ((object)ulong.MaxValue).GetLong(-1));
        var culture = CultureInfo.CurrentCulture;
        // Formatting follows the current culture. The finally block restores it so other tests
        // keep theirs.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.Equal("3,14", 3.14159f.ToString(2)); }
        finally { CultureInfo.CurrentCulture = culture; }
        // 5e9 counts as an integer even though it is outside the int range.
        Assert.Equal((true, false, false, true), (5e9.IsInteger(), 5e9.IsNotInteger(), 2.5.IsInteger(), 2.5.IsNotInteger()));
        Assert.True(6.HasFlag(4));
        Assert.False(6.HasFlag(1));
    }

    [Fact]
    public void RoundingGoesAwayFromZero()
    {
        // Two digits by default, and midpoints round away from zero: 2.345 gives 2.35, 0.125f
        // gives 0.13.
        Assert.Equal((2.35m, -2.35m, 3d, 0.13f), (2.345m.Round(), (-2.345m).Round(), 2.5d.Round(0), 0.125f.Round()));
        Assert.Null(((decimal?)null).Round());
        Assert.Equal((3d, 3m), (2.1d.Ceiling(), 2.1m.Ceiling()));
    }

    [Fact]
    public void UnitsConvertBothWays()
    {
        Assert.Equal(2.2046m, 1m.KilogramToPound().Round(4));
        Assert.Equal(0.45359237m, 1m.PoundToKilogram());
        Assert.Equal(453.59237m, 1m.PoundToGram());
        Assert.Equal(1m, 453.59237m.GramToPound());
        // The factor used is 2.539999918, and the reverse conversions come back to exactly 1 with
        // it.
        Assert.Equal(2.539999918m, 1m.InchToCentimeter());
        Assert.Equal(1m, 2.539999918m.CentimeterToInch());
        Assert.Equal(1m, 25.39999918m.MillimeterToInch());
        Assert.Equal(1m, 0.02539999918m.MeterToInch());
    }

    [Fact]
    public void BooleansAndEnums()
    {
        // "yes" is false, nonzero numbers are true, and any other object is true.
        Assert.Equal([false, true, false, false, true, false, true, true, false, true], new object?[] { null, "True", "yes", 0, 2L, 0d, 0.1m, new object(), false, true }.Select(o => o!.GetBoolean()));
        Assert.Equal((true, false, true), ("Blue".IsEnum<Color>(), "Green".IsEnum<Color>(), 1.IsEnum<Color>()));
        Assert.Equal("Blue", Color.Blue.GetName());
        // Names match without regard to case. An unknown name or null gives the fallback.
        Assert.Equal((Color.Blue, Color.Red, Color.Blue, Color.Red), ("blue".GetEnum(Color.Red), "green".GetEnum(Color.Red), 2.GetEnum(Color.Red), ((int?)null).GetEnum(Color.Red)));
    }
}
