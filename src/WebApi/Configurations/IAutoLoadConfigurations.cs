namespace net.xBei.WebApi.Configurations
{
    /// <summary>
    /// 自动加载的设置
    /// </summary>
    public interface IAutoLoadConfigurations
    {
    }
}
