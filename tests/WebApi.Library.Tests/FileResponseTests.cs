using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc.Abstractions;
using net.xBei.WebApi.Models.Response;

namespace WebApi.Library.Tests;

public class FileResponseTests
{
    [Fact]
    public async Task TemporaryFileIsWrittenThenDeleted()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "报表内容");
        var context = new DefaultHttpContext();
        context.Response.Body = new MemoryStream();

        await new FileResponse(file, "text/csv", "报表 1.csv").ExecuteResultAsync(new ActionContext(context, new RouteData(), new ActionDescriptor()));

        Assert.Equal("text/csv", context.Response.ContentType);
        Assert.Equal("attachment; filename=\"%e6%8a%a5%e8%a1%a8+1.csv\"; filename*=UTF-8''%e6%8a%a5%e8%a1%a8+1.csv", context.Response.Headers.ContentDisposition.ToString());
        Assert.Equal("报表内容", System.Text.Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray()));
        for (var i = 0; i < 50 && File.Exists(file); i++) await Task.Delay(100);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void CreateFromPathBytesAndStream()
    {
        var file = Path.GetTempFileName();
        var fromPath = Assert.IsType<FileStreamResult>(FileResponse.Create(file, "text/plain", "a b.txt"));
        Assert.Equal("a b.txt", fromPath.FileDownloadName);
        fromPath.FileStream.Dispose();
        File.Delete(file);

        var fromBytes = Assert.IsType<FileContentResult>(FileResponse.Create([1, 2], "application/octet-stream", "a b.bin"));
        Assert.Equal(("a+b.bin", true), (fromBytes.FileDownloadName, fromBytes.EnableRangeProcessing));
        Assert.Equal("a+b.bin", Assert.IsType<FileStreamResult>(FileResponse.Create(new MemoryStream(), "text/plain", "a b.bin")).FileDownloadName);
    }
}
