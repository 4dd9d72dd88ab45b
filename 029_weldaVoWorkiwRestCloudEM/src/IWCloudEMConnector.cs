using System;

using dalveMex;
using Newtonsoft.Json;
using weldaVo.Work.Utilities;
using Newtonsoft.Json.Linq;

namespace weldaVo.Work.iwRestCloudEM
{
    // This interface is an abstraction to deal with the 
    // implementation of how we exchange the information with
    // the Work cloud backend.
    public interface IWCloudEMConnector
    {
        // Bearer token obtained from MS Graph API.
        String AuthToken { get; set; }

        // Bearer token for MS Graph API.
        String GraphAuthToken { set; get; }

        // Correlation ID to be used for logging.
        String CorrelationID { get; set; }

        // URL to talk to the cloud.
        String LocalRestUrl { get; set; }

        // Return code of the last operation. This plays part in tracing the code
        // and Logistics of what happened in the cloud. The last operation was to the
        // cloud and this indicates its health.
        int LastReturnCode { get; set; }

        // Body returned in the last message handling.
        String LastResponse { get; set; }

        /// <summary>
        /// Starts a job that enrols the given mailbox for the given Work user. The returned job id
        /// and query are then passed to GetJobStatus.
        /// </summary>
        WRestResponseContracts.JobPostResponseData EnrollUserMailbox(string sToken, string sWorkUserID, string sMailboxID);

        /// <summary>
        /// Reads the tenant enrollment record, using the token that is passed in.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestEnrollment.GetData GetEnrollment(string sToken);

        // This is for activating the user.
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.JobPostResponseData ActivateUser(string sToken);

        /// <summary>
        /// Returns the status flags. Each flag may be null when the service leaves it out.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.UserStatusData GetUsers(string sToken);

        /// <summary>
        /// Answers only whether the user is activated, as a plain bool.
        /// </summary>
        bool IsUserActivated(string sToken);

        /// <summary>
        /// Takes the token and folder ids from MappedFolderInfo rather than from separate
        /// parameters.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.JobPostResponseData CreateALinkedFolder(MappedFolderInfo oMappedFolderInfo);

        //call to Cloud to unlink the folder.
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.JobPostResponseData UnLinkALinkedFolder(string sToken, string sMailBoxID, string sMailFolderGraphID);

        // Used to get status of the job submitted to the cloud. This looks at the JobDoneError and JobDonePct.
        // Interesting part is in the above while these JSON fields says Done but the cloud operation may be still ongoing.
        int GetJobStatus (string sToken, string sJobQuery);

        /// <summary>
        /// Returns the sync payload, which has upserted, deleted, broken and filed folders together
        /// with the delta token.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.SyncLinkedFoldersGetData GetAllLinkedFolders(string sToken, string sMailBoxID);

        /// <summary>
        /// Looks up one link by its mailbox and mail folder id.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.LinkedFolderGetData GetLinkedFolder(string sToken, string sMailBoxID, string sMailFolderID);

        /// <summary>
        /// Returns a job to poll. It does not return the sync result itself.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.JobPostResponseData SyncALinkedFolder(MappedFolderInfo oMappedFolderInfo);

        /// <summary>
        /// sScope must be "mailbox_id" or "work_user_id", and it must match what is passed in
        /// sMailBoxID.
        /// </summary>
        weldaVo.Work.iwRestCloudEM.WRestResponseContracts.JobPostResponseData RetryFiling(string sToken, string sScope, string sMailBoxID);

        /// <summary>
        /// Resolves the location and versions for a customer and mailbox. Its URLs are used as a
        /// base for the calls that follow.
        /// </summary>
        WRestResponseContracts.RespDiscoveryAPIData GetDiscoveryAPI (string sToken, string sCustomerID, string sMailBoxID);
    }
}
