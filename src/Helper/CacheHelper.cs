/*
 * Extension helpers for caching values in Redis through RedisClient, plus a small process-wide
 * in-memory cache for strings and JSON. The Cache/CacheAsync methods write a value and return it
 * unchanged, so they can end a call chain. The RedisClient GetCache methods either report a hit
 * through an out parameter or run a read-through flow built from caller-supplied read, load and
 * write delegates. The in-memory GetCache overloads share one static dictionary whose entries live
 * for one day from the time they are stored.
 */
using net.xBei.Models.json;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using xBei.Redis.Extension;

namespace net.xBei.Helper;

public static class CacheHelper
{
    /// <summary>
    /// Stores the response under key, passing Seconds to SetValue, and returns the same instance so
    /// the call can be chained after building a response.
    /// </summary>
    public static ResponseData Cache(this ResponseData data, RedisClient redisClient, string key, int Seconds)
    {
        redisClient.SetValue<ResponseData>(key, data, Seconds);
        return data;
    }
    public async static Task<ResponseData> CacheAsync(this ResponseData data, RedisClient redisClient, string key, int Seconds)
    {
        await redisClient.SetValueAsync(key, data, Seconds);
        return data;
    }
    /// <summary>
    /// Same as the ResponseData overload but for any reference type with a parameterless
    /// constructor, and it also logs the key and seconds to the console before writing.
    /// </summary>
    public static T Cache<T>(this T data, RedisClient redisClient, string key, int Seconds) where T : class, new()
    {
        Console.WriteLine($"写入Redis缓存：{key} [{Seconds}]");
        redisClient.SetValue<T>(key, data, Seconds);
        return data;
    }
    public async static Task<T> CacheAsync<T>(this T data, RedisClient redisClient, string key, int Seconds) where T : class, new()
    {
        Console.WriteLine($"写入Redis缓存：{key} [{Seconds}]");
        await redisClient.SetValueAsync<T>(key, data, Seconds);
        return data;
    }
    /// <summary>
    /// Checks Exists before GetObject, so a hit costs two Redis calls; returns true only when the
    /// key exists and the stored object read back is non-null.
    /// </summary>
    public static bool GetCache(this RedisClient redisClient, string redisKey, out ResponseData data)
    {
        data = null;
        if (redisClient.Exists(redisKey))
        {
            data = redisClient.GetObject<ResponseData>(redisKey);
        }
        return data != null;
    }
    public static bool GetCache<T>(this RedisClient redisClient, string redisKey, out T data) where T : class, new()
    {
        data = default;
        if (redisClient.Exists(redisKey))
        {
            data = redisClient.GetObject<T>(redisKey);
        }
        return data != null;
    }
    /// <summary>
    /// Read-through flow: a non-null value from getRedisCache is returned at once; otherwise
    /// getData runs and setRedisCache is always called with its result, even when that result is
    /// null.
    /// </summary>
    public static T GetCache<T>(this RedisClient redisClient, string redisKey, Func<RedisClient, string, T> getRedisCache, Func<T> getData, Action<RedisClient, string, T> setRedisCache)
    {
        var data = getRedisCache(redisClient, redisKey);
        if (data != null) return data;
        data = getData();
        setRedisCache(redisClient, redisKey, data);
        return data;
    }
    /// <summary>
    /// Reads through getRedisCache and falls back to getData, then maps the value with action;
    /// unlike the overload above, nothing is ever written back to Redis.
    /// </summary>
    public static Tout GetCache<T, Tout>(this RedisClient redisClient, string redisKey, Func<RedisClient, string, T> getRedisCache, Func<T> getData, Func<T, Tout> action)
    {
        var data = getRedisCache(redisClient, redisKey);
        if (data != null)
        {
            return action(data);
        }
        data = getData();
        return action(data);
    }
    /// <summary>
    /// The loaded value is written back only when it is non-null and setRedisCache was given;
    /// action still runs on a null value, so it must handle null.
    /// </summary>
    public async static Task<Tout> GetCacheAsync<T, Tout>(this RedisClient redisClient, string redisKey, Func<RedisClient, string, Task<T>> getRedisCache, Func<Task<T>> getData, Func<T, Tout> action, Func<RedisClient, string, T, Task> setRedisCache = null)
    {
        var data = await getRedisCache(redisClient, redisKey);
        if (data != null)
        {
            return action(data);
        }
        data = await getData();
        if (data != null && setRedisCache != null)
        {
            await setRedisCache(redisClient, redisKey, data);
        }
        return action(data);
    }

    /// <summary>
    /// Shared by both in-memory GetCache overloads and never pruned; an expired entry stays until
    /// the same key is requested again and overwritten.
    /// </summary>
    private static ConcurrentDictionary<string, CacheData> _cache = [];
    private class CacheData
    {
        public DateTime ExpireTime { get; set; }
        public bool IsExpired => ExpireTime < DateTime.UtcNow;
        public string Value { get; set; } = string.Empty;
    }
    /// <summary>
    /// On a miss or expiry getValue runs and the entry is replaced with a fresh one-day lifetime;
    /// two threads missing at once both call getValue and the last write wins.
    /// </summary>
    public static string GetCache(Func<string> getKey, Func<string> getValue)
    {
        var key = getKey();
        if (_cache.TryGetValue(key, out var cache) && !cache.IsExpired)
        {
            return cache.Value;
        }
        else
        {
            var value = getValue();
            _cache[key] = new CacheData
            {
                ExpireTime = DateTime.UtcNow.AddDays(1),
                Value = value,
            };
            return value;
        }
    }
    /// <summary>
    /// Values are stored as JSON text, and null is stored as an empty string; because this shares
    /// _cache with the string overload, the same key must not be used through both.
    /// </summary>
    public static T GetCache<T>(Func<string> getKey, Func<T> getValue)
    {
        var key = getKey();
        if (_cache.TryGetValue(key, out var cache) && !cache.IsExpired)
        {
            return cache.Value.TryDeserialize<T>();
        }
        else
        {
            var value = getValue();
            _cache[key] = new CacheData
            {
                ExpireTime = DateTime.UtcNow.AddDays(1),
                Value = value?.ToJson() ?? string.Empty,
            };
            return value;
        }
    }
}
