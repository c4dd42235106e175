/*
 * Tests TaskRequest signature checking and body parsing. Signed builds a request whose Sign is the
 * MD5 of task key, time, secret, body, secret and noise joined by colons. Body wraps a string as a
 * request stream. Each case changes one part and checks the code and message that IsValidAndParse
 * returns.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using net.xBei.Helper;
using net.xBei.Models.Request;

namespace WebApi.Library.Tests;

public class TaskRequestTests
{
    public class Payload
    {
        public string Name { get; set; }
    }

    static HttpRequest Body(string body)
    {
        var context = new DefaultHttpContext();
        context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(body));
        return context.Request;
    }

    static TaskRequest Signed(string body, string secret = "secret")
    {
        // Time is the current Unix time in seconds, so the request counts as fresh.
        var request = new TaskRequest { TaskKey = "task", Noise = "noise", Time = DatetimeHelper.GetUnixTimestampSeconds() };
        request.Sign = $"task:{request.Time}:{secret}:{body}:{secret}:noise".MD5Encrypt();
        return request;
    }

    [Fact]
    public async Task SignedBodyPassesAndParses()
    {
        var body = """{"Name":"任务"}""";
        var (code, result) = await Signed(body).IsValidAndParse<Payload>(Body(body), "secret");
        Assert.Equal(200, code);
        Assert.Equal("任务", result.Data.Name);
    }

    [Fact]
    public async Task BadRequestsAreRefused()
    {
        var missing = Signed("{}");
        missing.Noise = null;
        // Correctly signed, but the fixed past timestamp makes it fail with 401 for its age.
        var old = new TaskRequest { TaskKey = "task", Noise = "noise", Time = 1700000000, Sign = "task:1700000000:secret:{}:secret:noise".MD5Encrypt() };
        // Cases are a missing noise, an empty body, a wrong secret, an expired time and a JSON
        // array that doesn't fit Payload; the wrong-secret and expired cases give 401, and the
        // rest give 400.
        foreach (var (request, body, code, message) in new[] {
            (missing, "{}", 400, "参数错误"),
            (Signed(""), "", 400, "参数错误"),
            (Signed("{}", "other"), "{}", 401, "认证失败"),
            (old, "{}", 401, "请求已过期"),
            (Signed("[1]"), "[1]", 400, "参数错误") })
        {
            var (httpCode, result) = await request.IsValidAndParse<Payload>(Body(body), "secret");
            Assert.Equal(code, httpCode);
            Assert.False(result.Success);
            Assert.Equal(message, result.Message);
        }
    }
}
