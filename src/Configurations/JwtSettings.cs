/*
 * Options for issuing and refreshing JWTs, tied by the attribute to the section named by
 * CONFIGURATION_NAME; a token lasts 1800 seconds unless Expires is set, and TokenSecret starts as
 * null.
 */
using net.xBei.WebApi.Configurations;
using xBei.Redis.Extension;

namespace net.xBei.Configurations
{
    [AutoLoadConfigurations(CONFIGURATION_NAME)]
    public class JwtSettings : IAutoLoadConfigurations
    {
        /// <summary>
        /// Declared const so that it can serve as the attribute argument above.
        /// </summary>
        public const string CONFIGURATION_NAME = "JwtSettings";

        /// <summary>
        /// 是否开启Jwt自动刷新
        /// </summary>
        public bool AutoRefresh { get; set; }

        public RedisSettings Redis { get; set; }

        /// <summary>
        /// jwt token secret
        /// </summary>
        public string TokenSecret { get; set; } = null;

        /// <summary>
        /// 令牌服务
        /// </summary>
        public string TokenService { get; set; }

        /// <summary>
        /// 过期时间[单位：秒]
        /// </summary>
        public int Expires { get; set; } = 1800;
    }
}
