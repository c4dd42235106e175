/*
 * Records each event as one Information log entry holding its key and the data as JSON; the
 * returned task is already complete.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace net.xBei.WebApi.Repository
{
    /// <summary>
    /// 事件服务，把事件写入日志
    /// </summary>
    public class EventService
    {
        private readonly ILogger<EventService> logger;

        public EventService(ILogger<EventService> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// 触发事件
        /// </summary>
        public Task FireAsync(string key, object data)
        {
            // IncludeFields makes public fields serialize as well, which System.Text.Json leaves
            // out by default; a new options object is built on every call.
            logger.LogInformation("{Key}: {Data}", key, JsonSerializer.Serialize(data, new JsonSerializerOptions { IncludeFields = true }));
            return Task.CompletedTask;
        }
    }
}
