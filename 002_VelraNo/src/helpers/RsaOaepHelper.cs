using System.Security.Cryptography;
using System.Text;

namespace VelraNo.Helpers
{
    public static class RsaOaepHelper
    {
        /// <summary>
        /// MD5 of the UTF-8 text as 32 lowercase hex digits (signature of the uid / token exchange payloads).
        /// </summary>
        public static string Md5Hash(string input)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(input ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
