using net.xBei.Security;
using System.Text;

namespace net.xBei.Helper
{
    /// <summary>
    /// MD5工具
    /// </summary>
    public static class Md5Helper
    {
        /// <summary>
        /// MD5(16位摘要)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string MD5Encrypt16(this string text)
            => EncryptUtils.Md5Encrypt16(text,Encoding.UTF8);
        /// <summary>
        /// MD5(32位摘要)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string MD5Encrypt(this string text,int times = 1)
        {
            // A times value below 1 is treated as 1, so at least one round always runs.
            for (int i = 1,t = Math.Max(times,1); i <= t; i++)
            {
                // Each round hashes the string produced by the previous round. With times 2 the
                // result is the MD5 of the first MD5 string, not of the original text.
                text = EncryptUtils.MD5Encrypt(text);
            }
            return text;
        }

        /// <summary>
        /// 流的MD5
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static string MD5Encrypt(this Stream stream)
            => EncryptUtils.MD5Encrypt(stream);

        /// <summary>
        /// 字节数据的MD5
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string MD5Encrypt(this IEnumerable<byte> buffer)
            => EncryptUtils.MD5Encrypt(buffer.ToArray());

        /// <summary>
        /// 文件MD5
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string FileMd5(this string filePath)
            => File.ReadAllBytes(filePath).MD5Encrypt();
    }
}
