using System;

namespace net.xBei.Helper
{
    /// <summary>
    /// <para>数字工具</para>
    /// </summary>
    public static class NumberHelper
    {
        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="num"></param>
        /// <param name="radix"></param>
        /// <returns></returns>
        public static decimal Round(this decimal num, int radix = 2)
            => Math.Round(num, radix, MidpointRounding.AwayFromZero);

        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="num"></param>
        /// <param name="radix"></param>
        /// <returns></returns>
        public static decimal? Round(this decimal? num, int radix = 2)
            => num.HasValue ? Math.Round(num.Value, radix, MidpointRounding.AwayFromZero) : num;

        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="num"></param>
        /// <param name="radix"></param>
        /// <returns></returns>
        public static double Round(this double num, int radix = 2)
            => (double)Round((decimal)num, radix);

        /// <summary>
        /// 四舍五入
        /// </summary>
        /// <param name="num"></param>
        /// <param name="radix"></param>
        /// <returns></returns>
        public static float Round(this float num, int radix = 2)
            => (float)Round((decimal)num, radix);

        /// <summary>
        /// 向上取整
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static double Ceiling(this double v)
            => Math.Ceiling(v);

        /// <summary>
        /// 向上取整
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static double? Ceiling(this double? v)
            => v.HasValue ? Math.Ceiling(v!.Value) : v;

        /// <summary>
        /// 向上取整
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static decimal Ceiling(this decimal v)
            => Math.Ceiling(v);

        /// <summary>
        /// 向上取整
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static decimal? Ceiling(this decimal? v)
            => v.HasValue ? Math.Ceiling(v!.Value) : v;
    }
}
