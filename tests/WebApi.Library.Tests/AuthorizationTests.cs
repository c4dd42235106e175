/*
 * Checks the example host's authorization policies over HTTP, and AuthorizationRepository directly
 * over a hand-built HttpContext whose user holds chosen claims.
 */
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using net.xBei.WebApi.Repository;

namespace WebApi.Library.Tests;

[Collection("example")]
public class AuthorizationTests(ExampleHost host)
{
    [Fact]
    public async Task PoliciesNeedTheBackendFlagOrTheSystemToken()
    {
        // The test expects user 1002 signed in without a second SignIn argument to be refused on
        // User/Backend, and signed in with 1 to get its own id back.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/Backend", ExampleHost.SignIn(1002))).StatusCode);
        Assert.Equal("""{"success":true,"data":1002}""", await (await host.GetAsync("/api/v1/User/Backend", ExampleHost.SignIn(1002, 1))).Content.ReadAsStringAsync());
        // SystemOnly refuses the same user that Backend accepted and accepts the token generated
        // from the shared TokenSecret.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/SystemOnly", ExampleHost.SignIn(1002, 1))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("/api/v1/User/SystemOnly", ApiCallerFactory.GenerateSysToken(ExampleHost.TokenSecret))).StatusCode);
    }

    /// <summary>
    /// The identity gets the authentication type Bearer, which makes it authenticated; the second
    /// constructor argument is null!, so the calls in this test run without it.
    /// </summary>
    static AuthorizationRepository As(params Claim[] claims)
        => new(new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer")) } }, null!);

    [Fact]
    public async Task AdminAndBackendChecksReadOnlyTheUsersOwnClaims()
    {
        var admin = As(new Claim(ClaimTypes.Name, "2001"), new Claim(ClaimTypes.Role, "Admin"), new Claim("userType", "1"));
        // With no id given, both checks read the signed-in user's Role and userType claims.
        Assert.Equal((true, true), (await admin.IsAdminAsync(), await admin.IsBackUserAsync()));
        // Asking about 2002 while the claims belong to 2001 gives false for both.
        Assert.Equal((false, false), (await admin.IsAdminAsync(2002), await admin.IsBackUserAsync(2002)));
        Assert.True(await As(new Claim(ClaimTypes.Name, "2002")).IsAdminAsync(2001));
        // A Name claim without the Admin role is not enough.
        Assert.False(await As(new Claim(ClaimTypes.Name, "2001")).IsAdminAsync());
    }

    [Fact]
    public async Task ListedActionNeedsThePermissionFromTheTokenService()
    {
        // User/Me needs the permission the token service grants 1001 and not 1002; the JSON shows
        // what the session and the checks report for 1001.
        var response = await host.GetAsync("/api/v1/User/Me", ExampleHost.SignIn(1001, 1));
        Assert.Equal("""{"success":true,"data":{"userId":1001,"sessionUserId":"1001","isBackUser":true,"isAdmin":false}}""", await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/Me", ExampleHost.SignIn(1002))).StatusCode);
    }
}
