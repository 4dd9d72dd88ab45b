// Part of the document-server stand-in (stubs/WorkServer): multipart/form-data reader.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WorkServer
{
    /// <summary>
    /// Splits a multipart/form-data body into its parts. It also reads the client's form, which
    /// starts with a CRLF before the first boundary and may end without the closing "--".
    /// </summary>
    public sealed class Multipart
    {
        public string Name { get; private set; }

        public string FileName { get; private set; }

        public byte[] Data { get; private set; }

        public string Text => Encoding.UTF8.GetString(Data);

        public static List<Multipart> Parse(byte[] body, string contentType)
        {
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                throw ApiException.BadRequest("a multipart/form-data body with a boundary is expected");
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary.Groups[1].Value);
            var parts = new List<Multipart>();
            int at = IndexOf(body, delimiter, 0);
            while (at >= 0)
            {
                int start = at + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-')
                {
                    break;
                }
                start = SkipLineEnd(body, start);
                int next = IndexOf(body, delimiter, start);
                int end = next < 0 ? body.Length : next;
                if (end >= 2 && body[end - 2] == '\r' && body[end - 1] == '\n')
                {
                    end -= 2;
                }
                byte[] headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
                int split = IndexOf(body, headerEnd, start);
                if (split >= 0 && split <= end)
                {
                    string headers = Encoding.UTF8.GetString(body, start, split - start);
                    int dataStart = split + headerEnd.Length;
                    var part = new Multipart
                    {
                        Name = HeaderValue(headers, "name"),
                        FileName = HeaderValue(headers, "filename"),
                        Data = new byte[Math.Max(0, end - dataStart)]
                    };
                    Array.Copy(body, dataStart, part.Data, 0, part.Data.Length);
                    parts.Add(part);
                }
                at = next;
            }
            return parts;
        }

        private static string HeaderValue(string headers, string key)
        {
            Match m = Regex.Match(headers, "[;\\s]" + key + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        private static int SkipLineEnd(byte[] body, int at)
        {
            if (at < body.Length && body[at] == '\r')
            {
                at++;
            }
            if (at < body.Length && body[at] == '\n')
            {
                at++;
            }
            return at;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = from; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j])
                {
                    j++;
                }
                if (j == needle.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
