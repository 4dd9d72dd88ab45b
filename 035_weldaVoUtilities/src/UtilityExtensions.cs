using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>Extension methods on framework types used across the client.</summary>
    public static class UtilityExtensions
    {
        /// <summary>The text as gzip-compressed UTF-8 in base64, e.g. to keep many links cached in little memory.</summary>
        public static string Compress(this string text)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reads "1"/"0" or "true"/"false" (any case); false, with value false, for other text.
        /// </summary>
        public static bool ToBoolean(this string text, out bool value)
        {
            string trimmed = (text ?? string.Empty).Trim();
            if (trimmed == "1" || trimmed == "0")
            {
                value = trimmed == "1";
                return true;
            }
            return bool.TryParse(trimmed, out value);
        }

        /// <summary>The folder the assembly was loaded from.</summary>
        public static string GetDirectoryName(this Assembly assembly)
        {
            return Path.GetDirectoryName(assembly.Location);
        }
    }
}
