using net.xBei.WebApi.FrameworkExtensions;

namespace WebApi.Library.Tests;

public class JwtExtensionsTests
{
    [Fact]
    public async Task LoginSessionMustHoldThatUser()
    {
        var sid = Guid.NewGuid().ToString("N");
        // Login holds only when the session exists and its UserId equals the user given. An
        // unknown or empty sid fails.
        await Services.Redis.HashSetAsync($"USER:LOGIN:SESSION:{sid}", "UserId", "42");
        var client = Services.RedisClient();

        Assert.True(await JwtExtensions.CheckUserLoginAsync(client, "42", sid));
        Assert.False(await JwtExtensions.CheckUserLoginAsync(client, "43", sid));
        Assert.False(await JwtExtensions.CheckUserLoginAsync(client, "42", Guid.NewGuid().ToString("N")));
        Assert.False(await JwtExtensions.CheckUserLoginAsync(client, "42", ""));
    }
}
