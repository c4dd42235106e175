/*
 * Wraps System.Text.Json deserialization so that blank input or parse failures yield false,
 * default or a fallback value instead of exceptions. Also offers serialization shortcuts.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace net.xBei.Helper
{
    /// <summary>
    /// json操作帮助类
    /// </summary>
    public static class JsonHelper
    {
        public static T TryDeserialize<T>(this string content)
        {
            // Both branches return value, which is default for T whenever parsing fails or the
            // input is blank.
            return content.TryDeserialize<T>(out var value) ? value : value;
        }
        public static T TryDeserialize<T>(this string content, T dv)
        {
            // A null result makes the try fail, so dv is returned for it as well.
            return content.TryDeserialize<T>(out var value) ? value ?? dv : dv;
        }

        /// <summary>
        /// True only for a non-null result. Exceptions from the serializer are caught and reported
        /// as false, with value set to default.
        /// </summary>
        public static bool TryDeserialize<T>(this string content, [NotNullWhen(true)]out T value)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                value = default;
                return false;
            }
            try
            {
                value = JsonSerializer.Deserialize<T>(content);
            }
            catch
            {
                value = default;
                return false;
            }
            return value is not null;
        }

        public static async Task<T> TryDeserializeAsync<T>(this Task<string> content, T dv)
        {
            var (success, value) = await content.TryDeserializeAsync<T>();
            return success && value is not null ? value : dv;
        }
        public static async Task<(bool,T)> TryDeserializeAsync<T>(this Task<string> content)
        {
            T value = default;
            // ConfigureAwait(false) resumes off the caller's context. As with the synchronous try
            // method, success is reported only for non-null results.
            var json = await content.ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(json))
            {
                return (false, value);
            }
            try
            {
                value = JsonSerializer.Deserialize<T>(json);
                return (value is not null, value);
            }
            catch
            {
                return (false, value);
            }
        }

        public static string SerializeObject(this object data, bool indented = false) => JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = indented, });
        /// <summary>
        /// Unlike SerializeObject, the relaxed encoder leaves non-ASCII text, such as Chinese
        /// characters, and HTML-sensitive characters unescaped in the output.
        /// </summary>
        public static string ToJson(this object data, bool indented = false) => JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, });
        /// <summary>
        /// Awaits the task first and serializes its result with the default encoder.
        /// </summary>
        public static async Task<string> ToJsonAsync<Tin>(this Task<Tin> data, bool indented = false) => JsonSerializer.Serialize(await data, new JsonSerializerOptions { WriteIndented = indented, });
    }
}
