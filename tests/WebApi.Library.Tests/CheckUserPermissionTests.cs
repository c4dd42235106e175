/*
 * Checks AuthorizationHandler.CheckUserPermission against real permission rows, with a counting
 * query function to show that a repeated question is answered without querying again.
 */
using MySqlConnector;
using net.xBei.WebApi.FrameworkExtensions;

namespace WebApi.Library.Tests;

[Collection("database")]
public class CheckUserPermissionTests
{
    [Fact]
    public void PermissionRowsDecideAndTheAnswerIsCached()
    {
        Database.Grant(9101, "Report", "Export", "E", 2001);
        var calls = 0;
        // Counts each query and clones the parameters so every execution gets fresh MySqlParameter
        // objects.
        int GetCount(string sql, MySqlParameter[] ps)
        {
            calls++;
            return Database.Execute(sql, ps.Select(p => p.Clone()).ToArray());
        }

        // An action with no sys_module row is allowed.
        Assert.True(AuthorizationHandler.CheckUserPermission(GetCount, 2002, "Report", "Unlisted"));
        Assert.True(AuthorizationHandler.CheckUserPermission(GetCount, 2001, "Report", "Export", "E"));
        // Without a key the check uses A, which was not granted.
        Assert.False(AuthorizationHandler.CheckUserPermission(GetCount, 2001, "Report", "Export"));
        Assert.False(AuthorizationHandler.CheckUserPermission(GetCount, 2002, "Report", "Export", "E"));
        // An empty controller is refused.
        Assert.False(AuthorizationHandler.CheckUserPermission(GetCount, 2001, "", "Export", "E"));
        // The earlier allowed question is asked again; calls not moving shows the answer came from
        // a cache.
        var before = calls;
        Assert.True(AuthorizationHandler.CheckUserPermission(GetCount, 2001, "Report", "Export", "E"));
        Assert.Equal(before, calls);
    }
}
