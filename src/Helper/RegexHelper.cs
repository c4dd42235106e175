/*
 * Regex extensions for strings: a pattern test with optional case-insensitivity, match helpers
 * that return the Match or MatchCollection through out parameters, and a substring test against a
 * list of strings.
 */
using System.Text.RegularExpressions;

namespace net.xBei.Helper
{
    public static class RegexHelper
    {
        public static bool IsMatch(this string input, string pattern, bool ignoreCase = false)
        {
            var options = RegexOptions.Compiled;

            if (ignoreCase)
            {
                options |= RegexOptions.IgnoreCase;
            }

            return Regex.IsMatch(input, pattern, options);
        }

        public static bool IsMatch(this Regex regex, string input, out Match match)
        {
            match = regex.Match(input);
            return match.Success;
        }

        public static bool IsMatchs(this Regex regex, string input, out MatchCollection matchs)
        {
            matchs = regex.Matches(input);
            // This is true when at least one match was found, and matchs still holds the whole
            // collection for the caller.
            return matchs.Any();
        }

        /// <summary>
        /// 匹配任意内容是否包含在指定的集合中
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static bool IsMatch(this string input, IEnumerable<string> pattern, bool ignoreCase = false)
        {
            // Despite the name, this does a plain substring search, not a regex match. An empty
            // list returns false, and an empty string item matches any input.
            foreach (var item in pattern)
            {
                var res = ignoreCase ? input.Contains(item, StringComparison.OrdinalIgnoreCase) : input.Contains(item);
                if (res) return true;
            }
            return false;
        }

    }
}
