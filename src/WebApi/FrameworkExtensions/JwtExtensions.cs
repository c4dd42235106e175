/*
 * Configures JWT bearer authentication and authorization policies from the JwtSettings section,
 * and ties each validated token to a login session kept in Redis. SetupJwt stops at once when the
 * settings, their Redis block or the Redis host are missing. It opens one RedisClient, which the
 * bearer event handlers capture. A token is read from the Authorization header, then the token
 * query string, then, for paths outside /api, the token cookie. After signature checks, every
 * non-system user needs a Redis session whose UserId matches the token's name claim; accepted
 * tokens are copied into an HttpOnly cookie and, with AutoRefresh on, re-issued once past expiry.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.DependencyInjection;
using net.xBei.WebApi.Repository;
using net.xBei.Configurations;
using xBei.Redis.Extension;
using Microsoft.AspNetCore.Http;

namespace net.xBei.WebApi.FrameworkExtensions
{
    public static class JwtExtensions
    {
        /// <summary>
        /// Jwt全局设置
        /// </summary>
        public static void SetupJwt(this IServiceCollection services, IConfigurationRoot configuration,
            Action<IServiceCollection> setupUserPermissionCheck = null)
        {
            // 读取配置
            services.Configure<JwtSettings>(configuration.GetSection(nameof(JwtSettings)));
            // The section is bound twice: Configure exposes IOptions<JwtSettings> for injection,
            // while this copy is used right away to build the handlers.
            var settings = configuration.GetSection(nameof(JwtSettings)).Get<JwtSettings>();
            if (settings == null) throw new ArgumentNullException(nameof(settings), "必须配置“JwtSettings”");

            // 从配置中获取Redis的设置
            var redisSettings = settings.Redis;
            if (redisSettings == null)
            {
                throw new ArgumentNullException(nameof(redisSettings), "必须配置用来保存Token的Redis服务器");
            }
            if (string.IsNullOrWhiteSpace(redisSettings.RedisConnectionHost))
            {
                throw new Exception("必须配置用来保存Token的Redis服务器地址");
            }
            // 连接到指定的Redis服务器
            var redisManager =
                new RedisClient(redisSettings.RedisConnectionHost, redisSettings.RedisConnectionPort,
                    redisSettings.RedisConnectionPassword,
                    redisSettings.RedisDb);

            // 设置权限验证
            services.AddSingleton<IAuthorizationHandler, BackendUserHandler>();
            services.AddSingleton<IAuthorizationHandler, SystemUserHandler>();
            services.AddSingleton<IAuthorizationHandler, AuthorizationHandler>();
            // A caller callback replaces the default IUserPermissionCheck registration, so that
            // registration becomes the callback's job.
            if (setupUserPermissionCheck == null)
                services.AddSingleton<IUserPermissionCheck, AuthorizationHandler.UserPermissionCheck>();
            else
                setupUserPermissionCheck(services);
            // Actions reach the BackendUserHandler and SystemUserHandler requirements through the
            // policy names "Backend" and "SystemUser".
            services.AddAuthorization(options =>
            {
                // 需要后台管理员用户权限
                options.AddPolicy("Backend", policy => policy.AddRequirements(new BackendUserHandler.BackendRequirement()));
                // 需要SystemUser用户权限
                options.AddPolicy("SystemUser", policy => policy.AddRequirements(new SystemUserHandler.SystemUserRequirement()));
            });

            // 开启Bearer认证
            services.AddAuthentication(x =>
            {
                // Both defaults point at the JWT bearer handler, so [Authorize] without a scheme
                // authenticates and challenges with it.
                x.DefaultAuthenticateScheme = "Bearer";
                x.DefaultChallengeScheme = "Bearer";
            }).AddJwtBearer(options =>
            {
                // 添加Jwt验证设置
                var autoRefresh = settings.AutoRefresh;
                var tokenSecret = settings.TokenSecret;
                options.Events = new JwtBearerEvents
                {
                    // 从Authorization/Query/Cookie头获取Token
                    OnMessageReceived = context =>
                    {
                        // The "Bearer " prefix is removed by plain text replacement; a missing
                        // header yields an empty string and falls through to the query.
                        context.Token = context.HttpContext.Request.Headers["Authorization"]
                            .ToString().Replace("Bearer ", "");

                        if (!string.IsNullOrWhiteSpace(context.Token)) return Task.CompletedTask;

                        context.Token = context.Request.Query["token"];
                        if (!string.IsNullOrWhiteSpace(context.Token)) return Task.CompletedTask;

                        // The cookie is read only outside /api, matching AddTokenToCookie, which
                        // never writes it for /api paths.
                        if (!context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase, out _))
                        {
                            context.Token = context.Request.Cookies["token"];
                        }

                        return Task.CompletedTask;
                    },

                    // Token过期,让用户刷新Token
                    OnChallenge = context =>
                    {
                        // The header is added on each challenge this handler raises.
                        context.Response.Headers.Add("Token-Expired", "true");
                        return Task.CompletedTask;
                    },

                    // 此处验证Redis记录的Token匹配
                    OnTokenValidated = async context =>
                    {
                        // The system identity skips the Redis lookup, so its tokens pass on
                        // signature checks alone.
                        if (IsSystemUser(context.Principal?.Identity?.Name))
                        {
                            return; // 系统用户不需要验证Redis
                        }

                        // Authentication fails when the name or Sid claim is missing or the
                        // session's stored UserId differs from the name.
                        if (!await CheckUserLoginAsync(redisManager, context.Principal?.Identity?.Name, 
                            context.Principal?.FindFirstValue(ClaimTypes.Sid)))
                        {
                            context.Fail("Unauthorized");
                            return;
                        }

                        // Refreshes the cookie with the incoming token and its expiry on each
                        // validated request.
                        AddTokenToCookie(context.HttpContext, context.SecurityToken.UnsafeToString(),
                            context.SecurityToken.ValidTo);

                        if (autoRefresh)
                        {
                            if (context.SecurityToken.ValidTo < DateTime.UtcNow)
                            {
                                try
                                {
                                    // The new token reuses the current claims and the same secret
                                    // and lasts settings.Expires seconds; it goes back in the
                                    // newToken header and the cookie.
                                    var newToken = net.xBei.WebApi.Repository.ApiCallerFactory.GenerateToken(
                                        context.Principal?.Claims,
                                        tokenSecret,
                                        settings.Expires);
                                    context.Response.Headers.Add("newToken", newToken);
                                    AddTokenToCookie(context.HttpContext, newToken, DateTime.UtcNow.AddSeconds(settings.Expires));
                                }
                                catch (Exception e)
                                {
                                    // An error while generating the token fails authentication
                                    // with that exception.
                                    context.Fail(e);
                                }
                            }
                        }
                    }
                };

                options.RequireHttpsMetadata = false;//不要求使用HTTPS
                options.SaveToken = true;//表示当请求到达一个受到保护的controller/action时同时保存认证授权token

                // Signatures are checked with the ASCII bytes of TokenSecret, the same secret
                // passed to GenerateToken, so tokens issued here validate here.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(tokenSecret)),

                    ValidateIssuer = false,//是否验证发行人，就是验证载荷中的Iss是否对应ValidIssuer参数
                    ValidateAudience = false,//是否验证订阅人，就是验证载荷中的Aud是否对应ValidAudience参数
                };
            });
        }
        static void AddTokenToCookie(this HttpContext context, string token, DateTime expires)
        {
            if (context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase, out var _))
            {
                return; // 为保护顶层 api 不将token设置进cookie
            }

            // The cookie is bound to the request host, HttpOnly and Lax, Secure only when the
            // request came over HTTPS, and expires with the token.
            var cookieOptions = new CookieOptions
            {
                // Set the cookie to expire
                Expires = expires,
                Domain = context.Request.Host.Host,
                HttpOnly = true,
                Secure = context.Request.IsHttps,
                // 仅同站访问 Cookie
                SameSite = SameSiteMode.Lax
            };
            context.Response.Cookies.Append("token", token, cookieOptions);
        }

        /// <summary>
        /// 系统权限
        /// </summary>
        public static bool IsSystemUser(string userId) =>
            !string.IsNullOrWhiteSpace(userId) && userId == "ThisIsSystemUser";

        /// <summary>
        /// 通过SessionId 获取UserId
        /// </summary>
        public static async Task<string> GetUserIdBySessionIdInRedisAsync(this RedisClient redisManager, string sessionId)
        {
            // Reads the UserId field of hash USER:LOGIN:SESSION:{sessionId}, passing an empty
            // string as the default value.
            return await redisManager.HashGetAsync($"USER:LOGIN:SESSION:{sessionId}", "UserId", string.Empty);
        }

        /// <summary>
        /// 检查Session是否是指定用户有效
        /// </summary>
        public static async Task<bool> CheckUserLoginAsync(RedisClient redisManager, string userId, string sessionId)
        {
            // Blank user or session ids return false without touching Redis.
            var result = !string.IsNullOrWhiteSpace(userId) && !string.IsNullOrWhiteSpace(sessionId);
            if (result) result = (userId == await redisManager.GetUserIdBySessionIdInRedisAsync(sessionId));
            return result;
        }
    }
}
