namespace net.xBei.WebApi.Repository
{
    /// <summary>
    /// 启动时自动注册为 Scoped
    /// </summary>
    public interface IAutoRegisterRepository
    {
    }
}
