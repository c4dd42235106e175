/*
 * Validates shipping phone numbers and postal codes by country. Two dispatchers switch on an
 * exact, case-sensitive country code and send the value to a country-specific check. Unknown codes
 * get a generic digits check for phones and pass unchecked for zips. Each check writes its error
 * text to msg before returning, so msg holds text even when the result is true, and callers should
 * read it only on false.
 */
using System.Text.RegularExpressions;

namespace net.xBei.Helper
{
    /// <summary>
    /// 用于运单的工具
    /// </summary>
    public static class ShippingHelper
    {
        public static bool IsValidPhone(string countryCode, string phone, out string msg)
        {
            // A blank country code or phone is rejected before any country check runs.
            if (string.IsNullOrWhiteSpace(countryCode) || string.IsNullOrWhiteSpace(phone))
            {
                msg = "国家代码或者电话号码错误";
                return false;
            }
            // Matching is case-sensitive, so "us" falls through to the generic check instead of
            // the US rules.
            return countryCode switch
            {
                "US" => IsValidUsPhone(phone, out msg),
                "JP" => IsValidJpPhone(phone, out msg),
                "CN" => IsValidCnPhone(phone, out msg),
                _ => IsValidPhone(phone, out msg),
            };
        }

        public static bool IsValidPhone(string phone, out string msg)
        {
            msg = "号码错误，只能包含数字和“+”";
            // This accepts an optional leading "+" followed by at least four digits or spaces:
            // "+86 138" passes, while "555-1234" fails because of the dash.
            return phone.IsMatch("^\\+{0,1}[0-9 ]{4,}$");
        }

        public static bool IsValidUsPhone(string phone, out string msg)
        {
            msg = "号码错误，10位数字（可以分段）";
            // Four forms are tried in order: 10 bare digits; 10 or 11 digits with an optional "
            // ext. N"; an optional "+" then "1", a space or dash, and 10 digits; or a dashed 3-3-4
            // number with an optional "+1 " prefix. For example, "+1 415-555-0100 ext. 12" matches
            // the last form, whose ignoreCase flag also allows "EXT.".
            return phone.IsMatch(@"^\d{10}$")
                || phone.IsMatch(@"^\d{10,11}( ext\. \d+){0,1}$")
                || phone.IsMatch(@"^\+{0,1}1[ -]\d{10}( ext\. \d+){0,1}$")
                || phone.IsMatch(@"^(\+1 ){0,1}\d{3}-\d{3}-\d{4}( ext\. \d+){0,1}$", true)
                ;
        }

        public static bool IsValidJpPhone(string phone, out string msg)
        {
            // 日本电话目前还没找到
            msg = "";
            // Any Japanese number is accepted, and msg is left empty.
            return true;
        }

        public static bool IsValidCnPhone(string phone, out string msg)
        {
            msg = "电话号码必须是1开头的11位数";
            if (string.IsNullOrWhiteSpace(phone)) return false;
            // The number must start with "1" and have 11 digits in total: "13800138000" passes,
            // while "+8613800138000" fails.
            return phone.IsMatch(@"^1\d{10}$");
        }

        public static bool IsValidUsZip(string zip, out string msg)
        {
            msg = "邮编必须是“5位数字”或者“5位数字-4位数字”，例如：“12345”、“12345-1234”";
            // A blank US zip fails, unlike the CN and CA checks, which accept blank input.
            if (string.IsNullOrWhiteSpace(zip)) return false;

            if (zip.IsMatch(@"^\d{5}$")) return true;
            // This is the ZIP+4 form, for example "12345-1234". A space instead of the dash fails.
            if (zip.IsMatch(@"^\d{5}-\d{4}$")) return true;
            return false;
        }

        public static bool IsValidJpZip(string zip, out string msg)
        {
            msg = "邮编必须是“3位数字-4位数字”，例如：“123-1234”";
            if (string.IsNullOrWhiteSpace(zip)) return false;

            if (zip.IsMatch(@"^\d{3}-\d{4}$")) return true;
            return false;
        }

        public static bool IsValidCnZip(string zip, out string msg)
        {
            msg = "邮编必须是“6位数字”例如：“123456";
            // 可为空
            if (string.IsNullOrWhiteSpace(zip)) return true;

            if (zip.IsMatch(@"^\d{6}$")) return true;
            return false;
        }

        public static bool IsValidCaZip(string zip, out string msg)
        {
            msg = "邮编必须为三加三共六个字母及数字混用编号，其中奇数位为A-Z字母，偶数位为0-9数字。例如：“V0T 1H0”";
            if (string.IsNullOrWhiteSpace(zip)) return true;

            // Letters must be uppercase with a single space in the middle: "V0T 1H0" passes, while
            // "v0t 1h0" and "V0T1H0" fail.
            if (zip.IsMatch(@"^[A-Z][0-9][A-Z] [0-9][A-Z][0-9]$")) return true;
            return false;
        }

        public static bool IsValidZip(string zip, Regex test, out string msg, string errmsg)
        {
            msg = errmsg;
            // msg is set to errmsg whatever the outcome, which matches the other checks' habit of
            // presetting their error text.
            return test.IsMatch(zip);
        }

        public static bool IsValidZip(string countryCode, string zip, out string msg)
        {
            // msg starts empty, so codes that return true directly, and unknown codes, leave it as
            // "".
            msg = "";
            if (string.IsNullOrWhiteSpace(countryCode))
            {
                msg = "国家代码或者邮编错误";
                return false;
            }

            // For GB, "GIR 0AA" is compared literally first because none of the regex forms accept
            // it. The GB pattern ignores case, so "m2 5bq" passes. IE tries four patterns joined
            // by "||" and stops at the first match; all four give the same message. Codes mapped
            // straight to true, and the default arm, accept any zip, including blank. The other
            // arms pass zip to Regex.IsMatch unchecked, with no blank guard.
            return countryCode switch
            {
                "US" => IsValidUsZip(zip, out msg),
                "JP" => IsValidJpZip(zip, out msg),
                "CN" => IsValidCnZip(zip, out msg),
                "CA" => IsValidCaZip(zip, out msg),
                "GB" => zip == "GIR 0AA" || IsValidZip(zip, new Regex(@"^(([a-z]\d \d[a-z]{2})|([a-z]\d{2} \d[a-z]{2})|([a-z]{2}\d \d[a-z]{2})|([a-z]{2}\d{2} \d[a-z]{2})|([a-z]\d[a-z] \d[a-z]{2})|([a-z]{2}\d[a-z] \d[a-z]{2}))$", RegexOptions.IgnoreCase | RegexOptions.Compiled), out msg, "英国邮政编码由6到8字母或者数字组成，例如：“M2 5BQ”、“M34 4AB”、“CR0 2YR”、“DN16 9AA”、“W1A 4ZZ”、“EC1A 1HQ”"),// 英国邮编貌似差不多了，有出现GIR 0AA，则允许出现这个
                "FR" => IsValidZip(zip, new Regex(@"^\d{3}(\d{2}){0,1}$", RegexOptions.Compiled), out msg, "法国邮政编码由3位或5位数字组成，例如：987、28039"), // 3或者5都可以，有部分国家是可变的
                "ES" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg, "西班牙邮政编码由5位数字组成，例如：28039"), // 5
                "RU" => IsValidZip(zip, new Regex(@"^\d{6}$", RegexOptions.Compiled), out msg, "俄罗斯邮政编码由5位数字组成，例如：125075"), // 6
                "DE" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg, "德国邮政编码由5位数字组成，例如：26133"), // 5
                "IT" => IsValidZip(zip, new Regex(@"^(i-|it-){0,1}\d{5}$", RegexOptions.Compiled), out msg, "意大利邮政编码由5位数字组成，例如：00144"), // 5
                "AU" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"澳大利亚邮政编码由4位数字组成，例如：2060"),
                "CH" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"瑞士邮政编码由4位数字组成，例如：2544"),
                "LV" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"拉脱维亚邮政编码由4位数字组成，例如：1073"),
                "SK" or "CZ" => IsValidZip(zip, new Regex(@"^\d{3} \d{2}$", RegexOptions.Compiled), out msg,"邮政编码由3位数字+空格+2位数字，例如：150 00"),
                "AL" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"阿尔巴尼亚邮政编码由4位数字组成，例如： 1001"),
                "IE" => IsValidZip(zip, new Regex(@"^[A-Z]\d{2} [A-Z0-9]{4}$", RegexOptions.Compiled), out msg,"邮政编码由数字和字母混合的7位字符组成，例如：T37 F8HK")
                        || IsValidZip(zip, new Regex(@"^[A-Z]\d{2}$", RegexOptions.Compiled), out msg,"邮政编码由数字和字母混合的7位字符组成，例如：T37 F8HK")
                        || IsValidZip(zip, new Regex(@"^D6W$", RegexOptions.Compiled), out msg,"邮政编码由数字和字母混合的7位字符组成，例如：T37 F8HK")
                        || IsValidZip(zip, new Regex(@"^D6W [A-Z0-9]{4}$", RegexOptions.Compiled), out msg,"邮政编码由数字和字母混合的7位字符组成，例如：T37 F8HK"),
                "EE" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg,"爱沙尼亚邮政编码由5位数字组成，例如： 69501"),
                "AD" => true,// 无
                "AT" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"奥地利邮政编码由4位数字组成，例如： 1001"),
                "BY" => IsValidZip(zip, new Regex(@"^\d{6}$", RegexOptions.Compiled), out msg,"邮政编码由6位数字组成，例如： 220050"),
                "BG" or "BE" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"邮政编码由4位数字组成，例如： 1001"),
                "IS" => IsValidZip(zip, new Regex(@"^\d{3}$", RegexOptions.Compiled), out msg,"邮政编码由3位数字组成，例如： 220"),
                "PL" => IsValidZip(zip, new Regex(@"^\d{2}-\d{3}$", RegexOptions.Compiled), out msg,"邮政编码由5位数字组成，前两位和后三位之间有中横线字符，例如： 00-950"),
                "BA" => true,// 无
                "DK" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"邮政编码由4位数字组成，例如： 1001"),
                "VA" => true,// 无
                "FI" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg,"邮政编码由5位数字组成，例如： 12001"),
                "NL" => IsValidZip(zip, new Regex(@"^\d{4} [A-Z]{2}$", RegexOptions.Compiled), out msg,"邮政编码由4位数字加2位字母组成，中间有1个空格，例如： 1234 AB"),
                "HR" => true,// 无
                "LT" => IsValidZip(zip, new Regex(@"^LT-\d{5}$", RegexOptions.Compiled), out msg,"邮政编码由5位数字组成，前面加上“LT-”，例如： LT-04340"),
                "LI" => IsValidZip(zip, new Regex(@"^94\d{2}$", RegexOptions.Compiled), out msg, "邮政编码由4位数字组成，例如： 9485 前2位固定为94"),
                "LU" => IsValidZip(zip, new Regex(@"^L-\d{4}$", RegexOptions.Compiled), out msg, "邮政编码由4位数字组成，并且由L开头，例如： L-4750"),
                "MT" => IsValidZip(zip, new Regex(@"^[A-Z]{3} \d{3} \d$", RegexOptions.Compiled), out msg, "邮政编码共7位，前3位是字母，后4位是数字，例如： MLH 204 2"),
                "MD" => IsValidZip(zip, new Regex(@"^MD-\d{4}$", RegexOptions.Compiled), out msg, "邮政编码由4位数字组成，前面加上国家代码“MD-”，例如： MD-1001"),
                "MK" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg, "邮政编码由4位数字组成，例如： 1001"),
                "RO" => IsValidZip(zip, new Regex(@"^\d{6}$", RegexOptions.Compiled), out msg, "邮政编码由6位数字组成，例如： 123001"),
                "MC" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg, "邮政编码由5位数字组成，例如： 12001"),
                "NO" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg, "邮政编码由4位数字组成，例如： 1001"),
                "PT" => IsValidZip(zip, new Regex(@"^\d{4}-\d{3}$", RegexOptions.Compiled), out msg, "邮政编码由7位数字组成，例如： 2725–079"),
                "SE" => true,// 无
                "SM" or "SI" => true,
                "UA" => IsValidZip(zip, new Regex(@"^\d{5}$", RegexOptions.Compiled), out msg,"邮政编码由5位数字组成，例如： 12001"),
                "GR" => IsValidZip(zip, new Regex(@"^\d{3} \d{2}$", RegexOptions.Compiled), out msg,"邮政编码由5位数字组成，第三位和第四位数字之间有个空格，例如： 151 24"),
                "HU" => IsValidZip(zip, new Regex(@"^\d{4}$", RegexOptions.Compiled), out msg,"邮政编码由4位数字组成，例如： 1001"),

                // 暂时返回true
                _ => true
            };
        }
    }
}
