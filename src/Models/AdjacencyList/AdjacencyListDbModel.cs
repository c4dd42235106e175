/*
 * Carries three integer columns, LFT, RGT and PARENT_ID, for one row of a tree-shaped table.
 */
namespace net.xBei.Models.AdjacencyList
{
    /// <summary>
    /// 适用于SQLServer2008的邻接模型
    /// </summary>
    public class DbModel
    {
        public int LFT { get; set; }
        public int RGT { get; set; }
        public int PARENT_ID { get; set; }
    }
}
