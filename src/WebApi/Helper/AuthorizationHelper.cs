/*
 * Extension methods on ClaimsPrincipal that read a claim by type, either as a string or as an
 * integer with a fallback.
 */
using System.Security.Claims;

namespace net.xBei.WebApi.Helper
{
    public static class AuthorizationHelper
    {
        #region Claim

        /// <summary>
        /// 获取标识id
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string? GetSid(this ClaimsPrincipal user) => user.FindFirstValue(ClaimTypes.Sid);


        public static int GetIntValue(this ClaimsPrincipal user, string claimType, int dv)
        {
            var claim = user.FindFirstValue(claimType);
            // Only the first claim of the type is read; if it is missing, blank or not an integer,
            // dv is returned.
            return string.IsNullOrWhiteSpace(claim) || !int.TryParse(claim, out var val)
                ? dv
                : val;
        }

        #endregion
    }
}
