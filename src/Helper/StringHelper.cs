/*
 * String helpers: masking part of a string, substituting a default for blank input, decoding byte
 * buffers into text or into a deserialized object, a suffix test against a list, and format checks
 * for email, mobile numbers and ASCII-only passwords.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace net.xBei.Helper
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public static class StringHelper
    {
        #region 验证 Verify
        /// <summary>
        /// 给一个掩码
        /// </summary>
        /// <param name="s">原字符串</param>
        /// <param name="begin">起始下标(开始***)</param>
        /// <param name="length">掩码长度</param>
        /// <returns>*掩码▎</returns>
        public static string Mask(this string s, int begin, int length)
        {
            // s[..begin] keeps the characters before the mask. begin + length must not exceed
            // s.Length, or the Substring call below throws. For example, "13812345678".Mask(3, 4)
            // gives "138" + "****" + "5678" = "138****5678".
            var left = s[..begin];
            var right = "".PadLeft(length, '*');
            var end = begin + length;
            return left + right + s.Substring(end, s.Length - end);
        }

        /// <summary>
        /// 如果为Null,或者空 返回默认值
        /// </summary>
        /// <param name="input">数据</param>
        /// <param name="dv">默认值</param>
        /// <returns></returns>
        public static string Get(this string? input, string dv)
            => string.IsNullOrWhiteSpace(input) ? dv : input!;

        public static string GetMessage(this ReadOnlyMemory<byte> body, Encoding encoding)
            => encoding.GetString(body.ToArray());
        /// <summary>
        /// Legacy code-page names such as "gb2312" resolve only after
        /// TextEncodingHelper.RegisterProvider has been called.
        /// </summary>
        public static string GetMessage(this ReadOnlyMemory<byte> body, string encodingName = "utf-8")
            => Encoding.GetEncoding(encodingName).GetString(body.ToArray());
        public static string GetMessage(this ReadOnlyMemory<byte> body)
            => Encoding.UTF8.GetString(body.ToArray());
        /// <summary>
        /// The parameterless overload is chosen, so the body is decoded as UTF-8, and the text and
        /// dv are passed to JsonHelper.TryDeserialize.
        /// </summary>
        public static T GetMessage<T>(this ReadOnlyMemory<byte> body, T dv = default!)
            => JsonHelper.TryDeserialize(body.GetMessage(), dv)!;

        /// <summary>
        /// 如果以集合中的任何项结尾
        /// </summary>
        /// <param name="str"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool EndsWithAny(this string str, IEnumerable<string> list)
            => list.Any(s => str.EndsWith(s, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// 验证电子邮箱
        /// </summary>
        /// <param name="email">电子邮箱</param>
        /// <returns></returns>
        public static bool VerifyEmail(this string email)
        {
            const string VERIFY_EMAIL = @"^[a-zA-Z0-9_.+-]+@[a-zA-Z0-9_-]+(\.[a-zA-Z0-9_-]+)+$";
            return Regex.IsMatch(email, VERIFY_EMAIL);
        }

        /// <summary>
        /// 验证手机格式
        /// </summary>
        /// <param name="mobile">手机号</param>
        /// <returns></returns>
        public static bool VerifyMobile(this string mobile)
        {
            // This requires exactly 11 digits with no check on the leading digit, unlike
            // ShippingHelper.IsValidCnPhone, which also requires a leading "1".
            const string VERIFY_MOBILE = @"^\d{11}$";
            return Regex.IsMatch(mobile, VERIFY_MOBILE);
        }

        /// <summary>
        /// 密码安全
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool VerifyPassword(this string password)
        {
            // 检查是否仅包含ASCII字符
            foreach (char c in password)
            {
                // Only characters 1 through 127 are allowed, so '\0' or 'é' returns false. An
                // empty string returns true because the loop never runs.
                if (c <= 0 || c > 127) return false; // 如果有非ASCII字符，返回false
            }

            // 如果所有检查都通过，则返回true
            return true;
        }
        #endregion
    }
}
