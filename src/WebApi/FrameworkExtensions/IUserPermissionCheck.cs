/*
 * Synchronous check of whether a user may run a controller action under a permission key.
 */
namespace net.xBei.WebApi.FrameworkExtensions
{
    /// <summary>
    /// 用户权限检查
    /// </summary>
    public interface IUserPermissionCheck
    {
        bool CheckUserPermission(int userId, string? controller, string? action, string permissionKey = "A");
    }
}
