/*
 * Drives ApiCallerFactory against the running example host: calls by current service, by name and
 * by URI, the token service's permission check, and how failed responses come back. Each factory
 * is built by hand from a bare HttpClient factory, a fake server that only reports an address, one
 * configured service named Example pointing at the host, and the host's token secret.
 */
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using net.xBei.Configurations;
using net.xBei.Helper;
using net.xBei.Models.json;
using net.xBei.WebApi.Configurations;
using net.xBei.WebApi.Repository;

namespace WebApi.Library.Tests;

[Collection("example")]
public class ApiCallerTests(ExampleHost host)
{
    /// <summary>
    /// The host's server as ApiCallerFactory sees it: only its addresses.
    /// </summary>
    class Server : IServer
    {
        /// <summary>
        /// Publishes only the given URL through IServerAddressesFeature; starting and stopping do
        /// nothing, since the real server is the example host.
        /// </summary>
        public Server(string url) => Features.Set<IServerAddressesFeature>(new ServerAddressesFeature { Addresses = { url } });
        public IFeatureCollection Features { get; } = new FeatureCollection();
        public Task StartAsync<TContext>(IHttpApplication<TContext> application, CancellationToken cancellationToken) where TContext : notnull => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public void Dispose() { }
    }

    /// <summary>
    /// A url other than host.Url changes only the address the fake server reports, while the
    /// Example service keeps pointing at the host.
    /// </summary>
    ApiCallerFactory Factory(string? url = null) => new(
        new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>(),
        new Server(url ?? host.Url),
        Options.Create(new ApiCallerSettings { Services = [new() { Name = "Example", Endpoint = new Uri(host.Url) }] }),
        Options.Create(new JwtSettings { TokenSecret = ExampleHost.TokenSecret }),
        NullLogger<ApiCallerFactory>.Instance);

    [Fact]
    public async Task ServicesAreCalledWithTheSystemToken()
    {
        var factory = Factory();
        // AddQuery appends name=caller, and the host answers with a greeting built from it.
        var hello = await factory.GetCurrentService().GetResultAsync("User/Hello", uri => uri.AddQuery("name", "caller"));
        Assert.True(hello.Success);
        Assert.Equal("你好，caller", hello.Data);
        // User/SystemOnly answers only the system token, as AuthorizationTests shows, so this
        // checks that service calls carry it.
        Assert.Equal("system", (await factory.GetService("Example").GetResultAsync("User/SystemOnly")).Data);
        // Users 1001 and 1002 differ in the permissions the example host gives them, so the same
        // question gets opposite answers.
        Assert.True(await factory.GetTokenService().CheckUserPermissionAsync(1001, "User", "Me", "A"));
        Assert.False(await factory.GetTokenService().CheckUserPermissionAsync(1002, "User", "Me", "A"));
        // An unknown service name and a server address matching no configured service are both
        // expected to throw a plain Exception.
        Assert.Throws<Exception>(() => factory.GetService("Nowhere"));
        Assert.Throws<Exception>(() => Factory("https://127.0.0.1:5001").GetCurrentService());
    }

    [Fact]
    public async Task PostedBodyStaysOffTheConsole()
    {
        // Console output is captured and put back in finally, so a failing call can't leave other
        // tests writing into this buffer.
        var console = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try
        {
            await Factory().GetService("Example").PostAsync<ResponseData>("User/CheckUserPermission", body: new { UserId = 1001, Controller = "User", Action = "Me", PermissionKey = "body-secret" });
        }
        finally { Console.SetOut(console); }
        // The permission key value is the marker: if the posted body were printed, it would show
        // up here.
        Assert.DoesNotContain("body-secret", captured.ToString());
    }

    [Fact]
    public async Task StatusCodesMapToResponses()
    {
        var caller = Factory().GetService(new Uri("http://localhost:" + new Uri(host.Url).Port));
        // One call with no token and one as a user lacking the backend flag; the test expects both
        // to map to Code 401 and the message 需要登录.
        foreach (var (path, token) in new[] { ("User/Me", ""), ("User/Backend", ExampleHost.SignIn(1002)) })
        {
            var result = await caller.GetResultAsync(path, token: token);
            Assert.False(result.Success);
            Assert.Equal(401, result.Code);
            Assert.Equal("需要登录", result.Message);
        }
        var missing = await caller.GetResultAsync("User/Nothing");
        // An unknown path is expected to give Code 999999 and a message naming the method and the
        // full URL after 未找到.
        Assert.Equal(999999, missing.Code);
        Assert.StartsWith("未找到：[GET] http://localhost:", missing.Message);
    }
}
