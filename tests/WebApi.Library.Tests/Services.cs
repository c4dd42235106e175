using StackExchange.Redis;
using xBei.Redis.Extension;

namespace WebApi.Library.Tests;

/// <summary>
/// The redis-server and MariaDB that .ci/run starts on this machine.
/// </summary>
public static class Services
{
    public const string Host = "127.0.0.1";
    public const string MariaDb = $"Server={Host};Port=3306;Database=xbei;User ID=xbei;Password=xbei;";

    public static RedisClient RedisClient() => new(Host, 6379, null, 0);

    static readonly Lazy<ConnectionMultiplexer> redis = new(() => ConnectionMultiplexer.Connect($"{Host}:6379"));
    public static IDatabase Redis => redis.Value.GetDatabase();
}
