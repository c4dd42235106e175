/*
 * Extension helpers for dictionaries: typed lookups with a default value, a chainable setter,
 * equality of string dictionaries, copying, and an async ToDictionary that awaits a value selector
 * for each source item.
 */
namespace net.xBei.Helper;

public static class DictHelper
{
    public static int GetInt(this IDictionary<string, string> dict, string key, int dv)
    {
        // The default dv is returned both when the key is missing and when its text does not
        // parse.
        return dict.TryGetValue(key, out var str) ? int.TryParse(str, out var v) ? v : dv : dv;
    }
    public static bool GetBoolean(this IDictionary<string, string> dict, string key, bool dv)
    {
        return dict.TryGetValue(key, out var str) ? bool.TryParse(str, out var v) ? v : dv : dv;
    }
    public static DateTime GetDateTime(this IDictionary<string, string> dict, string key, DateTime dv)
    {
        return dict.TryGetValue(key, out var str) ? DateTime.TryParse(str, out var v) ? v : dv : dv;
    }
    public static Dictionary<string, string> Set(this Dictionary<string, string> dict, string key, string value)
    {
        dict[key] = value;
        return dict;
    }
    public static string GetVaule(this Dictionary<string, string> dict, string key) => dict.GetVaule<string, string>(key, string.Empty);
    public static TValue GetVaule<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue dv)
    {
        // A null dictionary returns dv instead of throwing.
        return dict == null ? dv : dict.TryGetValue(key, out var value) ? value : dv;
    }

    /// <summary>
    /// 判断两个字典是否完全一致
    /// </summary>
    /// <param name="dictA"></param>
    /// <param name="dictB"></param>
    /// <returns></returns>
    public static bool IsEquals(this Dictionary<string, string> dictA, Dictionary<string, string> dictB)
    {
        // Two nulls count as equal. Once counts match and every key of dictA is in dictB, the
        // dictB indexer cannot miss, and values are compared as strings with ==.
        if (dictA == null && dictB == null) return true;
        if (dictA == null || dictB == null) return false;
        if (dictA.Count != dictB.Count) return false;
        if (!dictA.Keys.All(k => dictB.Keys.Contains(k))) return false;
        if (!dictA.All(kv => dictB[kv.Key] == kv.Value)) return false;
        return true;
    }
    /// <summary>
    /// 克隆
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    public static Dictionary<string, string> Clone(this Dictionary<string, string> source) => new Dictionary<string, string>(source);
    /// <summary>
    /// Keys and values are gathered by awaiting SelectAsync before the dictionary is built, so a
    /// duplicate key throws only after every selector has finished.
    /// </summary>
    public async static Task<Dictionary<TKey, TValue>> ToDictionaryAsync<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, Task<TValue>> elementSelector)
    {
        var list = await source.SelectAsync(async i => new { key = keySelector(i), value = await elementSelector.Invoke(i) });
        return list.ToDictionary(i => i.key, i => i.value);
    }
}
