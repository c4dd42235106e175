/*
 * Supplies an AutoMapper naming convention for underscore-separated names: Split cuts a name at
 * each "_", SplittingExpression matches runs of letters and digits, and ReplaceValue upper-cases a
 * matched run.
 */
using System;
using System.Text.RegularExpressions;

namespace net.xBei.Models.Mapping
{
    public class UpperUnderscoreNamingConvention : AutoMapper.INamingConvention
    {
        public string ReplaceValue(Match match)
        {
            return match.Value.ToUpper();
        }

        public string[] Split(string input)
        {
            return input.Split(SeparatorCharacter);
        }

        public Regex SplittingExpression { get; } = new Regex(@"[\p{Ll}\p{Lu}0-9]+(?=_?)");

        public string SeparatorCharacter => "_";
    }
}
