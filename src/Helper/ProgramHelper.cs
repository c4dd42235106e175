/*
 * Raises the thread pool's minimum worker and I/O thread counts to at least minCount, leaving
 * either count alone if it is already higher.
 */
namespace net.xBei.Helper
{
    public static class ProgramHelper
    {
        /// <summary>
        /// 修复最小线程数量
        /// </summary>
        /// <param name="minCount"></param>
        /// <param name="force"></param>
        public static void FixMinThreads(int minCount = 1,bool force = false)
        {
            ThreadPool.GetMinThreads(out int minWorkerThreads, out int minIoThreads);
            if (force)
            {
                // With force set, the worker minimum is set to exactly minCount, which can lower
                // it, while the I/O minimum keeps its current value.
                ThreadPool.SetMinThreads(minCount, minIoThreads);
            }
            else if (minWorkerThreads < minCount || minIoThreads < minCount)
            {
                // 设置至少为1,不会缩减
                ThreadPool.SetMinThreads(
                        Math.Max(minCount, minWorkerThreads),
                        Math.Max(minCount, minIoThreads)
                    );
            }
        }
    }
}
