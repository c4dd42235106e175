/*
 * Extension methods that turn service-layer ResponseData results into MVC action results. They
 * also identify a system account and read a numeric user id. The async overloads await the service
 * task. When the call succeeded and its Data already is an action result, such as a file result,
 * they return that result directly. Otherwise they wrap the whole ResponseData in a 200
 * OkObjectResult. FixBatchResultAsync flattens batch results that hold exactly one item. Several
 * IsSystemUser overloads all defer to the ClaimsPrincipal version.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using net.xBei.Models.json;
using net.xBei.WebApi.Models.Response;
using System.Security.Claims;

namespace net.xBei.WebApi.Helper
{
    public static class HttpContextHelper
    {
        /// <summary>
        /// 总后台
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static bool IsSystemUser(this HttpContext context)
            => context.User.IsSystemUser();

        public static bool IsSystemUser(this ClaimsPrincipal contextUser)
        {
            var name = contextUser.Identity?.Name;
            // The check is an exact, case-sensitive comparison of Identity.Name with a fixed name.
            // A missing identity yields a null name and so false.
            return name == "ThisIsSystemUser";
        }

        public static bool IsSystemUser(this AuthorizationHandlerContext authorizationContext)
            => authorizationContext.User.IsSystemUser();

        /// <summary>
        /// MyAuthorizeAttribute 中获取
        /// </summary>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        public static int GetUserId(this HttpContext httpContext)
        {
            // Returns -1 unless the identity name parses as an int. Unlike
            // ControllerHelper.GetCurrentUserId, nothing is written to the console.
            if (httpContext != null
                    && httpContext.User != null
                    && httpContext.User.Identity != null
                    && !string.IsNullOrEmpty(httpContext.User.Identity.Name))
            {
                var userId = httpContext.User.Identity.Name;
                if (int.TryParse(userId, out var userid))
                {
                    return userid;
                }
            }
            return -1;
        }

        /// <summary>
        /// Success and failure alike are returned with HTTP 200; the envelope's Success flag
        /// carries the outcome.
        /// </summary>
        public static IActionResult GetActionResult<T>(this ResponseData<T> responseData)
            => new OkObjectResult(responseData);

        public static IActionResult GetActionResult(this ResponseData responseData)
            => new OkObjectResult(responseData);

        public static async Task<IActionResult> GetActionResultAsync<T>(this Task<ResponseData<T>> responseData)
        {
            var data = await responseData;
            // Letting Data be an IActionResult lets a service return a ready response such as a
            // file download. That result only passes through when Success is true.
            if (data.Success && data.Data is IActionResult bizActionResult)
                return bizActionResult;
            return new OkObjectResult(data);
        }

        public static async Task<ActionResult<ResponseData<T>>> GetResultAsync<T>(this Task<ResponseData<T>> responseData)
        {
            var data = await responseData;
            // If Data is not already an ActionResult<ResponseData<T>>, the OkObjectResult is
            // converted implicitly to the declared return type.
            if (data.Success && data.Data is ActionResult<ResponseData<T>> bizActionResult)
                return bizActionResult;
            return new OkObjectResult(data);
        }

        /// <summary>
        /// data为空返回False
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="responseData"></param>
        /// <returns></returns>
        public static async Task<bool> IsSuccessAsync<T>(this Task<ResponseData<T>> responseData)
        {
            // A null task gives false without awaiting. Otherwise the result is the awaited
            // response's Success flag.
            var result = responseData != null;
            if (result)
                result = (await responseData).Success;
            return result;
        }

        public static async Task<IActionResult> FixBatchResultAsync<T>(this Task<ResponseData<ResponseData.Batch<T>>> responseData)
        {
            var response = await responseData;
            if (response.Success)
            {

                // On success with no failed items and exactly one succeeded item, the batch is
                // unwrapped into a plain Ok holding that item. For example, one success and zero
                // failures returns just the item. Three successes return the whole batch.
                if (response.Data == null || !(response.Data.Fails?.Any() == true))
                {
                    //操作成功
                    if (response.Data?.Success?.Count() == 1)
                    {
                        return new OkObjectResult(ResponseData.Ok(response.Data.Success.FirstOrDefault()));
                    }
                }
                return new OkObjectResult(response);
            }
            else
            {

                // On failure with no batch data or no Fails list, a fresh error is built. It uses
                // the response message, or a fallback text when that is null, and keeps the Data
                // and Code.
                if (response.Data == null || response.Data.Fails == null)
                {
                    return new OkObjectResult(ResponseData.Error(response.Message ?? "未知错误", response.Data, response.Code));
                }
                // A single failed item is promoted to the top-level error, with its own message
                // and code and no data. Two or more failures return the batch unchanged.
                if (response.Data.Fails.Count() == 1)
                {
                    var fail = response.Data.Fails.FirstOrDefault()!;
                    return new OkObjectResult(ResponseData.Error(fail.Message ?? "未知错误", null, fail.Code));
                }
                return new OkObjectResult(response);
            }
        }

        public static async Task<IActionResult> GetActionResultAsync(this Task<ResponseData<FileStreamResult>> responseData)
        {
            var r = await responseData;
            if (r.Success && r.Data is IActionResult bizActionResult)
                return bizActionResult;
            return new OkObjectResult(r);
        }

        public static async Task<IActionResult> GetActionResultAsync(this Task<ResponseData> responseData)
        {
            var data = await responseData;
            if (data.Success && data.Data is IActionResult bizActionResult)
                return bizActionResult;
            return new OkObjectResult(data);
        }

        public static async Task<IActionResult> GetActionResultAsync(this Task<ResponseData> responseData, Action<ResponseData> errHandler)
        {
            var data = await responseData;
            if (data.Success && data.Data is IActionResult bizActionResult)
                return bizActionResult;
            // The handler runs only for failed responses. Any exception it throws is swallowed, so
            // the same 200 envelope is returned either way.
            if (!data.Success)
            {
                try
                {
                    errHandler(data);
                }
                catch { }
            }
            return new OkObjectResult(data);
        }

        public static async Task<IActionResult> GetActionResultAsync(this Task<ResponseData> responseData, Func<ResponseData, Task> errHandler)
        {
            var data = await responseData;
            if (data.Success && data.Data is IActionResult bizActionResult)
                return bizActionResult;
            if (!data.Success)
            {
                try
                {
                    // The async handler is awaited before the response is returned. As in the
                    // synchronous overload, its exceptions are discarded.
                    await errHandler(data);
                }
                catch { }
            }
            return new OkObjectResult(data);
        }
    }
}
