/*
 * Null-tolerant ILogger shortcuts. Each entry gets an EventId whose number is 0 and whose name is
 * the correlation id, the data object is passed as log state, and the supplied formatter ignores
 * that state.
 */
using System;

using Microsoft.Extensions.Logging;

namespace net.xBei.Helper
{
    public static class LoggerHelper
    {
        /// <summary>
        /// With both data and exception null, the arguments bind to the non-generic overload, since
        /// T cannot be inferred from null.
        /// </summary>
        public static void Error(this ILogger logger, string correlationId, string message)
            => logger.Error(correlationId, message, null, null);
        public static void Error(this ILogger logger, string correlationId, string message, object data, Exception exception = null)
        {
            if (logger is null) return;
            // The formatter returns message regardless of its inputs, so data reaches providers
            // only as the state object and never appears in the formatted text.
            logger.Log(LogLevel.Error, new EventId(0, correlationId), data, exception, (d, e) => message);
        }
        public static void Error<T>(this ILogger logger, string correlationId, string message, T data, Exception exception = null) where T : class
        {
            if (logger is null) return;
            logger.Log(LogLevel.Error, new EventId(0, correlationId), data, exception, (d, e) => message);
        }


        public static void Error(this ILogger logger, string correlationId, object data = null, Exception exception = null)
        {
            if (logger is null) return;
            // Without a message, the text is the exception's Message, or empty when no exception
            // is given.
            logger.Log(LogLevel.Error, new EventId(0, correlationId), data, exception, (d, e) => e?.Message ?? string.Empty);
        }
        /// <summary>
        /// Constraining T to classes lets data default to null.
        /// </summary>
        public static void Error<T>(this ILogger logger, string correlationId, T data = null, Exception exception = null) where T : class
        {
            if (logger is null) return;
            logger.Log(LogLevel.Error, new EventId(0, correlationId), data, exception, (d, e) => e?.Message ?? string.Empty);
        }
        public static void Info(this ILogger logger, string correlationId, string message, object data = null)
        {
            if (logger is null) return;
            logger.Log(LogLevel.Information, new EventId(0, correlationId), data, null, (d, e) => message);
        }
        /// <summary>
        /// Unlike the Error overloads, T is unconstrained here, so value types such as an int can
        /// be logged as state.
        /// </summary>
        public static void Info<T>(this ILogger logger, string correlationId, string message, T data = default)
        {
            if (logger is null) return;
            logger.Log(LogLevel.Information, new EventId(0, correlationId), data, null, (d, e) => message);
        }
        public static void Debug(this ILogger logger, string correlationId, string message, object data = null)
        {
            if (logger is null) return;
            logger.Log(LogLevel.Debug, new EventId(0, correlationId), data, null, (d, e) => message);
        }
        public static void Warning(this ILogger logger, string correlationId, string message, object data = null)
        {
            if (logger is null) return;
            logger.Log(LogLevel.Warning, new EventId(0, correlationId), data, null, (d, e) => message);
        }
    }
}
