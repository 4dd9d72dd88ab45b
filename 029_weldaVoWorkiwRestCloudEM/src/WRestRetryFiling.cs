/*
 * Sends a retry-filing request for one mailbox through the base class's generic Post, then logs
 * how long the call took. The mailbox ID is used twice: it is formatted into the route and also
 * placed in the request body, alongside the scope value. Operation starts as the unformatted
 * template and is replaced with the formatted route on each Post call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using weldaVo.Utilities;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Summary description for WRestRetryFiling
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WRestRetryFiling : WRestCloudEMApiBase
    {
        /// <summary>
        /// The single placeholder is the mailbox ID; for example, "mb7" gives
        /// "filings-retry/mailboxes/mb7".
        /// </summary>
        private const string OPERATION = "filings-retry/mailboxes/{0}";
        #region Ctor

        public WRestRetryFiling()
        {
            Operation = OPERATION;
        }
        #endregion

        #region Members

        private string Operation { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Create and call post rest-api for filings-retry/mailboxes/{mailbox_id}
        /// </summary>
        /// <returns></returns>
        public WRestResponseContracts.JobPostResponseContract Post(string sScore, string MailBoxID)
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // The first argument becomes Scope in the body, and MailBoxID fills Mailbox_id.
            var requestData = new WRestResponseContracts.RetryFilingPostRequestData
            {
                Scope = sScore,
                Mailbox_id= MailBoxID
            };

            Operation = String.Format(OPERATION, MailBoxID);
            WRestResponseContracts.JobPostResponseContract response = Post<WRestResponseContracts.RetryFilingPostRequestData,
                WRestResponseContracts.JobPostResponseContract>(
                Operation, requestData);

            // The timing covers both building the body and the request itself.
            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            return response;
        }

        [DataContract]
        public class GetData
        {
            [DataMember(Name = "data")]
            public WRestResponseContracts.LinkedFoldersGetData Item
            {
                get;
                protected set;
            }
        }

        #endregion
    }
}
