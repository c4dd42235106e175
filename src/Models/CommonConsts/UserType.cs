/*
 * Flags values for the userType claim: GUEST is the empty value and BACKEND is bit 1.
 */
namespace net.xBei.Models.CommonConsts
{
    /// <summary>
    /// 用户类型（“userType”声明的值）
    /// </summary>
    [Flags]
    public enum UserType
    {
        GUEST = 0,
        BACKEND = 1,
    }
}
