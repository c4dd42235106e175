namespace net.xBei.WebApi.Repository
{
    /// <summary>
    /// 仓储
    /// </summary>
    public interface IRepository : IAutoRegisterRepository
    {
    }
}
