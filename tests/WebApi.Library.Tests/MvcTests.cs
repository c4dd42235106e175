using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using net.xBei.Filters;
using net.xBei.WebApi.FrameworkExtensions;
using System.Text;
using System.Text.Json.Nodes;

namespace WebApi.Library.Tests;

[Collection("example")]
public class MvcTests(ExampleHost host)
{
    [Fact]
    public async Task ThrowingActionAnswersTheExceptionFilterJson()
    {
        // The example runs in Development, so the answer carries the message and the stack trace.
        var response = await host.Client.GetAsync("/api/v1/User/Fail");
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        Assert.False(json["success"]!.GetValue<bool>());
        Assert.Equal(500, json["code"]!.GetValue<int>());
        Assert.Equal("出错了", json["message"]!.GetValue<string>());
        Assert.Contains("UserController.Fail", json["stackTrace"]!.GetValue<string>());
    }

    static ActionContext Action() => new(new DefaultHttpContext(), new RouteData(), new ActionDescriptor());

    [Fact]
    public void OutsideDevelopmentTheErrorHidesItsDetails()
    {
        var provider = new ServiceCollection().AddLogging().SetupMvc().BuildServiceProvider();
        // The filter is registered as a TypeFilterAttribute. It is found by the name of its
        // implementation type and built from this provider.
        var filter = (IExceptionFilter)provider.GetRequiredService<IOptions<MvcOptions>>().Value.Filters.OfType<TypeFilterAttribute>()
            .Single(f => f.ImplementationType.Name == "ExceptionFilterAttribute").CreateInstance(provider);
        var context = new ExceptionContext(Action(), []) { Exception = new InvalidOperationException("内部细节") };
        filter.OnException(context);
        var json = System.Text.Json.JsonSerializer.SerializeToNode(((ObjectResult)context.Result!).Value)!;
        // This provider registers no Development environment, and the filter then gives a generic
        // message and no stack trace.
        Assert.Equal(("服务错误", null), (json["Message"]!.GetValue<string>(), json["StackTrace"]));
    }

    [Fact]
    public async Task InvalidInputStopsBeforeTheActionRuns()
    {
        var action = Action();
        action.ModelState.AddModelError("name", "必填");
        var executing = new ActionExecutingContext(action, [], new Dictionary<string, object?>(), new object());
        var ran = false;
        // With invalid model state the next delegate must not run, and the filter sets Result
        // instead.
        await new ValidationFilter().OnActionExecutionAsync(executing, () => { ran = true; return Task.FromResult<ActionExecutedContext>(null!); });
        Assert.False(ran);
        Assert.NotNull(executing.Result);
    }

    [Fact]
    public async Task UnknownPathShowsInElmah()
    {
        // A unique path keeps the error list from matching an entry left by an earlier run.
        var path = "/nothing-" + Guid.NewGuid().ToString("N");
        Assert.Equal(HttpStatusCode.NotFound, (await host.Client.GetAsync(path)).StatusCode);
        Assert.Contains(path, await host.Client.GetStringAsync("/el/mah/api/errors"));
    }

    [Fact]
    public async Task ObsoleteActionIsMarkedAndLoggedToRedis()
    {
        var key = "ObsoleteApi:User:Old(Old)";
        // The Redis list outlives runs, so the test checks growth by one instead of an absolute
        // length.
        var before = await Services.Redis.ListLengthAsync(key);
        var response = await host.Client.GetAsync("/api/v1/User/Old");
        Assert.Equal("obsolete", response.Headers.GetValues("obsolete").Single());
        Assert.Equal(before + 1, await Services.Redis.ListLengthAsync(key));
        // Index -1 is the entry pushed last.
        Assert.Contains("api/v{version:apiVersion}/User/Old", (string)(await Services.Redis.ListGetByIndexAsync(key, -1))!);
    }

    [Fact]
    public async Task ActionTimeGoesToTheEventLog()
    {
        await host.Client.GetAsync("/api/v1/User/Hello?name=timer");
        // The log line reaches the process output asynchronously, so the test waits before reading
        // it.
        await Task.Delay(500);
        var line = host.Output.Split('\n').Last(l => l.Contains("ApiLogger:") && l.Contains("\"Action\":\"Hello\""));
        Assert.Contains("\"Route\":\"api/v{version:apiVersion}/User/Hello\"", line);
        Assert.Contains("\"Elapsed\":\"00:00:", line);
    }

    [Fact]
    public async Task MissingRequiredValueAnswersTheValidationFilter()
    {
        var response = await host.Client.GetAsync("/api/v1/User/Hello");
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        Assert.Equal("输入参数错误", json["message"]!.GetValue<string>());
        Assert.Equal("name", json["data"]![0]!["key"]!.GetValue<string>());
    }

    [Fact]
    public async Task TextPlainInXmlOut()
    {
        // The text/plain body must still bind, and the Accept header selects the XML output.
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/User/Echo") { Content = new StringContent("纯文本", Encoding.UTF8, "text/plain") };
        request.Headers.Accept.ParseAdd("application/xml");
        var response = await host.Client.SendAsync(request);
        Assert.Equal("application/xml", response.Content.Headers.ContentType!.MediaType);
        var xml = await response.Content.ReadAsStringAsync();
        Assert.Contains("<Success>true</Success>", xml);
        Assert.Contains(">纯文本</Data>", xml);
    }
}
