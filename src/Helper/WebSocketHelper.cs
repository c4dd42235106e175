/*
 * Tests whether a string looks like a ws or wss address with an explicit port.
 */
using System.Text.RegularExpressions;

namespace net.xBei.Helper
{
    public static class WebSocketHelper
    {
        private static readonly Regex regLocation = new(@"^ws{1,2}:\/\/[\.a-z0-9:-]+?:\d{2,5}(\/.+)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// 是否是有效的地址
        /// </summary>
        public static bool IsWebSocketLocation(this string location) => !string.IsNullOrWhiteSpace(location) && regLocation.IsMatch(location);
    }
}
