/*
 * Exercises the Redis cache helpers against a live server: storing and reading ResponseData and
 * plain objects with a lifetime, and the read-through overloads that call the source only when the
 * reader finds nothing.
 */
using net.xBei.Helper;
using net.xBei.Models.json;

namespace WebApi.Library.Tests;

public class CacheHelperTests
{
    public class Profile
    {
        public string Name { get; set; }
    }

    [Fact]
    public async Task RedisCacheRoundTrips()
    {
        var redis = Services.RedisClient();
        // A fresh GUID key per run keeps entries left by other runs out of the way.
        var key = "cache:" + Guid.NewGuid().ToString("N");
        // A miss returns false.
        Assert.False(redis.GetCache(key, out ResponseData _));

        ResponseData.Ok("数据").Cache(redis, key, 60);
        Assert.True(redis.GetCache(key, out ResponseData data));
        Assert.Equal((true, "数据"), (data.Success, data.Data.ToString()));
        await ResponseData.Error("坏了").CacheAsync(redis, key + ":async", 60);
        Assert.True(redis.GetCache(key + ":async", out data));
        Assert.Equal("坏了", data.Message);

        await new Profile { Name = "小明" }.CacheAsync(redis, key + ":t", 60);
        Assert.True(redis.GetCache(key + ":t", out Profile profile));
        Assert.Equal("小明", profile.Name);
        // The entry was stored for 60 seconds, and the lower bound of 50 leaves room for time
        // spent since.
        Assert.InRange((await Services.Redis.KeyTimeToLiveAsync(key + ":t"))!.Value.TotalSeconds, 50, 60);
    }

    [Fact]
    public async Task SourceIsCalledOnlyOnAMiss()
    {
        var redis = Services.RedisClient();
        var key = "cache:" + Guid.NewGuid().ToString("N");
        var calls = 0;
        // Reader, source and writer: the reader returns null on a miss, the source counts its
        // calls, and the writer stores for 60 seconds.
        Profile Get(string k) => redis.GetCache(k, (r, k2) => r.GetCache(k2, out Profile p) ? p : null!, () => { calls++; return new Profile { Name = "源" }; }, (r, k2, p) => p.Cache(r, k2, 60));
        // Tuple parts run left to right, so the second Get reads what the first one wrote and
        // calls stays 1.
        Assert.Equal(("源", "源", 1), (Get(key).Name, Get(key).Name, calls));

        Task<string> GetAsync() => redis.GetCacheAsync(key + ":a", (r, k) => Task.FromResult(r.GetCache(k, out Profile p) ? p : null!),
            () => { calls++; return Task.FromResult(new Profile { Name = "异步" }); }, p => p.Name, (r, k, p) => p.CacheAsync(r, k, 60));
        // The async overload adds a selector from the cached Profile to the result; again only the
        // first call reaches the source, taking calls to 2.
        Assert.Equal(("异步", "异步", 2), (await GetAsync(), await GetAsync(), calls));

        // With a reader that always misses and no writer, the source's value still comes back
        // through the selector.
        Assert.Equal("源", redis.GetCache(key + ":x", (r, k) => (Profile)null!, () => new Profile { Name = "源" }, p => p.Name));

        // Although key already names a Redis entry holding a Profile, this overload returns v1, so
        // it does not read that entry; the next call with the same key keeps v1 and ignores v2.
        Assert.Equal("v1", CacheHelper.GetCache(() => key, () => "v1"));
        Assert.Equal("v1", CacheHelper.GetCache(() => key, () => "v2"));
        // The same holds for an int value: 3 stays 3.
        Assert.Equal(3, CacheHelper.GetCache(() => key + ":n", () => 3));
        Assert.Equal(3, CacheHelper.GetCache(() => key + ":n", () => 4));
    }
}
