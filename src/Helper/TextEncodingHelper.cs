/*
 * Registers the code-pages encoding provider so Encoding.GetEncoding can resolve legacy code
 * pages, and decodes "%uXXXX" escape sequences into characters using a source-generated regex.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace net.xBei.Helper
{
    /// <summary>
    /// 编码工具
    /// </summary>
    public static partial class TextEncodingHelper
    {
        /// <summary>
        /// 注册解码器
        /// </summary>
        public static void RegisterProvider()
        {
            // Call this before using GetMessage with a code-page name.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Unicode转字符串
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string Unicode2String(this string source)
        {
            return UnicodeRegex().Replace(source, x =>
            {
                // $1 is the four hex digits, parsed as base 16 into a char: "%u0041" becomes 'A'.
                // The regex ignores case, so "%u00e9" also decodes, and text without escapes is
                // left as it is.
                return string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16));
            });
        }

        /// <summary>
        /// Unicode查找模式
        /// </summary>
        /// <returns></returns>
        [GeneratedRegex(@"%u([0-9A-F]{4})", RegexOptions.Compiled | RegexOptions.IgnoreCase, "zh-CN")]
        private static partial Regex UnicodeRegex();
    }
}
