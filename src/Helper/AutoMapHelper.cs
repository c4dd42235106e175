using AutoMapper;

namespace net.xBei.Helper
{
    /// <summary>
    /// 自动转换辅助对象
    /// </summary>
    public static class AutoMapHelper
    {
        /// <summary>
        /// 自动转换到指定对象 可异步
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static async Task<TDestination> AutoMappingAsync<TDestination>(this Task<object> source, IMapper mapper)
        {
            // The source task is awaited first, so the map is chosen by the runtime type of its
            // result.
            return mapper.Map<TDestination>(await source);
        }

        /// <summary>
        /// 自动转换到指定对象 可异步
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static async Task<TDestination> AutoMappingAsync<TSource, TDestination>(this Task<TSource> source, IMapper mapper)
        {
            return mapper.Map<TSource, TDestination>(await source);
        }

        /// <summary>
        /// 自动转换到指定对象
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static TDestination AutoMapping<TDestination>(this object source, IMapper mapper) => mapper.Map<TDestination>(source);

        /// <summary>
        /// 自动转换到指定对象
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <param name="afterMap">可空 在转换后调用的方法</param>
        /// <returns></returns>
        public static TDestination AutoMapping<TDestination>(this object source, IMapper mapper, Action<TDestination> afterMap = null)
        {
            // A call with only a mapper binds to the overload without afterMap, so this one runs
            // only when afterMap is passed. afterMap can change the item before it is returned.
            var item = mapper.Map<TDestination>(source);
            afterMap?.Invoke(item);
            return item;
        }

        /// <summary>
        /// 自动转换到指定对象
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static TDestination AutoMapping<TSource, TDestination>(this TSource source, IMapper mapper) => mapper.Map<TSource, TDestination>(source);

        /// <summary>
        /// 自动转换到指定对象
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static TDestination AutoMapping<TSource, TDestination>(this TSource source, IMapper mapper, Action<TDestination> afterMap = null)
        {
            // Unlike the overload without afterMap, this maps by the runtime type of source, not
            // by TSource. A null afterMap is skipped, and the mapped item is returned either way.
            var item = mapper.Map<TDestination>(source);
            afterMap?.Invoke(item);
            return item;
        }

        /// <summary>
        /// 自动转换到指定对象 可异步
        /// </summary>
        /// <typeparam name="TDestination"></typeparam>
        /// <param name="source"></param>
        /// <param name="mapper"></param>
        /// <returns></returns>
        public static async Task<TDestination[]> AutoMappingListAsync<TSource, TDestination>(this Task<TSource[]> source, IMapper mapper)
        {
            // Element order and count are kept, so an empty array maps to an empty array. A null
            // array throws from Select.
            return (await source).Select(i => mapper.Map<TDestination>(i)).ToArray();
        }
    }
}
