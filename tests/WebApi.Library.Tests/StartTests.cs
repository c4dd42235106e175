/*
 * Integration tests against the example app, run by the ExampleHost fixture that the "example"
 * collection shares. They check the startup banners in the captured output, robots.txt, CORS and
 * gzip on a JSON action, the health endpoints and the generated Swagger document. The health test
 * relies on the local Redis being up.
 */
using System.IO.Compression;
using System.Net;

namespace WebApi.Library.Tests;

[Collection("example")]
public class StartTests(ExampleHost host)
{
    [Fact]
    public async Task StartsWithBannersRobotsAndCompressedJson()
    {
        Assert.Contains("启动中...", host.Output);
        Assert.Contains("启动完成。", host.Output);
        Assert.Equal("User-agent: *\nDisallow: /", await host.Client.GetStringAsync("/robots.txt"));

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/User/Hello?name=xBei");
        // Sending gzip in Accept-Encoding together with an Origin header checks compression and
        // the wildcard CORS header in one request.
        request.Headers.AcceptEncoding.ParseAdd("gzip");
        request.Headers.Add("Origin", "http://localhost:1");
        var response = await host.Client.SendAsync(request);
        Assert.Equal("gzip", Assert.Single(response.Content.Headers.ContentEncoding));
        Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/User/Me");
        request.Headers.Add("Origin", "http://localhost:1");
        var refused = await host.Client.SendAsync(request);
        // The unauthenticated call to /Me is refused with 401 and still carries the wildcard CORS
        // header.
        Assert.Equal((HttpStatusCode.Unauthorized, "*"), (refused.StatusCode, refused.Headers.GetValues("Access-Control-Allow-Origin").Single()));
        // The body is decompressed through GZipStream; the expected JSON has camelCase names and
        // unescaped Chinese text.
        using var reader = new StreamReader(new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress));
        Assert.Equal("""{"success":true,"data":"你好，xBei"}""", await reader.ReadToEndAsync());
    }

    [Fact]
    public async Task HealthChecksAreHealthyWithRedisUp()
    {
        Assert.Equal("Healthy", await host.Client.GetStringAsync("/healthz/ready"));
        Assert.Equal("Healthy", await host.Client.GetStringAsync("/healthz/alive"));
    }

    [Fact]
    public async Task SwaggerListsTheActions()
    {
        var json = await host.Client.GetStringAsync("/swagger/v1/swagger.json");
        Assert.Contains("/api/v1/User/Hello", json);
        Assert.Contains("/api/v1/User/CheckUserPermission", json);
        Assert.Contains("问候（匿名）", json);
        var operations = System.Text.Json.Nodes.JsonNode.Parse(json)!["paths"]!;
        // Only actions that need a user document a 401 response: /Me does, while the anonymous
        // /Hello doesn't.
        Assert.NotNull(operations["/api/v1/User/Me"]!["get"]!["responses"]!["401"]);
        Assert.Null(operations["/api/v1/User/Hello"]!["get"]!["responses"]!["401"]);
    }
}
