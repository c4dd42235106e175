/*
 * Extension methods for HttpRequest. They test for a local host, read headers and form files,
 * parse the User-Agent with UAParser, compare host names, and read typed query values with
 * defaults. Each HttpRequest query overload delegates to the matching IQueryCollection method.
 * Those methods all read the raw value through GetQueryValue, which returns an empty string rather
 * than null. Parsing then falls back to the supplied default, or to 0 or false.
 */
using Microsoft.AspNetCore.Http;
using net.xBei.Helper;
using System.Linq;
using UAParser;

namespace net.xBei.WebApi.Helper
{
    public static class RequestHelper
    {
        /// <summary>
        /// If the raw User-Agent contains any of these markers, GetDevice reports the fixed name
        /// "IxsatiaApiTool" instead of the parsed agent.
        /// </summary>
        static readonly string[] ZendavikDeviceList = ["ZendavikOrderTools", "IxsatiaApiTool"];

        public static bool IsLocal(this HttpRequest request)
        {
            return (request.Host.HasValue && request.Host.Host == "127.0.0.1")
                || (request.Host.HasValue && request.Host.Host.ToLower() == "localhost");
        }

        public static string GetHeader(this HttpRequest request, string name, string dv)
        {
            return request.Headers.TryGetValue(name, out var val) ? val.ToString() : dv;
        }

        public static int GetHeader(this HttpRequest request, string name, int dv)
        {
            return request.Headers.TryGetValue(name, out var val) ? val.ToString().GetInt(dv) : dv;
        }

        public static IFormFileCollection? GetFiles(this HttpRequest request)
        {
            // Returns null unless the request declares a positive Content-Length and a form
            // content type. A request without a Content-Length header also gets null.
            return request.ContentLength > 0 && request.HasFormContentType ? request.Form.Files : null;
        }

        /// <summary>
        /// 解析客户端信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static ClientInfo? GetClientInfo(this HttpRequest request)
        {
            var ua = GetHeader(request, "User-Agent", string.Empty);
            if (string.IsNullOrWhiteSpace(ua))
                return null;
            // A missing or blank User-Agent returns null before a parser is fetched. Otherwise the
            // parser is obtained on every call.
            var parser = Parser.GetDefault();
            return parser.Parse(ua);
        }

        /// <summary>
        /// The request argument is not used; the supplied ua string is parsed as in GetClientInfo.
        /// </summary>
        public static ClientInfo? ParseUserAgent(this HttpRequest request, string ua)
        {
            if (string.IsNullOrWhiteSpace(ua))
                return null;
            var parser = Parser.GetDefault();
            return parser.Parse(ua);
        }

        public static string GetDevice(this ClientInfo info)
        {
            return info == null
                ? string.Empty
                : ZendavikDeviceList.Any(s => info.String.Contains(s)) ? "IxsatiaApiTool" : info.UA.ToString();
        }

        #region query

        public static bool HostIsEquals(this HttpRequest request, string uri)
        {
            return request.Host.IsEquals(uri);
        }

        public static bool IsEquals(this HostString host, string uri)
        {
            // A relative uri is accepted by TryCreate but fails the IsAbsoluteUri check, so the
            // result is false.
            return host.HasValue
                && Uri.TryCreate(uri, UriKind.RelativeOrAbsolute, out var result)
                && IsEquals(host, result);
        }

        public static bool IsEquals(this HostString host, Uri uri)
        {
            // Only host names are compared, ignoring case. Ports, schemes and paths play no part.
            return uri.IsAbsoluteUri && host.Host.Equals(uri.Host, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetQueryValue(this HttpRequest request, string name, string? dv = null)
        {
            return request.Query.GetQueryValue(name, dv);
        }

        public static int GetIntFromQuery(this HttpRequest request, string name, int? dv = default)
        {
            return request.Query.GetIntFromQuery(name, dv);
        }

        public static long GetLongFromQuery(this HttpRequest request, string name, long? dv = default)
        {
            return request.Query.GetLongFromQuery(name, dv);
        }

        public static float GetFloatFromQuery(this HttpRequest request, string name, float? dv = default)
        {
            return request.Query.GetFloatFromQuery(name, dv);
        }

        public static bool GetBooleanFromQuery(this HttpRequest request, string name, bool? dv = null)
        {
            return request.Query.GetBooleanFromQuery(name, dv);
        }

        public static string GetQueryValue(this IQueryCollection query, string name, string? dv = null)
        {
            // When the key is present, only its first value is used. A missing key falls back to
            // dv, and a null dv becomes an empty string.
            var value = query.TryGetValue(name, out var values) ? values.First() : dv;
            value ??= string.Empty;
            return value;
        }

        public static int GetIntFromQuery(this IQueryCollection query, string name, int? dv = default)
        {
            // A missing or unparseable value returns dv, or 0 when dv is null. For example, "abc"
            // and an absent key both give the default.
            return int.TryParse(query.GetQueryValue(name), out var val) ? val : dv ?? 0;
        }

        public static long GetLongFromQuery(this IQueryCollection query, string name, long? dv = default)
        {
            return long.TryParse(query.GetQueryValue(name), out var val) ? val : dv ?? 0;
        }

        public static float GetFloatFromQuery(this IQueryCollection query, string name, float? dv = default)
        {
            // float.TryParse without a format provider uses the current culture's decimal
            // separator.
            return float.TryParse(query.GetQueryValue(name), out var val) ? val : dv ?? 0;
        }

        /// <summary>
        /// The checks run in this order: blank gives the default, then "true"/"false", then yes/on,
        /// then no/off, then integers, where any nonzero value is true. For example, "2" gives
        /// true, "0" gives false, and "maybe" gives dv, or false.
        /// </summary>
        public static bool GetBooleanFromQuery(this IQueryCollection query, string name, bool? dv = null)
        {
            string str = query.GetQueryValue(name);
            if (string.IsNullOrWhiteSpace(str))
            {
                return dv ?? false;
            }

            if (bool.TryParse(str, out var val))
            {
                return val;
            }

            if (str.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || str.Equals("on", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (str.Equals("no", StringComparison.OrdinalIgnoreCase)
                || str.Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (int.TryParse(str, out var iVal))
            {
                return iVal != 0;
            }

            return dv ?? false;
        }

        #endregion
    }
}
