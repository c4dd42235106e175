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

        // A non-ASCII name with a space is percent-encoded in both filename and filename*.
        await new FileResponse(file, "text/csv", "报表 1.csv").ExecuteResultAsync(new ActionContext(context, new RouteData(), new ActionDescriptor()));

        Assert.Equal("text/csv", context.Response.ContentType);
        Assert.Equal("attachment; filename=\"%E6%8A%A5%E8%A1%A8%201.csv\"; filename*=UTF-8''%E6%8A%A5%E8%A1%A8%201.csv", context.Response.Headers.ContentDisposition.ToString());
        Assert.Equal("报表内容", System.Text.Encoding.UTF8.GetString(((MemoryStream)context.Response.Body).ToArray()));
        // The file may be deleted after ExecuteResultAsync returns, so this polls for up to 5 s
        // (50 × 100 ms).
        for (var i = 0; i < 50 && File.Exists(file); i++) await Task.Delay(100);
        Assert.False(File.Exists(file));
    }

    /// <summary>
    /// Throws on every async write, as a client that drops the download would.
    /// </summary>
    class AbortedBody : MemoryStream
    {
        public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => throw new IOException("aborted");
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default) => throw new IOException("aborted");
    }

    [Fact]
    public async Task AbortedDownloadStillDeletesTheFile()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "x");
        var context = new DefaultHttpContext();
        context.Response.Body = new AbortedBody();

        // The IOException reaches the caller, yet the file must still be removed.
        await Assert.ThrowsAsync<IOException>(() => new FileResponse(file, "text/plain", "a.txt").ExecuteResultAsync(new ActionContext(context, new RouteData(), new ActionDescriptor())));
        for (var i = 0; i < 50 && File.Exists(file); i++) await Task.Delay(100);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public void CreateFromPathBytesAndStream()
    {
        var file = Path.GetTempFileName();
        var fromPath = Assert.IsType<FileStreamResult>(FileResponse.Create(file, "text/plain", "a b.txt"));
        Assert.Equal("a b.txt", fromPath.FileDownloadName);
        // The result keeps the file open, so it is disposed before the delete.
        fromPath.FileStream.Dispose();
        File.Delete(file);

        var fromBytes = Assert.IsType<FileContentResult>(FileResponse.Create([1, 2], "application/octet-stream", "a b.bin"));
        // Only the byte-array result is checked for range support, and it has it turned on.
        Assert.Equal(("a b.bin", true), (fromBytes.FileDownloadName, fromBytes.EnableRangeProcessing));
        Assert.Equal("a b.bin", Assert.IsType<FileStreamResult>(FileResponse.Create(new MemoryStream(), "text/plain", "a b.bin")).FileDownloadName);
    }
}
