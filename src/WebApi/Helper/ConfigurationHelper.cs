/*
 * Extension methods that read configuration. They bind a section to a settings type, follow a
 * dotted path down nested sections to a value, and register options classes through a fluent
 * tuple. SetupConfigurations starts that chain by pairing the service collection with the
 * configuration. Each chained Configure<Settings> call then binds one IAutoLoadConfigurations type
 * and returns the same pair, so the calls can be strung together.
 */
using net.xBei.Helper;
using net.xBei.WebApi.Configurations;
using System.Reflection;

namespace net.xBei.WebApi.Helper
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// The null-forgiving operator only silences the warning; the binder still returns default
        /// when the section is absent.
        /// </summary>
        public static TSettings GetSettings<TSettings>(this IConfiguration configuration, string key)
            => configuration.GetSection(key).Get<TSettings>()!;

        public static TSettings GetSettings<TSettings>(this Microsoft.AspNetCore.Builder.WebApplication app, string key)
            => GetSettings<TSettings>(app.Configuration, key);

        public static T GetValueByPath<T>(this IConfiguration configuration, string path)
        {
            // With "A.B.C", the first call enters section "A" and recurses with the remaining
            // segments. The second enters "B", and the last, having no dot, reads key "C".
            if (!path.Contains('.'))
            {
                return configuration.GetValue<T>(path);
            }
            else
            {
                var pathItems = path.Split(".");
                return GetValueByPath<T>(
                    configuration.GetSection(pathItems[0]),
                    pathItems.Skip(1).JoinBy('.')
                    );
            }

        }

        public static (IServiceCollection Services, IConfiguration Configuration) SetupConfigurations(this IServiceCollection services, IConfiguration configuration)
        {
            return (services, configuration);
        }

        public static (IServiceCollection Services, IConfiguration Configuration) Configure<Settings>(this (IServiceCollection Services, IConfiguration Configuration) inc)
            where Settings : class, IAutoLoadConfigurations
        {
            var type = typeof(Settings);
            var attribute = type.GetCustomAttribute<AutoLoadConfigurationsAttribute>();
            // The section name comes from AutoLoadConfigurationsAttribute.SectionName. If the
            // attribute is absent or its name is null, the class name is used.
            inc.Services.Configure<Settings>(inc.Configuration.GetSection(attribute?.SectionName ?? type.Name));

            return inc;
        }
    }
}
