namespace net.xBei.WebApi.Repository
{
    /// <summary>
    /// 启动时自动注册为单例
    /// </summary>
    public interface IAutoRegisterSingleton
    {
    }
}
