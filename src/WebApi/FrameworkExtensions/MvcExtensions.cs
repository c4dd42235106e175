/*
 * Registers the MVC pipeline and API versioning. SetupMvc adds the validation and global exception
 * filters, leaves null properties out of JSON responses, and adds the obsolete-action filter. It
 * also adds a plain-text input formatter and a UTF-8 XML output formatter. SetupApiVersioning
 * assumes version 1.0 when a request names none and groups the API explorer by version.
 * TextPlainInputFormatter lets string action parameters bind from text/plain bodies.
 */
using System;
using Asp.Versioning;
using System.Buffers;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using net.xBei.Filters;
using net.xBei.WebApi.Filters;

namespace net.xBei.WebApi.FrameworkExtensions
{
    public static class MvcExtensions
    {
        public static IServiceCollection SetupMvc(this IServiceCollection services)
        {
            services.AddControllers(option =>
            {
                option.Filters.Add<ValidationFilter>();
                option.Filters.Add<ExceptionFilterAttribute>();
            })
            .AddJsonOptions(options =>
            {
                // 响应json 的 WhenWritingNull 非null
                options.JsonSerializerOptions.DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull;
            });
            
            // params 自定义处理 https://learn.microsoft.com/zh-cn/aspnet/core/mvc/models/model-binding?view=aspnetcore-8.0#custom-formatters
            services.AddMvc(options =>
            {
                // AddService resolves the filter from the container, which is why
                // ObsoleteActionFilter is also registered as a singleton below.
                options.Filters.AddService<ObsoleteActionFilter>();

                options.InputFormatters.Add(new TextPlainInputFormatter());
                options.OutputFormatters.Add(new XmlSerializerOutputFormatter(new System.Xml.XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                }));
            });
            services.AddSingleton<ObsoleteActionFilter>();

            return services;
        }

        /// <summary>
        /// API版本，未指定时为1.0
        /// </summary>
        public static IServiceCollection SetupApiVersioning(this IServiceCollection services)
        {
            services.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new ApiVersion(1, 0);
                // Requests that name no version are routed as 1.0 instead of being rejected.
                options.AssumeDefaultVersionWhenUnspecified = true;
            })
            .AddMvc()
            .AddApiExplorer(options =>
            {
                // Group names are a literal "v" followed by the formatted version, and
                // SubstituteApiVersionInUrl writes the version into route templates in place of
                // the version route parameter.
                options.GroupNameFormat = "'v'VVV";
                options.SubstituteApiVersionInUrl = true;
            });
            return services;
        }
    }


    public class TextPlainInputFormatter : TextInputFormatter
    {
        public TextPlainInputFormatter()
        {
            // Accepts only text/plain bodies in UTF-8 without a BOM or UTF-16 little-endian.
            SupportedMediaTypes.Add("text/plain");
            SupportedEncodings.Add(UTF8EncodingWithoutBOM);
            SupportedEncodings.Add(UTF16EncodingLittleEndian);
        }

        protected override bool CanReadType(Type type)
        {
            // Only string parameters bind this way; other types on a text/plain body are left to
            // the other formatters.
            return type == typeof(string);
        }

        public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
        {
            // 这个是来自服务端的http 请求 直接使用 HttpContext.Request.Body (Stream)为输入流
            var data = string.Empty;
            // The reader decodes the body with the encoding the base class chose from the request
            // charset, and the whole body becomes one string; an empty body yields an empty
            // string.
            using (var streamReader = context.ReaderFactory(context.HttpContext.Request.Body, encoding))
            {
                data = await streamReader.ReadToEndAsync();
            }
            return await InputFormatterResult.SuccessAsync(data);
        }
    }
}
