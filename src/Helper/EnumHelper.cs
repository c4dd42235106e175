/*
 * Extension methods that check and convert between enum members and their string or integer forms.
 * The converters return a caller-supplied default whenever parsing fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace net.xBei.Helper
{
    public static class EnumHelper
    {
        public static  bool IsEnum<EnumType>(this string enumValue) where EnumType : struct
            => !string.IsNullOrWhiteSpace(enumValue) && Enum.IsDefined(typeof(EnumType), enumValue);
        public static  bool IsEnum<EnumType>(this int enumValue) where EnumType : struct 
            => Enum.IsDefined(typeof(EnumType), enumValue);
        public static  string GetName<EnumType>(this EnumType enumValue) where EnumType : struct, Enum
        {
            return Enum.GetName(enumValue) ?? $"{enumValue}";
        }

        /// <summary>
        /// Parsing ignores case, so "red" matches a member named Red. A null or unmatched name
        /// returns dv.
        /// </summary>
        public static EnumType GetEnum<EnumType>(this string enumValue, EnumType dv) where EnumType :struct
            => Enum.TryParse<EnumType>(enumValue, true, out var code) ? code : dv;
        /// <summary>
        /// The int is formatted as text and then parsed. Enum.TryParse accepts numeric strings, so
        /// a value such as 7 converts even when no member is defined as 7.
        /// </summary>
        public static EnumType GetEnum<EnumType>(this int enumValue, EnumType dv) where EnumType : struct
            => Enum.TryParse($"{enumValue}", out EnumType code) ? code : dv;
        public static EnumType GetEnum<EnumType>(this int? enumValue, EnumType dv) where EnumType : struct
            => enumValue.HasValue ? Enum.TryParse($"{enumValue}", out EnumType code) ? code : dv : dv;
    }
}
