using Microsoft.Extensions.DependencyInjection;
using net.xBei.Helper;

namespace WebApi.Library.Tests;

public class IpAddressHelperTests
{
    [Fact]
    public void RegionComesFromTheRangeHoldingTheAddress()
    {
        var db = Path.GetTempFileName();
        // Each line is start|end|country|province|city|ISP, and the end address belongs to its
        // range.
        File.WriteAllLines(db, ["1.0.1.0|1.0.3.255|中国|福建|福州|电信", "203.0.113.0|203.0.113.255|美国|加州|山景城|谷歌"]);
        new ServiceCollection().SetupIpTools(db);

        Assert.Equal("中国-福建-福州-电信", IpAddressHelper.GetRegionByIpAddress("1.0.3.255"));
        Assert.Equal("美国-加州-山景城-谷歌", IpAddressHelper.GetRegionByIpAddress("203.0.113.8"));
        Assert.Equal("", IpAddressHelper.GetRegionByIpAddress("1.0.4.0"));
        // An IPv4-mapped IPv6 address is looked up as its IPv4 address. Other IPv6 addresses and
        // unparsable text give "".
        Assert.Equal("中国-福建-福州-电信", IpAddressHelper.GetRegionByIpAddress("::ffff:1.0.2.1"));
        Assert.Equal("", IpAddressHelper.GetRegionByIpAddress("2001:db8::100:201"));
        Assert.Equal("", IpAddressHelper.GetRegionByIpAddress("not an address"));
        File.Delete(db);
    }
}
