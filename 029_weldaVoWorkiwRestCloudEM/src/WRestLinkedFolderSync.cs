/*
 * Wraps two cloud REST calls for a mailbox's linked folders: a POST that asks for one folder to be
 * synced and a GET that lists the mailbox's linked folders. Each method fills a route template
 * with IDs, stores the result in the private Operation property, and passes it to the base class's
 * generic Post or Get. Each method also logs the elapsed milliseconds around the call. The
 * constructor sets Operation to the unfilled template, and every call overwrites it, so the
 * instance keeps the last route it formatted.
 */
using weldaVo.Utilities;
using IWSynchronousWorkItem;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Summary description for WRestLinkedFolderSync
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WRestLinkedFolderSync : WRestCloudEMApiBase
    {
        /// <summary>
        /// The first placeholder takes the mailbox ID and the second the folder's Graph ID; for
        /// example, mailbox "m1" and folder "f9" give "sync/mailboxes/m1/linked-folders/f9".
        /// </summary>
        private const string OPERATION = "sync/mailboxes/{0}/linked-folders/{1}";
        private const string OPERATION_GET = "sync/mailboxes/{0}/linked-folders";
        #region Ctor

        public WRestLinkedFolderSync()
        {
            Operation = OPERATION;
        }

        #endregion

        #region Members

        private string Operation { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Create and call post rest-api for sync/mailboxes/{mailbox_id}/linked-folders/{folder_id}
        /// </summary>
        /// <returns></returns>
        public WRestResponseContracts.JobPostResponseContract Post(MappedFolderInfo mappedFolderInfo)
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Both IDs come from mappedFolderInfo, so a null argument throws here before any
            // request is sent.
            Operation = String.Format(OPERATION, mappedFolderInfo.MailboxID, mappedFolderInfo.MailFolderGraphID);
            // Only the delay-sync flag goes in the body, because the IDs already travel in the
            // path.
            var requestData = new WRestResponseContracts.LinkedFolderPostRequestData
            {
                DelaySync = mappedFolderInfo.DelaySync
            };

            WRestResponseContracts.JobPostResponseContract response = Post<WRestResponseContracts.LinkedFolderPostRequestData,
                WRestResponseContracts.JobPostResponseContract>(
                Operation, requestData);

            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            return response;
        }

        public WRestResponseContracts.SyncLinkedFoldersGetData Get(string sMailboxID)
        {
            Log.TraceEnter();

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            Operation = String.Format(OPERATION_GET, sMailboxID);
            var response = Get<WRestResponseContracts.SyncLinkedFoldersGetResponseData>(Operation, Query);
            sw.Stop();
            Log.Debug(string.Format("performance: {0} ms", sw.ElapsedMilliseconds));
            Log.TraceExit();
            // When the base Get yields null, null is passed straight through; otherwise only the
            // inner Data payload is returned, not the wrapper.
            if (response == null)
            {
                return null;
            }
            return response.Data;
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
