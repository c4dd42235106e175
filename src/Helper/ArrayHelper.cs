using System.Collections;

namespace net.xBei.Helper
{
    /// <summary>
    /// 数组管理辅助类
    /// </summary>
    public static class ArrayHelper
    {
        /// <summary>
        /// 返回范围int
        /// </summary>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns></returns>
        public static IEnumerable<int> Range(int min, int max)
        {
            // Both bounds are inclusive and the list is built eagerly. Range(3, 5) gives 3, 4, 5,
            // and min greater than max gives an empty list.
            var list = new List<int>();
            for (int i = min; i <= max; i++)
            {
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// 可枚举的string数组中，任何一个string为非Empty 则认为不为Empty
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool NotEmpty(this IEnumerable<string> source) => source.Any(s => !string.IsNullOrWhiteSpace(s));

        /// <summary>
        /// 移除空字符串
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<string> RemoveEmptyString(this IEnumerable<string> source) => source.Where(s => !string.IsNullOrWhiteSpace(s));

        /// <summary>
        /// 获取指定列中的类型T的数据与当前实例是否相同
        /// </summary>
        /// <typeparam name="T">T 类型为struct 只允许值类型</typeparam>
        /// <param name="listA">当前实例</param>
        /// <param name="listB">指定列表</param>
        /// <returns></returns>
        public static bool SameAs<T>(this IEnumerable<T> listA, IEnumerable<T> listB) where T : struct => listA.Count() == listB.Count() && (!listA.Any() || listA.All(va => listB.Contains(va)));

        /// <summary>
        /// 判断string数组是否相同
        /// </summary>
        /// <param name="listA"></param>
        /// <param name="listB"></param>
        /// <returns></returns>
        public static bool SameAs(this IEnumerable<string> listA, IEnumerable<string> listB) => listA.Count() == listB.Count() && (!listA.Any() || listA.All(va => listB.Contains(va)));

        /// <summary>
        /// 获取指定列中的T不与当前实例数据相同
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="lista"></param>
        /// <param name="listb"></param>
        /// <returns></returns>
        public static bool NotSameAs<T>(this IEnumerable<T> lista, IEnumerable<T> listb) where T : struct => !(lista.Count() == listb.Count() && !lista.Except(listb).Any()) || listb.Except(lista).Any();

        /// <summary>
        /// 判断string数据是否相同
        /// </summary>
        /// <param name="lista"></param>
        /// <param name="listb"></param>
        /// <returns></returns>
        public static bool NotSameAs(this IEnumerable<string> lista, IEnumerable<string> listb) => !(lista.Count() == listb.Count() && !lista.Except(listb).Any()) || listb.Except(lista).Any();

        /// <summary>
        /// 移除Null的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IEnumerable<T> RemoveNull<T>(this IEnumerable<T> list) => list.Where(o => o != null);

        /// <summary>
        /// 返回第一个非空字符
        /// </summary>
        /// <param name="list"></param>
        /// <param name="dv">为空的默认值</param>
        /// <returns></returns>
        public static string FirstNotEmpty(this IEnumerable<string> list, string? dv = null) => list.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? dv ?? string.Empty;

        /// <summary>
        /// 智能获取当前列表中的元素 如果索引不存在返回最后一个
        /// 否则返回当前索引，如果当前是个空数组的话，那么将返回null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static T GetElementAt<T>(this IEnumerable<T> list, int index) => list.ElementAtOrDefault(index >= list.Count() ? list.Count() - 1 : Math.Max(0, index))!;

        /// <summary>
        /// 判断数据列表是否有效
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <param name="predicate">传入每个元素,判断是否有效</param>
        /// <returns></returns>
        public static bool IsValid<T>(this IEnumerable<T>? arr, Func<T, bool> predicate)
        {
            // A null or empty sequence counts as invalid, whereas Enumerable.All alone returns
            // true for an empty sequence.
            return arr != null && arr.Any() && arr.All(predicate);
        }

        /// <summary>
        /// 判断是否有效 返回判断失败的原因
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <param name="predicate">传入每个元素,返回判断是否有效  并且返回判断失败的原因</param>
        /// <returns></returns>
        public static (bool, string) IsValid<T>(this IEnumerable<T>? arr, Func<T, (bool ok, string msg)> predicate)
        {
            // Null and empty input fail with a fixed message before the predicate is ever called.
            if (arr != null && arr.Any())
            {
                foreach (var item in arr)
                {
                    // Items are checked in order and checking stops at the first failure, so only
                    // that item's message is returned.
                    var (ok, msg) = predicate(item);
                    if (!ok) return (ok, msg);
                }

                // Every item passed, and the message is empty on success.
                return (true, string.Empty);
            }

            return (false, "数据不能为空");
        }

        /// <summary>
        /// 判断是空的
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? arr) => (arr?.Count() ?? 0) < 1;

        /// <summary>
        /// 判断非空
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static bool IsNotEmpty<T>(this IEnumerable<T>? arr) => (arr?.Count() ?? 0) > 0;

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> list, Action<T, int> callBack)
        {
            // The index passed to the callback is zero-based and counts every item visited.
            var index = 0;
            foreach (T item in list)
            {
                callBack(item, index++);
            }
            // The same sequence instance is returned, not a copy. A deferred query runs again when
            // the caller enumerates the result.
            return list;
        }

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> list, Action<T> callBack)
        {
            foreach (T item in list) callBack(item);
            return list;
        }

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static async Task<IEnumerable<T>> ForEachAsync<T>(this Task<IEnumerable<T>> list, Func<T, Task> callBack)
        {
            // The source task is awaited first, then the work is handed to the sequential
            // overload.
            return await (await list).ForEachAsync(callBack);
        }

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static async Task<IEnumerable<T>> ForEachAsync<T>(this IEnumerable<T> list, Func<T, Task> callBack)
        {
            // Each callback is awaited before the next item starts, so callbacks never overlap.
            // SelectAsync, by contrast, starts all selectors at once.
            foreach (T item in list) await callBack(item);
            return list;
        }

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static Task<IEnumerable<TSource>> ForEachAsync<TSource>(this Task<IEnumerable<TSource>> sources, Action<TSource> selector) => sources.ForEachAsync((item, index) => selector(item));

        /// <summary>
        /// 对一个数组进行枚举
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="callBack"></param>
        public static async Task<IEnumerable<TSource>> ForEachAsync<TSource>(this Task<IEnumerable<TSource>> sources, Action<TSource, int> selector)
        {
            // The callback runs synchronously on every item once the source task has completed.
            return (await sources).ForEach(selector);
        }

        /// <summary>
        /// 使用指定的分割符连接数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string JoinBy<T>(this IEnumerable<T> list, string separator) => string.Join(separator, list);

        /// <summary>
        /// 使用指定的分割符连接数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string JoinBy<T>(this IEnumerable<T> list, char separator) => string.Join(separator, list);

        /// <summary>
        /// 在数组中查找指定的判断委托的值然后返回其索引，如果没有找到则返回-1
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="predicate"></param>
        public static int FindIndex<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            // This is the zero-based position of the first match, and items after it are not
            // visited.
            var index = 0;
            foreach (T item in list)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// 根据指定的查询条件和查询器进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        public static IOrderedEnumerable<T> SortBy<T, Tkey>(this IEnumerable<T> list, Func<T, Tkey> keySelector, IComparer<Tkey> comparer)
        {
            // OrderBy is stable, so items with equal keys keep their source order.
            return list.OrderBy(keySelector, comparer);
        }

        /// <summary>
        /// 根据指定的查询条件和查询器进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        public static async Task<IOrderedEnumerable<T>> SortByAsync<T, Tkey>(this Task<T[]> list, Func<T, Tkey> keySelector, IComparer<Tkey> comparer)
        {
            return (await list).OrderBy(keySelector, comparer);
        }

        /// <summary>
        /// 根据指定的查询条件和查询器进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        public static IOrderedEnumerable<T> SortBy<T>(this IEnumerable<T> list, Func<T, string> keySelector, bool ignoreCase, bool asc = true) => asc ? list.OrderBy(keySelector, new StringComparer(ignoreCase)) : list.OrderByDescending(keySelector, new StringComparer(ignoreCase));

        /// <summary>
        /// 根据指定的查询条件和查询器进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        public static IOrderedEnumerable<T> SortBy<T>(this IEnumerable<T> list, Func<T, int> keySelector, bool asc = true) => asc ? list.OrderBy(keySelector, new IntComparer()) : list.OrderByDescending(keySelector, new IntComparer());

        /// <summary>
        /// 按数组的排序进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="orderList"></param>
        /// <param name="keySelector"></param>
        public static IOrderedEnumerable<T> OrderByDescending<T>(this IEnumerable<T> list, int[] orderList, Func<T, int> keySelector) => list.OrderByDescending(keySelector, new IntComparerByList(orderList));

        /// <summary>
        /// 按数组的排序进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="orderList"></param>
        /// <param name="keySelector"></param>
        public static IOrderedEnumerable<T> OrderBy<T>(this IEnumerable<T> list, int[] orderList, Func<T, int> keySelector) => list.OrderBy(keySelector, new IntComparerByList(orderList));

        /// <summary>
        /// 按int列进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="asc"></param>
        public static async Task<IOrderedEnumerable<T>> SortByAsync<T>(this Task<T[]> list, Func<T, int> keySelector, bool asc = true) => asc ? (await list).OrderBy(keySelector, new IntComparer()) : (await list).OrderByDescending(keySelector, new IntComparer());

        /// <summary>
        /// 按decimal进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="asc"></param>
        public static IOrderedEnumerable<T> SortBy<T>(this IEnumerable<T> list, Func<T, decimal> keySelector, bool asc = true) => asc ? list.OrderBy(keySelector, new DecimalComparer()) : list.OrderByDescending(keySelector, new DecimalComparer());

        /// <summary>
        /// 然后按int进行排序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="asc"></param>
        public static IOrderedEnumerable<T> SortByThen<T>(this IOrderedEnumerable<T> list, Func<T, int> keySelector, bool asc = true) => asc ? list.ThenBy(keySelector, new IntComparer()) : list.ThenByDescending(keySelector, new IntComparer());

        /// <summary>
        /// 查找指定的数值在数组中的位置
        /// </summary>
        /// <param name="list"></param>
        /// <param name="found"></param>
        /// <returns></returns>
        public static int IndexOf(this int[] list, int found) => Array.IndexOf(list, found);

        /// <summary>
        /// 修改数据列表中本项数据
        /// 如果数据中存在该数值则将该数组修改为新值返回
        /// 如果不存在则将新数值放到数据最后一位并返回
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="predicate">判断数据数据位置的委托</param>
        /// <param name="newValue">新数据</param>
        /// <returns></returns>
        public static IEnumerable<T> Set<T>(this IEnumerable<T> list, Func<T, bool> predicate, T newValue)
        {
            //如果不存在则添加新的到数据最后
            if (!list.Any(predicate))
            {
                // No item matches, so the new value is appended at the end. Set([1, 2], x => x ==
                // 9, 9) yields 1, 2, 9.
                return list.Concat(new T[] { newValue });
            }

            // Count() and the loop each enumerate the source again, and the returned query
            // enumerates it once more. A deferred source is evaluated several times.
            var count = list.Count();
            var curIndex = 0; //当前索引
            foreach (var item in list)
            {
                // Only the first matching item is replaced, and later items that also match are
                // kept unchanged.
                if (!predicate(item))
                {
                    //如果本项不是需要替换的数据，则
                    curIndex++;
                    continue;
                }
                else
                {
                    //如果本项是替换数据那么则判读是否第一项或者最后一项

                    //如果是第一项
                    if (curIndex == 0)
                    {
                        //则返回  
                        //新数据 + 除第一项外的所有数据
                        return new T[] { newValue }.Concat(list.Skip(1));
                    }

                    //如果是最后一项
                    if (curIndex + 1 == count)
                    {
                        //则返回  
                        //前count - 1个数据 + 新的数据
                        return list.Take(count - 1).Concat(new T[] { newValue });
                    }

                    //如果是列表中间的值
                    //则返回
                    //0 ~ curIndex + 新数据 + curIndex + 1 ~ count 
                    //之前值 + 新数据 + 之后值
                    return list.Take(curIndex).Concat(new T[] { newValue }).Concat(list.Skip(curIndex + 1));
                }
            }
            // This is reached only when enumerating the source again yields no match although Any
            // found one.
            return list;
        }

        /// <summary>
        /// 当前数据是否包含Tkey类型的数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="Tkey"></typeparam>
        /// <param name="list"></param>
        /// <param name="keySelector"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static bool Contains<T, Tkey>(this IEnumerable<T> list, Func<T, Tkey> keySelector, Tkey comparer)
        {
            // Keys are compared with the default equality of Tkey. The parameter named comparer is
            // the value searched for, not a comparer.
            return list.Select(keySelector).Contains(comparer);
        }

        /// <summary>
        /// 清理数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="predicate"></param>
        public static IEnumerable<T> Clear<T>(this IEnumerable<T> list, Func<T, bool> predicate) => list.Where(predicate);

        /// <summary>
        /// 清除键值对
        /// </summary>
        /// <param name="valuePair"></param>
        /// <returns></returns>
        public static bool ClearKeyValue(KeyValuePair<string, string> valuePair) => !string.IsNullOrWhiteSpace(valuePair.Value);

        /// <summary>
        /// 获取字符串比较器
        /// </summary>
        /// <param name="ignoreCase"></param>
        public static IComparer<string> GetStringComparer(bool ignoreCase) => new StringComparer(ignoreCase);

        /// <summary>
        /// 获取不是空白的项
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IEnumerable<string> RemoveEmptyItems(this IEnumerable<string> list) => list.Where(s => !string.IsNullOrWhiteSpace(s));

        /// <summary>
        /// 移除为空的数据
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static IEnumerable<T> RemoveEmptyItems<T>(this IEnumerable<T> list) => list.Where(s => s != null);

        /// <summary>
        /// 等同于 Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<TSource[]> source, Func<TSource, Task<TResult>> selector)
        {
            // The index from the inner overload is ignored, and all selector tasks start together.
            return await (await source).SelectAsync(async (item, index) => await selector(item));
        }

        /// <summary>
        /// 等同于 Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<TSource[]> source, Func<TSource, TResult> selector)
        {
            // Select is deferred, so selector runs when the result is enumerated, not when this
            // task completes, and it runs again on every enumeration.
            return (await source).Select(item => selector(item));
        }

        /// <summary>
        /// 等同于 Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this TSource[] source, Func<TSource, Task<TResult>> selector)
        {
            return ((IEnumerable<TSource>)source).SelectAsync(async (item, index) => await selector(item));
        }

        /// <summary>
        /// 等同于 Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            return source.SelectAsync(async (item, index) => await selector(item));
        }

        /// <summary>
        /// 等同于 Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, int, Task<TResult>> selector)
        {
            // Every selector is started before any is awaited, so they run concurrently and
            // results keep source order. If any task fails, awaiting rethrows after all tasks have
            // finished.
            return await Task.WhenAll(source.Select((item, index) => selector(item, index)));
        }

        /// <summary>
        /// 等同于Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<IEnumerable<TSource>> source, Func<TSource, TResult> selector)
        {
            return (await source).Select(selector);
        }

        /// <summary>
        /// 等同于Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<IEnumerable<TSource>> source, Func<TSource, int, TResult> selector)
        {
            // The int passed to selector is the item's zero-based position in the awaited
            // sequence.
            return (await source).Select(selector);
        }

        /// <summary>
        /// 等同于Linq.Select 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this Task<IOrderedEnumerable<TSource>> source, Func<TSource, TResult> selector)
        {
            return (await source).Select(selector);
        }

        /// <summary>
        /// 等同于Linq.Select
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static IEnumerable<TResult> SelectBy<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, bool> predicate, Func<TSource, TResult> selector) => source.Where(predicate).Select(selector);

        /// <summary>
        /// 排除null数据 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TSource>> RemoveNullAsync<TSource>(this Task<IEnumerable<TSource>> source)
        {
            // Only null entries are removed. For a value-type TSource nothing is ever removed.
            return (await source).Where(o => o != null);
        }

        /// <summary>
        /// 过滤器 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TSource>> WhereAsync<TSource>(this Task<IEnumerable<TSource>> source, Func<TSource, bool> predicate)
        {
            return (await source).Where(predicate);
        }

        /// <summary>
        /// 对于可枚举的数据去重 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TSource>> DistinctAsync<TSource>(this Task<IEnumerable<TSource>> sources)
        {
            // This uses the default equality of TSource. Reference types that do not override
            // Equals are deduplicated by reference.
            return (await sources).Distinct();
        }

        /// <summary>
        /// 将可枚举数据立即执行枚举并输出数组 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<TSource[]> ToArrayAsync<TSource>(this Task<IEnumerable<TSource>> sources)
        {
            // This forces enumeration, so any deferred work in the source runs now.
            return (await sources).ToArray();
        }

        /// <summary>
        /// 仅将集合输出为可枚举 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<IEnumerable<TSource>> AsEnumerableAsync<TSource>(this Task<TSource[]> sources)
        {
            return (await sources).AsEnumerable();
        }

        /// <summary>
        /// The same list instance is returned, only typed as IEnumerable.
        /// </summary>
        public static async Task<IEnumerable<TSource>> AsEnumerableAsync<TSource>(this Task<List<TSource>> sources)
        {
            return (await sources).AsEnumerable();
        }

        /// <summary>
        /// 将集合输出为实体数组 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<List<TSource>> ToListAsync<TSource>(this Task<IEnumerable<TSource>> sources)
        {
            return (await sources).ToList();
        }

        /// <summary>
        /// 将集合输出为查询字典 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TElement"></typeparam>
        /// <param name="source"></param>
        /// <param name="keySelector"></param>
        /// <param name="elementSelector"></param>
        /// <returns></returns>
        public static async Task<ILookup<TKey, TElement>> ToLookupAsync<TSource, TKey, TElement>(this Task<IEnumerable<TSource>> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector)
        {
            // Looking up a key that has no items yields an empty sequence rather than throwing.
            return (await source).ToLookup(keySelector, elementSelector);
        }

        /// <summary>
        /// 获取指定索引位置的数据 可异步
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static async Task<TSource> GetItemAtAsync<TSource>(this Task<IEnumerable<TSource>> sources, int index)
        {
            // An out-of-range index throws ArgumentOutOfRangeException here, unlike GetElementAt,
            // which clamps.
            return (await sources).ElementAt(index);
        }

        public static async Task<TSource> GetItemAtAsync<TSource>(this Task<List<TSource>> sources, int index)
        {
            return (await sources).ElementAt(index);
        }

        /// <summary>
        /// 返回序列中的第一个元素；如果序列不包含任何元素，则返回 default(TSource)。
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static async Task<TSource?> FirstOrDefaultAsync<TSource>(this Task<IEnumerable<TSource>> sources)
        {
            // For an empty sequence this returns default(TSource), which is null for reference
            // types.
            return (await sources).FirstOrDefault();
        }

        public static async Task<TSource?> FirstOrDefaultAsync<TSource>(this Task<List<TSource>> sources)
        {
            return (await sources).FirstOrDefault();
        }

        /// <summary>
        /// 判断数量是否一致 可异步
        /// </summary>
        /// <param name="sources"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static async Task<bool> EqualsAsync(this Task<int> sources, int count)
        {
            return await sources == count;
        }

        /// <summary>
        /// Counts distinct keys under default equality. Keys 1, 2, 2, 3 give 3.
        /// </summary>
        public static int DistinctCount<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TResult> selector) => sources.Select(selector).Distinct().Count();

        /// <summary>
        /// 查找最大值并返回项对象
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="list"></param>
        /// <param name="compare"></param>
        /// <param name="predicate"></param>
        public static TResult? Max<TSource, TResult>(this IEnumerable<TSource> list, Func<TSource, decimal> compare, Func<TSource, TResult> predicate)
        {
            // With zero items this returns default(TResult). With one item it returns predicate of
            // that item without calling compare.
            if (list.Count() < 2)
            {
                return list.Select(predicate).FirstOrDefault();
            }

            // The first item is the starting maximum and is skipped by the loop below.
            var maxItem = list.ElementAt(0);
            var isFirst = true;
            foreach (var item in list)
            {
                if (isFirst)
                {
                    isFirst = false;
                    continue;
                }
                // Strict greater-than keeps the earliest item on ties, so compare values 3, 7, 7
                // pick the item at index 1. compare is called again on the current maximum for
                // every item.
                if (compare(item) > compare(maxItem)) maxItem = item;
            }
            return predicate(maxItem);
        }

        /// <summary>
        /// 基于比较器的去重转数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sources"></param>
        /// <returns></returns>
        public static IEnumerable<TSource> DistinctByComparer<TSource>(this IEnumerable<TSource> sources) where TSource : IDistinctEquality<TSource> => sources.Distinct(new DistinctEqualityComparer<TSource>());

        /// <summary>
        /// Any two items that DistinctEquality treats as equal must return the same
        /// GetDistinctEqualityHashCode. Otherwise Distinct puts them in different buckets and keeps
        /// both.
        /// </summary>
        public interface IDistinctEquality<TItem>
        {
            bool DistinctEquality(TItem item);
            int GetDistinctEqualityHashCode();
        }

        /// <summary>
        /// Equality is ordinal and case-sensitive. GetHashCode calls obj.GetHashCode directly, so a
        /// null key throws NullReferenceException.
        /// </summary>
        public class StringEqComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y) => string.Equals(x, y);

            public int GetHashCode(string obj) => obj.GetHashCode();
        }

        /// <summary>
        /// Inside ArrayHelper this nested type hides System.StringComparer, so the SortBy overloads
        /// here use it. string.Compare with a bool compares under the current culture, so order can
        /// vary between cultures.
        /// </summary>
        public class StringComparer : IComparer<string>
        {
            private readonly bool ignoreCase;
            public StringComparer(bool ignoreCase)
            {
                this.ignoreCase = ignoreCase;
            }

            public int Compare(string? x, string? y) => string.Compare(x, y, ignoreCase);
        }

        public class IntComparerByList : IComparer<int>
        {
            private readonly int[] list;

            public IntComparerByList(int[] list)
            {
                this.list = list;
            }

            /// <summary>
            /// Keys sort by their position in list. For list {5, 3}, 5 comes before 3. Keys missing
            /// from list get -1 and sort before every listed key in ascending order. For a
            /// duplicated entry the first position counts.
            /// </summary>
            public int Compare(int x, int y)
            {
                var xOrderIndex = list.IndexOf(x);
                var yOrderIndex = list.IndexOf(y);
                // Each comparison scans list twice, so the cost grows with the list length.
                return xOrderIndex.CompareTo(yOrderIndex);
            }
        }

        public class IntComparer : IComparer<int>
        {
            public int Compare(int x, int y) => x.CompareTo(y);
        }

        public class DecimalComparer : IComparer<decimal>
        {
            public int Compare(decimal x, decimal y) => x.CompareTo(y);
        }

        internal class DistinctEqualityComparer<TItem> : IEqualityComparer<TItem> where TItem : IDistinctEquality<TItem>
        {
            /// <summary>
            /// Two nulls are equal and exactly one null is unequal. Otherwise the first item's
            /// DistinctEquality decides.
            /// </summary>
            public bool Equals(TItem? x, TItem? y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                else if (x is not null && y is not null)
                {
                    return x.DistinctEquality(y);
                }
                return false;
            }

            /// <summary>
            /// Distinct checks this hash before calling Equals, so it must follow the
            /// IDistinctEquality rule.
            /// </summary>
            public int GetHashCode(TItem obj)
            {
                return obj.GetDistinctEqualityHashCode();
            }
        }
    }
}
