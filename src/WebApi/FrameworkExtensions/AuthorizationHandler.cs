/*
 * Decides whether an authenticated user who is not a system user may reach the requested
 * controller action. It handles both the endpoint-routing resource and the MVC filter resource.
 * HandleAsync reads the controller and action from route values and hands them to
 * UserPermissionAsync. That method uses an injected IUserPermissionCheck when one is present, and
 * otherwise posts to the token service's user/CheckUserPermission endpoint. The static
 * CheckUserPermission answers from SQL counts run through a caller-supplied GetCount delegate, and
 * caches each answer in a dictionary shared by the whole process. The two nested classes adapt the
 * remote path and the SQL path to IUserPermissionCheck.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using MySqlConnector;
using net.xBei.Helper;
using net.xBei.Models.CommonConsts;
using net.xBei.WebApi.Helper;
using net.xBei.WebApi.Repository;
using static net.xBei.Models.json.ResponseData;

namespace net.xBei.WebApi.FrameworkExtensions
{
    public class AuthorizationHandler : IAuthorizationHandler
    {
        /// <summary>
        /// Optional; when it is null, every permission check goes to the remote token service
        /// instead.
        /// </summary>
        private readonly IUserPermissionCheck? permissionCheck;
        private readonly ApiCallerFactory callerFactory;
        /// <summary>
        /// Process-wide cache shared by all instances and keyed by an MD5 hash; an entry is never
        /// removed, only overwritten when a later lookup finds it expired.
        /// </summary>
        private static readonly ConcurrentDictionary<string, UserPermissionItem> USER_PERMISSION_LIST = new ();
        public const string ClaimUserType = "userType";
        public const string ClaimUserName = "userName";

        public AuthorizationHandler(IUserPermissionCheck? permissionCheck, ApiCallerFactory callerFactory)
        {
            this.permissionCheck = permissionCheck;
            this.callerFactory = callerFactory;
        }
        /// <summary>
        /// Unauthenticated users get no decision here, and system users skip the permission lookup
        /// entirely.
        /// </summary>
        async Task IAuthorizationHandler.HandleAsync(AuthorizationHandlerContext context)
        {
            // Endpoint-routing path: the resource is the HttpContext, and a missing controller or
            // action fails the requirement and returns at once.
            if (context.Resource is DefaultHttpContext dContext)
            {
                if (!dContext.Request.RouteValues.TryGetValue("controller", out var controller))
                {
                    context.Fail();
                    return;
                }
                if (!dContext.Request.RouteValues.TryGetValue("action", out var action))
                {
                    context.Fail();
                    return;
                }
                if (context.User.Identity?.IsAuthenticated == true)
                {
                    if (!context.User.IsSystemUser() &&
                       !await UserPermissionAsync(context.User.Identity.Name, controller?.ToString(), action?.ToString()))
                    {
                        context.Fail();
                    }
                }
            }
            else if (context.Resource is AuthorizationFilterContext mvcContext)
            {
                if (!mvcContext.RouteData.Values.TryGetValue("controller", out var controller))
                {
                    context.Fail();
                }
                if (!mvcContext.RouteData.Values.TryGetValue("action", out var action))
                {
                    context.Fail();
                }
                if (context.User.Identity?.IsAuthenticated == true)
                {
                    if (!context.User.IsSystemUser() &&
                       !await UserPermissionAsync(context.User.Identity.Name, controller?.ToString(), action?.ToString()))
                    {
                        context.Fail();
                    }
                }
            }
        }
        private async Task<bool> UserPermissionAsync(string? strUserId, string? controller, string? action)
        {

            // A name that is null or not an integer becomes user id 0, which is still checked
            // rather than rejected.
            var userId = int.TryParse(strUserId, out var tint) ? tint : 0;
            if (permissionCheck != null)
            {
                return permissionCheck.CheckUserPermission(userId, controller, action);
            }
            // Only the Success flag of the reply is used, and a null reply counts as denied.
            var r = await callerFactory.GetTokenService().PostResultAsync<object>("user/CheckUserPermission", null,
                new { userId, controller, action },
                null, "");
            Console.WriteLine($"User/CheckUserPermission {strUserId}: {controller}/{action} = {r?.Success ?? false}");
            if (r?.Success ?? false)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// One cached answer together with the UTC time after which it must be recomputed.
        /// </summary>
        private struct UserPermissionItem
        {
            public DateTime ExpireTime { get; set; }
            public bool Data { get; set; }
        }

        static object checkPermissionObj = new object();
        public static bool CheckUserPermission(Func<string, MySqlParameter[], int> GetCount,
            int userId, string? controller, string? action, string permissionKey = "A")
        {
            // An empty controller or action is denied without touching the cache or the database.
            if (string.IsNullOrEmpty(controller) || string.IsNullOrEmpty(action))
                return false;
            // For example, controller "Order", action "List", user 7 and the default key hash the
            // text "Order/List:7:A".
            string pKey = Md5Helper.MD5Encrypt($"{controller}/{action}:{userId}:{permissionKey}");
            // A missing or expired entry falls through to the database queries below.
            if (USER_PERMISSION_LIST.TryGetValue(pKey, out var data) &&
                data.ExpireTime > DateTime.UtcNow)
            {
                return data.Data;
            }
            var ps = new MySqlParameter[]
            {
                new MySqlParameter("@UserID",userId),
                new MySqlParameter("@Controller",controller),
                new MySqlParameter("@Action",action),
                new MySqlParameter("@PermissionKey",permissionKey)
            };
            // Both queries run under one static lock, so cache misses from all requests are
            // handled one at a time.
            lock (checkPermissionObj)
            {
                // An action with no sys_module row is not under permission control, so it is
                // allowed and cached for only 5 minutes.
                if (GetCount("""
                    SELECT COUNT(0) `COUNT` FROM sys_module WHERE CONTROLLER = @Controller AND ACTION = @Action 
                    """, ps) < 1)
                {
                    USER_PERMISSION_LIST[pKey] = new UserPermissionItem()
                    {
                        Data = true,
                        ExpireTime = DateTime.UtcNow.AddMinutes(5)
                    };

                    return true;
                }
                // Counts role grants that link the user through role_permission to this module and
                // permission key; any count above zero allows access, and the answer is cached for
                // one day.
                var sql = """
                    SELECT count(0) `COUNT` FROM user_role ur
                    JOIN role_permission rp ON ur.ROLE_ID = rp.ROLE_ID
                      JOIN sys_module sm on rp.MODULE_ID = sm.MODULE_ID
                      JOIN sys_permission sp on rp.PERMISSION_ID = sp.PERMISSION_ID
                    WHERE
                      ur.USER_ID = @UserID AND sm.CONTROLLER = @Controller AND sm.ACTION = @Action
                      AND sp.PERMISSION_KEY = @PermissionKey
                    """;
                data = new UserPermissionItem()
                {
                    Data = GetCount(sql, ps) > 0,
                    ExpireTime = DateTime.UtcNow.AddDays(1)
                };
            }
            // Stored after the lock is released, so two concurrent misses for the same key both
            // query and the last write stays.
            USER_PERMISSION_LIST[pKey] = data;
            return data.Data;
        }
        /// <summary>
        /// Checks through the remote endpoint and blocks the calling thread with .Result until the
        /// reply arrives.
        /// </summary>
        public class UserPermissionCheck : IUserPermissionCheck
        {
            private readonly ApiCallerFactory callerFactory;

            public UserPermissionCheck(ApiCallerFactory callerFactory)
            {
                this.callerFactory = callerFactory;
            }
            public bool CheckUserPermission(int userId, string? controller, string? action, string permissionKey = "A")
            {
                var r = callerFactory.GetTokenService().PostResultAsync<object>("user/CheckUserPermission", null,
                   new
                   {
                       userId,
                       controller,
                       action
                   },
                   null, "").Result;
                Console.WriteLine($"User/CheckUserPermission {userId}: {controller}/{action} = {r?.Success ?? false}");
                return r?.Success ?? false;
            }
        }
        /// <summary>
        /// Wraps the static SQL check around a stored GetCount delegate, so it shares the same
        /// static cache.
        /// </summary>
        public class CheckUserPermissionHandler : IUserPermissionCheck
        {
            Func<string, MySqlParameter[], int> getCount;
            public CheckUserPermissionHandler(Func<string, MySqlParameter[], int> GetCount)
            {
                getCount = GetCount;
            }
            public bool CheckUserPermission(int userId, string? controller, string? action, string permissionKey = "A") =>
                AuthorizationHandler.CheckUserPermission(getCount, userId, controller, action, permissionKey);
        }
    }
}
