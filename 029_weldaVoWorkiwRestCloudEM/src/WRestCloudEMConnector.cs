/*
 * Wraps the cloud EM REST calls behind one connector object. Each public method stores the
 * caller's token in AuthToken, builds a short-lived request object for one endpoint, sets that
 * object's Connector to this instance and returns the response data it unwraps. Failures never
 * escape: exceptions are logged as warnings and the method returns null, false or 0. When a
 * request object yields nothing, most methods copy its LastReturnCode and LastResponse here so the
 * caller can inspect them, and successful calls leave the previous values in place. AuthToken is
 * instance state that the start of each call overwrites.
 */
using System;

namespace weldaVo.Work.iwRestCloudEM
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;

    using weldaVo.iwObjects;
    using weldaVo.Utilities;

    using Newtonsoft.Json;
    [ExcludeFromCodeCoverage]
    public class WRestCloudEMConnector : IWCloudEMConnector
    {
        protected int m_iLastHttpReturnCode = 200;
        private string _customerRestEndPoint;

        public WRestCloudEMConnector(
            string sBaseURL,
            string sGraphAuthToken)
        {
            // ServicePointManager.SecurityProtocol is a process-wide static, so constructing any
            // connector changes the protocol choice for every outgoing connection in the process,
            // not just for this one.
            ServicePointManager.SecurityProtocol = ReadRegCustom.GetSecurityProtocolType();
            ExtensionID = "YOUR-EXTENSION-ID";
            // The local REST address and the discovery address both start as the same base URL,
            // and their setters can change each one on its own afterwards.
            LocalRestUrl = sBaseURL;
            DiscoverAPIUrl = sBaseURL;
            GraphAuthToken = sGraphAuthToken;
            // LastReturnCode stays 0 until a failing call copies a code into it.
            LastReturnCode = 0;
            LastResponse = string.Empty;

            // A GUID is 16 bytes, which Base64 encodes as 24 characters whose last two are '='
            // padding. Taking the first 22 keeps the whole value without the padding. The ID stays
            // fixed for the connector's lifetime and appears in each call's log line.
            CorrelationID = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Substring(0, 22);
        }

        /// <summary>
        /// Factory that hides the concrete type behind IWCloudEMConnector; the Graph token defaults
        /// to empty when the caller passes none.
        /// </summary>
        public static IWCloudEMConnector CreateInstance(
            string sBaseURL, string sGraphAuthToken = "")
        {
            return new WRestCloudEMConnector(sBaseURL, sGraphAuthToken);
        }
        public string ExtensionID
        {
            get;
            set;
        }

        public string CustomerRestEndPoint
        {
            get
            {
                return _customerRestEndPoint;
            }
            set
            {
                // Appends a missing trailing slash, so "abc" is stored as "abc/" and "abc/" is
                // kept as it is; null and empty are stored unchanged.
                if (!string.IsNullOrEmpty(value) && !value.EndsWith(@"/"))
                {
                    _customerRestEndPoint = value + @"/";
                }else
                {
                    _customerRestEndPoint = value;
                }
            }
        }

        public string AuthToken
        {
            get;
            set;
        }
        public string GraphAuthToken
        {
            get;
            set;
        }

        public string CorrelationID
        {
            get;
            set;
        }

        public string LocalRestUrl
        {
            get;
            set;
        }
        public string DiscoverAPIUrl
        {
            get;
            set;
        }
        public int LastReturnCode
        {
            get;
            set;
        }

        public string LastResponse
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the other calls, this one doesn't copy LastReturnCode or LastResponse on a null
        /// result, so those keep whatever an earlier call left.
        /// </summary>
        public WRestEnrollment.GetData GetEnrollment(string sToken)
        {
            WRestEnrollment.GetData oItem = null;
            try
            {
                this.AuthToken = sToken;
                WRestEnrollment oRestClass = new WRestEnrollment { Connector = this };
                oItem = oRestClass.Get();
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetEnrollment));
            }
            return oItem;
        }

        /// <summary>
        /// Posts one mailbox enrollment for the given user. Null comes back both when the service
        /// returns no job data and when an exception was logged, and only the first case updates
        /// LastReturnCode and LastResponse.
        /// </summary>
        public WRestResponseContracts.JobPostResponseData EnrollUserMailbox(string sToken, string sWorkUserID, string sMailboxID)
        {
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                Log.Info($"Call CEM EnrollUserMailbox - X-Correlation-Id = {CorrelationID}");
                this.AuthToken = sToken;

                WRestEnrollment oRestClass = new WRestEnrollment();
                oRestClass.Connector = this;
                oResponse = oRestClass.Post(sWorkUserID, sMailboxID);
                if (oResponse == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(EnrollUserMailbox));
            }
            return oResponse;
        }

        public WRestResponseContracts.UserStatusData GetUsers(string sToken)
        {
            WRestResponseContracts.UserStatusData oUserData = null;
            try
            {
                Log.Info($"Call CEM GetUsers info - X-Correlation-Id = {CorrelationID}");
                this.AuthToken = sToken;
                WRestUsers oRestClass = new WRestUsers();
                oRestClass.Connector = this;
                WRestUsers.GetData userResponse = oRestClass.Get();
                // The GetData wrapper can itself be null, so ?. turns a missing wrapper and a
                // missing Item into the same null result.
                oUserData = userResponse?.Item;
                if (oUserData == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetUsers));
            }
            return oUserData;
        }

        /// <summary>
        /// Reads the same user record as GetUsers but reduces it to a flag. A missing response, a
        /// missing item or a null Activated all give false, so false doesn't tell "not activated"
        /// apart from "unknown". Failure details are not copied here.
        /// </summary>
        public bool IsUserActivated(string sToken)
        {
            bool bIsUserActivated = false;
            try
            {
                Log.Info($"Call CEM IsUserActivated - X-Correlation-Id = {CorrelationID}");
                this.AuthToken = sToken;
                WRestUsers oRestClass = new WRestUsers();
                oRestClass.Connector = this;
                WRestUsers.GetData userResponse = oRestClass.Get();
                bool? bActivated = (userResponse?.Item?.Activated);
                if (bActivated.HasValue)
                {
                    bIsUserActivated = bActivated.Value;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(IsUserActivated));
            }
            return bIsUserActivated;
        }

        public WRestResponseContracts.JobPostResponseData ActivateUser(string sToken)
        {
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                Log.Info($"Call CEM ActivateUser - X-Correlation-Id = {CorrelationID}");
                this.AuthToken = sToken;
                WRestUsers oRestClass = new WRestUsers();
                oRestClass.Connector = this;
                // Post returns a contract whose Data holds the job, and ?. yields null when the
                // contract itself is missing.
                oResponse = oRestClass.Post()?.Data;
                if (oResponse == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(ActivateUser));
            }
            return oResponse;
        }

        /// <summary>
        /// Creates a new link, or updates an existing one when EditMode is set. All five
        /// identifiers must be non-blank, or the method returns null without sending a request and
        /// without touching LastReturnCode. A null oMappedFolderInfo throws inside the try and is
        /// logged, which also gives null.
        /// </summary>
        public WRestResponseContracts.JobPostResponseData CreateALinkedFolder(MappedFolderInfo oMappedFolderInfo)
        {
            Log.Info($"Call CEM CreateALinkedFolder - X-Correlation-Id = {CorrelationID}");
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                if (string.IsNullOrWhiteSpace(oMappedFolderInfo.Token) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailboxID) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailFolderID) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailFolderGraphID) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.WorkFolderID))
                {
                    return oResponse;
                }
                this.AuthToken = oMappedFolderInfo.Token;
                // EditMode false sends a POST to the mailbox's folder collection. EditMode true
                // sends a PATCH to the single-folder endpoint, keyed by mailbox and Graph folder
                // ID.
                if (!oMappedFolderInfo.EditMode)
                {
                    WRestLinkedFolders oRestClass = new WRestLinkedFolders();
                    oRestClass.Connector = this;
                    oResponse = oRestClass.Post(oMappedFolderInfo)?.Data;
                    if (oResponse == null)
                    {
                        LastReturnCode = oRestClass.LastReturnCode;
                        LastResponse = oRestClass.LastResponse;
                    }
                }
                else
                {
                    WRestLinkedFolder oRestClass = new WRestLinkedFolder();
                    oRestClass.Connector = this;
                    oResponse = oRestClass.Patch(oMappedFolderInfo)?.Data;
                    if (oResponse == null)
                    {
                        LastReturnCode = oRestClass.LastReturnCode;
                        LastResponse = oRestClass.LastResponse;
                    }
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(CreateALinkedFolder));
            }
            return oResponse;
        }

        /// <summary>
        /// Deletes the link addressed by mailbox and Graph folder ID; blank input returns null
        /// before AuthToken is changed.
        /// </summary>
        public WRestResponseContracts.JobPostResponseData UnLinkALinkedFolder(string sToken, string sMailBoxID, string sMailFolderGraphID)
        {
            Log.Info($"Call CEM UnLinkALinkedFolder - X-Correlation-Id = {CorrelationID}");
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sMailBoxID) ||
                    string.IsNullOrWhiteSpace(sMailFolderGraphID))
                {
                    return oResponse;
                }
                this.AuthToken = sToken;

                WRestLinkedFolder oRestClass = new WRestLinkedFolder();
                oRestClass.Connector = this;
                oResponse = oRestClass.Delete(sMailBoxID, sMailFolderGraphID)?.Data;
                if (oResponse == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(UnLinkALinkedFolder));
            }
            return oResponse;
        }

        /// <summary>
        /// Reads the mailbox's link list through the sync endpoint class; a blank token or mailbox
        /// returns null without sending a request.
        /// </summary>
        public WRestResponseContracts.SyncLinkedFoldersGetData GetAllLinkedFolders(string sToken, string sMailBoxID)
        {
            Log.Info($"Call CEM GetAllLinkedFolders - X-Correlation-Id = {CorrelationID}");
            WRestResponseContracts.SyncLinkedFoldersGetData oFolders = null;
            try
            {
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sMailBoxID))
                {
                    return oFolders;
                }
                this.AuthToken = sToken;

                WRestLinkedFolderSync oRestClass = new WRestLinkedFolderSync();
                oRestClass.Connector = this;
                oFolders = oRestClass.Get(sMailBoxID);
                if (oFolders == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetAllLinkedFolders));
            }
            return oFolders;
        }

        /// <summary>
        /// Only the token and the mailbox are checked; sMailFolderID is passed through as given,
        /// even when it is blank.
        /// </summary>
        public WRestResponseContracts.LinkedFolderGetData GetLinkedFolder(string sToken, string sMailBoxID, string sMailFolderID)
        {
            WRestResponseContracts.LinkedFolderGetData oFolder = null;
            try
            {
                Log.Info($"Call CEM GetLinkedFolder - X-Correlation-Id = {CorrelationID}");
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sMailBoxID))
                {
                    return oFolder;
                }
                this.AuthToken = sToken;

                WRestLinkedFolder oRestClass = new WRestLinkedFolder();
                oRestClass.Connector = this;
                oFolder = oRestClass.Get(sMailBoxID, sMailFolderID);
                if (oFolder == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetLinkedFolder));
            }
            return oFolder;
        }

        /// <summary>
        /// Turns the job tree into 200 when GetJobStatusInternal reports success, and into 0 for
        /// anything else, including blank input, unfinished jobs and logged exceptions.
        /// </summary>
        public int GetJobStatus(string sToken, string sJobQuery)
        {
            int iJobStatus = 0;
            try
            {
                Log.Info($"Call CEM GetJobStatus - X-Correlation-Id = {CorrelationID}");
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sJobQuery))
                {
                    return iJobStatus;
                }
                this.AuthToken = sToken;
                if (GetJobStatusInternal(sJobQuery))
                {
                    iJobStatus = 200;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetJobStatus));
            }
            return iJobStatus;
        }
        /// <summary>
        /// Polls one job and recurses into its children. Returns true when the request object's
        /// LastReturnCode and the job's own StatusCode are both 200. Otherwise, if the job lists
        /// child queries, every non-empty child must succeed in turn, and the first failing child
        /// stops the walk. For example, a status of 202 with children ["a", "", "b"] gives true
        /// only if "a" and "b" both succeed. A job with neither status 200 nor children gives
        /// false.
        /// </summary>
        protected bool GetJobStatusInternal(string sJobQuery)
        {
            bool bRet = false;
            try
            {
                WRestJobs oRestClass = new WRestJobs(sJobQuery);
                oRestClass.Connector = this;
                WRestResponseContracts.JobGetResponseOnAcceptedData oJobResponse = oRestClass.Get();
                if (oJobResponse == null)
                {
                    return bRet;
                }
                if (oRestClass.LastReturnCode == 200 &&
                   oJobResponse.StatusCode == 200)
                {
                    return true;
                }
                // A child list made only of empty strings skips every child and still reaches
                // return true.
                if (oJobResponse.ChildJobQueries?.Length > 0)
                {
                    foreach (string childJob in oJobResponse.ChildJobQueries)
                    {
                        if (!string.IsNullOrEmpty(childJob))
                        {
                            if (!GetJobStatusInternal(childJob))
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception oEx)
            {
                // An exception in any child is caught at that child's level and reported to the
                // parent as false, which makes the parent fail too.
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetJobStatusInternal));
            }
            return bRet;
        }

        /// <summary>
        /// Uses the same input checks as CreateALinkedFolder, except that WorkFolderID is not
        /// required.
        /// </summary>
        public WRestResponseContracts.JobPostResponseData SyncALinkedFolder(MappedFolderInfo oMappedFolderInfo)
        {
            Log.Info($"Call CEM SyncALinkedFolder - X-Correlation-Id = {CorrelationID}");
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                if (string.IsNullOrWhiteSpace(oMappedFolderInfo.Token) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailboxID) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailFolderID) ||
                    string.IsNullOrWhiteSpace(oMappedFolderInfo.MailFolderGraphID))
                {
                    return oResponse;
                }
                this.AuthToken = oMappedFolderInfo.Token;
                WRestLinkedFolderSync oRestClass = new WRestLinkedFolderSync();
                oRestClass.Connector = this;
                oResponse = oRestClass.Post(oMappedFolderInfo)?.Data;
                if (oResponse == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(SyncALinkedFolder));
            }
            return oResponse;
        }
        /// <summary>
        /// Sends a retry request for the given scope and mailbox; all three arguments must be
        /// non-blank, or it returns null without sending a request.
        /// </summary>
        public WRestResponseContracts.JobPostResponseData RetryFiling(string sToken, string sScope, string sMailBoxID)
        {
            Log.Info($"Call CEM RetryFiling - X-Correlation-Id = {CorrelationID}");
            WRestResponseContracts.JobPostResponseData oResponse = null;
            try
            {
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sScope) ||
                    string.IsNullOrWhiteSpace(sMailBoxID))
                {
                    return oResponse;
                }
                AuthToken = sToken;
                WRestRetryFiling oRestClass = new WRestRetryFiling();
                oRestClass.Connector = this;
                oResponse = oRestClass.Post(sScope, sMailBoxID)?.Data;
                if (oResponse == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(RetryFiling));
            }
            return oResponse;
        }
        /// <summary>
        /// sCustomerID is checked here, used to build the path and checked again inside Get.
        /// sMailBoxID is not validated and goes into the path as given, so a null mailbox leaves
        /// that path segment empty.
        /// </summary>
        public WRestResponseContracts.RespDiscoveryAPIData GetDiscoveryAPI(string sToken,string sCustomerID, string sMailBoxID)
        {
            WRestResponseContracts.RespDiscoveryAPIData oItem = null;
            try
            {
                Log.Info($"Call CEM GetDiscoveryAPI - {sCustomerID} - X-Correlation-Id = {CorrelationID}");
                if (string.IsNullOrWhiteSpace(sToken) ||
                    string.IsNullOrWhiteSpace(sCustomerID))
                {
                    return oItem;
                }
                AuthToken = sToken;
                WRestDiscoveryAPI oRestClass = new WRestDiscoveryAPI(sCustomerID, sMailBoxID);
                oRestClass.Connector = this;
                oItem = oRestClass.Get(sCustomerID)?.Data;
                if (oItem == null)
                {
                    LastReturnCode = oRestClass.LastReturnCode;
                    LastResponse = oRestClass.LastResponse;
                }
            }
            catch (Exception oEx)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, oEx, nameof(GetDiscoveryAPI));
            }
            return oItem;
        }
    }
}
