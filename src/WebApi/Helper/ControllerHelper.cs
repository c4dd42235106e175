/*
 * Helpers for controllers. They read the current user id from the identity name, and they turn
 * results into JSON envelopes shaped as { success, data } or { success, message }. GetActionResult
 * and Success choose the HTTP status from the result. Error maps a small set of status codes to
 * StatusCode or Ok results. Business failures passed to Error without a code are returned as HTTP
 * 200 with success = false, so clients must check the success flag, not only the status.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using net.xBei.Models.json;
using net.xBei.WebApi.Models.Response;

namespace net.xBei.WebApi.Helper
{
    public static class ControllerHelper
    {
        /// <summary>
        /// AuthorizationHandler 中获取
        /// </summary>
        /// <param name="httpContext"></param>
        /// <returns></returns>
        public static int GetCurrentUserId(this HttpContext httpContext)
        {
            // The user id is the identity name parsed as an int. A null context, user or identity,
            // an empty name, or a non-numeric name gives -1.
            if (httpContext != null
                    && httpContext.User != null
                    && httpContext.User.Identity != null
                    && !string.IsNullOrEmpty(httpContext.User.Identity.Name))
            {
                var userId = httpContext.User.Identity.Name;
                // Each successful read writes the raw name to the console before parsing.
                Console.WriteLine("GetCurrentUserId " + userId);
                if (int.TryParse(userId, out var userid))
                    return userid;
            }
            return -1;
        }

        /// <summary>
        /// MyAuthorizeAttribute 中获取
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static int GetCurrentUserId(this System.Security.Claims.ClaimsPrincipal user)
        {
            // Same rule as the HttpContext overload: -1 unless Identity.Name parses as an int.
            if (user != null
                    && user.Identity != null
                    && !string.IsNullOrEmpty(user.Identity.Name))
            {
                var userId = user.Identity.Name;
                Console.WriteLine("GetCurrentUserId " + userId);
                if (int.TryParse(userId, out var userid))
                    return userid;
            }
            return -1;
        }

        /// <summary>
        /// 返回结果封装
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controller"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static IActionResult Success<T>(this ControllerBase controller, T result)
        {
            // A null result becomes a 500 with a fixed failure message. Any other value, including
            // a default value type such as 0, is wrapped as data with HTTP 200.
            if (result == null)
                return controller.StatusCode(StatusCodes.Status500InternalServerError, new { success = false, message = "服务错误" });
            return controller.Ok(new { success = true, data = result });
        }

        public static IActionResult GetActionResult<T>(this ControllerBase controller, ResponseData<T> response)
        {
            if (response == null)
                return controller.Error("内部错误", StatusCodes.Status500InternalServerError);

            // A failed response goes through Error with its default code, so the client gets HTTP
            // 200 with success = false and the response message. A successful response is
            // serialized whole.
            if (!response.Success)
                return controller.Error(response.Message);

            return controller.Ok(response);
        }

        public static IActionResult Error(this ControllerBase controller, string message, int code = StatusCodes.Status200OK)
        {
            // Only 200, 400, 401, 403 and 500 are recognized. Any other code, for example 404,
            // yields a 500, and the caller's message is replaced by one that reports the code.
            return code switch
            {
                StatusCodes.Status200OK => controller.Ok(new { success = false, message = message }),
                StatusCodes.Status400BadRequest => controller.StatusCode(StatusCodes.Status400BadRequest, new { success = false, message = message }),
                StatusCodes.Status401Unauthorized => controller.StatusCode(StatusCodes.Status401Unauthorized, new { success = false, message = message }),
                StatusCodes.Status403Forbidden => controller.StatusCode(StatusCodes.Status403Forbidden, new { success = false, message = message }),
                StatusCodes.Status500InternalServerError => controller.StatusCode(StatusCodes.Status500InternalServerError, new { success = false, message = message }),
                _ => controller.StatusCode(StatusCodes.Status500InternalServerError, new { success = false, message = $"错误的code={code}" }),
            };
        }
    }
}
