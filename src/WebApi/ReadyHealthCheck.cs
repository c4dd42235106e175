/*
 * Readiness check built on the host lifetime tokens: healthy only after startup has finished and
 * before shutdown has begun.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace net.xBei.WebApi;

/// <summary>
/// 服务已启动且未在停止中
/// </summary>
public class ReadyHealthCheck : IHealthCheck
{
    private readonly IHostApplicationLifetime lifetime;

    public ReadyHealthCheck(IHostApplicationLifetime lifetime) {
        this.lifetime = lifetime;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default) {
        // ApplicationStarted is cancelled once the host is up and ApplicationStopping once
        // shutdown starts, and both are read afresh on each call.
        var ready = lifetime.ApplicationStarted.IsCancellationRequested && !lifetime.ApplicationStopping.IsCancellationRequested;
        return Task.FromResult(ready ? HealthCheckResult.Healthy() : HealthCheckResult.Unhealthy());
    }
}
