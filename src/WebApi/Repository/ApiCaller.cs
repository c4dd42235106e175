/*
 * Sends HTTP requests to one configured microservice endpoint and turns the replies into typed
 * results or ResponseData envelopes. Each public request method runs the same pipeline.
 * CreateRequest builds the message and body, GetApiUrl and ResolveRequestUri build the address
 * from settings.Endpoint and the version, FixToken adds a Bearer header, and ExecuteAsync sends
 * the request and maps the status code to a value or an exception. The *ResultAsync methods and
 * CatchAsync also turn ApiCallerException and NeedLoginException into failed envelopes, while any
 * other exception is logged and rethrown. Each request and reply is logged through the optional
 * logger, with the Authorization header left out.
 */
using Microsoft.Extensions.Logging;

using net.xBei.Helper;
using net.xBei.Models.CommonConsts;
using net.xBei.Models.json;
using net.xBei.WebApi.Configurations;

using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace net.xBei.WebApi.Repository
{
    public class ApiCaller
    {
        private readonly HttpClient client;
        private readonly ApiCallerSettings.MicroService settings;
        /// <summary>
        /// When this delegate is set, ResolveRequestUri hands it the raw path and version instead
        /// of applying its own formatting.
        /// </summary>
        private readonly Func<string, string?, string> ResolveRequestUriAction;
        /// <summary>
        /// Fallback token source, asked only when a call passes no non-blank token; it may be null,
        /// and then there is no fallback.
        /// </summary>
        private readonly Func<string?> getToken;
        private readonly ILogger? logger;

        /// <summary>
        /// Internal, so instances are created from inside this assembly; getToken and logger are
        /// optional.
        /// </summary>
        internal ApiCaller(HttpClient client, ApiCallerSettings.MicroService settings, Func<string?>? getToken = null, ILogger? logger = null)
        {
            this.client = client;
            this.settings = settings;
            this.logger = logger;
            this.getToken = getToken;
        }

        /// <summary>
        /// 捕获异常
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="action"></param>
        /// <returns></returns>
        /// <exception cref="ApiCallerException"></exception>
        public async Task<ResponseData<TResult?>> CatchAsync<TResult>(Func<ApiCaller, Task<TResult?>> action)
        {
            // Runs the caller's action against this instance and wraps its value as Success =
            // true. An ApiCallerException becomes Code 999999 with its message, and a
            // NeedLoginException becomes Code 401 with "需要登录"; both are logged with their request
            // and response first.
            try
            {
                var data = await action(this);

                return new()
                {
                    Success = true,
                    Data = data
                };
            }
            catch (ApiCallerException ex)
            {
                LogError(this.client, ex.Request, this.logger, ex.Response, ex);

                return new()
                {
                    Code = 999999,
                    Success = false,
                    Message = ex.Message
                };
            }
            catch (NeedLoginException ex)
            {
                LogError(this.client, ex.Request, this.logger, ex.Response, ex);  //异常内部进行处理

                return new()
                {
                    Code = StatusCodes.Status401Unauthorized,
                    Success = false,
                    Message = "需要登录"
                };
            }
            catch (Exception ex)
            {
                LogError(this.client, null, this.logger, null, ex);  //异常内部进行处理

                // Other exceptions are not turned into an envelope, so callers still receive them
                // after they have been logged without request or response.
                throw;
            }
        }

        #region 公开API请求方法

        /// <summary>
        /// Expects the service to reply with a ResponseData envelope whose Data is a string, and
        /// returns that envelope.
        /// </summary>
        public async Task<ResponseData<string>> GetResultAsync(string path, Func<Uri, Uri>? setQuery = null, string? apiVersion = null, string token = "")
        {
            // A null apiVersion makes ResolveRequestUri fall back to settings.Version.
            // CreateRequest's own "v1" default applies only when the argument is omitted, and
            // these methods always pass it.
            var request = this.CreateRequest(HttpMethod.Get, path, setQuery, null, apiVersion);

            // An empty token argument lets the getToken delegate supply the header.
            this.FixToken(request, token);

            return await ExecuteResultAsync<string>(request);
        }

        public async Task<ResponseData<TData?>> GetResultAsync<TData>(string path, Func<Uri, Uri>? setQuery = null, string? apiVersion = null, string token = "")
            where TData : new()
        {
            var request = this.CreateRequest(HttpMethod.Get, path, setQuery, null, apiVersion);

            this.FixToken(request, token);

            return await ExecuteResultAsync<TData?>(request);
        }

        public async Task<ResponseData<T>> PostResultAsync<T>(string path, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "")
        {
            var request = this.CreateRequest(HttpMethod.Post, path, setQuery, body, apiVersion);

            this.FixToken(request, token);

            return await ExecuteResultAsync<T>(request);
        }

        public async Task<ResponseData<T>> PutResultAsync<T>(string path, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "")
            where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Put, path, setQuery, body, apiVersion);

            this.FixToken(request, token);

            return await ExecuteResultAsync<T>(request);
        }

        public async Task<ResponseData<T>> DeleteResultAsync<T>(string path, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "")
            where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Delete, path, setQuery, body, apiVersion);

            this.FixToken(request, token);

            return await ExecuteResultAsync<T>(request);
        }

        /// <summary>
        /// Unlike the *ResultAsync methods, the plain Get/Post/Put/Delete methods return the
        /// deserialized body directly. They let ApiCallerException, NeedLoginException and
        /// bad-request parse failures reach the caller.
        /// </summary>
        public async Task<T?> GetAsync<T>(string api, Func<Uri, Uri>? setQuery = null, string? apiVersion = null, string token = "") where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Get, api, setQuery, null, apiVersion);

            this.FixToken(request, token);

            return await ExecuteAsync<T>(request);
        }

        public async Task<T?> PostAsync<T>(string api, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "") where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Post, api, setQuery, body, apiVersion);

            this.FixToken(request, token);

            // Written in addition to the two Debug entries that ExecuteAsync logs around the send.
            this.logger?.LogDebug("POST({RequestUri})", request.RequestUri); //输出请求日志

            return await ExecuteAsync<T>(request);
        }

        public async Task<T?> PutAsync<T>(string api, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "") where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Put, api, setQuery, body, apiVersion);

            this.FixToken(request, token);

            return await ExecuteAsync<T>(request);
        }

        public async Task<T?> DeleteAsync<T>(string api, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = null, string token = "") where T : new()
        {
            var request = this.CreateRequest(HttpMethod.Delete, api, setQuery, body, apiVersion);

            this.FixToken(request, token);

            return await ExecuteAsync<T>(request);
        }

        #endregion 公开API请求方法

        #region 创建请求

        /// <summary>
        /// 生成请求对象
        /// </summary>
        /// <param name="method"></param>
        /// <param name="api"></param>
        /// <param name="setQuery"></param>
        /// <returns></returns>
        private HttpRequestMessage CreateRequest(HttpMethod method, string api, Func<Uri, Uri>? setQuery = null, object? body = null, string? apiVersion = "v1")
        {
            // Without a body no Content is set, so no Content-Type header is sent.
            if (body == null)
            {
                return new HttpRequestMessage(method: method, requestUri: GetApiUrl(api, apiVersion, setQuery));
            }
            else
            {
                // A string body is sent unchanged as UTF-8 with type application/json; any other
                // object is serialized by JsonContent.Create.
                return new HttpRequestMessage(method: method, requestUri: GetApiUrl(api, apiVersion, setQuery))
                {
                    Content = body is string c
                            ? new StringContent(c, System.Text.Encoding.UTF8, "application/json")
                            : JsonContent.Create(body)
                };
            }
        }

        /// <summary>
        /// 获取处理过的请求Uri
        /// </summary>
        /// <param name="api"></param>
        /// <param name="apiVersion"></param>
        /// <param name="setQuery"></param>
        /// <returns></returns>
        private Uri GetApiUrl(string api, string? apiVersion = null, Func<Uri, Uri>? setQuery = null)
        {
            // The path from ResolveRequestUri replaces any path in settings.Endpoint. setQuery
            // receives that finished Uri and returns the one to use; if setQuery is absent or
            // returns null, the unmodified Uri is used.
            return setQuery?.Invoke(
            new UriBuilder(this.settings.Endpoint)
            {
                Path = this.ResolveRequestUri(api, apiVersion)
            }.Uri
            ) ?? new UriBuilder(this.settings.Endpoint)
            {
                Path = this.ResolveRequestUri(api, apiVersion)
            }.Uri;
        }

        #endregion 创建请求

        #region 格式化Path模块

        /// <summary>
        /// 格式化请求路径
        /// </summary>
        /// <param name="path"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        private string ResolveRequestUri(string path, string? version = null)
        {
            // Example with settings.Version "v2" and version null: "/svc/{version}/items" becomes
            // "/svc/v2/items", and "User/CheckUserPermission" becomes
            // "api/v2/User/CheckUserPermission". A path with a leading slash but no "/{version}/"
            // segment is kept as it is.
            return this.ResolveRequestUriAction == null
                ? path.StartsWith("/")
                    ? path.Replace("/{version}/", "/" + (version ?? settings.Version) + "/")
                    : "api/" + (version ?? settings.Version) + "/" + path
                : this.ResolveRequestUriAction(path, version);
        }

        #endregion 格式化Path模块

        #region 修改请求Token

        /// <summary>
        /// 处理Token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private string FixToken(string? token) =>
            (!string.IsNullOrWhiteSpace(token) ? token : this.getToken?.Invoke()) ?? string.Empty;

        /// <summary>
        /// 处理请求对象中的Token
        /// </summary>
        /// <param name="request"></param>
        /// <param name="token"></param>
        private void FixToken(HttpRequestMessage request, string? token = null)
        {
            // An explicit non-blank token wins, otherwise getToken is asked, otherwise the result
            // is an empty string.
            token = FixToken(token);

            // A blank result adds no Authorization header, so the request goes out without
            // credentials.
            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
        }

        #endregion 修改请求Token

        #region 请求发送模块

        /// <summary>
        /// 将结果包裹在进行Json序列化，有异常
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="NeedLoginException"></exception>
        /// <exception cref="ApiCallerException"></exception>
        private async Task<ResponseData<T>> ExecuteResultAsync<T>(HttpRequestMessage request)
        {
            try
            {
                // The service is expected to answer with a ResponseData<T> envelope as its JSON
                // body. A 204 or a JSON null yields null here, which becomes a failed envelope
                // with "未知错误".
                var data = await ExecuteAsync<ResponseData<T>>(request);

                if (data == null)
                {
                    data = new ResponseData<T>();
                    data.Success = false;
                    data.Message = "未知错误";
                }
                return data;
            }
            catch (ApiCallerException ex)
            {
                // ApiCallerException covers 402, 404 and every status not handled by another case;
                // Code 999999 marks it in the returned envelope.
                LogError(this.client, request, this.logger, ex.Response, ex);

                return new()
                {
                    Code = 999999,
                    Success = false,
                    Message = ex.Message
                };
            }
            catch (NeedLoginException ex)
            {
                // Both 401 and 403 arrive here as NeedLoginException.
                LogError(this.client, ex.Request, this.logger, ex.Response, ex);  //异常内部进行处理

                return new()
                {
                    Code = StatusCodes.Status401Unauthorized,
                    Success = false,
                    Message = "需要登录"
                };
            }
            catch (Exception ex)
            {
                // This includes the plain Exception that FixBadRequestAsync throws when a 400 body
                // cannot be parsed, as well as transport and deserialization failures; they
                // propagate after logging.
                LogError(this.client, request, this.logger, null, ex);  //异常内部进行处理

                throw;
            }
        }

        /// <summary>
        /// 仅返回结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="NeedLoginException"></exception>
        /// <exception cref="ApiCallerException"></exception>
        private async Task<T?> ExecuteAsync<T>(HttpRequestMessage request)
        {
            // Logged once before sending, with the request only, and once after, with the response
            // as well.
            LogDebug(this.client, request, this.logger);

            var response = await client.SendAsync(request);

            LogDebug(this.client, request, this.logger, response);

            // Only 200, 201 and 202 count as success, so a 203, for example, falls to the last
            // case and throws ApiCallerException with the reason phrase. For T = string the raw
            // text is wrapped in double quotes and passed to TryDeserialize; other types are read
            // with ReadFromJsonAsync.
            return response.StatusCode switch
            {
                //处理指定状态码
                (>= HttpStatusCode.OK and <= HttpStatusCode.Accepted) => typeof(T).Equals(typeof(string)) ? ("\"" + await response.Content.ReadAsStringAsync() + "\"").TryDeserialize<T>() : await response.Content.ReadFromJsonAsync<T>(),
                HttpStatusCode.NoContent => default(T),
                HttpStatusCode.PaymentRequired => throw new ApiCallerException(request, response, response.ReasonPhrase),
                HttpStatusCode.NotFound => throw new ApiCallerException(request, response, $"未找到：[{request.Method}] {request.RequestUri}"),
                HttpStatusCode.BadRequest => await FixBadRequestAsync<T>(response),
                HttpStatusCode.Forbidden => throw new NeedLoginException(request, response),
                HttpStatusCode.Unauthorized => throw new NeedLoginException(request, response),
                _ => throw new ApiCallerException(request, response, response.ReasonPhrase)
            };
        }

        /// <summary>
        /// 处理BadRequest问题
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="r"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static async Task<T> FixBadRequestAsync<T>(HttpResponseMessage r)
        {
            try
            {
                // A 400 body is parsed as T, so an error payload shaped like T, such as a
                // ResponseData envelope, comes back as a normal result. Otherwise an Exception
                // carrying the raw body text is thrown.
                var json = await r.Content.ReadAsStringAsync();

                if (json.TryDeserialize<T>(out var data))
                {
                    return data;
                }
                else
                {
                    throw new Exception(json);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion 请求发送模块

        #region 记录日志

        /// <summary>
        /// The Debug, Info and Error wrappers only fix the level passed to Log.
        /// </summary>
        private static void LogDebug(HttpClient client, HttpRequestMessage? request = null, ILogger? logger = null, HttpResponseMessage? response = null) => Log(LogLevel.Debug, client, request, logger, response);

        private static void LogInfo(HttpClient client, HttpRequestMessage? request = null, ILogger? logger = null, HttpResponseMessage? response = null) => Log(LogLevel.Information, client, request, logger, response);

        private static void LogError(HttpClient client, HttpRequestMessage? request = null, ILogger? logger = null, HttpResponseMessage? response = null, Exception? exception = null) => Log(LogLevel.Error, client, request, logger, response, exception);

        private static void Log(LogLevel level, HttpClient client, HttpRequestMessage? request = null, ILogger? logger = null, HttpResponseMessage? response = null, Exception? exception = null)
        {
            // Without a logger, no content is read and nothing is written.
            if (logger == null) return;

            // The state object is built before ILogger.Log is called, so request and response
            // bodies are read synchronously even when the level is disabled. The Authorization
            // header is filtered out, GET bodies are skipped, and the formatter renders the state
            // with ToJson.
            logger.Log(level, new EventId(0, "ApiCaller"), state: new
            {
                Request = new
                {
                    Method = request?.Method.ToString(),
                    request?.RequestUri,
                    Headers = request?.Headers.Where(h => !string.Equals(h.Key, "Authorization", StringComparison.OrdinalIgnoreCase)).ToList(),
                    Content = request?.Method == HttpMethod.Get ? null : request?.Content?.ReadAsStringAsync().Result
                },
                Response = new
                {
                    response?.StatusCode,
                    response?.ReasonPhrase,
                    Content = response?.Content.ReadAsStringAsync().Result
                }
            }, exception: exception, formatter: (obj, ex) => obj.ToJson(true));
        }

        #endregion 记录日志

        #region API服务调用

        /// <summary>
        /// 检查用户是否具有权限
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="controller"></param>
        /// <param name="action"></param>
        /// <param name="permissionKey"></param>
        /// <returns></returns>
        public async Task<bool> CheckUserPermissionAsync(int userId, string controller, string action, string permissionKey)
        {
            // The relative path resolves to "api/{settings.Version}/User/CheckUserPermission", and
            // because no token is passed, getToken supplies it.
            var r = await this.PostResultAsync<object>("User/CheckUserPermission", body: new
            {
                userId,
                controller,
                action,
                permissionKey
            });

            // Only the envelope's Success flag is returned. 401, 403 and the other handled
            // failures give false, while exceptions outside those cases still propagate.
            return r.Success;
        }

        #endregion API服务调用

        #region 异常包装类

        /// <summary>
        /// 需要登录异常
        /// </summary>
        public class NeedLoginException(HttpRequestMessage request, HttpResponseMessage response) : Exception("需要登陆")
        {
            #region Public 属性

            /// <summary>
            /// Kept so CatchAsync and ExecuteResultAsync can log the failing request and response.
            /// </summary>
            public HttpRequestMessage Request { get; } = request;

            public HttpResponseMessage Response { get; } = response;

            #endregion Public 属性
        }

        /// <summary>
        /// 接口调用异常
        /// </summary>
        public class ApiCallerException(HttpRequestMessage request, HttpResponseMessage response, string? message) : Exception(message ?? "未知错误")
        {
            #region Public 属性

            /// <summary>
            /// Request and Response are kept for logging; the message falls back to "未知错误" when
            /// null, for example when the response has no reason phrase.
            /// </summary>
            public HttpRequestMessage Request { get; } = request;

            public HttpResponseMessage Response { get; } = response;

            #endregion Public 属性
        }

        #endregion 异常包装类
    }
}
