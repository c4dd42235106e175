/*
 * Extension methods that return URIs with an edited query or path. AddQuery appends pairs through
 * QueryString and keeps any existing key. SetQuery parses the query into a QueryCollection with
 * GetQuery, overwrites keys and rebuilds the string. Uri overloads return a new Uri, while
 * UriBuilder overloads modify and return the builder passed in. EncodePath relies on IsDefaultPort
 * to drop a default port.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;

namespace net.xBei.Helper
{
    public static class UriHelper
    {
        /// <summary>
        /// 清理路径查询字符串
        /// </summary>
        public static Uri ClearQuery(this Uri uri)
        {
            // UriBuilder copies scheme, host, port, path and fragment from the source, so only the
            // query is dropped.
            var builder = new UriBuilder(uri)
            {
                Query = string.Empty
            };

            return builder.Uri;
        }

        public static Uri AddQuery(this Uri uri, string key, string value)
        {
            // QueryString.Add appends even when the key already exists, so adding a=2 to ?a=1
            // gives ?a=1&a=2.
            var builder = new UriBuilder(uri)
            {
                Query = QueryString.FromUriComponent(uri).AddQuery(key, value).ToString()
            };

            return builder.Uri;
        }

        public static Uri AddQuery(this Uri uri, IDictionary<string, string> dict)
        {
            var builder = new UriBuilder(uri)
            {
                Query = QueryString.FromUriComponent(uri).AddQuery(dict).ToString()
            };

            return builder.Uri;
        }

        public static UriBuilder AddQuery(this UriBuilder builder, string key, string value)
        {
            builder.Query = QueryString.FromUriComponent(builder.Uri).AddQuery(key, value).ToString();

            return builder;
        }

        public static UriBuilder AddQuery(this UriBuilder builder, IDictionary<string, string> dict)
        {
            builder.Query = QueryString.FromUriComponent(builder.Uri).AddQuery(dict).ToString();

            return builder;
        }

        public static QueryString AddQuery(this QueryString qs, string key, string value)
        {
            return qs.Add(key, value);
        }


        public static string SetQuery(this string uriStr, IEnumerable<KeyValuePair<string, string>> query)
        {
            // Only absolute addresses pass; a relative or unparsable string throws
            // ArgumentException instead of being returned.
            if (!(Uri.TryCreate(uriStr, UriKind.RelativeOrAbsolute, out var uri) && uri.IsAbsoluteUri))
                throw new ArgumentException("无效的地址", nameof(uriStr));

            return uri.SetQuery(query).AbsoluteUri;
        }
        public static Uri SetQuery(this Uri uri, IEnumerable<KeyValuePair<string, string>> query)
        {
            // Existing pairs are parsed, matching keys are overwritten and the rest kept, then
            // QueryString.Create re-encodes all of them.
            var builder = new UriBuilder(uri)
            {
                Query = QueryString.Create(uri.GetQuery().SetQuery(query)).ToString()
            };

            return builder.Uri;
        }


        public static Uri SetQuery(this Uri uri, string key, string value)
        {
            var builder = new UriBuilder(uri)
            {
                Query = QueryString.Create(uri.GetQuery().SetQuery(key, value)).ToString()
            };

            return builder.Uri;
        }

        public static Uri SetQuery(this Uri uri, string key, int value) => uri.SetQuery(key, value.ToString());


        public static QueryCollection GetQuery(this Uri uri)
        {
            var originalQuery = QueryString.FromUriComponent(uri);
            // Strips a leading '?', splits on '&' into pairs and each pair on '='; with no query
            // there are no pairs and the collection is empty.
            var keyValuePairs = (originalQuery.HasValue ? (originalQuery.Value.StartsWith('?') ? originalQuery.Value[1..] : originalQuery.Value).Split("&").Select(s => s.Split("=")).ToArray() : Array.Empty<string[]>());

            var queryDict = new Dictionary<string, StringValues>();
            foreach (var param in keyValuePairs)
            {
                var key = Uri.UnescapeDataString(param[0]);
                // A key written without '=' gets an empty value instead of being skipped.
                var value = param.Length > 1 ? Uri.UnescapeDataString(param[1]) : string.Empty;

                // The first occurrence of a key creates its entry; later pairs with that key are
                // folded into the same entry, not added as a new one.
                if (!queryDict.ContainsKey(key))
                {
                    queryDict.Add(key, value);
                }
                else
                {
                    queryDict[key] += value;
                }
            }

            return new QueryCollection(queryDict);
        }

        public static QueryCollection SetQuery(this QueryCollection qc, string key, StringValues value)
        {
            // Works on a copy, so the collection passed in stays unchanged and a new one is
            // returned.
            var newQc = qc.ToDictionary(k => k.Key, k => k.Value);

            if (!newQc.TryAdd(key, value))
            {
                newQc[key] = value;
            }

            return new QueryCollection(newQc);
        }

        public static QueryCollection SetQuery(this QueryCollection qc, IEnumerable<KeyValuePair<string, string>> query)
        {
            foreach (var q in query)
            {
                // Each pair rebuilds the collection, so for repeated input keys the last one wins:
                // a=1 then a=2 leaves a=2.
                qc = qc.SetQuery(q.Key, q.Value);
            }

            return qc;
        }

        public static QueryString AddQuery(this QueryString qs, IDictionary<string, string> dict)
        {
            var keyValues = dict.Select(i => new KeyValuePair<string, string>(i.Key, i.Value));
            return qs.Add(QueryString.Create(keyValues));
        }

        /// <summary>
        /// URL编码保字符
        /// </summary>
        public static string EncodePath(this string url)
        {
            if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out Uri uri))
                return url;

            // Absolute addresses use their decoded LocalPath and relative ones the whole string.
            // Each '/' segment is path-encoded, then every '+' becomes %2b, so a+b becomes a%2bb.
            string encodedPath = (uri.IsAbsoluteUri ? uri.LocalPath : url).Split('/').Select(pathPart => HttpUtility.UrlPathEncode(pathPart).Split('+').JoinBy("%2b")).JoinBy('/');

            if (!uri.IsAbsoluteUri) return encodedPath;
            UriBuilder builder = new(uri);
            builder.Port = uri.IsDefaultPort(out _) ? -1 : uri.Port;
            builder.Path = encodedPath;
            return builder.ToString();
        }

        /// <summary>
        /// 判断是不是常用的一些端口
        /// </summary>
        /// <param name="defaultPort">默认端口</param>
        public static bool IsDefaultPort(this Uri uri, out int defaultPort)
        {
            if (uri.Scheme == Uri.UriSchemeFtp)
            {
                defaultPort = 21;
                return 21 == uri.Port;
            }
            else if (uri.Scheme == Uri.UriSchemeHttp)
            {
                defaultPort = 80;
                return 80 == uri.Port;
            }
            else if (uri.Scheme == Uri.UriSchemeHttps)
            {
                defaultPort = 443;
                return 443 == uri.Port;
            }
            else if (uri.Scheme == Uri.UriSchemeNntp)
            {
                defaultPort = 119;
                return 119 == uri.Port;
            }

            defaultPort = -1;
            return false;
        }

        /// <summary>
        /// 转成Uri
        /// </summary>
        public static Uri ToUri(this string url)
        {
            // Any construction failure, including null input, turns into a null return, so callers
            // must check for null.
            try
            {
                return new Uri(url, UriKind.RelativeOrAbsolute);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
