/*
 * Registers ElmahCore error logging and mounts it only if registration ran. ConfigElmah keeps up
 * to 100 errors in memory and serves them under "el/mah". It applies the caller's options last and
 * sets a static flag that UseCustomElmah reads, so ConfigElmah must run before UseCustomElmah. The
 * environment overload lets anyone view the log outside Production. In Production, only
 * authenticated users whose userType claim includes BACKEND can view it.
 */
using System.Net;
using ElmahCore;
using ElmahCore.Mvc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using net.xBei.Helper;
using net.xBei.WebApi.Helper;

namespace net.xBei.WebApi.FrameworkExtensions;

public static class ElmahExtensions
{
    /// <summary>
    /// Static flag for the whole process, set only by ConfigElmah.
    /// </summary>
    static bool SetupElmah;
    public static IApplicationBuilder UseCustomElmah(this IApplicationBuilder app)
    {
        if (SetupElmah)
        {
            app.UseElmah();
        }
        return app;
    }

    public static IServiceCollection ConfigElmah(this IServiceCollection services, IWebHostEnvironment env, Action<ElmahOptions>? setupOptions = null) =>
        services.ConfigElmah(context =>
                     !env.IsProduction() || (context.User.Identity?.IsAuthenticated == true && EnumHelper.GetEnum(AuthorizationHelper.GetIntValue(context.User, "userType", 0), net.xBei.Models.CommonConsts.UserType.GUEST).HasFlag(net.xBei.Models.CommonConsts.UserType.BACKEND)),
                     setupOptions);
    public static IServiceCollection ConfigElmah(this IServiceCollection services, Func<HttpContext, bool> OnPermissionCheck, Action<ElmahOptions>? setupOptions = null)
    {
        services.AddElmah(options =>
        {
            options.EventLog = new MemoryErrorLog(100);
            options.OnPermissionCheck = OnPermissionCheck;

            options.Path = "el/mah";
            // Invoked after the defaults, so the caller can replace the path, the log store or the
            // permission check.
            setupOptions?.Invoke(options);
        });
        ElmahExtensions.SetupElmah = true;
        return services;
    }

    /// <summary>
    /// Forwards Elmah errors to an ILogger, ignores 404 responses, and tags each log entry with the
    /// notifier's Name as the event name.
    /// </summary>
    private class CommonLoggerNotifier : ElmahCore.IErrorNotifier
    {
        private readonly ILogger? commonLogger;

        public string Name { get; }
        public void Notify(ElmahCore.Error error)
        {
            if (error.StatusCode == (int)HttpStatusCode.NotFound)
            {
                return;
            }
            commonLogger?.LogError(
                new EventId(0, Name),
                error.Exception,
                "message:{Message}, {HostName},{Source}",
                error.Message, error.HostName, error.Source);
        }

        public CommonLoggerNotifier(string name, ILogger commonLogger)
        {
            Name = name;
            this.commonLogger = commonLogger;
        }
    }
}
