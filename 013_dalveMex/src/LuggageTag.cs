using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;

namespace dalveMex
{
    /// <summary>
    /// The tag a subject carries to name the folder a message is filed to: "[FID:DB1!2:IMAN]"
    /// (library DB1, folder 2, firm IMAN), "[FIDX:…]" when it is filed as private. With the
    /// client-matter formats the tag reads "[C001 - M01 FID:DB1!2:IMAN]", or "[C001 - M01]" alone,
    /// which names no folder and so does not parse. NormalizedTag, the key of the suggestion
    /// store, is the folder part in capitals without the private mark.
    /// </summary>
    public class LuggageTag
    {
        private static readonly Regex s_pattern = new Regex(@"\[(?:[^\[\]]*?\s)?FID(X?):([^!\]:\s]+)!([^\]:\s]+):([^\]\s]*)\]", RegexOptions.IgnoreCase);

        public string DatabaseName { get; private set; } = string.Empty;

        public string FolderId { get; private set; } = string.Empty;

        public string FirmId { get; private set; } = string.Empty;

        /// <summary>1 when the tag asks for private filing, else 0.</summary>
        public int FileAsPrivate { get; private set; }

        public string Text { get; private set; } = string.Empty;

        public string NormalizedTag { get; private set; } = string.Empty;

        /// <summary>The HTTP status of the last folder look-up, 0 before one.</summary>
        public int LastErrorCode { get; private set; }

        public static bool TryParse(string sText, out LuggageTag oTag)
        {
            oTag = null;
            Match match = s_pattern.Match(sText ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }
            oTag = new LuggageTag
            {
                FileAsPrivate = match.Groups[1].Value.Length > 0 ? 1 : 0,
                DatabaseName = match.Groups[2].Value,
                FolderId = match.Groups[3].Value,
                FirmId = match.Groups[4].Value,
                Text = match.Value
            };
            oTag.NormalizedTag = $"FID:{oTag.DatabaseName}!{oTag.FolderId}:{oTag.FirmId}".ToUpperInvariant();
            return true;
        }

        /// <summary>The tag of a location in the configured format (ConfigFileReader.LuggageTagFormat).</summary>
        public static LuggageTag Get(ILocation oLocation, bool bFileAsPrivate)
        {
            string sFid = $"FID{(bFileAsPrivate ? "X" : "")}:{oLocation.Database}!{ExtensionMethods.GetNumericID(oLocation.Folder)}:{ConfigFileReader.FirmID}";
            string sClientMatter = oLocation.GetClientMatterString();
            string sText;
            switch ((LuggageTagFormat)ConfigFileReader.LuggageTagFormat)
            {
                case LuggageTagFormat.ClientMatterOnly:
                    sText = $"[{sClientMatter}]";
                    break;
                case LuggageTagFormat.ClientMatterWithFID:
                    sText = string.IsNullOrEmpty(sClientMatter) ? $"[{sFid}]" : $"[{sClientMatter} {sFid}]";
                    break;
                default:
                    sText = $"[{sFid}]";
                    break;
            }
            if (TryParse(sText, out LuggageTag oTag))
            {
                return oTag;
            }
            return new LuggageTag { Text = sText, NormalizedTag = sText.Trim('[', ']').ToUpperInvariant(), FileAsPrivate = bFileAsPrivate ? 1 : 0, DatabaseName = oLocation.Database ?? string.Empty };
        }

        /// <summary>The folder the tag names, read from its server; LastErrorCode tells why when there is none.</summary>
        public bool TryGetFolderObject(out IWFolder oFolder)
        {
            oFolder = null;
            string sMoniker = $"{DatabaseName}!{FolderId}";
            IWWeldaVoServer oServer = ConnectionMgr.GetServerByID(sMoniker);
            IWRestFolderAgent oAgent = oServer != null && oServer.Connected ? oServer.RestAgency?.FolderAgent : null;
            oFolder = oAgent?.GetFolder(DatabaseName, sMoniker);
            LastErrorCode = oFolder != null ? 200 : (oAgent?.LastReturnCode ?? 504);
            return oFolder != null;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
