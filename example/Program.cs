/*
 * Starts the web app through the library's Start helper, with one callback that registers services
 * and one that configures the request pipeline.
 */
using Microsoft.AspNetCore.Mvc;
using net.xBei.WebApi;
using net.xBei.WebApi.Filters;
using net.xBei.WebApi.FrameworkExtensions;
using net.xBei.WebApi.Helper;

net.xBei.WebApi.WebApplication.Start(args,
    setupService: (services, configuration, env) => {
        services.SetupHealthCheck(b => b.AddRedisCheck());
        services.ConfigElmah(env);
        services.SetupSwagger("Example", "v1", Path.Combine(AppContext.BaseDirectory, "Example.xml"));
        services.SetupEvents();
        // Registers ApiTimerFilter as a global MVC filter, so it runs for every controller action.
        services.Configure<MvcOptions>(options => options.Filters.Add<ApiTimerFilter>());
    },
    setupApp: app => app.UseCustomSession());
