using System;
using System.Net;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document open for co-authoring from the cloud drive, known by the path (or web address)
    /// of its co-authoring copy: ".../{library}/{user}/{description}_{number}[(time)].{extension}".
    /// </summary>
    public class WCoauthoredDocument
    {
        private static readonly Regex FileName = new Regex(@"^.*_(?<number>\d+)(\(\d+\))?\.[^.\\/]+$");

        public WCoauthoredDocument(string path)
        {
            string[] parts = WebUtility.UrlDecode(path ?? string.Empty).Split('/', '\\');
            Match match = parts.Length >= 3 ? FileName.Match(parts[parts.Length - 1]) : Match.Empty;
            if (match.Success && parts[parts.Length - 3].Length > 0 && parts[parts.Length - 2].Length > 0)
            {
                DatabaseName = parts[parts.Length - 3];
                UserId = parts[parts.Length - 2];
                DocNumber = match.Groups["number"].Value;
            }
        }

        public bool IsValid => DatabaseName != null;

        public string DatabaseName { get; }

        public string UserId { get; }

        public string DocNumber { get; }

        /// <summary>The document ("DB!123") the copy belongs to; null for a path of another kind.</summary>
        public IWObject GetWObject() => IsValid ? new WObject(DatabaseName, DatabaseName + "!" + DocNumber) : null;

        public static IWObject GetWObjectFromPath(string path) => new WCoauthoredDocument(path).GetWObject();

        public static bool IsCoauthoredDocument(string path) => new WCoauthoredDocument(path).IsValid;
    }
}
