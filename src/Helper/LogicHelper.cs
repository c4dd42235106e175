/*
 * Short-circuit checks over lists of conditions. The All overloads stop at the first false and the
 * Any overloads at the first true; conditions after that point are never invoked.
 */
using System;
using System.Collections.Generic;

namespace net.xBei.Helper
{
    public static class LogicHelper
    {
        /// <summary>
        /// 验证多个条件是否全部满足
        /// </summary>
        /// <param name="funcs">检测条件集</param>
        /// <returns>全部满足？</returns>
        public static bool All(this IEnumerable<Func<bool>> funcs)
        {
            // The sequence is enumerated lazily, so a generated list produces no further
            // conditions after the first false. An empty list returns true.
            foreach (var f in funcs)
            {
                if (!f.Invoke())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 验证多个条件是否全部满足
        /// </summary>
        /// <param name="funcs">检测条件集</param>
        /// <returns>全部满足？</returns>
        public static bool All(params Func<bool>[] funcs)
        {
            // Conditions are evaluated in array order. An empty array returns true, and a null
            // element throws when reached.
            foreach (var f in funcs)
            {
                if (!f.Invoke())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 验证多个条件是否全部满足
        /// </summary>
        /// <typeparam name="T">类型参数</typeparam>
        /// <param name="value">判断值</param>
        /// <param name="funcs">检测条件集</param>
        /// <returns>全部满足？</returns>
        public static bool All<T>(T value, params Func<T, bool>[] funcs)
        {
            // The same value is passed to every predicate. For example, All(5, x => x > 0, x => x
            // < 3) calls both and returns false on the second.
            foreach (var f in funcs)
            {
                if (!f.Invoke(value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 验证多个条件是否有任一满足
        /// </summary>
        /// <param name="funcs">检测条件集</param>
        /// <returns>任一满足？</returns>
        public static bool Any(params Func<bool>[] funcs)
        {
            // An empty array returns false, the opposite of All.
            foreach (var f in funcs)
            {
                if (f.Invoke())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 验证多个条件是否有任一满足
        /// </summary>
        /// <typeparam name="T">类型参数</typeparam>
        /// <param name="value">判断值</param>
        /// <param name="funcs">检测条件集</param>
        /// <returns>任一满足？</returns>
        public static bool Any<T>(T value, params Func<T, bool>[] funcs)
        {
            // For Any(5, x => x < 0, x => x > 3), the first predicate fails, the second returns
            // true and evaluation stops there.
            foreach (var f in funcs)
            {
                if (f.Invoke(value))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
