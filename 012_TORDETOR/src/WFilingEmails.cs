/*
 * Inserts one filing-email row per input hashtable, each tied to the given request id. It returns
 * the SIDs of the rows that were inserted, in input order. An insert that yields an empty SID is
 * left out, so the list can be shorter than the input.
 */
using TORVARO.Common;
using System.Collections.Generic;

namespace TORDETOR
{
    public static class WFilingEmails
    {
        public static List<string> InsertMultiple(IConnection connection, System.Collections.Hashtable[] htEMails, string sRequestID)
        {
            var listEmailSIDs = new List<string>();

            foreach (System.Collections.Hashtable htEmail in htEMails)
            {
                var sSearchKey = InputParser.GetValueByName(htEmail, "SearchKey");
                var sEmail = InputParser.GetValueByName(htEmail, "EMail");
                var sDescription = InputParser.GetValueByName(htEmail, "Description");
                var sEmailSID = Table.FilingEmails.InsertRow(connection, sRequestID, sEmail, sSearchKey, sDescription);
                if (!string.IsNullOrEmpty(sEmailSID))
                {
                    listEmailSIDs.Add(sEmailSID);
                }
            }
            return listEmailSIDs;
        }
    }
}
