namespace TORDETOR
{
    public static partial class Table
    {
        /// <summary>
        /// FILING_EMAILS: the e-mails of a filing request, each once per request.
        /// </summary>
        public static class FilingEmails
        {
            /// <summary>
            /// The e-mail's SID in the request, added when new; empty when there is no e-mail.
            /// </summary>
            public static string InsertRow(IConnection connection, string sRequestID, string sEmail, string sSearchKey, string sDescription)
            {
                if (string.IsNullOrEmpty(sEmail))
                {
                    return string.Empty;
                }
                connection.ExecuteNonQuery("INSERT OR IGNORE INTO FILING_EMAILS(RequestID, EMail, SearchKey, Description) VALUES(@RequestID, @EMail, @SearchKey, @Description)",
                    ParametersBuilder.CreateInstance().Add("RequestID", sRequestID).Add("EMail", sEmail).Add("SearchKey", sSearchKey).Add("Description", sDescription));
                return connection.GetValue("SELECT SID FROM FILING_EMAILS WHERE RequestID = @RequestID AND EMail = @EMail",
                    ParametersBuilder.CreateInstance().Add("RequestID", sRequestID).Add("EMail", sEmail), "SID");
            }
        }

        /// <summary>
        /// FILING_LOCATIONS: the locations filing requests go to, each once per database.
        /// </summary>
        public static class FilingLocations
        {
            public static string GetOrInsertRow(IConnection connection, string sDBName, string sMoniker)
            {
                connection.ExecuteNonQuery("INSERT OR IGNORE INTO FILING_LOCATIONS(DBName, Moniker) VALUES(@DBName, @Moniker)",
                    ParametersBuilder.CreateInstance().Add("DBName", sDBName).Add("Moniker", sMoniker));
                return connection.GetValue("SELECT SID FROM FILING_LOCATIONS WHERE DBName = @DBName AND Moniker = @Moniker",
                    ParametersBuilder.CreateInstance().Add("DBName", sDBName).Add("Moniker", sMoniker), "SID");
            }
        }
    }
}
