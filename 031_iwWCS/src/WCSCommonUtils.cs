namespace iwWCS
{
    public class WCSCommonUtils
    {
        internal static string GetClassicFolderMoniker(string sDatabaseName, string sFolderId)
        {
            // For example, ("DB1", "42") gives "!database:DB1:!folder:ordinary,42:".
            return string.Format("!database:{0}:!folder:ordinary,{1}:", sDatabaseName, sFolderId);
        }

        /// <summary>
        /// return the domain of an SMTP address
        /// </summary>
        /// <param name="sOwnerSmtpAddress">SMTP address of the owner</param>
        /// <returns>domain name of the address, or the address itself if it has none</returns>
        internal static string GetDefaultDomain(string sOwnerSmtpAddress)
        {
            string sDefaultDomain = sOwnerSmtpAddress;

            if (!string.IsNullOrEmpty(sOwnerSmtpAddress))
            {
                int index = sOwnerSmtpAddress.IndexOf('@');
                if (index > 0)
                    sDefaultDomain = sOwnerSmtpAddress.Substring(index + 1);
            }
            return sDefaultDomain;
        }
    }
}
