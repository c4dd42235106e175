/*
 * Base class for repositories that stores the AutoMapper mapper and the logger passed in by
 * subclass constructors.
 */
using AutoMapper;

using Microsoft.Extensions.Logging;

namespace net.xBei.WebApi.Repository
{
    public abstract class BaseRepository : IRepository
    {
        #region 变量声明

        protected readonly IMapper mapper;
        protected readonly ILogger logger;

        #endregion 变量声明

        public BaseRepository(IMapper mapper, ILogger logger)
        {
            this.mapper = mapper;
            this.logger = logger;
        }
    }
}
