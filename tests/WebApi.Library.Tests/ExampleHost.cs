using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Text.Json.Nodes;
using net.xBei.WebApi.Repository;

namespace WebApi.Library.Tests;

/// <summary>
/// Starts the example as its own process on a free loopback port, the way the README does, and stops it at the end.
/// Its permission rows: user 1001 holds key A on User/Me; no other user does.
/// </summary>
public sealed class ExampleHost : IDisposable
{
    /// <summary>
    /// Walks up from the test output directory to the first folder that holds "example".
    /// </summary>
    public static readonly string Root = FindRoot();
    /// <summary>
    /// Tokens signed here must use the same secret the example validates with.
    /// </summary>
    public static readonly string TokenSecret = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "example", "appsettings.json")))!["JwtSettings"]!["TokenSecret"]!.GetValue<string>();
    public string Url { get; }
    public HttpClient Client { get; }
    readonly Process process;
    readonly StringBuilder output = new();

    public ExampleHost()
    {
        // The permission rows are written before the example starts.
        Database.Grant(9001, "User", "Me", "A", 1001);
        // Port 0 lets the OS choose a free port. The listener is stopped so the example can bind
        // to that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // --no-build means the example must already be built.
        var start = new ProcessStartInfo("dotnet", ["run", "--no-build", "--project", Path.Combine(Root, "example"), "--urls", Url])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        process = Process.Start(start)!;
        // These handlers run on other threads while Output may be read, so both sides lock.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // With cookies off, Set-Cookie answers are never sent back, so tests choose each Cookie
        // header themselves.
        Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { BaseAddress = new Uri(Url) };
        // Up to 120 tries 500 ms apart, about 60 s. Connection failures arrive wrapped in
        // AggregateException through .Result.
        for (var i = 0; i < 120; i++)
        {
            try
            {
                if (Client.GetStringAsync("/healthz/ready").Result == "Healthy") return;
            }
            catch (AggregateException) { }
            Thread.Sleep(500);
        }
        throw new Exception("the example did not start:\n" + Output);
    }

    public string Output { get { lock (output) return output.ToString(); } }

    /// <summary>
    /// A signed-in user's token, with its login session in Redis unless <paramref name="session"/> is false.
    /// </summary>
    public static string SignIn(int userId, int userType = 0, bool session = true)
    {
        var sid = Guid.NewGuid().ToString("N");
        // Without this hash the token is signed but has no login session.
        if (session) Services.Redis.HashSet($"USER:LOGIN:SESSION:{sid}", "UserId", userId.ToString());
        return ApiCallerFactory.GenerateToken([new Claim(ClaimTypes.Name, userId.ToString()), new Claim(ClaimTypes.Sid, sid), new Claim("userType", userType.ToString())], TokenSecret);
    }

    public Task<HttpResponseMessage> GetAsync(string path, string token = null)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        if (token != null) request.Headers.Authorization = new("Bearer", token);
        return Client.SendAsync(request);
    }

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "example"))) dir = dir.Parent!;
        return dir.FullName;
    }

    public void Dispose()
    {
        // Kill(true) also ends the child processes started by dotnet run.
        process.Kill(true);
        process.WaitForExit();
    }
}

[CollectionDefinition("example")]
public class ExampleCollection : ICollectionFixture<ExampleHost>;
