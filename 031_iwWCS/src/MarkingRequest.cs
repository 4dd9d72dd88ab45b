/*
 * Turns one row hashtable from the WCS database into a read-only request through TryParse, and
 * maps it to ItemFiledInfo for the filing code. The properties are set only inside TryParse,
 * through the object initializer.
 */
using System;
using System.Collections;
using System.Globalization;
using dalveMex;

namespace iwWCS
{
    /// <summary>
    /// A marking request as the WCS database hands it back: one FILING_REQUESTS row, keyed by
    /// column name.
    /// </summary>
    public class MarkingRequest : IMarkingRequest
    {
        public long RequestId { get; private set; }
        public string MessageEntryId { get; private set; }
        public string FilingFolder { get; private set; }
        public int FilingStatusCode { get; private set; }
        public string DocumentId { get; private set; }
        public bool DeleteAfterFiling { get; private set; }
        public int Status { get; private set; }
        public DateTime FilingDate { get; private set; }
        public int RetryCount { get; private set; }

        /// <summary>
        /// False when the row has no request id or a value of the wrong kind. FilingDate is kept
        /// as UTC text and read back in local time.
        /// </summary>
        public static bool TryParse(Hashtable htRequest, out IMarkingRequest oMarkingRequest)
        {
            oMarkingRequest = null;
            try
            {
                // A null table or a missing REQUEST_ID fails without throwing.
                if (htRequest?["REQUEST_ID"] == null)
                {
                    return false;
                }
                // A failed parse leaves DateTime.MinValue and does not fail the request. Text
                // without a zone is read as UTC and, since AdjustToUniversal is not given, comes
                // back in local time.
                DateTime.TryParse(Convert.ToString(htRequest["FilingDate"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal, out DateTime dtFilingDate);
                // Convert turns a missing numeric column into 0; "as string" gives null for a
                // missing or non-string value. A bad number throws one of the exceptions caught
                // below.
                oMarkingRequest = new MarkingRequest
                {
                    RequestId = Convert.ToInt64(htRequest["REQUEST_ID"], CultureInfo.InvariantCulture),
                    MessageEntryId = htRequest["MessageEntryId"] as string,
                    FilingFolder = htRequest["FilingFolder"] as string,
                    FilingStatusCode = Convert.ToInt32(htRequest["FilingStatusCode"], CultureInfo.InvariantCulture),
                    DocumentId = htRequest["DocumentId"] as string,
                    DeleteAfterFiling = Convert.ToInt32(htRequest["DeleteAfterFiling"], CultureInfo.InvariantCulture) != 0,
                    Status = Convert.ToInt32(htRequest["RequestStatus"], CultureInfo.InvariantCulture),
                    FilingDate = dtFilingDate,
                    RetryCount = Convert.ToInt32(htRequest["RetryCount"], CultureInfo.InvariantCulture)
                };
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                weldaVo.Utilities.Log.Warn("Marking request could not be read: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// RequestId, Status and RetryCount are not carried over into ItemFiledInfo.
        /// </summary>
        public ItemFiledInfo ToItemFiledInfo()
        {
            return new ItemFiledInfo
            {
                EntryId = MessageEntryId,
                DocumentId = DocumentId,
                FilingFolder = FilingFolder,
                FilingStatusCode = FilingStatusCode,
                FilingDate = FilingDate,
                Delete = DeleteAfterFiling
            };
        }
    }
}
