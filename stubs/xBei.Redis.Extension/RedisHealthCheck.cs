// Stand-in for the maker's xBei.Redis.Extension package: the Redis health check, Healthy when the server answers PING.
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace xBei.Redis.Extension;

public class RedisHealthCheck : IHealthCheck
{
    private readonly RedisClient redisClient;

    public RedisHealthCheck(RedisClient redisClient)
    {
        this.redisClient = redisClient;
    }

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            await redisClient.Database.PingAsync();
            return HealthCheckResult.Healthy();
        }
        catch (Exception e)
        {
            return HealthCheckResult.Unhealthy(e.Message);
        }
    }
}
