/*
 * Turns any unhandled action exception into a body with Success false and code 500, sent with HTTP
 * status 500. The exception message and stack trace are returned only in Development.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace net.xBei.WebApi.Filters;

/// <summary>
/// 全局错误
/// </summary>
internal class ExceptionFilterAttribute : Microsoft.AspNetCore.Mvc.Filters.ExceptionFilterAttribute
{
    public override void OnException(ExceptionContext context)
    {
        // A null environment counts as non-development.
        var detail = WebApplication.Environment?.IsDevelopment() == true; //仅开发环境返回错误详情
        context.Result = new OkObjectResult(new
        {
            Success = false,
            Code = (int)HttpStatusCode.InternalServerError,
            Message = detail ? context.Exception.Message : "服务错误",
            StackTrace = detail ? context.Exception.StackTrace : null
        })
        {
            // Outside Development, the null StackTrace is left out of the JSON because SetupMvc
            // ignores nulls when writing.
            StatusCode = (int)HttpStatusCode.InternalServerError
        };
    }
}
