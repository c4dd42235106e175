/*
 * Holds a byte count and turns it into readable text by stepping up through the units from B to
 * TB.
 */
namespace net.xBei.Models
{
    /// <summary>
    /// 文件大小
    /// </summary>
    public readonly struct FileSize
    {
        private static readonly string[] Units = ["B", "KB", "MB", "GB", "TB"];
        private readonly double size;

        public FileSize(double size)
        {
            this.size = size;
        }

        /// <summary>
        /// 以不小于1的最大单位显示，最多两位小数
        /// </summary>
        public override string ToString()
        {
            var value = size;
            var unit = 0;
            // Stops at TB, so very large sizes grow past 1024 there; e.g. 1536 gives 1.5KB and
            // 1048576 gives 1MB, while values under 1024, negatives included, stay in B.
            while (value >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return $"{Math.Round(value, 2)}{Units[unit]}";
        }
    }
}
