/*
 * Works on a single linked folder, addressed by mailbox and mail folder ID. Get, Delete and Patch
 * each format the path template afresh from their own arguments, time one request through the base
 * class and return the result as received. Patch sends the new target and options without the
 * source folder.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using weldaVo.Utilities;

using Newtonsoft.Json;

namespace weldaVo.Work.iwRestCloudEM
{
    [ExcludeFromCodeCoverage]
    public class WRestLinkedFolder : WRestCloudEMApiBase
    {
        private const string OPERATION = @"mailboxes/{0}/linked-folders/{1}";
        public WRestLinkedFolder()
        {
            // Until one of the methods runs, Operation holds the raw template with its {0} and {1}
            // placeholders.
            Operation = OPERATION;
        }

        #region Local properties
        private string Operation
        {
            get;
            set;
        }
        #endregion

        public WRestResponseContracts.LinkedFolderGetData Get(string sMailboxId, string sMailFolderID)
        {
            Log.TraceEnter();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Formatting from the constant rather than from Operation lets one instance be reused
            // for several folders; "mb1" and "f1" give "mailboxes/mb1/linked-folders/f1".
            Operation = string.Format(OPERATION, sMailboxId, sMailFolderID);
            WRestResponseContracts.LinkedFolderGetData oItem = base.Get<WRestResponseContracts.LinkedFolderGetData>(Operation, Query);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oItem;
        }

        public WRestResponseContracts.JobPostResponseContract Delete(string sMailBoxID, string sMailFolderGraphID)
        {
            Log.TraceEnter();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Operation = string.Format(OPERATION, sMailBoxID, sMailFolderGraphID);
            // The reply is a job contract, and the connector unwraps its Data.
            WRestResponseContracts.JobPostResponseContract oUnLinkResponse = base.Delete<WRestResponseContracts.JobPostResponseContract>(Operation, Query);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oUnLinkResponse;
        }

        public WRestResponseContracts.JobPostResponseContract Patch(MappedFolderInfo mappedFolderInfo)
        {
            Log.TraceEnter();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            Operation = string.Format(OPERATION, mappedFolderInfo.MailboxID, mappedFolderInfo.MailFolderGraphID);
            // The body carries the target work folder and the filing options, and SyncAfter is
            // always true.
            WRestResponseContracts.LinkedFoldersPatchData oLinkInfo = new WRestResponseContracts.LinkedFoldersPatchData
            {
                Target = new WRestResponseContracts.LinkedWorkFolder
                {
                    FolderId = mappedFolderInfo.WorkFolderID,
                    FolderPath = mappedFolderInfo.WorkFolderPath
                },
                Options = new WRestResponseContracts.LinkedFolderOptions
                {
                    FileAsPrivate = mappedFolderInfo.FileAsPrivate,
                    DeleteAfterFiling = mappedFolderInfo.DeleteAfterFiling
                },
                SyncAfter = true
            };

            WRestResponseContracts.JobPostResponseContract oLinkFolderResponse = base.Patch<WRestResponseContracts.LinkedFoldersPatchData, WRestResponseContracts.JobPostResponseContract>(Operation, oLinkInfo);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oLinkFolderResponse;
        }

        /// <summary>
        /// Wrapper for a "data" member that holds a linked-folder list.
        /// </summary>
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
    }
}
