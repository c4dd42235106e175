using System.ComponentModel.Design;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace net.xBei.Helper
{
    /// <summary>
    /// 单位换算
    /// </summary>
    public static class UnitConverterHelper
    {
        #region 长度
        /// <summary>
        /// 毫米转英寸
        /// </summary>
        /// <param name="millimeter"></param>
        /// <returns></returns>
        public static decimal MillimeterToInch(this decimal millimeter)
            => millimeter / 25.39999918m;

        /// <summary>
        /// 厘米转英寸
        /// </summary>
        /// <param name="centimeter"></param>
        /// <returns></returns>
        public static decimal CentimeterToInch(this decimal centimeter)
            => centimeter / 2.539999918m;

        /// <summary>
        /// 英寸转厘米
        /// </summary>
        /// <param name="inch"></param>
        /// <returns></returns>
        public static decimal InchToCentimeter(this decimal inch)
            => inch * 2.539999918m;

        /// <summary>
        /// 米转英寸
        /// </summary>
        /// <param name="meter"></param>
        /// <returns></returns>
        public static decimal MeterToInch(this decimal meter)
            => meter / 0.02539999918m;

        #endregion

        #region 重量
        /// <summary>
        /// 克转磅
        /// </summary>
        /// <param name="gram"></param>
        /// <returns></returns>
        public static decimal GramToPound(this decimal gram)
            => gram / 453.59237m;

        /// <summary>
        /// 公斤转磅
        /// </summary>
        /// <param name="kg"></param>
        /// <returns></returns>
        public static decimal KilogramToPound(this decimal kg)
            => kg * 1000 / 453.59237m;

        /// <summary>
        /// 磅转克
        /// </summary>
        /// <param name="lb"></param>
        /// <returns></returns>
        public static decimal PoundToGram(this decimal lb) =>
            lb * 453.59237m;

        /// <summary>
        /// Uses the same factor as the gram conversions, scaled by 1000: 1 lb = 0.45359237 kg, so 2
        /// lb gives 0.90718474 kg. The decimal result is not rounded. Callers that need fixed
        /// places can apply NumberHelper.Round, which rounds half away from zero.
        /// </summary>
        public static decimal PoundToKilogram(this decimal lb) =>
            lb * 0.45359237m;
        #endregion
    }
}
