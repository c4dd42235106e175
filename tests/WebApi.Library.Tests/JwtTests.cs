using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using net.xBei.WebApi.Repository;

namespace WebApi.Library.Tests;

[Collection("example")]
public class JwtTests(ExampleHost host)
{
    [Fact]
    public async Task TokenPassesOnlyWithItsLoginSession()
    {
        // User 1001 has key A on User/Me through ExampleHost.
        var token = ExampleHost.SignIn(1001);
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("/api/v1/User/Me", token)).StatusCode);
        // The token is also accepted from the query string.
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("/api/v1/User/Me?token=" + token)).StatusCode);

        // A signed token with no session, no token at all, and a query token with no session each
        // get 401 with Token-Expired.
        foreach (var (path, bearer) in new[] {
            ("/api/v1/User/Me", ExampleHost.SignIn(1001, session: false)),
            ("/api/v1/User/Me", null),
            ("/api/v1/User/Me?token=" + ExampleHost.SignIn(1001, session: false), null) })
        {
            var response = await host.GetAsync(path, bearer);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("true", response.Headers.GetValues("Token-Expired").Single());
        }
    }

    [Fact]
    public async Task CookieIsReadOnlyOutsideApi()
    {
        // On a non-API path a cookie token is answered with a new httponly cookie.
        var token = ExampleHost.SignIn(1001);
        var request = new HttpRequestMessage(HttpMethod.Get, "/robots.txt");
        request.Headers.Add("Cookie", "token=" + token);
        var response = await host.Client.SendAsync(request);
        var cookie = response.Headers.GetValues("Set-Cookie").Single();
        Assert.StartsWith("token=" + token, cookie);
        Assert.Contains("httponly", cookie);

        request = new HttpRequestMessage(HttpMethod.Get, "/robots.txt");
        request.Headers.Add("Cookie", "token=" + token);
        // The cookie's domain and secure flag follow the forwarded host and scheme.
        request.Headers.Add("X-Forwarded-Proto", "https");
        request.Headers.Add("X-Forwarded-Host", "shop.example");
        cookie = (await host.Client.SendAsync(request)).Headers.GetValues("Set-Cookie").Single();
        Assert.Contains("domain=shop.example", cookie);
        Assert.Contains("secure", cookie);

        request = new HttpRequestMessage(HttpMethod.Get, "/robots.txt");
        request.Headers.Add("Cookie", "token=" + ExampleHost.SignIn(1001, session: false));
        // With no login session, no cookie is issued.
        Assert.False((await host.Client.SendAsync(request)).Headers.Contains("Set-Cookie"));

        // On an API path the cookie is not read, so the request is refused.
        request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/User/Me");
        request.Headers.Add("Cookie", "token=" + token);
        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client.SendAsync(request)).StatusCode);
    }

    [Fact]
    public async Task SystemTokenPassesWithoutRedis()
    {
        // No session is written to Redis for this token.
        var response = await host.GetAsync("/api/v1/User/SystemOnly", ApiCallerFactory.GenerateSysToken(ExampleHost.TokenSecret));
        Assert.Equal("""{"success":true,"data":"system"}""", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TokenPastItsExpiryWithinTheSkewIsRefreshed()
    {
        var sid = Guid.NewGuid().ToString("N");
        var handler = new JwtSecurityTokenHandler();
        // Expired one minute ago and valid from three minutes ago. The name of this test says that
        // is still within the allowed skew.
        var token = handler.WriteToken(handler.CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity([new Claim(ClaimTypes.Name, "1001"), new Claim(ClaimTypes.Sid, sid)]),
            NotBefore = DateTime.UtcNow.AddMinutes(-3),
            Expires = DateTime.UtcNow.AddMinutes(-1),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.ASCII.GetBytes(ExampleHost.TokenSecret)), SecurityAlgorithms.HmacSha256Signature),
        }));

        // Before the session exists, the expired token is refused and no newToken is sent.
        var revoked = await host.GetAsync("/api/v1/User/Me", token);
        Assert.Equal(HttpStatusCode.Unauthorized, revoked.StatusCode);
        Assert.False(revoked.Headers.Contains("newToken"));

        // Once the session exists, the expired token passes and a replacement arrives in the
        // newToken header.
        Services.Redis.HashSet($"USER:LOGIN:SESSION:{sid}", "UserId", "1001");
        var response = await host.GetAsync("/api/v1/User/Me", token);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var newToken = response.Headers.GetValues("newToken").Single();
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("/api/v1/User/Me", newToken)).StatusCode);
    }
}
