/*
 * Times each MVC action and publishes an EventData record under the "ApiLogger" key through
 * EventService after the action has run. OnActionExecuting records the UTC start and starts a
 * Stopwatch. OnActionExecuted stops it and reads the elapsed time, so the two calls must come in
 * that order. The start time and stopwatch are instance fields shared between the two calls.
 */
using System;
using System.Diagnostics;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;

namespace net.xBei.WebApi.Filters
{
    public class ApiTimerFilter : IActionFilter
    {
        public const string EventKey = "ApiLogger";
        private readonly Repository.EventService eventService;

        public ApiTimerFilter(Repository.EventService eventService)
        {
            this.eventService = eventService;
        }

        private readonly Stopwatch timer = new Stopwatch();

        public struct EventData
        {
            public string Service;
            public string Controller;
            public string Action;
            public string DisplayName;
            public string Route;
            public DateTime Start;
            public TimeSpan Elapsed;
        }
        private DateTime begin;
        public void OnActionExecuted(ActionExecutedContext context)
        {
            timer.Stop();
            var action = (ControllerActionDescriptor)context.ActionDescriptor;
            // FireAsync is not awaited, so the response does not wait on event delivery.
            eventService.FireAsync(EventKey, new EventData
            {
                Service = GetService(action.DisplayName?.Trim()),
                Controller = action.ControllerName,
                Action = action.ActionName,
                DisplayName = action.DisplayName,
                Route = action.AttributeRouteInfo?.Template ?? string.Empty,
                Start = begin,
                Elapsed = timer.Elapsed
            });
        }

        static string GetService(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return string.Empty;
            
            // Returns the text between the first '(' and the final character, e.g. "Ns.Ctrl.Get
            // (MyApi)" gives "MyApi"; with no '(' or one at index 0 the whole string is returned.
            int startPos = str.IndexOf('(');
            if(startPos > 0)
            {
                str = str[(startPos + 1)..];
                return str[..(str.Length - 1)];
            }

            return str;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            begin = DateTime.UtcNow;
            timer.Start();
        }
    }
}
