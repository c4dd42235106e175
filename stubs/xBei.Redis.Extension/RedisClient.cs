// Stand-in for the maker's xBei.Redis.Extension package, which no registry serves here.
// Written from the callers in src/ only; it hands every call on to StackExchange.Redis.
using System.Text.Json;
using Microsoft.Extensions.Options;
using StackExchange.Redis;

namespace xBei.Redis.Extension;

/// <summary>
/// Redis 连接设置
/// </summary>
public class RedisSettings
{
    public string RedisConnectionHost { get; set; }
    public int RedisConnectionPort { get; set; } = 6379;
    public string RedisConnectionPassword { get; set; }
    public int RedisDb { get; set; }
}

/// <summary>
/// Redis 客户端（首次使用时连接）
/// </summary>
public class RedisClient
{
    private readonly Lazy<ConnectionMultiplexer> connection;
    private readonly int db;

    public RedisClient(string host, int port, string password, int db)
    {
        var options = new ConfigurationOptions { Password = password, AbortOnConnectFail = false };
        options.EndPoints.Add(host, port);
        connection = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(options));
        this.db = db;
    }

    public RedisClient(IOptions<RedisSettings> options)
        : this(options.Value.RedisConnectionHost, options.Value.RedisConnectionPort,
            options.Value.RedisConnectionPassword, options.Value.RedisDb)
    {
    }

    internal IDatabase Database => connection.Value.GetDatabase(db);

    public async Task<string> HashGetAsync(string key, string field, string dv)
    {
        var value = await Database.HashGetAsync(key, field);
        return value.HasValue ? value.ToString() : dv;
    }

    public Task<long> EnqueueAsync(string key, string value) => Database.ListRightPushAsync(key, value);

    public bool SetValue<T>(string key, T value, int seconds)
        => Database.StringSet(key, JsonSerializer.Serialize(value), TimeSpan.FromSeconds(seconds));

    public Task<bool> SetValueAsync<T>(string key, T value, int seconds)
        => Database.StringSetAsync(key, JsonSerializer.Serialize(value), TimeSpan.FromSeconds(seconds));

    public bool Exists(string key) => Database.KeyExists(key);

    public T GetObject<T>(string key)
    {
        var value = Database.StringGet(key);
        return value.HasValue ? JsonSerializer.Deserialize<T>(value.ToString()) : default;
    }
}
