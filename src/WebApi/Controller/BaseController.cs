/*
 * Gives API controllers shared helpers: the caller's IP address and user id read from the HTTP
 * context, permission and role checks that forward to an IAuthorizationRepository, and uniform
 * JSON envelopes with Success, Message, Code or Data. The repository is set only by the
 * two-argument constructor; with the logger-only constructor, each permission helper throws before
 * it reaches the repository. Most error helpers answer HTTP 200 with Success false, so clients
 * read the body rather than the status code. Success<T> with null data (500) and BadRequest<T>
 * (400) are the exceptions.
 */
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using net.xBei.Models.json;
using net.xBei.WebApi.Helper;
using net.xBei.WebApi.Repository;

namespace net.xBei.WebApi.Controller;

/// <summary>
/// 基类Controller
/// </summary>
public abstract class BaseController : ControllerBase
{
    /// <summary>
    /// 通过HTTP请求上下文获取IP地址
    /// </summary>
    protected string IpAddress => Request.HttpContext.Connection.RemoteIpAddress?.ToString() ?? string.Empty;

    /// <summary>
    /// 日志
    /// </summary>
    protected ILogger Logger { get; }

    /// <summary>
    /// 权限检查
    /// </summary>
    public IAuthorizationRepository AuthorizationRepository { get; }

    public BaseController(ILogger<BaseController> logger)
    {
        Logger = logger;
    }

    protected BaseController(IAuthorizationRepository authorizationRepository, ILogger<BaseController> logger)
    : this(logger)
    {
        AuthorizationRepository = authorizationRepository;
    }

    /// <summary>
    /// userId
    /// </summary>
    protected virtual int UserId
    {
        get
        {
            var result = HttpContext.GetCurrentUserId();
            // Any id of zero or below collapses to one sentinel, e.g. a result of 0 becomes -1, so
            // callers test a single value.
            return result > 0 ? result : -1;
        }
    }

    /// <summary>
    /// 系统权限
    /// </summary>
    protected bool IsSystemUser => HttpContext.User.Identity?.Name == "ThisIsSystemUser";

    protected async Task<bool> IsSystemUserAsync()
    {
        // Wraps the synchronous identity-name check in a completed task so it fits async call
        // chains; no I/O happens.
        return await Task.FromResult(IsSystemUser);
    }

    /// <summary>
    /// 检查某用户是否拥有某个权限
    /// </summary>
    protected async Task<bool> CheckUserPermissionAsync(int userId, string controller, string action, string permissionKey = "A")
    {
        // Throws before delegating when no repository was supplied; permissionKey is "A" when the
        // caller omits it.
        if (AuthorizationRepository == null) throw new System.NullReferenceException("未初始化AuthorizationRepository");
        return await AuthorizationRepository.CheckUserPermissionAsync(userId, controller, action, permissionKey);
    }

    /// <summary>
    /// 是否是后台用户
    /// </summary>
    protected async Task<bool> IsBackUserAsync()
    {
        if (AuthorizationRepository == null) throw new System.NullReferenceException("未初始化AuthorizationRepository");
        // Uses the UserId property, so a non-positive current id reaches the repository as -1.
        return await AuthorizationRepository.IsBackUserAsync(UserId);
    }

    /// <summary>
    /// 是否是后台用户
    /// </summary>
    protected async Task<bool> IsBackUserAsync(int userId)
    {
        if (AuthorizationRepository == null) throw new System.NullReferenceException("未初始化AuthorizationRepository");
        return await AuthorizationRepository.IsBackUserAsync(userId);
    }

    /// <summary>
    /// 是否是管理员用户
    /// </summary>
    protected async Task<bool> IsAdminAsync()
    {
        if (AuthorizationRepository == null) throw new System.NullReferenceException("未初始化AuthorizationRepository");
        return await AuthorizationRepository.IsAdminAsync(UserId);
    }

    /// <summary>
    /// 是否是管理员用户
    /// </summary>
    protected async Task<bool> IsAdminAsync(int userId)
    {
        if (AuthorizationRepository == null) throw new System.NullReferenceException("未初始化AuthorizationRepository");
        return await AuthorizationRepository.IsAdminAsync(userId);
    }

    #region Response

    protected IActionResult Success()
        => Ok(new { Success = true });

    protected IActionResult Success<T>(T result)
    {
        // A null payload is treated as a server fault, so the reply is HTTP 500 with Success false
        // instead of a 200 with empty Data.
        if (result == null)
        {
            return StatusCode((int)HttpStatusCode.InternalServerError, new
            {
                Success = false,
                Message = "服务错误",
            });
        }
        else
            return Ok(new { Success = true, Data = result });
    }
    /// <summary>
    /// Answers HTTP 400 with a ResponseData whose Data is a one-element array describing the bad
    /// parameter, e.g. paramName "page", rawValue -1 and the message.
    /// </summary>
    protected IActionResult BadRequest<T>(string paramName, T rawValue, string errorMessage)
        => BadRequest(new ResponseData<object>
        {
            Success = false,
            Code = (int)HttpStatusCode.BadRequest,
            Message = "输入参数错误",
            Data = new[] { new { paramName, rawValue, errorMessage } }
        });

    protected IActionResult Error<T>(ResponseData<T> responseData)
    {
        // Copies only Message and Code from the ResponseData and drops any Data, still under HTTP
        // 200.
        return Ok(new
        {
            Success = false,
            responseData.Message,
            responseData.Code,
        });
    }

    protected IActionResult Error(ResponseData responseData)
    {
        return Ok(new
        {
            Success = false,
            responseData.Message,
            responseData.Code,
        });
    }

    /// <summary>
    /// 999999 is the code used when the caller gives none.
    /// </summary>
    protected IActionResult Error(string message, int code = 999999)
    {
        return Ok(new
        {
            Success = false,
            Message = message,
            Code = code,
        });
    }


    protected async Task<IActionResult> NotImplementedAsync()
    {
        // Code 404 goes into the body only; the HTTP status stays 200 because ErrorAsync returns
        // Ok.
        return await ErrorAsync("未实现", (int)HttpStatusCode.NotFound);
    }

    protected async Task<IActionResult> ErrorAsync(string message, int code = 999999)
    {
        // Task.Delay(0) completes immediately, so the result is the same as Error(string, int).
        await Task.Delay(0);
        return Ok(new
        {
            Success = false,
            Message = message,
            Code = code,
        });
    }

    #endregion
}
