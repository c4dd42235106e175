/*
 * Tests the per-country phone and postal code checks of the shipping helpers, along with the regex
 * extension methods. The cases fix which countries have rules and what an unknown country or blank
 * input returns. They also fix the message given when a check fails.
 */
using System.Text.RegularExpressions;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class ValidationTests
{
    [Fact]
    public void PhonesByCountry()
    {
        // US numbers may carry +1, dashes, spaces and an extension; letters or too few digits
        // fail.
        Assert.True(ShippingHelper.IsValidPhone("US", "+1 555-123-4567 ext. 12", out _));
        Assert.False(ShippingHelper.IsValidPhone("US", "555-12a", out var msg));
        Assert.False(ShippingHelper.IsValidPhone("US", "1", out _));
        Assert.Equal("号码错误，10位数字（可以分段）", msg);
        Assert.True(ShippingHelper.IsValidPhone("CN", "13812345678", out _));
        // A CN mobile must start with 1 and have 11 digits.
        Assert.False(ShippingHelper.IsValidPhone("CN", "23812345678", out msg));
        Assert.Equal("电话号码必须是1开头的11位数", msg);
        // Any JP number passes these cases, while a DE number must use the leading +country form.
        Assert.True(ShippingHelper.IsValidPhone("JP", "anything", out _));
        Assert.True(ShippingHelper.IsValidPhone("DE", "+49 30 1234", out _));
        Assert.False(ShippingHelper.IsValidPhone("DE", "030-1234", out _));
        // An empty country code fails with the generic message.
        Assert.False(ShippingHelper.IsValidPhone("", "1", out msg));
        Assert.Equal("国家代码或者电话号码错误", msg);
    }

    [Fact]
    public void ZipsByCountry()
    {
        // Expected to pass: CN accepts an empty zip, GB accepts lower case, and SE and the unknown
        // ZZ accept anything.
        foreach (var (country, zip) in new[] { ("US", "12345-1234"), ("JP", "123-4567"), ("CN", ""), ("CA", "V0T 1H0"), ("GB", "GIR 0AA"), ("GB", "ec1a 1hq"), ("FR", "987"), ("NL", "1234 AB"), ("SE", "x"), ("ZZ", "x") })
            Assert.True(ShippingHelper.IsValidZip(country, zip, out _), country + zip);
        // Expected to fail: CA requires upper case, and LT rejects a bare 5-digit code.
        foreach (var (country, zip) in new[] { ("US", "1234"), ("JP", "1234567"), ("CN", "12345"), ("CA", "v0t 1h0"), ("GB", "1M34 4AB"), ("GB", "EC1A 1HQx"), ("FR", "1234"), ("LT", "04340") })
            Assert.False(ShippingHelper.IsValidZip(country, zip, out _), country + zip);
        // Only the message for a 4-digit DE code is checked here.
        ShippingHelper.IsValidZip("DE", "1234", out var msg);
        Assert.Equal("德国邮政编码由5位数字组成，例如：26133", msg);
        Assert.False(ShippingHelper.IsValidZip(" ", "1", out msg));
        Assert.Equal("国家代码或者邮编错误", msg);
    }

    [Fact]
    public void RegexHelpers()
    {
        // The bool argument makes matching case-insensitive; without it matching is
        // case-sensitive.
        Assert.True("ABC".IsMatch("^abc$", true));
        Assert.False("ABC".IsMatch("^abc$"));
        Assert.True(new Regex(@"(\d+)").IsMatch("a12", out Match match));
        Assert.Equal("12", match.Groups[1].Value);
        Assert.True(new Regex(@"\d").IsMatchs("a1b2", out var matches));
        Assert.Equal(2, matches.Count);
        // The array form succeeds if any pattern matches.
        Assert.True("Hello World".IsMatch(["world", "x"], true));
        Assert.False("Hello World".IsMatch(["world", "x"]));
    }
}
