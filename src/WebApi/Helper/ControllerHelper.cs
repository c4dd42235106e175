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
            if (httpContext != null
                    && httpContext.User != null
                    && httpContext.User.Identity != null
                    && !string.IsNullOrEmpty(httpContext.User.Identity.Name))
            {
                var userId = httpContext.User.Identity.Name;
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
            if (result == null)
                return controller.StatusCode(500, new { success = false, message = "服务错误" });
            return controller.Ok(new { success = true, data = result });
        }

        public static IActionResult GetActionResult<T>(this ControllerBase controller, ResponseData<T> response)
        {
            if (response == null)
                return controller.Error("内部错误", 500);

            if (!response.Success)
                return controller.Error(response.Message);

            return controller.Ok(response);
        }

        public static IActionResult Error(this ControllerBase controller, string message, int code = 200)
        {
            return code switch
            {
                200 => controller.Ok(new { success = false, message = message }),
                400 => controller.StatusCode(400, new { success = false, message = message }),
                401 => controller.StatusCode(401, new { success = false, message = message }),
                403 => controller.StatusCode(403, new { success = false, message = message }),
                _ => controller.StatusCode(500, new { success = false, message = $"错误的code={code}" }),
            };
        }
    }
}
