/*
 * Exposes sample endpoints that show anonymous, signed-in and policy-restricted access, built on
 * BaseController's helpers. Only CheckUserPermission reaches the database. It passes GetCount as a
 * callback to AuthorizationHandler, which decides the outcome. GetCount opens a new MySQL
 * connection from the stored connection string on each call. Results go out through Success, Error
 * or ResponseData.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using net.xBei.Models.json;
using net.xBei.WebApi.Controller;
using net.xBei.WebApi.FrameworkExtensions;
using net.xBei.WebApi.Helper;
using net.xBei.WebApi.Repository;

namespace Example.Controllers;

/// <summary>
/// 示例
/// </summary>
[ApiController]
[Route("api/v{version:apiVersion}/[controller]/[action]")]
public class UserController : BaseController
{
    private readonly string connectionString;

    public UserController(AuthorizationRepository authorizationRepository, IConfiguration configuration, ILogger<BaseController> logger)
        : base(authorizationRepository, logger)
    {
        // Reads the "Default" entry under ConnectionStrings once per controller instance, so every
        // GetCount call on that instance uses the same string.
        connectionString = configuration.GetConnectionString("Default");
    }

    /// <summary>
    /// 问候（匿名）
    /// </summary>
    [HttpGet]
    public IActionResult Hello([Required] string name) => Success($"你好，{name}");

    /// <summary>
    /// 文本输入
    /// </summary>
    [HttpPost]
    public IActionResult Echo([FromBody] string text) => ResponseData.Ok(text).GetActionResult();

    /// <summary>
    /// 当前用户
    /// </summary>
    [Authorize]
    [HttpGet]
    public async Task<IActionResult> Me() => Success(new
    {
        UserId,
        SessionUserId = HttpContext.Session.GetString("UserId"),
        IsBackUser = await IsBackUserAsync(),
        IsAdmin = await IsAdminAsync(),
    });

    /// <summary>
    /// 后台用户
    /// </summary>
    [Authorize(Policy = "Backend")]
    [HttpGet]
    public IActionResult Backend() => Success(UserId);

    /// <summary>
    /// 系统用户
    /// </summary>
    [Authorize(Policy = "SystemUser")]
    [HttpGet]
    public IActionResult SystemOnly() => Success("system");

    /// <summary>
    /// 旧接口
    /// </summary>
    [Obsolete("请使用 Hello")]
    [HttpGet]
    public IActionResult Old() => Success("old");

    /// <summary>
    /// 抛出异常
    /// </summary>
    [HttpGet]
    public IActionResult Fail() => throw new InvalidOperationException("出错了");

    /// <summary>
    /// 令牌服务：检查用户权限
    /// </summary>
    [Authorize(Policy = "SystemUser")]
    [HttpPost]
    public IActionResult CheckUserPermission([FromBody] PermissionRequest request)
        => AuthorizationHandler.CheckUserPermission(GetCount, request.UserId, request.Controller, request.Action, request.PermissionKey ?? "A")
            ? Success()
            : Error("无权限", 403);

    private int GetCount(string sql, MySqlParameter[] parameters)
    {
        // Each call gets its own connection, and the using declarations dispose it and the command
        // when the method returns.
        using var connection = new MySqlConnection(connectionString);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        // Clones each parameter so the caller's parameter objects are never added to this
        // command's collection. The caller can then reuse its array across calls.
        command.Parameters.AddRange(parameters.Select(p => p.Clone()).ToArray());
        // When the query returns no rows, ExecuteScalar yields null and Convert.ToInt32 turns that
        // into 0. A database NULL is not converted this way.
        return Convert.ToInt32(command.ExecuteScalar());
    }

    /// <summary>
    /// Bound from the JSON request body of CheckUserPermission. When PermissionKey is omitted or
    /// null, the check uses "A".
    /// </summary>
    public class PermissionRequest
    {
        public int UserId { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        public string? PermissionKey { get; set; }
    }
}
