/*
 * Works on the linked-folder collection of one mailbox: Get reads the list and Post creates a new
 * link. Both format the path from the mailbox ID, time one request through the base class and
 * return the result as received.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using weldaVo.Utilities;
using Newtonsoft.Json;

namespace weldaVo.Work.iwRestCloudEM
{
    [ExcludeFromCodeCoverage]
    public class WRestLinkedFolders : WRestCloudEMApiBase
    {
        private const string OPERATION = @"mailboxes/{0}/linked-folders";

        public WRestLinkedFolders()
        {
            Operation = OPERATION;
        }

        #region Local properties
        private string Operation
        {
            get;
            set;
        }
        #endregion

        public WRestResponseContracts.LinkedFoldersGetData Get(string sMailboxId)
        {
            Log.TraceEnter();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // Mailbox "mb1" gives the path "mailboxes/mb1/linked-folders".
            Operation = string.Format(OPERATION, sMailboxId);
            WRestResponseContracts.LinkedFoldersGetData oItem = base.Get<WRestResponseContracts.LinkedFoldersGetData>(Operation, Query);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oItem;
        }

        public WRestResponseContracts.JobPostResponseContract Post(MappedFolderInfo mappedFolderInfo)
        {
            Log.TraceEnter();
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // A null MailboxID leaves the path segment empty, and a null mappedFolderInfo throws
            // before any request is sent.
            Operation = string.Format(OPERATION, mappedFolderInfo.MailboxID);
            // The source folder is sent with both its Graph ID and its entry ID, and the entry ID
            // is taken from MailFolderID. Target and options match the patch body used for edits,
            // and SyncAfter is always true.
            WRestResponseContracts.LinkedFoldersPostData oLinkInfo = new WRestResponseContracts.LinkedFoldersPostData
            {
                Source = new WRestResponseContracts.LinkedMailFolder
                {
                    MailboxId = mappedFolderInfo.MailboxID,
                    MailFolderGraphID = mappedFolderInfo.MailFolderGraphID,
                    MailFolderEntryID = mappedFolderInfo.MailFolderID
                },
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
            WRestResponseContracts.JobPostResponseContract oLinkFolderResponse = base.Post<WRestResponseContracts.LinkedFoldersPostData, WRestResponseContracts.JobPostResponseContract>(Operation, oLinkInfo);
            stopWatch.Stop();

            Log.Debug($@"performance: {stopWatch.ElapsedMilliseconds} ms");
            Log.TraceExit();

            return oLinkFolderResponse;
        }

        [DataContract]
        public class GetData
        {
            /// <summary>
            /// Wrapper for a "data" member that holds the folder list.
            /// </summary>
            [DataMember(Name = "data")]
            public WRestResponseContracts.LinkedFoldersGetData Item
            {
                get;
                protected set;
            }
        }
    }
}
