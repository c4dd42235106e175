/*
 * Lists INNER, LEFT and RIGHT as the choices of JOIN.
 */
namespace net.xBei.Models.Database
{
    /// <summary>
    /// JOIN方式
    /// </summary>
    public enum JoinTableMode
    {
        INNER,
        LEFT,
        RIGHT,
    }
}
