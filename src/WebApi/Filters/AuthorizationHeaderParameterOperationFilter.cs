/*
 * A Swashbuckle operation filter that marks secured endpoints in the generated OpenAPI document.
 * An action counts as secured when it has an AuthorizeFilter or IAuthorizeData metadata. It is
 * skipped if any allow-anonymous filter or metadata is also present. For a secured action the
 * filter adds 401 and 403 responses and a security requirement that references the "Bearer"
 * scheme, carried in the Authorization header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace net.xBei.WebApi.Filters
{
    public class AuthorizationHeaderParameterOperationFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            var filters = context.ApiDescription.ActionDescriptor.FilterDescriptors;
            var metadata = context.ApiDescription.ActionDescriptor.EndpointMetadata;
            // Both the filter list and endpoint metadata are checked because authorization can be
            // declared either as a global filter or as attributes.
            var hasAuthorize = filters.Select(filterInfo => filterInfo.Filter).Any(filter => filter is AuthorizeFilter) || metadata.Any(m => m is IAuthorizeData);

            var hasAnonymous = filters.Select(filterInfo => filterInfo.Filter).Any(filter => filter is IAllowAnonymousFilter) || metadata.Any(m => m is IAllowAnonymous);

            // 只对[Authorize]进行增加请求参数列表 忽略[AllowAnonymous]
            if (hasAuthorize && !hasAnonymous)
            {
                // Creates the parameter list when Swagger left it null, so later code can append
                // to it.
                operation.Parameters ??= new List<OpenApiParameter>();

                operation.Responses.Add("401", new OpenApiResponse { Description = "Unauthorized" });
                operation.Responses.Add("403", new OpenApiResponse { Description = "Forbidden" });

                // 增加Jwt验证，添加Bearer头信息
                // 默认 OpenApiSecurityRequirement []
                operation.Security ??= new List<OpenApiSecurityRequirement>();
                // The requirement points to the scheme by reference Id "Bearer";
                // Array.Empty<string>() supplies an empty scope list.
                operation.Security.Add(new OpenApiSecurityRequirement { { new OpenApiSecurityScheme{
                Reference = new OpenApiReference
                {
                    Type = ReferenceType.SecurityScheme,
                    Id = "Bearer"
                },
                In = ParameterLocation.Header,
                Name = "Authorization",
                Type = SecuritySchemeType.ApiKey,
            },
            Array.Empty<string>()
                        }});
            }
        }
    }
}
