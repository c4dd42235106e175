/*
 * Middleware that copies the signed-in user's name and Sid claim into session as "UserId" and
 * "Sid" before the rest of the pipeline runs. UseCustomSession registers it. Session middleware
 * must be added earlier, or reading context.Session throws.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using net.xBei.Helper;
using net.xBei.WebApi.Helper;

namespace net.xBei.WebApi.FrameworkExtensions;

public static class CustomSessionMiddlewareExtensions
{
    public static IApplicationBuilder UseCustomSession(
        this IApplicationBuilder builder)
    {
        return builder.UseMiddleware<CustomSessionMiddleware>();
    }
}
/// <summary>
/// 存放当前会话信息
/// </summary>
class CustomSessionMiddleware
{
    private readonly RequestDelegate _next;

    public CustomSessionMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public Task Invoke(HttpContext context)
    {
        var uName = context.User.Identity?.Name;
        // Requests with no user name, and system users, leave the session untouched.
        if (!string.IsNullOrEmpty(uName))
        {
            if (!context.IsSystemUser())
            {
                context.Session.SetString("UserId", uName);
                // A missing Sid claim is stored as an empty string.
                context.Session.SetString("Sid", context.User.FindFirstValue(ClaimTypes.Sid) ?? string.Empty);
            }
        }
        return _next.Invoke(context);
    }
}
