namespace net.xBei.WebApi.Repository
{
    /// <summary>
    /// 权限检查
    /// </summary>
    public interface IAuthorizationRepository : IAutoRegisterRepository
    {
        /// <summary>
        /// 检查用户的权限
        /// </summary>
        Task<bool> CheckUserPermissionAsync(int userId, string controller, string action, string permissionKey = "A");

        /// <summary>
        /// 检查是否是Backend账户
        /// </summary>
        Task<bool> IsBackUserAsync(int userId);

        /// <summary>
        /// 检测用户是否属于管理员
        /// </summary>
        Task<bool> IsAdminAsync(int userId);
    }
}
