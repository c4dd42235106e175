/*
 * Converts any object to a bool: null is false, strings must parse as a boolean, the listed
 * numeric types are true when nonzero, and every other object is true.
 */
namespace net.xBei.Helper;

/// <summary>
/// 布尔值辅助类
/// </summary>
public static class BooleanHelper
{
    /// <summary>
    /// 智能获取布尔值
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static bool GetBoolean(this object obj)
    {
        if (obj == null)
            return false;
        // Only "true" or "false" parse, in any case and with surrounding whitespace allowed; "1"
        // or "yes" gives false.
        if (obj is string str)
            return bool.TryParse(str, out bool res) ? res : false;
        if (obj is bool boolobj)
            return boolobj;
        if (obj is uint uintobj)
            return uintobj != 0;
        if (obj is int intobj)
            return intobj != 0;
        if (obj is ulong ulongobj)
            return ulongobj != 0;
        if (obj is long longobj)
            return longobj != 0;
        if (obj is float fobj)
            return fobj != 0;
        if (obj is double dobj)
            return dobj != 0;
        if (obj is decimal decimalobj)
            return decimalobj != 0;
        // Boxed numeric types not checked above, such as byte or short, also reach this line, so a
        // zero byte returns true.
        return true; //当前为对象，表示不为空则认为真
    }
}
