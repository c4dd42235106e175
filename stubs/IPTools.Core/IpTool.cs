// Stand-in for the IPTools.Core IP-to-region library, which no registry serves for this framework.
// Its database is a text file of lines "startIp|endIp|Country|Province|City|NetworkOperator" (IPv4, both ends inclusive).
using System.Net;

namespace IPTools.Core;

public static class IpToolSettings
{
    public static string ChinaDbPath { get; set; }
    public static string InternationalDbPath { get; set; }
    public static bool LoadInternationalDbToMemory { get; set; }
}

public class IpInfo
{
    public string Country { get; set; }
    public string Province { get; set; }
    public string City { get; set; }
    public string NetworkOperator { get; set; }
}

public class IpSearcher
{
    private readonly string dbPath;

    public IpSearcher(string dbPath)
    {
        this.dbPath = dbPath;
    }

    public IpInfo Search(string ip)
    {
        var address = ToNumber(ip);
        foreach (var fields in File.ReadLines(dbPath).Select(l => l.Split('|')))
        {
            if (fields.Length == 6 && ToNumber(fields[0]) <= address && address <= ToNumber(fields[1]))
            {
                return new IpInfo { Country = fields[2], Province = fields[3], City = fields[4], NetworkOperator = fields[5] };
            }
        }
        return null;
    }

    public IpInfo SearchWithI18N(string ip) => Search(ip);

    private static uint ToNumber(string ip)
    {
        var bytes = IPAddress.Parse(ip.Trim()).GetAddressBytes();
        if (bytes.Length != 4) throw new FormatException("IPv4 only: " + ip);
        return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
    }
}

public static class IpTool
{
    public static IpInfo Search(string ip) => new IpSearcher(IpToolSettings.ChinaDbPath).Search(ip);

    public static IpSearcher IpAllSearcher => string.IsNullOrWhiteSpace(IpToolSettings.InternationalDbPath)
        ? null
        : new IpSearcher(IpToolSettings.InternationalDbPath);
}
