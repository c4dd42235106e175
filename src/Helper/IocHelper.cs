/*
 * Registers classes found in assemblies with Microsoft dependency injection. The
 * IServiceCollection extensions pick public concrete classes assignable to TType and register each
 * under its own type with a chosen lifetime. BeginRegisterServices instead returns an
 * IocRegisterAssemblyType holding the collection and the assemblies' concrete exported classes.
 * Its chained Register calls filter that set and add descriptors, either under the class itself or
 * under TType as the service type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace net.xBei.Helper
{
    public static class IocHelper
    {
        /// <summary>
        /// 批量注册为Scrpoed类型.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypesAsScoped<TType>(this IServiceCollection services, params Assembly[] assemblies)
            => services.RegisterAssemblyTypes<TType>(ServiceLifetime.Scoped, assemblies);

        /// <summary>
        /// 批量注册为单例类型.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypesAsSingleton<TType>(this IServiceCollection services, params Assembly[] assemblies)
            => services.RegisterAssemblyTypes<TType>(ServiceLifetime.Singleton, assemblies);

        /// <summary>
        /// 批量注册为Transient类型.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypesAsTransient<TType>(this IServiceCollection services, params Assembly[] assemblies)
            => services.RegisterAssemblyTypes<TType>(ServiceLifetime.Transient, assemblies);

        /// <summary>
        /// 批量注册.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypes<TType>(this IServiceCollection services, Func<ServiceLifetime> config, params Assembly[] assemblies)
            => services.RegisterAssemblyTypes<TType>(config.Invoke(), assemblies);

        /// <summary>
        /// 批量注册.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypes<TType>(this IServiceCollection services, ServiceLifetime serviceLifetime, params Assembly[] assemblies)
            => services.RegisterAssemblyTypes(t => !t.IsAbstract && t.IsClass && typeof(TType).IsAssignableFrom(t), serviceLifetime, assemblies);

        /// <summary>
        /// 批量注册.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypes(this IServiceCollection services, Func<Type, bool> typesFilter, ServiceLifetime serviceLifetime, params Assembly[] assemblies)
        {
            // Each type from GetTypes that passes the filter becomes a descriptor whose service
            // and implementation are that same type. Consumers therefore resolve the concrete
            // class rather than TType.
            ArrayHelper.ForEach(GetTypes(assemblies, typesFilter), type => services.Add(new ServiceDescriptor(type, type, serviceLifetime)));
            return services;
        }

        public static IocRegisterAssemblyType RegisterAsScoped<TType>(this IocRegisterAssemblyType ioc)
            => ioc.RegisterAssemblyTypes<TType>(ServiceLifetime.Scoped);

        public static IocRegisterAssemblyType RegisterAsSingleton<TType>(this IocRegisterAssemblyType ioc)
            => ioc.RegisterAssemblyTypes<TType>(ServiceLifetime.Singleton);

        public static IocRegisterAssemblyType RegisterAsTransient<TType>(this IocRegisterAssemblyType ioc)
            => ioc.RegisterAssemblyTypes<TType>(ServiceLifetime.Transient);

        /// <summary>
        /// The filter admits non-abstract classes that TType is assignable from, which includes
        /// TType itself when it is a concrete class.
        /// </summary>
        private static IocRegisterAssemblyType RegisterAssemblyTypes<TType>(this IocRegisterAssemblyType ioc, ServiceLifetime serviceLifetime)
            => RegisterAssemblyTypes(ioc, t => !t.IsAbstract && t.IsClass && typeof(TType).IsAssignableFrom(t), serviceLifetime);

        private static IocRegisterAssemblyType RegisterAssemblyTypes(IocRegisterAssemblyType ioc, Func<Type, bool> typesFilter, ServiceLifetime serviceLifetime)
        {
            // No scanned types means nothing is added. A null filter registers every scanned type.
            if (ioc.Types is null || !ioc.Types.Any()) { return ioc; }
            var types = (typesFilter is null ? ioc.Types : ioc.Types.Where(typesFilter)).ToArray();
            foreach (var type in types)
            {
                ioc.Services.Add(new ServiceDescriptor(type, type, serviceLifetime));
            }
            return ioc;
        }

        public static IocRegisterAssemblyType RegisterInterfaceAsScoped<TType>(this IocRegisterAssemblyType ioc)
            => ioc.RegisterInterfaceTypes<TType>(ServiceLifetime.Scoped);

        public static IocRegisterAssemblyType RegisterInterfaceAsSingleton<TType>(this IocRegisterAssemblyType ioc)
            => ioc.RegisterInterfaceTypes<TType>(ServiceLifetime.Singleton);

        /// <summary>
        /// Here TType becomes the service type for each matching class, so several implementations
        /// give several descriptors for the one service. Resolving TType yields the last one added,
        /// and resolving IEnumerable of TType yields all.
        /// </summary>
        private static IocRegisterAssemblyType RegisterInterfaceTypes<TType>(this IocRegisterAssemblyType ioc, ServiceLifetime serviceLifetime)
            => RegisterAssemblyTypes(ioc, t => !t.IsAbstract && t.IsClass && typeof(TType).IsAssignableFrom(t), typeof(TType), serviceLifetime);

        /// <summary>
        /// The parameter named implementationType is passed to ServiceDescriptor as the service
        /// type, with each scanned class as the implementation. Distinct keeps one descriptor per
        /// class.
        /// </summary>
        private static IocRegisterAssemblyType RegisterAssemblyTypes(IocRegisterAssemblyType ioc, Func<Type, bool> typesFilter, Type implementationType, ServiceLifetime serviceLifetime)
        {
            if (ioc.Types is null || !ioc.Types.Any()) { return ioc; }
            var types = (typesFilter is null ? ioc.Types : ioc.Types.Where(typesFilter)).Distinct().ToArray();
            foreach (var type in types)
            {
                ioc.Services.Add(new ServiceDescriptor(implementationType, type, serviceLifetime));
            }
            return ioc;
        }

        public static IocRegisterAssemblyType BeginRegisterServices(this IServiceCollection services, params Assembly[] assemblies)
            => new IocRegisterAssemblyType(services, assemblies);

        /// <summary>
        /// Holds the target collection and the type set for chained registration. Each Register
        /// call returns this same instance.
        /// </summary>
        public class IocRegisterAssemblyType
        {
            internal IocRegisterAssemblyType(IServiceCollection services, Assembly[] assemblies)
            {
                this.Services = services;
                // GetTypes returns a deferred query, so Types is re-read from the assemblies each
                // time it is enumerated. Each Register call applies its own filter on top of this
                // concrete-class filter.
                this.Types = GetTypes(assemblies, t => !t.IsAbstract && t.IsClass);
            }
            public IServiceCollection Services { get; }
            public IEnumerable<Type> Types { get; }
        }

#pragma warning disable

        /// <summary>
        /// 根据程序集获取类型
        /// </summary>
        /// <param name="assemblies">程序集列表</param>
        /// <param name="typesFilter">类型过滤器</param>
        /// <returns></returns>
        public static IEnumerable<Type> GetTypes(Assembly[] assemblies, Func<Type, bool> typesFilter = null)
        {
            // A null or empty assembly array gives an empty result. Null entries inside the array
            // are skipped through the null-conditional and the empty fallback.
            if (!(assemblies is not null && assemblies.Any())) { return Array.Empty<Type>(); }
            // GetExportedTypes yields only public types, and the query runs lazily when
            // enumerated.
            var types = assemblies
                .Select(assembly => assembly?.GetExportedTypes())
                .SelectMany(t => t ?? Array.Empty<Type>());
            if (typesFilter is not null) {
                types = types.Where(typesFilter);
            }
            return types;
        }

#pragma warning restore

        /// <summary>
        /// 获取指定属性的值
        /// </summary>
        public static TData GetValue<TData>(this System.Reflection.PropertyInfo property, object obj)
        {
            // A direct cast: a value of another type throws InvalidCastException, and a null value
            // throws when TData is a non-nullable value type.
            return (TData)property.GetValue(obj);
        }
    }
}
