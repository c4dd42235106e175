/*
 * Extension methods that turn strings and boxed numbers into int, uint, long, ulong, float, double
 * or decimal, falling back to a caller-supplied default when parsing fails or the value does not
 * fit. There is also a float formatter that cuts off extra decimals, a bit-flag test and integer
 * checks for double. The object overloads switch on the runtime type: wider or unsigned integers
 * are range-checked before narrowing, while fractional types are cast directly. The string
 * overloads use TryParse with the current culture.
 */
using System;
using System.Globalization;
using System.Linq;

namespace net.xBei.Helper
{
    /// <summary>
    /// 数学工具
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// 浮点数类型的ToString
        /// </summary>
        /// <param name="num">数值</param>
        /// <param name="radix">小数位数</param>
        /// <returns></returns>
        public static string ToString(this float num, int radix)
        {
            // The separator comes from the current culture because the interpolated string below
            // also formats with the current culture, so a fixed "." would never split under a
            // culture that uses ",".
            var separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            // Splitting gives the integer part and, if present, the fractional digits; for
            // example, 3.14159f formats as "3.14159" and gives ["3", "14159"].
            var ls = $"{num}".Split(separator, StringSplitOptions.RemoveEmptyEntries);
            // With no fractional part (for example "5"), the formatted value is returned
            // unchanged.
            if (ls.Length <= 1) return ls[0];
            // This truncates rather than rounds: "3.14159" with radix 2 gives "3.14". Math.Min
            // keeps the slice in range when radix exceeds the digit count, so "3.5" with radix 4
            // stays "3.5".
            return ls[0] + separator + ls[1][..Math.Min(radix, ls[1].Length)];
        }

        public static uint GetUInt(this string txt, uint dv = 0)
            => uint.TryParse(txt, out var num) ? num : dv;
        public static int GetInt(this string txt, int dv = 0)
            => int.TryParse(txt, out var num) ? num : dv;
        /// <summary>
        /// 根据不同的类型尝试获取int
        /// </summary>
        /// <param name="obj">数据</param>
        /// <param name="dv">默认值</param>
        /// <returns></returns>
        public static int GetInt(this object? obj, int dv = 0)
        {
            if (obj == null) return dv;
            switch (obj)
            {
                // Strings are parsed as integers, so "12.5" gives dv instead of 12.
                case string txt: return int.TryParse(txt, out var num) ? num : dv;
                // An unchecked cast would wrap values above int.MaxValue to negatives, so they
                // return dv instead; for example, 3000000000u gives dv.
                case uint val: return val <= int.MaxValue ? (int)val : dv;
                case int val: return val;
                case ulong val: return val <= int.MaxValue ? (int)val : dv;
                case long val: return val is >= int.MinValue and <= int.MaxValue ? (int)val : dv;
                // The float, double and decimal casts truncate toward zero: 2.9 gives 2 and -2.9
                // gives -2.
                case float val: return (int)val;
                case double val: return (int)val;
                case decimal val: return (int)val;
                // Any other runtime type, bool included, gives dv.
                default: return dv;
            }

        }
        public static ulong GetULong(this string txt, ulong dv = 0)
            => ulong.TryParse(txt, out var num) ? num : dv;
        public static long GetLong(this string txt, long dv = 0)
            => long.TryParse(txt, out var num) ? num : dv;
        public static long GetLong(this object? obj, long dv = 0)
        {
            if (obj == null) return dv;
            switch (obj)
            {
                case string txt: return long.TryParse(txt, out var num) ? num : dv;
                // uint and int widen to long without loss, so only ulong needs a range check.
                case uint val: return val;
                case int val: return val;
                // ulong values above long.MaxValue return dv rather than wrapping negative.
                case ulong val: return val <= long.MaxValue ? (long)val : dv;
                case long val: return val;
                case float val: return (long)val;
                case double val: return (long)val;
                case decimal val: return (long)val;
                default: return dv;
            }
        }
        public static float GetFloat(this string txt, float dv = 0)
            => float.TryParse(txt, out var num) ? num : dv;
        public static double GetDouble(this string txt, double dv = 0)
            => double.TryParse(txt, out var num) ? num : dv;
        public static decimal GetDecimal(this string txt, decimal dv = 0)
            => decimal.TryParse(txt, out var num) ? num : dv;
        public static decimal GetDecimal(this object? obj, decimal dv = 0)
        {
            if (obj == null) return dv;
            switch (obj)
            {
                case string txt: return decimal.TryParse(txt, out var num) ? num : dv;
                // Every integer type converts to decimal without loss, so only strings and
                // unlisted types can fall back to dv here.
                case uint val: return val;
                case int val: return val;
                case ulong val: return val;
                case long val: return val;
                case float val: return (decimal)val;
                case double val: return (decimal)val;
                case decimal val: return val;
                default: return dv;
            }
        }
        /// <summary>
        /// This is true only when every bit of flag is set in num: with num 6 (binary 110), flag 2
        /// gives true and flag 3 gives false. A flag of 0 always gives true.
        /// </summary>
        public static bool HasFlag(this int num, int flag)
            => (num & flag) == flag;

        /// <summary>
        /// double.IsInteger is false for NaN and for both infinities, so IsNotInteger is true for
        /// them.
        /// </summary>
        public static bool IsInteger(this double num)
            => double.IsInteger(num);

        public static bool IsNotInteger(this double num)
            => !double.IsInteger(num);
    }
}
