namespace net.xBei.Models.FilterCondition
{
    /// <summary>
    /// 可用的搜索条件，由调用者实现后通过 Factory.Add 添加
    /// </summary>
    public interface ICondition
    {
        /// <summary>
        /// 条件名称
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 条件说明
        /// </summary>
        string Description { get; }
        /// <summary>
        /// SQL字段
        /// </summary>
        string FieldName { get; }
        /// <summary>
        /// 需要JOIN的表
        /// </summary>
        string JoinTable { get; }
        /// <summary>
        /// 是否必须JOIN
        /// </summary>
        bool MustJoin { get; }
        /// <summary>
        /// JOIN语句
        /// </summary>
        string GetJoin();
    }
}
