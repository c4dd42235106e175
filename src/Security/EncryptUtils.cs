using System.Security.Cryptography;
using System.Text;

namespace net.xBei.Security
{
    /// <summary>
    /// 加密工具
    /// </summary>
    public static class EncryptUtils
    {
        /// <summary>
        /// MD5(32位小写摘要，UTF-8)
        /// </summary>
        public static string MD5Encrypt(string text) => MD5Encrypt(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// 流的MD5(32位小写摘要)
        /// </summary>
        public static string MD5Encrypt(Stream stream) => Convert.ToHexStringLower(MD5.HashData(stream));

        /// <summary>
        /// 字节数据的MD5(32位小写摘要)
        /// </summary>
        public static string MD5Encrypt(byte[] buffer) => Convert.ToHexStringLower(MD5.HashData(buffer));

        /// <summary>
        /// MD5(16位摘要)，取32位摘要的第8到23位
        /// </summary>
        public static string Md5Encrypt16(string text, Encoding encoding)
            => MD5Encrypt(encoding.GetBytes(text)).Substring(8, 16);
    }
}
