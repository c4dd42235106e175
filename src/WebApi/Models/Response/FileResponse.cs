/*
 * Builds file-download action results. The static Create overloads return standard framework
 * results for a file path, a byte array or a stream. Each of those sets the download name and
 * enables range requests. An instance of FileResponse instead writes a file at a path as an
 * attachment. Once writing ends, successfully or not, it starts a background loop that calls
 * IOHelper.DeleteFile on the path every 100 ms until that call returns true.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Net.Http.Headers;
using System.Web;

namespace net.xBei.WebApi.Models.Response
{
    /// <seealso cref="https://docs.microsoft.com/en-us/aspnet/core/web-api/action-return-types?view=aspnetcore-5.0"/>
    public class FileResponse : IActionResult
    {
        /// <summary>
        /// The path is kept as given. The file is opened only when the result executes, not in the
        /// constructor.
        /// </summary>
        private readonly string file;
        public string FileName { get; }
        public string ContentType { get; }

        public FileResponse(
            string file,
            string contentType,
            string fileName
            )
        {
            this.file = file;
            this.ContentType = contentType;
            this.FileName = fileName;
        }

        /// <inheritdoc cref="FileStreamResult" />
        public static IActionResult Create(
            string file,
            string contentType,
            string fileName
            )
        {
            // The stream opened here is handed to the FileStreamResult, which writes it to the
            // response. EnableRangeProcessing lets clients request byte ranges.
            return new FileStreamResult(File.OpenRead(file), contentType)
            {
                FileDownloadName = fileName,
                EnableRangeProcessing = true,
            };
        }

        public static IActionResult Create(byte[] buffer, string contentType, string fileName)
        {
            return new FileContentResult(buffer, contentType)
            {
                FileDownloadName = fileName,
                EnableRangeProcessing = true
            };
        }

        public static IActionResult Create(Stream stream, string contentType, string fileName)
        {
            return new FileStreamResult(stream, contentType)
            {
                FileDownloadName = fileName,
                EnableRangeProcessing = true
            };
        }

        /// <summary>
        /// 执行写文件
        /// 防止文件只下载一半，写完之后才删除文件
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task ExecuteResultAsync(ActionContext context)
        {
            context.HttpContext.Response.StatusCode = StatusCodes.Status200OK;
            context.HttpContext.Response.ContentType = ContentType;
            // FileName is percent-encoded both in the plain filename parameter and in the UTF-8
            // filename* form used for non-ASCII names.
            context.HttpContext.Response.Headers.Add("Content-Disposition", $"attachment; filename=\"{Uri.EscapeDataString(FileName)}\"; filename*=UTF-8''{Uri.EscapeDataString(FileName)}");

            try
            {
                // The read stream is disposed before the finally block runs. This way the file is
                // no longer held open by this method when deletion starts.
                using (var str = System.IO.File.OpenRead(file))
                {
                    await str.CopyToAsync(context.HttpContext.Response.Body);
                }
            }
            finally
            {
                // The deletion loop is not awaited, so the response completes without waiting for
                // it. The loop retries every 100 ms for as long as DeleteFile returns false.
                TaskRun(async (tmpFile) =>
                {
                    //防止文件一直被占用
                    while (!net.xBei.Helper.IOHelper.DeleteFile(tmpFile))
                    {
                        //删除失败
                        await Task.Delay(100);
                    }
                }, file);
            }
        }

        /// <summary>
        /// Task.Run hands the work to the thread pool and the returned task is discarded.
        /// Exceptions from the action are therefore not observed by the caller.
        /// </summary>
        static void TaskRun(Func<string, Task> action, string tmpFile)
        {
            Task.Run(async () =>
            {
                await action(tmpFile);
            });
        }
    }
}
