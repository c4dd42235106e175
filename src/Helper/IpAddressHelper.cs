/*
 * Looks up a region string for an IP address through IPTools and configures that library's
 * database paths.
 */
using System;
using System.Net;

using IPTools.Core;

using Microsoft.Extensions.DependencyInjection;

namespace net.xBei.Helper
{
    public static class IpAddressHelper
    {
        public static string GetRegionByIpAddress(this IPAddress iPAddress)
        {
            if (iPAddress is null) return string.Empty;
            // IPv4 addresses mapped into IPv6 are converted back to IPv4 text before lookup.
            return GetRegionByIpAddressString(iPAddress.IsIPv4MappedToIPv6 ? iPAddress.MapToIPv4().ToString() : iPAddress.ToString());
        }
        public static string GetRegionByIpAddress(string ipstring)
            => IPAddress.TryParse(ipstring, out var ipAddress)
                ? ipAddress.GetRegionByIpAddress()
                : string.Empty;
        private static string GetRegionByIpAddressString(string ipstring)
        {

            try
            {
                var ipInfo = IpTool.Search(ipstring);
                if (ipInfo is null)
                {
                    return string.Empty;
                }
                // A result whose Country differs from the one named in the check is looked up
                // again in the international database when that searcher exists. The new result is
                // also printed as indented JSON.
                if (!"中国".Equals(ipInfo.Country) && IpTool.IpAllSearcher is not null)
                {
                    ipInfo = IpTool.IpAllSearcher.SearchWithI18N(ipstring);
                    System.Console.WriteLine(ipInfo.ToJson(true));
                }
                // Joins the four fields with hyphens. Any exception during lookup yields an empty
                // string.
                return $"{ipInfo.Country}-{ipInfo.Province}-{ipInfo.City}-{ipInfo.NetworkOperator}";
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Only writes static IpToolSettings and never touches services. A null useMemoryCache
        /// turns memory loading off, and blank paths keep the current settings.
        /// </summary>
        public static void SetupIpTools(this IServiceCollection services, string ChinaDbPath, string InternationalDbPath = null, bool? useMemoryCache = true)
        {
            IpToolSettings.LoadInternationalDbToMemory = useMemoryCache ?? false;
            if (!string.IsNullOrWhiteSpace(ChinaDbPath))
            {
                IpToolSettings.ChinaDbPath = ChinaDbPath;
            }
            if (!string.IsNullOrWhiteSpace(InternationalDbPath))
            {
                IpToolSettings.InternationalDbPath = InternationalDbPath;
            }
        }
    }
}
