/*
 * Succeeds the system-user requirement when HttpContextHelper.IsSystemUser accepts the
 * authorization context. Otherwise it leaves the requirement unresolved, so other handlers or the
 * default failure decide.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using net.xBei.Helper;
using net.xBei.Models.CommonConsts;

namespace net.xBei.WebApi.FrameworkExtensions
{
    public class SystemUserHandler : AuthorizationHandler<SystemUserHandler.SystemUserRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, SystemUserRequirement requirement)
        {
            // A null context gives a completed task with no decision.
            if (context == null)
                return Task.CompletedTask;

            if(Helper.HttpContextHelper.IsSystemUser(context))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
        public class SystemUserRequirement : IAuthorizationRequirement
        {

        }
    }
}
