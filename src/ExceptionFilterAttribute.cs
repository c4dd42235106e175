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
        context.Result = new OkObjectResult(new
        {
            Success = false,
            Code = (int)HttpStatusCode.InternalServerError,
            Message = context.Exception.Message,
            context.Exception.StackTrace
        })
        {
            StatusCode = (int)HttpStatusCode.InternalServerError
        };
    }
}
