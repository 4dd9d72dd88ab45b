using System.Security.Cryptography;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>SHA-256 of a string, for keys that must not hold the string itself.</summary>
    public static class Sha256Hash
    {
        /// <summary>Lower-case hex of the SHA-256 of the UTF-8 text.</summary>
        public static string GetSha256Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                var hex = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
