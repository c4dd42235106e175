/*
 * Stops requests whose model state is invalid. The action stage skips the action and sets a bare
 * 400. The result stage then puts in a 400 whose ResponseData body lists each failing key, its raw
 * value and its messages.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using net.xBei.Models.json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace net.xBei.Filters
{
    /// <summary>
    /// 输入参数验证
    /// </summary>
    public class ValidationFilter : IAsyncResultFilter, IAsyncActionFilter
    {
        /// <summary>
        /// 参数无效时不执行action，错误信息在结果阶段输出
        /// </summary>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            if (context.ModelState.IsValid) await next();
            else context.Result = new BadRequestResult();
        }

        public async Task OnResultExecutionAsync(ResultExecutingContext context, ResultExecutionDelegate next)
        {
            if (!context.ModelState.IsValid)
            {
                // Only entries that have errors are listed; a field failing two rules gives one
                // item holding both messages.
                var errorMessage = context.ModelState.Where(x=> x.Value?.Errors.Count > 0)
                      .Select(err => new
                      {
                          Key = err.Key, Value = err.Value?.RawValue,
                          Message = err.Value?.Errors.Select(e => e.ErrorMessage)
                      }).ToArray();

                var errorResponse = new ResponseData<object>
                {
                    Success = false,
                    Code = StatusCodes.Status400BadRequest,
                    Message = "输入参数错误",
                    Data = errorMessage
                };

                context.Result = new BadRequestObjectResult(errorResponse);
            }
            // Called on both paths, so whichever result was set last is the one executed.
            await next();
        }
    }
}
