using System.Security.Cryptography;
using System.Text;

namespace SelleVan.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// The MD5 value of the string's UTF-8 bytes as 32 lower-case hex digits; used to name
        /// cache files after their source path.
        /// </summary>
        public static string GetMD5Value(this string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
