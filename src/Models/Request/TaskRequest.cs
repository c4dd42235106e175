/*
 * Authenticates a signed task call and can parse its body. IsValidAndParse calls IsValidAsync,
 * which checks that the signature fields are present and rejects timestamps more than 300 seconds
 * from now. It then reads the whole request body as UTF-8 and verifies an MD5 signature over it
 * through CheckSign. Each failure is paired with an HTTP status code (400, 401 or 500). On success
 * the raw body is returned so it can be deserialized into T.
 */
using net.xBei.Helper;
using net.xBei.Models.json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace net.xBei.Models.Request
{
    public class TaskRequest
    {
        public string TaskKey { get; set; } = null;
        public string Sign { get; set; } = null;
        public string Noise { get; set; } = null;
        public long Time { get; set; } = 0;

        public async Task<(int, ResponseData<T>)> IsValidAndParse<T>(Microsoft.AspNetCore.Http.HttpRequest httpRequest, string secret) 
        {
            var (httpCode, result) = await IsValidAsync(httpRequest, secret);
            if (!result.Success)
            {
                // result converts to ResponseData through its implicit operator, so the
                // Error(ResponseData) overload keeps the message but sets the code to 9999.
                return (httpCode, ResponseData<T>.Error(result));
            }

            var body = result.Data;
            // A body that passed the signature check but does not deserialize into T yields 400.
            if (JsonHelper.TryDeserialize<T>(body, out T taskData))
            {
                return (StatusCodes.Status200OK, ResponseData<T>.Ok(taskData));
            }

            return (StatusCodes.Status400BadRequest, ResponseData<T>.Error("参数错误"));
        }
        public async Task<(int, ResponseData<string>)> IsValidAsync(Microsoft.AspNetCore.Http.HttpRequest httpRequest, string secret)
        {
            if (string.IsNullOrWhiteSpace(this.Sign) || string.IsNullOrWhiteSpace(this.Noise) || this.Time == 0 || string.IsNullOrWhiteSpace(this.TaskKey))
            {
                return (StatusCodes.Status400BadRequest, ResponseData<string>.Error("参数错误"));
            }
            // The window applies in both directions: with Time 1000, a clock of 1301 gives 301 and
            // is rejected, while 700 gives exactly 300 and is accepted.
            if (Math.Abs(DatetimeHelper.GetUnixTimestampSeconds() - this.Time) > 300) //只接受5分钟内的请求，防止重放
            {
                return (StatusCodes.Status401Unauthorized, ResponseData<string>.Error("请求已过期"));
            }
            var body = string.Empty;
            try
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    await httpRequest.Body.CopyToAsync(ms);
                    // The body is read once here, and the same text is used both for the signature
                    // and, in IsValidAndParse, for deserializing.
                    body = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                return (StatusCodes.Status500InternalServerError, ResponseData<string>.Error(ex.Message));
            }
            if (string.IsNullOrWhiteSpace(body))
            {
                return (StatusCodes.Status400BadRequest, ResponseData<string>.Error("参数错误"));
            }

            if (!CheckSign(this, body, secret))
            {
                return (StatusCodes.Status401Unauthorized, ResponseData<string>.Error("认证失败"));
            }
            // ResponseData.Ok returns the untyped envelope; the implicit operator keeps body as
            // Data because it is a string.
            return (StatusCodes.Status200OK, ResponseData.Ok(body));
        }

        internal static bool CheckSign(TaskRequest taskRequest, string body, string secret)
        {
            // Field order and the secret appearing twice are part of the signing format, so a
            // caller must build exactly this string to produce a matching Sign.
            var source = $"{taskRequest.TaskKey}:{taskRequest.Time}:{secret}:{body}:{secret}:{taskRequest.Noise}";
            var sign = Md5Helper.MD5Encrypt(source, 1);
            // If either side is null, they match only when both are null.
            if (taskRequest.Sign == null || sign == null)
            {
                return taskRequest.Sign == sign;
            }
            // FixedTimeEquals takes the same time wherever the bytes differ.
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(taskRequest.Sign), Encoding.UTF8.GetBytes(sign));
        }
    }
}
