/*
 * Lets an object render itself as SQL text through ToSql.
 */
namespace net.xBei.Models.Database
{
    /// <summary>
    /// 可生成SQL
    /// </summary>
    public interface IToSql
    {
        string ToSql(bool format = false, int indent = 0);
    }
}
