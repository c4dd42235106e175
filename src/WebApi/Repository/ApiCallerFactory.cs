/*
 * Builds, caches and hands out ApiCaller instances for calling this service or other services, all
 * kept in one concurrent dictionary keyed by a signature string. The constructor tries to register
 * the current host from the server's first http address. GetService(name) resolves named services
 * from ApiCallerSettings and caches them by endpoint and version. GetService(Uri) defers to a
 * configured service with that endpoint and otherwise caches by the endpoint string. Each caller
 * gets its own client from IHttpClientFactory and, except for anonymous Uri calls, a delegate that
 * signs a short-lived system JWT on demand.
 */
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using net.xBei.Configurations;
using net.xBei.Helper;
using net.xBei.WebApi.Configurations;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

using ILogger = Microsoft.Extensions.Logging.ILogger;
using HttpClient = System.Net.Http.HttpClient;

namespace net.xBei.WebApi.Repository;

public class ApiCallerFactory : IAutoRegisterSingleton
{
    private readonly IHttpClientFactory clientFactory;
    private readonly IServer server;
    private readonly JwtSettings jwtSettings;
    private readonly ApiCallerSettings apiCallerSettings;
    private readonly ILogger logger;

    public const string CurrentServiceName = "CURRENT";

    /// <summary>
    /// Keys are signatures, not names, so two configured names with the same endpoint and version
    /// get the one caller built for whichever was requested first.
    /// </summary>
    private readonly ConcurrentDictionary<string, ApiCaller> CallerList = new();

    public ApiCallerFactory(IHttpClientFactory clientFactory
        , IServer server
        , IOptions<ApiCallerSettings> apiCallerSettings
        , IOptions<JwtSettings> settings
        , ILogger<ApiCallerFactory> logger
    ) {
        this.clientFactory = clientFactory;
        this.server = server;
        jwtSettings = settings.Value;
        this.apiCallerSettings = apiCallerSettings.Value;
        this.logger = logger;
        // If the server reports no http address yet, nothing is registered here and
        // GetService(CurrentServiceName) tries again later.
        GetLocalService(server);
    }

    /// <summary>
    /// 读取本地设置,获取本地服务URL
    /// </summary>
    /// <param name="server"></param>
    private void GetLocalService(IServer server) {
        var addresses = server.Features.Get<IServerAddressesFeature>();
        // Only the first address with scheme http is used, so a host bound only to https gets no
        // current-service entry.
        var localUrl = addresses?.Addresses.Select(address => new Uri(address))
            .FirstOrDefault(uri => uri.Scheme == "http");
        if (null == localUrl) return;

        if (localUrl.Host == "[::]") {
            localUrl = new Uri(localUrl.ToString().Replace("[::]", "localhost"));
        }

        // The current service has its own fixed key, MD5Encrypt of "CURRENT", separate from the
        // endpoint-version keys of named services.
        var signature = CurrentServiceName.MD5Encrypt();
        CallerList[signature] = new ApiCaller(
            // optimized for calling static endpoints
            client: clientFactory.CreateClient() //重用Httpclient,避免被耗尽
            , settings: new ApiCallerSettings.MicroService() {
                Endpoint = localUrl,
                Version = "v1",
                Name = CurrentServiceName,
                TokenSecret = jwtSettings.TokenSecret
            }
            , () => GenerateSysToken(jwtSettings.TokenSecret)
            , logger);
    }

    /// <summary>
    /// 用于调用自身服务
    /// </summary>
    /// <returns></returns>
    public ApiCaller GetCurrentService() => GetService(CurrentServiceName);

    /// <summary>
    /// 获取Token发放服务
    /// </summary>
    /// <returns></returns>
    public ApiCaller GetTokenService()
        => string.IsNullOrWhiteSpace(jwtSettings.TokenService) ? GetService(CurrentServiceName) : GetService(jwtSettings.TokenService);

    /// <summary>
    /// 根據名稱取得一個 ApiCaller，他已經注入 Http client
    /// Optimized for calling static endpoints
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public ApiCaller GetService(string name) {
        if (name == CurrentServiceName) {
            // Registration is retried here because the server addresses may not have been known
            // when the constructor ran.
            if (!CallerList.ContainsKey(CurrentServiceName.MD5Encrypt())) {
                GetLocalService(server);
            }

            return CallerList.TryGetValue(CurrentServiceName.MD5Encrypt(), out var current)
                ? current : throw new Exception("未找到指定的服务：" + name);
        }

        // With duplicate names the first configured entry wins; an unknown name throws.
        var settings = apiCallerSettings.Services.FirstOrDefault(s => s.Name == name)
                       ?? throw new Exception("未找到指定的服务：" + name);

        var signature = $"{settings.Endpoint}-{settings.Version}".MD5Encrypt();
        if (CallerList.TryGetValue(signature, out var caller)) {
            return caller;
        }
        // The token delegate prefers the service's own TokenSecret and falls back to the JWT
        // settings secret.
        CallerList[signature] = caller = new ApiCaller(
            // optimized for calling static endpoints
            client: clientFactory.CreateClient() //重用Httpclient,避免被耗尽
            , settings: settings
            , () => GenerateSysToken(settings.TokenSecret ?? jwtSettings.TokenSecret)
            , logger);

        return caller;
    }

    /// <summary>
    /// 单次使用，调用指定服务
    /// </summary>
    /// <param name="endpoint">服务主机</param>
    /// <param name="tokenSecret">如果不填，则调用时不附加 Token</param>
    /// <returns></returns>
    public ApiCaller GetService(Uri endpoint, string tokenSecret = null) {
        // A configured service with an equal endpoint takes priority, and the tokenSecret argument
        // is then ignored in favour of that service's settings.
        var settings = apiCallerSettings.Services.FirstOrDefault(s => s.Endpoint == endpoint);
        if (null != settings) {
            return GetService(settings.Name);
        }

        var signature = endpoint.ToString().MD5Encrypt();
        // A cached caller is returned unchanged, even if a different tokenSecret is passed on a
        // later call.
        if (CallerList.TryGetValue(signature, out var caller)) {
            return caller;
        }

        return CallerList[signature] = new ApiCaller(
            // optimized for calling static endpoints
            client: clientFactory.CreateClient() //重用Httpclient,避免被耗尽
            , settings: new ApiCallerSettings.MicroService() { Endpoint = endpoint, Version = "v1" }
            , string.IsNullOrWhiteSpace(tokenSecret) ? null : () => GenerateSysToken(tokenSecret)
            , logger);
    }

    public static string ResolveRequestUri(string baseUrl, string path, string version = "v1") {
        // 去掉末尾的斜杠
        if (baseUrl.EndsWith("/")) {
            baseUrl = baseUrl.TrimEnd('/');
        }

        // 检查 baseUrl 是否已经包含协议
        if (!baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase) &&
            !baseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) {
            baseUrl = $"https://{baseUrl}";
        }

        // 去掉 path 开头的斜杠
        if (path.StartsWith("/")) {
            path = path.TrimStart('/');
        }

        return $"{baseUrl}/api/{version}/{path}";
    }

    /// <summary>
    /// Signs an HMAC-SHA256 token for a fixed system identity (user id 0, role System) from the
    /// ASCII bytes of the secret, valid for expires seconds (30 by default).
    /// </summary>
    public static string GenerateSysToken(string sysTokenSecret, int expires = 30) {
        // 创建 JWT 处理器
        var tokenHandler = new JwtSecurityTokenHandler();

        // 创建密钥
        var encoding = System.Text.Encoding.ASCII;
        var key = encoding.GetBytes(sysTokenSecret);

        var tokenDescriptor = new SecurityTokenDescriptor {
            Subject = new ClaimsIdentity([
                new Claim(ClaimTypes.Name, "ThisIsSystemUser")
                , new Claim("userId", "0")
                , new Claim(ClaimTypes.Role, "System")
            ]),
            Expires = DateTime.UtcNow.AddSeconds(expires),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key),
                SecurityAlgorithms.HmacSha256Signature)
        };

        // 创建 JWT
        var token = tokenHandler.CreateToken(tokenDescriptor);
        return tokenHandler.WriteToken(token);
    }

    public static string GenerateToken(IEnumerable<Claim> claims, string tokenSecret, int expires = 1800) {
        // Null or empty claims are rejected with ArgumentNullException before any key is built;
        // the default lifetime is 1800 seconds, i.e. 30 minutes.
        if (null == claims || !claims.Any()) {
            throw new ArgumentNullException(nameof(claims));
        }
        var tokenHandler = new JwtSecurityTokenHandler();
        var encoding = System.Text.Encoding.ASCII;
        var key = encoding.GetBytes(tokenSecret);
        var tokenDescriptor = new SecurityTokenDescriptor {
            Subject = new ClaimsIdentity(claims),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256Signature),
            Expires = DateTime.UtcNow.AddSeconds(expires),
        };

        var token = tokenHandler.CreateToken(tokenDescriptor);

        return tokenHandler.WriteToken(token);
    }

}
