/*
 * Succeeds the backend requirement when the user's userType claim includes the BACKEND flag. The
 * claim is parsed as an integer and mapped to UserType, with GUEST passed as the default. The
 * handler never fails the requirement, so other handlers can still succeed it.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using net.xBei.Helper;
using net.xBei.Models.CommonConsts;
using net.xBei.WebApi.Helper;

namespace net.xBei.WebApi.FrameworkExtensions
{
    public class BackendUserHandler : AuthorizationHandler<BackendUserHandler.BackendRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, BackendRequirement requirement)
        {
            if (context == null)
                return Task.CompletedTask;

            if (context.User.HasClaim(m => m.Type == "userType"))
            {
                var userTypeString = context.User.FindFirstValue("userType");
                // A claim that is not numeric becomes 0 before the mapping.
                var userType = int.TryParse(userTypeString, out var t) ? t : 0;
                var enumUserType = userType.GetEnum(UserType.GUEST);
                if (enumUserType.HasFlag(UserType.BACKEND))
                {
                    context.Succeed(requirement);
                }
            }
            return Task.CompletedTask;
        }
        public class BackendRequirement : IAuthorizationRequirement
        {

        }
    }
}
