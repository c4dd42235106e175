/*
 * Tracks calls to actions whose method carries [Obsolete]. Before such an action runs, the filter
 * writes a console line and queues a JSON record of the time, route template and display name in
 * Redis. The Redis key is built from the controller, action and method names. After the action
 * runs, the filter adds an "obsolete" response header. Actions without the attribute pass through
 * untouched.
 */
using System;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using net.xBei.Helper;
using xBei.Redis.Extension;

namespace net.xBei.WebApi.Filters
{
    public class ObsoleteActionFilter : IActionFilter
    {
        private readonly RedisClient redisClient;

        public ObsoleteActionFilter(RedisClient redisClient)
        {
            this.redisClient = redisClient;
        }
        public void OnActionExecuted(ActionExecutedContext context)
        {
            ControllerActionDescriptor actionDescriptor = (ControllerActionDescriptor)context.ActionDescriptor;
            var obsolete = actionDescriptor.MethodInfo.GetCustomAttribute<ObsoleteAttribute>();
            if (obsolete != null)
            {
                context.HttpContext.Response.Headers.Add("obsolete", "obsolete");
            }
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            ControllerActionDescriptor actionDescriptor = (ControllerActionDescriptor)context.ActionDescriptor;
            var obsolete = actionDescriptor.MethodInfo.GetCustomAttribute<ObsoleteAttribute>();
            if (obsolete == null)
            {
                return;
            }
            Console.WriteLine($"{context.ActionDescriptor.DisplayName} 过期：{obsolete.Message}");
            // The enqueue is not awaited, so the action does not wait on Redis; a key looks like
            // ObsoleteApi:Orders:List(GetList).
            redisClient.EnqueueAsync($"ObsoleteApi:{actionDescriptor.ControllerName}:{actionDescriptor.ActionName}({actionDescriptor.MethodInfo.Name})", JsonHelper.ToJson(new
            {
                DateTime.UtcNow,
                actionDescriptor.AttributeRouteInfo?.Template,
                actionDescriptor.DisplayName,
            }));
        }
    }
}
