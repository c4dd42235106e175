using System.Net;
using net.xBei.WebApi.Repository;

namespace WebApi.Library.Tests;

[Collection("example")]
public class AuthorizationTests(ExampleHost host)
{
    [Fact]
    public async Task PoliciesNeedTheBackendFlagOrTheSystemToken()
    {
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/Backend", ExampleHost.SignIn(1002))).StatusCode);
        Assert.Equal("""{"success":true,"data":1002}""", await (await host.GetAsync("/api/v1/User/Backend", ExampleHost.SignIn(1002, 1))).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/SystemOnly", ExampleHost.SignIn(1002, 1))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.GetAsync("/api/v1/User/SystemOnly", ApiCallerFactory.GenerateSysToken(ExampleHost.TokenSecret))).StatusCode);
    }

    [Fact]
    public async Task ListedActionNeedsThePermissionFromTheTokenService()
    {
        var response = await host.GetAsync("/api/v1/User/Me", ExampleHost.SignIn(1001, 1));
        Assert.Equal("""{"success":true,"data":{"userId":1001,"sessionUserId":"1001","isBackUser":true,"isAdmin":false}}""", await response.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.Forbidden, (await host.GetAsync("/api/v1/User/Me", ExampleHost.SignIn(1002))).StatusCode);
    }
}
