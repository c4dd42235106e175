/*
 * Boots an ASP.NET Core host. Start creates the builder, layers the configuration sources,
 * registers services through Configure and the caller's setupService callback, then builds the
 * app, wires the middleware pipeline and endpoints, and runs until shutdown, printing a console
 * banner with the elapsed time at each stage. Two pieces of static state tie the parts together:
 * Environment, set early in Start and read by Configure and SetupDatabase, and HasHealthCheck, set
 * by SetupHealthCheck and read by Start after Configure. So the extension methods here take effect
 * only when called from setupService. StartOptions carries the compression and assembly-scanning
 * choices.
 */
using System.IO.Compression;
using System.Reflection;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.EntityFrameworkCore;
using xBei.Redis.Extension;
using net.xBei.Configurations;
using net.xBei.Helper;
using net.xBei.Models;
using net.xBei.WebApi.Configurations;
using net.xBei.WebApi.FrameworkExtensions;
using net.xBei.WebApi.Helper;
using net.xBei.WebApi.Repository;

namespace net.xBei.WebApi;

public static class WebApplication
{
    /// <summary>
    /// Start maps the health endpoints only if this is already true after Configure, so
    /// SetupHealthCheck must run inside setupService to have any effect.
    /// </summary>
    private static bool HasHealthCheck = false;
    /// <summary>
    /// Null until Start assigns it, which is why SetupDatabase reads it with a null-conditional
    /// check.
    /// </summary>
    public static IWebHostEnvironment Environment { get; private set; }

    public static void Start(string[] args
        , Action<StartOptions> setupStartOptions = null
        , Action<IServiceCollection, IConfigurationRoot, IWebHostEnvironment> setupService = null
        , Action<Microsoft.AspNetCore.Builder.WebApplication> setupApp = null
        , Action<KestrelServerOptions> kestrelServerAction = null
    ) {
        // One stopwatch serves every banner, so each one shows the time elapsed since Start began.
        var timer = System.Diagnostics.Stopwatch.StartNew();
        Console.Write("[");
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write($"{timer.Elapsed}");
        Console.ResetColor();
        Console.Write("] ");
        Console.BackgroundColor = ConsoleColor.DarkYellow;
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("启动中...");
        Console.ResetColor();

        var startOptions = new StartOptions();

        var builder = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder(args);
        // Assigned before Configure so that setupService callbacks and SetupDatabase can see the
        // environment.
        Environment = builder.Environment;

        Console.WriteLine("ROOT:" + Environment.ContentRootPath);
        Console.WriteLine("ENV:" + Environment.EnvironmentName); //目前选中的环境

        //env: Development / Staging / Production
        if (null != kestrelServerAction) builder.WebHost.UseKestrel(kestrelServerAction);

        //setupStartOptions(是否压缩,different assembly)
        setupStartOptions?.Invoke(startOptions);

        //建立自訂的Configuration json!
        var Configuration = builder.Configuration
            .AddInMemoryCollection()
            .SetBasePath(Environment.ContentRootPath)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{Environment.EnvironmentName}.json", optional: true, reloadOnChange: true)
            .AddEnvironmentVariables()
            .Build() ?? builder.Configuration;

        // Every service must be registered here, because the service collection can no longer be
        // changed after builder.Build.
        Configure(builder.Services, Configuration, startOptions, setupService);

        var app = builder.Build();

        // The start and stop banners are printed from lifetime callbacks, so they appear only when
        // the host actually starts or stops.
        app.Lifetime.ApplicationStarted.Register(() => {
            Console.Write("[");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write($"{timer.Elapsed}");
            Console.ResetColor();
            Console.Write("] ");
            Console.BackgroundColor = ConsoleColor.DarkGreen;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("启动完成。");
            Console.ResetColor();
        });
        app.Lifetime.ApplicationStopped.Register(() => {
            Console.Write("[");
            Console.ForegroundColor = ConsoleColor.DarkGray;
            Console.Write($"{timer.Elapsed}");
            Console.ResetColor();
            Console.Write("] ");
            Console.BackgroundColor = ConsoleColor.DarkRed;
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("停止完成。");
            Console.ResetColor();
        });

        // Placed first so that later middleware sees the client address, host and scheme reported
        // by a proxy.
        app.UseForwardedHeaders(new ForwardedHeadersOptions {
            // 指定要转发的请求头
            ForwardedHeaders =
                ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto,
        });
        // Uses the same flag as Configure, so the middleware is added only when the compression
        // services were registered.
        if (startOptions.EnableResponseCompression) app.UseResponseCompression();
        //Session must initialize before using it!!!
        app.UseSession();
        // Routing comes before CORS and authentication, and authentication runs before
        // authorization, which needs the user it establishes.
        app.UseRouting()
            .UseCors(builder => builder
                .WithOrigins("*")
                .AllowAnyHeader()
                .AllowAnyMethod()
            ).UseAuthentication().UseAuthorization().UseCustomSwaggerUI().UseCustomElmah().SetupRobots();
        app.MapControllers();
        if (HasHealthCheck) {
            // The alive endpoint runs only checks tagged alive; with AddRedisCheck that is the
            // Redis check alone.
            app.MapHealthChecks("/healthz/alive", new HealthCheckOptions {
                Predicate = healthCheck => healthCheck.Tags.Contains("alive")
            });
            // The ready endpoint runs ReadyHealthCheck plus any check tagged ready, such as the
            // Redis check.
            app.MapHealthChecks("/healthz/ready", new HealthCheckOptions {
                Predicate = healthCheck => healthCheck.Tags.Contains("ready")
            });
        }
        //Setup some customization
        setupApp?.Invoke(app);
        Console.Write("[");
        Console.ForegroundColor = ConsoleColor.DarkGray;
        Console.Write($"{timer.Elapsed}");
        Console.ResetColor();
        Console.Write("] ");
        Console.BackgroundColor = ConsoleColor.DarkCyan;
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine("设置完成。");
        Console.ResetColor();

        // Blocks until the host shuts down; the timer is stopped only afterwards.
        app.Run();
        timer.Stop();
    }

    private static IServiceCollection Configure(IServiceCollection services
        , IConfigurationRoot configuration
        , StartOptions startOptions
        , Action<IServiceCollection, IConfigurationRoot, IWebHostEnvironment> configureServiceAction = null
    ) {
        services.AddHttpContextAccessor();
        services.SetupApiVersioning();
        services.AddControllers();
        services.AddEndpointsApiExplorer();
        //增加开发者服务
        configureServiceAction?.Invoke(services, configuration, Environment);

        // Redis settings are bound from the AppSettings section, not from a Redis-specific one.
        services.Configure<RedisSettings>(configuration.GetSection("AppSettings"));
        services.SetupConfigurations(configuration)
            .Configure<JwtSettings>()
            .Configure<ApiCallerSettings>();
        services.AddHttpClient();

        //启用压缩
        if (startOptions.EnableResponseCompression) {
            services.AddResponseCompression(options => {
                options.Providers.Add<BrotliCompressionProvider>();
                options.Providers.Add<GzipCompressionProvider>();
                // Adds application/json to the default MIME types so that API responses get
                // compressed.
                options.MimeTypes =
                    ResponseCompressionDefaults.MimeTypes.Concat(new[] { "application/json", });
            });
            // Only the Gzip provider receives the configured level; Brotli keeps its default
            // options.
            services.Configure<GzipCompressionProviderOptions>(options => {
                options.Level = startOptions.CompressionLevel;
            });
        }

        services.AddSession(options => {
            // 设置会话超时时间
            options.IdleTimeout = TimeSpan.FromDays(7);

            // 设置会话的安全选项
            options.Cookie.HttpOnly = true; // 使会话 cookie 仅在 HTTP 通信中可用，防止 XSS 攻击
        });
        //mvc设置
        services.SetupMvc();
        services.AddSingleton<RedisClient>();
        //jwt設定
        services.SetupJwt(configuration);
        //自动注册服务
        if (startOptions.AutoRegisterServices) {
            // Singletons are registered before scoped services.
            services.BeginRegisterServices(startOptions.GetAssemblies())
                .RegisterAsSingleton<IAutoRegisterSingleton>() //先注册单例
                .RegisterAsScoped<IAutoRegisterRepository>(); //后注册 Scoped的服务
        }

        return services;
    }

    public static IServiceCollection SetupHealthCheck(this IServiceCollection services,
        Action<IHealthChecksBuilder> builder) {
        // Registers the Redis check class and a Ready check tagged ready, then lets the caller add
        // more checks through the builder.
        var b = services.AddSingleton<RedisHealthCheck>().AddHealthChecks()
            .AddCheck<ReadyHealthCheck>("Ready", tags: ["ready"]);
        builder(b);

        HasHealthCheck = true;
        return services;
    }

    /// <summary>
    /// Tagged both ready and alive, so Redis is probed by both health endpoints.
    /// </summary>
    public static IHealthChecksBuilder AddRedisCheck(this IHealthChecksBuilder builder) {
        return builder.AddCheck<RedisHealthCheck>("Redis", tags: ["ready", "alive"]);
    }

    public static IServiceCollection SetupEvents(this IServiceCollection services, Action setupAction = null) {
        services.AddSingleton<EventService>();
        setupAction?.Invoke();
        return services;
    }

    /// <summary>
    /// 设定AutoMapper
    /// </summary>
    /// <param name="services"></param>
    /// <typeparam name="TMapProfile"></typeparam>
    /// <returns></returns>
    public static IServiceCollection SetupAutoMapper<TMapProfile>(this IServiceCollection services)
        where TMapProfile : AutoMapProfile {
        // AddAutoMapper is given the profile type, so it scans the assembly that contains
        // TMapProfile.
        return services.AddAutoMapper(typeof(TMapProfile));
    }

    /// <summary>
    /// SetupDatabase 和 Redis 是要引用后才会设定的。
    /// </summary>
    /// <param name="services"></param>
    /// <param name="Configuration"></param>
    /// <param name="ConfigSectionName"></param>
    /// <param name="ConfigKey"></param>
    /// <typeparam name="TContext"></typeparam>
    /// <returns></returns>
    public static IServiceCollection SetupDatabase<TContext>(this IServiceCollection services, IConfiguration Configuration
        , string ConfigSectionName, string ConfigKey) where TContext : DbContext {
        // The same configuration value is used as the connection string and for
        // ServerVersion.AutoDetect; sensitive-data logging is on only in Development, and the
        // context pool holds up to 1024 instances.
        return services.AddDbContextPool<TContext>(o => o
                .UseMySql(Configuration.GetSection(ConfigSectionName)[ConfigKey]
                    , ServerVersion.AutoDetect(
                        Configuration.GetSection(ConfigSectionName)[ConfigKey])
                    , mySqlOptionsAction: mySqlOptionsAction => {
                        mySqlOptionsAction.EnableStringComparisonTranslations();
                        mySqlOptionsAction.EnableIndexOptimizedBooleanColumns();
                    })
                .EnableSensitiveDataLogging(Environment?.IsDevelopment() == true).EnableDetailedErrors()
            , poolSize: 1024);
    }

    /// <summary>
    /// 此支持 Alpha
    /// </summary>
    /// <param name="services"></param>
    /// <param name="configuration"></param>
    /// <param name="settingKey"></param>
    /// <typeparam name="TSettings"></typeparam>
    /// <returns></returns>
    public static IServiceCollection SetupRedis<TSettings>(this IServiceCollection services,
        IConfigurationRoot configuration, string settingKey) where TSettings : RedisSettings {
        // Binds TSettings from the given section and registers RedisClient as a singleton.
        services.Configure<TSettings>(configuration.GetSection(settingKey));
        services.AddSingleton<RedisClient>();
        return services;
    }

    /// <summary>
    /// 不再对ROBOTS顺从 1.0.20
    /// </summary>
    /// <param name="app"></param>
    /// <returns></returns>
    public static IApplicationBuilder SetupRobots(this IApplicationBuilder app) {
        // Map branches the pipeline, so a request for /robots.txt ends here with a rule that
        // disallows every path to every user agent.
        app.Map("/robots.txt", robots => {
            robots.Run(async context => {
                context.Response.ContentType = "text/plain";
                await context.Response.WriteAsync("User-agent: *\nDisallow: /");
            });
        });
        return app;
    }

    /// <summary>
    /// 启动时设置，选项
    /// </summary>
    public sealed class StartOptions
    {
        /// <summary>
        /// 是否启用自动容器增加服务
        /// </summary>
        public bool AutoRegisterServices { get; set; } = true;

        /// <summary>
        /// 额外主机assembly
        /// </summary>
        private readonly List<Assembly> assemblies = [Assembly.GetEntryAssembly()! // this will be the executable not the class library
            , typeof(WebApplication).Assembly // 不管如何，Lib自身assembly，要增加加入
        ];

        /// <summary>
        /// 是否启用回覆压缩
        /// </summary>
        public bool EnableResponseCompression { get; set; } = true;

        /// <summary>
        /// 启用压缩时的压缩级别
        /// </summary>
        public CompressionLevel CompressionLevel { get; set; } = CompressionLevel.Fastest;

        internal Assembly[] GetAssemblies() {
            // Distinct drops repeats, for example when the entry assembly is this library itself
            // or AddAssembly receives the same assembly twice.
            return assemblies.Distinct().ToArray();
        }

        /// <summary>
        /// 增加要寻找容器注入的Group
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public StartOptions AddAssembly<T>() {
            // Appends the assembly that contains T and returns the same options so calls can be
            // chained.
            assemblies.Add(typeof(T).Assembly);
            return this;
        }

        public StartOptions AddAssembly(params Type[] types) {
            // Each type contributes its assembly; duplicates are removed later by GetAssemblies.
            assemblies.AddRange(types.Select(t => t.Assembly));
            return this;
        }
    }
}
