/*
 * Tests service registration, configuration binding, the logging extensions and thread-pool setup
 * in the helper library. The nested types are what the assembly scan finds: Service is the one
 * concrete IMarker, Abstract must be skipped, and Greeter backs IGreeter. Recorder is an in-memory
 * ILogger that captures level, event name and formatted text, so the logging extensions can be
 * checked entry by entry. The thread-pool test changes settings for the whole process and restores
 * them at its end.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using net.xBei.Helper;
using net.xBei.WebApi.Configurations;
using net.xBei.WebApi.Helper;

namespace WebApi.Library.Tests;

public class SetupHelperTests
{
    /// <summary>
    /// The filter type for assembly-scanning registration; both Service and Abstract implement it.
    /// </summary>
    public interface IMarker;
    public interface IGreeter { string Hello(); }
    public class Service : IMarker;
    public class Greeter : IGreeter { public string Hello() => "hi"; }
    /// <summary>
    /// Implements IMarker but can't be constructed, so the single-descriptor check below requires
    /// the scan to leave it out.
    /// </summary>
    public abstract class Abstract : IMarker;

    /// <summary>
    /// Marked with IAutoLoadConfigurations; the test expects Configure&lt;PlainSettings&gt;() to
    /// bind it from the section named after the class.
    /// </summary>
    public class PlainSettings : IAutoLoadConfigurations
    {
        public string Value { get; set; }
    }

    [Fact]
    public void IocRegistersByLifetime()
    {
        var assembly = typeof(SetupHelperTests).Assembly;
        // Six registration routes, three direct and three through the BeginRegisterServices
        // builder, each run on a fresh collection and each expected to register Service as itself
        // with the paired lifetime.
        foreach (var (register, lifetime) in new (Func<IServiceCollection, IServiceCollection>, ServiceLifetime)[] {
            (s => s.RegisterAssemblyTypesAsScoped<IMarker>(assembly), ServiceLifetime.Scoped),
            (s => s.RegisterAssemblyTypesAsSingleton<IMarker>(assembly), ServiceLifetime.Singleton),
            (s => s.RegisterAssemblyTypesAsTransient<IMarker>(assembly), ServiceLifetime.Transient),
            (s => s.BeginRegisterServices(assembly).RegisterAsScoped<IMarker>().Services, ServiceLifetime.Scoped),
            (s => s.BeginRegisterServices(assembly).RegisterAsSingleton<IMarker>().Services, ServiceLifetime.Singleton),
            (s => s.BeginRegisterServices(assembly).RegisterAsTransient<IMarker>().Services, ServiceLifetime.Transient) })
        {
            // Exactly one descriptor is expected, so neither Abstract nor the interface type
            // itself may be registered.
            var descriptor = Assert.Single(register(new ServiceCollection()));
            // ServiceType is Service rather than IMarker: these calls register the concrete type
            // as itself.
            Assert.Equal((typeof(Service), typeof(Service), lifetime), (descriptor.ServiceType, descriptor.ImplementationType, descriptor.Lifetime));
        }
        var services = new ServiceCollection();
        // The interface variants register against IGreeter; calling both adds two descriptors in
        // call order, and the provider still resolves Greeter.
        services.BeginRegisterServices(assembly).RegisterInterfaceAsScoped<IGreeter>().RegisterInterfaceAsSingleton<IGreeter>();
        Assert.Equal([ServiceLifetime.Scoped, ServiceLifetime.Singleton], services.Select(d => d.Lifetime));
        Assert.Equal("hi", services.BuildServiceProvider().GetRequiredService<IGreeter>().Hello());
    }

    [Fact]
    public void SettingsAreReadFromTheirSection()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["A:B:C"] = "42",
            ["MicroServiceSettings:Services:0:Name"] = "Orders",
            ["PlainSettings:Value"] = "plain",
        }).Build();
        // The path may use dots or colons as separators, and the stored string is converted to the
        // requested type.
        Assert.Equal(42, configuration.GetValueByPath<int>("A.B.C"));
        Assert.Equal("42", configuration.GetValueByPath<string>("A:B:C"));
        Assert.Equal("plain", configuration.GetSettings<PlainSettings>("PlainSettings").Value);

        // SetupConfigurations starts the chain with the configuration that each later
        // Configure<T>() binds from, and Services ends the chain.
        var provider = new ServiceCollection().SetupConfigurations(configuration).Configure<ApiCallerSettings>().Configure<PlainSettings>().Services.BuildServiceProvider();
        // ApiCallerSettings is expected to bind from the MicroServiceSettings section, where list
        // index 0 becomes its single service entry.
        Assert.Equal("Orders", provider.GetRequiredService<IOptions<ApiCallerSettings>>().Value.Services.Single().Name);
        Assert.Equal("plain", provider.GetRequiredService<IOptions<PlainSettings>>().Value.Value);
    }

    /// <summary>
    /// Every level is enabled and scopes are no-ops, so each call lands in Entries.
    /// </summary>
    class Recorder : ILogger
    {
        public readonly List<(LogLevel, string, string)> Entries = [];
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        /// <summary>
        /// The first argument of each extension call is expected to arrive as eventId.Name, which
        /// is why the entries compare against "c1" to "c5".
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
            => Entries.Add((logLevel, eventId.Name!, formatter(state, exception)));
    }

    [Fact]
    public void EachLevelReachesTheLogger()
    {
        var logger = new Recorder();
        logger.Error("c1", "错误");
        // When an exception is passed, the recorded text is the exception's message rather than
        // the anonymous object.
        logger.Error("c2", new { Id = 1 }, new Exception("异常"));
        logger.Info("c3", "信息");
        logger.Debug("c4", "调试");
        logger.Warning("c5", "警告");
        // The two calls on a null logger that follow must not throw.
        Assert.Equal([(LogLevel.Error, "c1", "错误"), (LogLevel.Error, "c2", "异常"), (LogLevel.Information, "c3", "信息"), (LogLevel.Debug, "c4", "调试"), (LogLevel.Warning, "c5", "警告")], logger.Entries);
        ((ILogger)null!).Info("c", "ignored");
        ((ILogger)null!).Error("c", "ignored");
    }

    [Fact]
    public void MinThreadsAreRaisedNeverLowered()
    {
        ThreadPool.GetMinThreads(out var worker, out var io);
        // Requesting fewer threads than the current minimum leaves both the worker and I/O
        // minimums as they were.
        ProgramHelper.FixMinThreads(1);
        ThreadPool.GetMinThreads(out var worker2, out var io2);
        Assert.Equal((worker, io), (worker2, io2));
        // Requesting worker + io raises both minimums to that single value.
        ProgramHelper.FixMinThreads(worker + io);
        ThreadPool.GetMinThreads(out worker2, out io2);
        Assert.Equal((worker + io, worker + io), (worker2, io2));
        // Restores the original minimums so later tests in the process aren't affected.
        ThreadPool.SetMinThreads(worker, io);
    }
}
