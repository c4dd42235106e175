/*
 * Tests the response wrapper types, the controller helpers and the paging models of the web API
 * library. A nested subclass of BaseController exposes its user id and system-user check, so the
 * test can drive them through a DefaultHttpContext whose User is swapped partway through. The
 * other tests cover ResponseData's Pipe chaining, batch aggregation and implicit conversions, and
 * the unwrapping done by FixBatchResultAsync. They also cover the controller helpers that map
 * error codes to HTTP status codes.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using net.xBei.WebApi.Controller;
using net.xBei.Models.json;
using net.xBei.Models.Request;
using net.xBei.Models.Response;
using net.xBei.WebApi.Helper;

namespace WebApi.Library.Tests;

public class ResponseTests
{
    /// <summary>
    /// A bare ControllerBase, so that Error, Success and GetActionResult can be called on a
    /// controller instance without any routing.
    /// </summary>
    class Api : ControllerBase;

    /// <summary>
    /// Built with a null logger; it re-exposes UserId and IsSystemUserAsync through public members
    /// so the assertions can reach them.
    /// </summary>
    class Controller() : BaseController(NullLogger<BaseController>.Instance)
    {
        public int Id => UserId;
        public Task<bool> SystemAsync() => IsSystemUserAsync();
    }

    [Fact]
    public async Task AnonymousCallerIsNeitherAUserNorTheSystem()
    {
        var context = new DefaultHttpContext();
        // The controller reads the user from this same context object, so assigning context.User
        // later changes what it sees without rebuilding the controller.
        var controller = new Controller { ControllerContext = new() { HttpContext = context } };
        // With no authenticated user the expected id is -1.
        Assert.Equal(-1, controller.Id);
        Assert.False(await controller.SystemAsync());
        // The "Bearer" authentication type makes the identity authenticated, and the test expects
        // this single Name claim to make the caller the system user.
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "ThisIsSystemUser")], "Bearer"));
        Assert.True(await controller.SystemAsync());
    }

    [Fact]
    public void PipeCarriesSuccessOrTheError()
    {
        var ok = ResponseData.Ok(2);
        Assert.Equal(4, ok.Pipe(n => n * 2).Data);
        // An error passes through Pipe with its message kept and the mapper not applied.
        Assert.Equal("失败", ResponseData<int>.Error("失败").Pipe(n => n * 2).Message);
        // A mapper that returns null turns a success into an error that carries the generic
        // message.
        Assert.Equal("异常错误", ok.Pipe<string>(n => null!).Message);
        // Predicate, mapper, message: 2 > 5 is false, so the given message comes back as an error,
        // while 2 > 1 on the next line lets the mapping give 4.
        Assert.Equal("太小", ok.Pipe(n => n > 5, n => n * 2, "太小").Message);
        Assert.Equal(4, ok.Pipe(n => n > 1, n => n * 2, "太小").Data);
        // The message can be built from the data, which gives "2 太小".
        Assert.Equal("2 太小", ok.Pipe(n => n > 5, n => n * 2, n => $"{n} 太小").Message);
        // Here the predicate passes but the mapper returns null, and the expected message is the
        // last string argument.
        Assert.Equal("空", ok.Pipe<string>(n => true, n => null!, n => "", "空").Message);
        // With a plain default, Pipe returns the bare mapped value, 3, on success and the default,
        // -1, on an error.
        Assert.Equal(3, ok.Pipe(n => n + 1, -1));
        Assert.Equal(-1, ResponseData<int>.Error("x").Pipe(n => n + 1, -1));
    }

    [Fact]
    public void BatchResultAndConversions()
    {
        // When every item fails, the batch fails with code 90001 and keeps each failure message in
        // order.
        var allFailed = ResponseData.BatchResult([ResponseData<int>.Error("a", 1), ResponseData<int>.Error("b", 2)]);
        Assert.False(allFailed.Success);
        Assert.Equal(90001, allFailed.Code);
        Assert.Equal(["a", "b"], allFailed.Data.Fails.Select(f => f.Message));

        // One success is enough for the batch to succeed; results are split into Data.Success and
        // Data.Fails, and each failure keeps its code.
        var some = ResponseData.BatchResult([ResponseData.Ok(1), ResponseData<int>.Error("b", 2)]);
        Assert.True(some.Success);
        Assert.Equal([1], some.Data.Success);
        Assert.Equal([2], some.Data.Fails.Select(f => f.Code));

        ResponseData plain = ResponseData.Ok("text");
        Assert.Equal("text", plain.Data);
        // Converting an object 5 to ResponseData<string> keeps Success but leaves Data null,
        // because 5 is not a string.
        ResponseData<string> typed = ResponseData.Ok((object)5);
        Assert.True(typed.Success);
        Assert.Null(typed.Data);
    }

    [Fact]
    public async Task FixBatchResultUnwrapsASingleItem()
    {
        // Wraps the batch in a completed task, runs FixBatchResultAsync and takes the value of the
        // OkObjectResult it returns.
        static async Task<object?> Fix(params ResponseData<int>[] list)
            => ((OkObjectResult)await Task.FromResult(ResponseData.BatchResult(list)).FixBatchResultAsync()).Value;

        // A single success unwraps to that item's own response, a single failure becomes an
        // untyped ResponseData with its message and code, and two items stay a batch.
        Assert.Equal(7, Assert.IsType<ResponseData<int>>(await Fix(ResponseData.Ok(7))).Data);
        var fail = Assert.IsType<ResponseData>(await Fix(ResponseData<int>.Error("坏了", 42)));
        Assert.Equal(("坏了", 42, false), (fail.Message, fail.Code, fail.Success));
        Assert.IsType<ResponseData<ResponseData.Batch<int>>>(await Fix(ResponseData.Ok(1), ResponseData.Ok(2)));
    }

    [Fact]
    public void ControllerErrorCodesAndPaging()
    {
        var api = new Api();
        Assert.IsType<OkObjectResult>(api.Error("x"));
        // Error without a code gives 200 OK; the codes 400, 401 and 403 are kept, and any other
        // code, such as 418, becomes 500.
        Assert.Equal([400, 401, 403, 500], new[] { 400, 401, 403, 418 }.Select(code => ((ObjectResult)api.Error("x", code)).StatusCode!.Value));
        Assert.Equal(500, ((ObjectResult)api.Success<string>(null!)).StatusCode);
        // The body is an object with a lowercase "message" property, read by reflection because
        // its type has no usable name here.
        var internalError = ((ObjectResult)api.GetActionResult<int>(null!)).Value!;
        Assert.Equal("内部错误", internalError.GetType().GetProperty("message")!.GetValue(internalError));

        var search = new SearchRequest { Page = 3, PageSize = 20 };
        // Page 3 at 20 per page skips (3 - 1) * 20 = 40 rows; a negative page clamps the skip to
        // 0.
        Assert.Equal((40, 20), (search.Skip(), search.GetLimit()));
        Assert.Equal(0, new SearchRequest { Page = -1, PageSize = 0 }.Skip());
        // With PageSize 0 the expected page count equals the total of 5; 41 items at 20 per page
        // round up to 3, and the 10 and 20 arguments below give 2.
        Assert.Equal(5, new SearchResponse<SearchRequest>(new SearchRequest { PageSize = 0 }, 5, []).PageCount);
        Assert.Equal(3, new SearchResponse<SearchRequest>(search, 41, []).PageCount);
        Assert.Equal(2, new SearchResponse("k", 1, 10, 20, [], null).PageCount);
    }
}
