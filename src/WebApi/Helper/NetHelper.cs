/*
 * Finds the client IP of a request and converts and compares IPv4 addresses. The request lookup
 * checks the X-Real-IP header, then the first entry of X-Forwarded-For, then the socket's remote
 * address. The two lookup variants differ in how they treat an unparseable header value. Ip2Long
 * and Long2Ip convert between dotted IPv4 text and a 32-bit number held in a long. IpAddressEquals
 * compares addresses through Ip2Long.
 */
using Microsoft.AspNetCore.Http;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace net.xBei.WebApi.Helper;

public static class NetHelper
{
    private static readonly Regex regexIpV4 = new Regex(@"^([12]{0,1}\d{1,2}.){3}[12]{0,1}\d{1,2}$", RegexOptions.Compiled);

    public static IPAddress? GetIpAddress(this HttpRequest httpRequest)
    {
        IPAddress? address = null;
        //nginx
        if (httpRequest.Headers.TryGetValue("X-Real-IP", out var realRemoteIps))//取x-real-ip标头值
        {
            // Without a predicate, FirstOrDefault takes only the first header value. If that value
            // does not parse, address stays null and the next source is tried.
            address = realRemoteIps.Select(x =>
            {
                return IPAddress.TryParse(x, out var addr) ? addr : null;
            }).FirstOrDefault();
        }
        if (address == null)
        {
            if (httpRequest.Headers.TryGetValue("X-Forwarded-For", out var forwardIps))
            {
                address = forwardIps.Select(x =>
                {
                    return IPAddress.TryParse(x?.Split(',')[0].Trim(), out var addr) ? addr : null;
                }).FirstOrDefault();//不为空取X-Forwarded-For标头值的第一个IP地址
            }
            if (address == null)
            {
                // The socket address is the last resort and can itself be null.
                address = httpRequest.HttpContext.Connection.RemoteIpAddress;//用最广义的RemoteIpAddress
            }
        }
        return address;
    }

    public static IPAddress? GetIpAddress2(this HttpRequest httpRequest)
    {
        var str = string.Empty;

        if (httpRequest.Headers.TryGetValue("X-Real-IP", out var realRemoteIps))//取x-real-ip标头值
        {
            // This variant skips unparseable values and takes the first header value that does
            // parse.
            str = realRemoteIps.FirstOrDefault(x => IPAddress.TryParse(x, out var _))?.Trim();
        }
        if (IPAddress.TryParse(str, out var address))
        {
            return address;
        }

        if (httpRequest.Headers.TryGetValue("X-Forwarded-For", out var forwardIps))
        {
            // Each X-Forwarded-For value is cut to its first comma-separated entry, and the first
            // entry that parses wins. If none parses, the connection's RemoteIpAddress is
            // returned.
            str = forwardIps.Select(x => x?.Split(',')[0].Trim()).FirstOrDefault(x => IPAddress.TryParse(x, out var _));
        }
        return IPAddress.TryParse(str, out address) ? address : httpRequest.HttpContext.Connection.RemoteIpAddress;
    }

    public static bool IsIpAddress(string str, out IPAddress? address)
    {
        return IPAddress.TryParse(str, out address);
    }

    /// <summary>
    /// 判断字符串是否为IP Address
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static bool IsIpAddressV4(string str)
    {
        // True for plain IPv4 text and for IPv6 addresses that are IPv4-mapped. A null string
        // throws on Trim.
        return IPAddress.TryParse(str.Trim(), out var address)
            && (address.AddressFamily == AddressFamily.InterNetwork || address.IsIPv4MappedToIPv6);
    }

    /// <summary>
    /// 判断字符串是否为IP地址，并转换IPV6编码的ip地址为ipv4地址
    /// 全部转成IPV4地址，以便自己统一识别
    /// </summary>
    /// <param name="str"></param>
    /// <param name="ipAddress"></param>
    /// <returns></returns>
    public static bool IsIpAddressV4(string str, out string ipAddress)
    {
        ipAddress = str;
        if (IPAddress.TryParse(str.Trim(), out var address))
        {
            // Any parseable address returns true. A mapped address is rewritten to dotted IPv4;
            // any other address becomes its canonical text. On failure ipAddress keeps the
            // untrimmed input.
            ipAddress = address.IsIPv4MappedToIPv6
                ? address.MapToIPv4().ToString()
                : address.ToString();
            return true;
        }
        return false;
    }

    /// <summary>
    /// 验证ip地址相等
    /// </summary>
    /// <param name="ip1"></param>
    /// <param name="ip2"></param>
    /// <returns></returns>
    public static bool IpAddressEquals(string ip1, string ip2)
    {
        // False whenever ip1 is not IPv4. Otherwise both sides are reduced to numbers with
        // Ip2Long.
        return IsIpAddressV4(ip1)
            && Ip2Long(ip1) == Ip2Long(ip2);
    }

    public static long Ip2Long(string ipAddress)
    {
        return IsIpAddressV4(ipAddress) ?
            IPAddress.Parse(ipAddress.Trim()).MapToIPv4().ToString()
            .Split('.')
            .Select((s, i) => long.Parse(s) << ((3 - i) * 8))
            .Sum()
            : 0;
    }

    public static string Long2Ip(long ipValue)
    {
        return string.Join('.', new[]
        {
            (byte)((ipValue & 0xFF000000) >> 24),
            (byte)((ipValue & 0x00FF0000) >> 16),
            (byte)((ipValue & 0x0000FF00) >> 8),
            (byte)(ipValue & 0x000000FF),
        });
    }
}
