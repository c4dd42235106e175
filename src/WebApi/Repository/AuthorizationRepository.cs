/*
 * Answers questions about the current HTTP user from the request's claims and passes permission
 * checks to a remote service. Identity, role and user type come from the HttpContext taken at
 * construction. Admin answers are also stored in a process-wide dictionary so that other user ids
 * can be answered later. CheckUserPermissionAsync goes through the ApiCaller returned by the
 * factory's GetTokenService.
 */
using Microsoft.AspNetCore.Http;

using net.xBei.Helper;
using net.xBei.Models.CommonConsts;
using net.xBei.WebApi.Helper;

using System.Collections.Concurrent;

namespace net.xBei.WebApi.Repository
{
    public class AuthorizationRepository : IAuthorizationRepository
    {
        #region 存储管理员列表，如若权限系统或者token系统发生变化时，该列表需要更新

        /// <summary>
        /// Static, so shared by all instances and requests; an entry is written only when
        /// IsAdminAsync checks the user of the current request.
        /// </summary>
        private static readonly ConcurrentDictionary<int, bool> AdminList = new();

        #endregion 存储管理员列表，如若权限系统或者token系统发生变化时，该列表需要更新

        private readonly ApiCallerFactory apiCallerFactory;

        private readonly HttpContext httpContext;

        public AuthorizationRepository(IHttpContextAccessor accessor, ApiCallerFactory apiCallerFactory)
        {
            this.apiCallerFactory = apiCallerFactory;
            // The context is read once, so an instance belongs to the request during which it was
            // created.
            this.httpContext = accessor.HttpContext!;
        }

        #region ICurrentUserAccessor

        /// <summary>
        /// Non-positive or missing ids all become -1; for example, 0 becomes -1.
        /// </summary>
        public int UserId => ((httpContext?.GetCurrentUserId() ?? -1) is var i && i > 0) ? i : -1;

        /// <summary>
        /// The system user is recognised only by its identity name matching this fixed string.
        /// </summary>
        public bool IsSystemUser => httpContext != null && httpContext.User != null && httpContext.User.Identity != null && httpContext.User.Identity.Name == "ThisIsSystemUser";

        /// <summary>
        /// 获取当前HttpContext实例
        /// </summary>
        /// <value>
        /// 当前HttpContext实例
        /// </value>
        public HttpContext HttpContext => httpContext;

        /// <summary>
        /// 检测当前用户分配的角色是否属于管理员，可以调用系统任何接口，直接返回true
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsAdminAsync() => IsAdminAsync(this.UserId);

        /// <summary>
        /// 检测当前用户分配的角色是否属于管理员，可以调用系统任何接口，直接返回true
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsAdminAsync(int userId)
        {
            if (userId < 1) return false;

            // For a user other than the current one no claims are available. The answer then comes
            // only from the cache and is false for a user never checked as current.
            if (userId != this.UserId) return AdminList.TryGetValue(userId, out var isKnownAdmin) && isKnownAdmin;

            bool isAdmin = this.HttpContext?.User.IsInRole("Admin") ?? false;

            // Overwrites any earlier entry, so a role change is picked up the next time that
            // user's own request reaches this check.
            AdminList[userId] = isAdmin;

            return await Task.FromResult(isAdmin);
        }

        /// <summary>
        /// 检查是否是Backend账户，非系统预留账户
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsBackUserAsync() => IsBackUserAsync(this.UserId);

        /// <summary>
        /// 检查是否是Backend账户，非系统预留账户
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsBackUserAsync(int userId)
        {
            // Only the current user can qualify. The "userType" claim, 0 when absent, is converted
            // through EnumHelper.GetEnum with GUEST as fallback and must include the BACKEND flag.
            return Task.FromResult(userId >= 1 && userId == this.UserId && this.HttpContext != null && (EnumHelper.GetEnum(this.HttpContext.User.GetIntValue("userType", 0), UserType.GUEST)).HasFlag(UserType.BACKEND));
        }

        /// <summary>
        /// 检查用户的权限
        /// </summary>
        /// <param name="userId">用户编号</param>
        /// <param name="controller">api的Controller名称</param>
        /// <param name="action">api的action名称</param>
        /// <param name="permissionKey">待校验的权限，默认为A，等同于《增(Add)》权限</param>
        /// <returns></returns>
        public async Task<bool> CheckUserPermissionAsync(int userId, string controller, string action, string permissionKey = "A")
        {
            // Each call asks the remote service; the result is not cached here.
            return await this.apiCallerFactory.GetTokenService().CheckUserPermissionAsync(userId, controller, action, permissionKey);
        }

        #endregion ICurrentUserAccessor
    }
}
