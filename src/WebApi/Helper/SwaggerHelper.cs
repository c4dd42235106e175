/*
 * Configures Swagger generation and the Swagger UI. It creates one document per API version when
 * an IApiVersionDescriptionProvider is registered, and otherwise a single document named by the
 * given version. SetupSwagger stores the title and version in static properties and sets
 * IsSetupSwagger. UseCustomSwaggerUI reads all three, so it does nothing unless SetupSwagger ran
 * first and registered the generator. In Production, registration is skipped unless force is true.
 */
using Asp.Versioning.ApiExplorer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace net.xBei.WebApi.Helper;
public static class SwaggerHelper
{
    private static string ApiTitle { get; set; }
    private static string Version { get; set; }

    private static bool IsSetupSwagger { get; set; }

    public static IServiceCollection SetupSwagger(this IServiceCollection services, string ApiTitle, string Version, string xmlDocument, bool force = false)
    {
        SwaggerHelper.ApiTitle = ApiTitle;
        SwaggerHelper.Version = Version;
        // Title and version are stored even when this early return happens, but IsSetupSwagger
        // stays false, so the UI is not mounted.
        if (WebApplication.Environment.IsProduction() && !force)
        {
            return services;
        }
        // Resolved from the registrations made so far, so API versioning must be registered before
        // this call or the provider is null.
        var provider = services.GetApiVersionDescriptionProvider();
        services.AddSwaggerGen(c =>
{
    c.OrderActionsBy(orderBy => orderBy.GroupName);
    // When several actions share a route and method, only the first is documented.
    c.ResolveConflictingActions(api => api.FirstOrDefault());
    //接口文档:标题、版本
    if (provider == null)
    {
        c.SwaggerDoc(Version, new OpenApiInfo
        {
            Title = $"{ApiTitle} 接口文档",
            Version = Version,
        });
    }
    else
    {
        foreach (var description in provider.ApiVersionDescriptions)
        {
            // Each document is named by the version's group name, which must match the JSON path
            // that UseCustomSwaggerUI builds for the same group.
            c.SwaggerDoc(description.GroupName, new OpenApiInfo
            {
                Title = $"{ApiTitle} 接口文档",
                Version = $"{description.ApiVersion}",
            });
        }
    }
    // Describes a JWT sent in the Authorization header, which every operation then requires
    // through the security requirement below.
    c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
    {
        Description = "请输入JWT Token，“Bearer {TOKEN}”",
        Name = "Authorization",
        Type = SecuritySchemeType.ApiKey,
        In = ParameterLocation.Header,
        Scheme = "bearer",
        BearerFormat = "JWT"
    });
    c.AddSecurityRequirement(new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecurityScheme
                        {
                            Reference  = new OpenApiReference {
                                Type = ReferenceType.SecurityScheme,
                                        Id = "Bearer"
                            }
                        },
                        Array.Empty<string>()
                    }
                });
    c.OperationFilter<Filters.AuthorizationHeaderParameterOperationFilter>();
    // 为 Swagger JSON and UI设置xml文档注释路径
    c.IncludeXmlComments(xmlDocument);
});
        IsSetupSwagger = true;
        return services;
    }

    public static IApplicationBuilder UseCustomSwaggerUI(this IApplicationBuilder app)
    {
        if (!IsSetupSwagger)
        {
            return app;
        }
        app.UseSwagger();
        var provider = app.GetApiVersionDescriptionProvider();
        return app.UseSwaggerUI(c =>
            {
                if (provider == null)
                {
                    // For example, a version of "v1" gives the endpoint /swagger/v1/swagger.json,
                    // which matches the document name registered in SetupSwagger.
                    c.SwaggerEndpoint($"/swagger/{Version}/swagger.json", $"{ApiTitle} API {Version}");
                }
                else
                {
                    foreach (var item in provider.ApiVersionDescriptions)
                    {
                        c.SwaggerEndpoint($"/swagger/{item.GroupName}/swagger.json",
                            $"{ApiTitle} API {item.ApiVersion}");
                    }
                }
            });
    }

    internal static IApiVersionDescriptionProvider? GetApiVersionDescriptionProvider(this IApplicationBuilder app)
    {
        return app.ApplicationServices.GetService<IApiVersionDescriptionProvider>();
    }
    internal static IApiVersionDescriptionProvider? GetApiVersionDescriptionProvider(this IServiceCollection services)
    {
        // Builds a separate service provider from the current registrations on each call.
        return services.BuildServiceProvider()
            .GetService<IApiVersionDescriptionProvider>();
    }
}
