namespace net.xBei.Models
{
    /// <summary>
    /// AutoMapper 配置基类
    /// </summary>
    public abstract class AutoMapProfile : AutoMapper.Profile
    {
    }
}
