using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.AccessControl;
using Newtonsoft.Json;


namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Encapsulates all the data structures used for the contract with 
    /// the WRestLocalService.
    /// </summary>
    public static class WRestResponseContracts
    {
        #region Discovery API
        /// <summary>
        /// Location block of the discovery response. Each value is kept as a string exactly as the
        /// service sends it, so the client neither parses nor checks the format of the ids or the
        /// region.
        /// </summary>
        [DataContract]
        public class LocationData
        {
            [DataMember(Name = "customer_id")]
            public string CustomerId { get; set; }
            [DataMember(Name = "mailbox_id")]
            public string MailboxId { get; set; }
            [DataMember(Name = "region")]
            public string Region { get; set; }
        }


        /// <summary>
        /// One entry of the "versions" array in the discovery response. Several entries can arrive
        /// for a single mailbox, and Enrolled tells per entry whether the mailbox is already
        /// enrolled against that version.
        /// </summary>
        [DataContract]
        public class VersionsData
        {
            [DataMember(Name = "name")]
            public string Name { get; set; }
            [DataMember(Name = "customer_url")]
            public string CustomerURL { get; set; }
            /// <summary>
            /// The JSON key is "base_url" but the property is named URL, so a search for the wire
            /// name will not find this member.
            /// </summary>
            [DataMember(Name = "base_url")]
            public string URL { get; set; }
            [DataMember(Name = "self_enrollment_endpoint")]
            public string SelfEnrollmentEndPoint { get; set; }
            [DataMember(Name = "enrollment_url")]
            public string EnrollmentURL { get; set; }
            [DataMember(Name = "enrolled")]
            public bool Enrolled { get; set; }
            [DataMember(Name = "version")]
            public string Version { get; set; }
        }

        /// <summary>
        /// Top-level discovery response. Through IExtensibleDataObject the DataContractSerializer
        /// keeps members this class does not declare in ExtensionData and writes them back on
        /// reserialization, so they survive a round trip.
        /// </summary>
        [DataContract]
        public class RespDiscoveryAPIData : IExtensibleDataObject
        {
            /// <summary>
            /// Filled by the DataContractSerializer with unknown members. Newtonsoft.Json does not
            /// use it, so those members are dropped when this class goes through Json.NET.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }
            [DataMember(Name = "location")]
            public LocationData Location { get; set; }
        
            /// <summary>
            /// Null when the response has no "versions" key, so callers must test for null before
            /// they index or enumerate it.
            /// </summary>
            [DataMember(Name = "versions")]
            public VersionsData[] Versions { get; set; }
           
        }
        #endregion Discover API
        #region Job Post
        /// <summary>
        /// Envelope of every job-creating POST. The job details sit under "data" rather than at the
        /// top level of the response.
        /// </summary>
        [DataContract]
        public class JobPostResponseContract
        {
            /// <summary>
            /// Data associated the request made.
            /// </summary>
            [DataMember(Name = "data")]
            public JobPostResponseData Data { get; set; }
        }


        /// <summary>
        /// EstimatedCompletionTime is nullable, so an absent value stays null instead of reading as
        /// zero seconds, which would look like an immediate completion.
        /// </summary>
        [DataContract]
        public class JobPostResponseData
        {
            /// <summary>
            /// Unique identifier id the Job created.
            /// </summary>
            [DataMember(Name = "job_id")]
            public string JobId { get; set; }

            /// <summary>
            /// Base URL of the Job request. JobQuery is used for accessing the 
            /// job for status.
            /// </summary>
            [DataMember(Name = "job_query")]
            public string JobQuery { get; set; }

            /// <summary>
            /// Estimated time in seconds of job completion.
            /// </summary>
            [DataMember(Name = "estimated_completion_time")]
            public long? EstimatedCompletionTime { get; set; }

            /// <summary>
            /// Category of the job.
            /// </summary>
            [DataMember(Name = "job_category")]
            public string JobCategory { get; set; }
        }
        #endregion JobPost

        #region Jobs

        /// <summary>
        /// Response of the job status GET. StatusCode is a non-nullable int, so it reads 0 when the
        /// key is missing. JobError is a type that is not among these contracts.
        /// </summary>
        [DataContract]
        public class JobsGetResponseContract
        {
            /// <summary>
            /// Status Code of the job.
            /// </summary>
            [DataMember(Name = "status_code")]
            public int StatusCode { get; set; }

            /// <summary>
            /// JobID for tracking the progress of the Job request.
            /// </summary>
            [DataMember(Name = "job_id")]
            public string JobID { get; set; }

            /// <summary>
            /// Job error details in case of failure.
            /// </summary>
            [DataMember(Name = "job_error")]
            public JobError JobError { get; set; }
        }

        /// <summary>
        /// Wrapper contract to take /jobs GET response.
        /// </summary>
        [DataContract]
        public class JobGetResponseOnAcceptedData : JobsGetResponseContract
        {
            /// <summary>
            /// Filled only when a job has fanned out into child jobs. Each entry is a further job
            /// query to poll, and the member is null when there are none.
            /// </summary>
            [DataMember(Name = "child_job_queries")]
            public string[] ChildJobQueries { get; set; }
        }

        #endregion Jobs

        #region Enrollment

        /// <summary>
        /// Graph Daemon credential structure. 
        /// </summary>       
        [DataContract]
        public class GraphAccessDaemon
        {
            /// <summary>
            /// TenantID associated with the Azure portal app
            /// </summary>
            [DataMember(Name = "tenant_id")]
            public string TenantId { get; set; }

            /// <summary>
            /// ClientID associated with the Azure portal app
            /// </summary>
            [DataMember(Name = "client_id")]
            public string ClientId { get; set; }

            /// <summary>
            /// Client-Secret associated with the Azure portal app
            /// </summary>
            [DataMember(Name = "client_secret")]
            public string ClientSecret { get; set; }

            /// <summary>
            /// Graph region associated with the tenant.
            /// </summary>
            [DataMember(Name = "cloud_instance")]
            public string CloudInstance { get; set; }
        }


        /// <summary>
        /// Work tenant data structure.
        /// </summary>
        [DataContract]
        public class WorkTenantData
        {
            /// <summary>
            /// Customer id for the Work tenant.
            /// </summary>
            [DataMember(Name = "customer_id")]
            public string CustomerId { get; set; }

            /// <summary>
            /// Library id for the Work tenant.
            /// </summary>
            [DataMember(Name = "library_id")]
            public string LibraryId { get; set; }

            /// <summary>
            /// AI Engine host.
            /// </summary>
            [DataMember(Name = "host")]
            public string Host { get; set; }
        }

        /// <summary>
        /// Enroll attribute.
        /// </summary>
        [DataContract]
        public class Enrollment
        {
            /// <summary>
            /// A dictionary of all the mailboxes to whom the
            /// Filing Assistant extension has to be installed and enrolled.
            /// </summary>
            [DataMember(Name = "mailboxes")]
            public Dictionary<string, string> Mailboxes { get; set; }

            /// <summary>
            /// If this flag is set, its not necessary to set Mailboxes
            /// and directly the enrolllment will be triggered for the
            /// owner of the registered app in Azure Portal.
            /// 
            /// For E5 and blob it can be set to true while eDocEM does not use
            /// this feature.
            /// </summary>
            [DataMember(Name = "allow_all")]
            public bool AllowAll { get; set; }

            /// <summary>
            /// Mailbox for notification when Job fails.
            /// </summary>
            [DataMember(Name = "notify_mailbox_id")]
            public string NotifyMailboxId { get; set; }
        }


        /// <summary>
        /// The current firm id and suffix sit next to arrays of their earlier values, so links or
        /// records made under an older firm id or suffix can still be matched. Each array is null
        /// when the key is absent.
        /// </summary>
        [DataContract]
        public class TenantOptions
        {
            /// <summary>
            /// The unique firmId allocated at the time of enrollment.
            /// </summary>
            [DataMember(Name = "firm_id")]
            public string FirmId { get; set; }

            /// <summary>
            /// Old firmID values for the enrolled tenant.
            /// </summary>
            [DataMember(Name = "old_firm_ids")]
            public string[] OldFirmIds { get; set; }

            /// <summary>
            /// Tenant DB Alias.
            /// </summary>
            [DataMember(Name = "database_aliases")]
            public Dictionary<string, string> DatabaseAliases { get; set; }
            
            /// <summary>
            /// Current suffix for linked folders.
            /// </summary>
            [DataMember(Name = "linked_folder_suffix")]
            public string LinkedFolderSuffix { get; set; }

            /// <summary>
            /// Old suffix for linked folders.
            /// </summary>
            [DataMember(Name = "old_linked_folder_suffixes")]
            public string[] OldLinkedFolderSuffixes { get; set; }
        }

        /// <summary>
        /// Enrollment information.
        /// </summary>
        [DataContract]
        public class EnrollmentData : IExtensibleDataObject
        {

            /// <summary>
            /// Keeps unknown enrollment members, so writing this object back under the
            /// DataContractSerializer does not drop fields the service added.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// Id. Constant "enrollment" for enrollment resource.
            /// </summary>
            [DataMember(Name = "id")]
            public string Id { get; protected set; }

            /// <summary>
            /// Partition key. Constant "enrollment" for enrollment resource.
            /// </summary>
            [DataMember(Name = "par_key")]
            public string ParKey { get; protected set; }

            /// <summary>
            /// Graph access related daemon information.
            /// </summary>
            [DataMember(Name = "graph_daemon")]
            public GraphAccessDaemon GraphDaemon { get; set; }

            /// <summary>
            /// Work tenant data.
            /// </summary>
            [DataMember(Name = "work_tenant")]
            public WorkTenantData WorkTenant { get; set; }

            /// <summary>
            /// Enrollment attributes.
            /// </summary>
            [DataMember(Name = "enrollment")]
            public Enrollment Enrollment { get; set; }

            /// <summary>
            /// Options
            /// </summary>
            [DataMember(Name = "options")]
            public TenantOptions Options { get; set; }

            /// <summary>
            /// Created date timestamp in ISO format.
            /// </summary>
            [DataMember(Name = "created_date_time")]
            public string CreatedDateTime { get; set; }

            /// <summary>
            /// Modified date timestamp in ISO format
            /// </summary>
            [DataMember(Name = "modified_date_time")]
            public string ModifiedDateTime { get; set; }

            /// <summary>
            /// If the service is disabled
            /// </summary>
            [DataMember(Name = "disabled")]
            public bool? Disabled { get; set; }

            /// <summary>
            /// If the client initiated enrollment is enabled
            /// </summary>
            [DataMember(Name = "client_initiated_enrollment_enabled")]
            public bool? ClientInitiatedEnrollmentEnrolled { get; set; }    
        }


        #region Self Enrollment of the user

        /// <summary>
        /// Body of the self-enrollment POST. It holds one entry per mailbox to enrol, so several
        /// mailboxes can go in one request.
        /// </summary>
        [DataContract]
        public class PostEnrollmentData
        {
            [DataMember(Name = "mailboxes")]
            public PostEnrollmentInput[] Mailboxes { get; set; }
        }

        /// <summary>
        /// A single mailbox entry of the self-enrollment request. Id names the mailbox, and Owner
        /// ties it to a Work user.
        /// </summary>
        [DataContract]
        public class PostEnrollmentInput
        {
            [DataMember(Name = "id")]
            public string Id { get; set; }
            [DataMember(Name = "owner")]
            public OwnerInfo Owner { get; set; }
        }

        /// <summary>
        /// Links a Work user id to a mailbox id. Both are sent as they are given, and no format is
        /// checked here.
        /// </summary>
        [DataContract]
        public class OwnerInfo
        {
            [DataMember(Name = "work_user_id")]
            public string WorkUserID { get; set; }
            [DataMember(Name = "mailbox_id")]
            public string MailboxID { get; set; }
        }

        #endregion Self Enrollment of the user

        #endregion Enrollment

        #region LinkedFoldersPost
        /// <summary>
        /// Linked mail folder information.
        /// </summary>
        [DataContract]
        public class LinkedMailFolder
        {
            /// <summary>
            /// Mailbox that owns the source folder. Together with the folder id it identifies the
            /// linked folder.
            /// </summary>
            [DataMember(Name = "mailbox_id")]
            public string MailboxId { get; set; }

            /// <summary>
            /// Mail folder id at the source
            /// </summary>
            [DataMember(Name = "mail_folder_id")]
            public string MailFolderGraphID { get; set; }

            /// <summary>
            /// Mail folder id at the source in outlook legacy format.
            /// </summary>
            [DataMember(Name = "mail_folder_entry_id")]
            public string MailFolderEntryID { get; set; }
        }

        /// <summary>
        /// Linked work folder information.
        /// </summary>
        /// 
        [DataContract]
        public class LinkedWorkFolder
        {
            /// <summary>
            /// Folder ID in the Work tenant.
            /// </summary>
            [DataMember(Name = "folder_id")]
            public string FolderId { get; set; }

            /// <summary>
            /// Folder path in the Work tenant.
            /// </summary>
            [DataMember(Name = "folder_path")]
            public string FolderPath { get; set; }
        }

        /// <summary>
        /// Linked mail folder options.
        /// </summary>
        /// 
        [DataContract]
        public class LinkedFolderOptions
        {
            /// <summary>
            /// Both options are nullable, so a null leaves the service-side setting unchanged or at
            /// its default. Only true and false are actually sent as a choice.
            /// </summary>
            [DataMember(Name = "delete_after_filing")]
            public bool? DeleteAfterFiling { get; set; }
            [DataMember(Name = "file_as_private")]
            public bool? FileAsPrivate { get; set; }
        }

        #endregion LinkedFoldersPost

        #region LinkedFolderGetData

        /// <summary>
        /// Folder Get Operation response data.
        /// </summary>
        [DataContract]
        public class LinkedFolderGetData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the single-folder GET response.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// The JSON key "data" maps to Folder, and it is null when the response has no data.
            /// </summary>
            [DataMember(Name = "data")]
            public LinkedFilingFolder Folder { get; set; }
        }

        /// <summary>
        /// Folder Get Operation response data.
        /// </summary>
        [DataContract]
        public class LinkedFoldersGetData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the folder list response.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// Same "data" key as the single-folder contract, but here it holds an array. Pick the
            /// contract that matches the endpoint, or deserialization fails or yields null.
            /// </summary>
            [DataMember(Name = "data")]
            public LinkedFilingFolder[] Folders { get; set; }
        }
        #endregion LinkedFolderGetData

        #region LinkedFolders

        /// <summary>
        /// Server view of one link between a mail folder and a document folder. The timestamps are
        /// plain strings and are not parsed here, so any comparison has to be done by the caller.
        /// </summary>
        [DataContract]
        public class LinkedFilingFolder
        {
            /// <summary>
            /// Id assigned to the Filing Folder in the Work tenant.
            /// </summary>
            [DataMember(Name = "id")]
            public string Id { get; set; }

            /// <summary>
            /// Timestamp of last sync, last_sync_date_time is created and updated when a folder is first synced and later updated when a sync happens
            /// </summary>
            [DataMember(Name = "last_sync_date_time")]
            public string LastSyncDateTime { get; protected set; }

            /// <summary>
            /// Timestamp of last_scheduled_sync_date_time is unused.
            /// </summary>
            [DataMember(Name = "last_scheduled_sync_date_time")]
            public string LastScheduledSyncDateTime { get; protected set; }

            /// <summary>
            /// Timestamp of next_scheduled_sync_date_time is unused.
            /// </summary>
            [DataMember(Name = "next_scheduled_sync_date_time")]
            public string NextScheduledSyncDateTime { get; set; }

            /// <summary>
            /// Timestamp of last_filed_date_time is created and updated when filing happens
            /// </summary>
            [DataMember(Name = "last_filed_date_time")]
            public string LastFiledDateTime { get; set; }

            /// <summary>
            /// If Broken is true, the link is not currently active. A linked folder may be broken if
            /// the Folder Owner removes permission to the folder, or the source folder is deleted.
            /// </summary>
            [DataMember(Name = "broken")]
            public bool Broken { get; set; }


            /// <summary>
            /// If InActive is true, the linked folder has been mostly inactive for some time. 
            /// Inactive Linked folders are dropped from database, but they continue to file.
            /// </summary>
            [DataMember(Name = "inactive")]
            public bool InActive { get; set; }

            /// <summary>
            /// The last user that filed.
            /// </summary>
            [DataMember(Name = "last_user")]
            public string LastUser { get; set; }

            /// <summary>
            /// The mail-side end of the link.
            /// </summary>
            [DataMember(Name = "source")]
            public LinkedMailFolder Source { get; set; }

            /// <summary>
            /// The document-side end of the link.
            /// </summary>
            [DataMember(Name = "target")]
            public LinkedWorkFolder Target { get; set; }

            /// <summary>
            /// Filing options for this link. The member is null when the server omits them.
            /// </summary>
            [DataMember(Name = "options")]
            public LinkedFolderOptions Options { get; set; }

            /// <summary>
            /// Timestamp of created_date_time is created when this folder is initially Linked
            /// </summary>
            [DataMember(Name = "created_date_time")]
            public string CreatedDateTime { get; set; }

            /// <summary>
            /// This field is set to the user's email address.
            /// The work_user_id will be the work_user_id email address for E7/11 user
            /// The work_user_id will be the work10_mailbox_id email address for E5/blobEM user
            /// </summary>
            [DataMember(Name = "created_by")]
            public string CreatedBy { get; set; }

            /// <summary>
            /// The time when a folder was archived (unlinked).
            /// </summary>
            [DataMember(Name = "archived_date_time")]
            public string ArchivedDateTime { get; set; }

        }


        /// <summary>
        /// Contract used for Old Filing Assistant Folders data. This is used by Retry Filing
        /// API for reestablishing the filing Assistant broken folders after migrating to Graph access.
        /// </summary>
        [DataContract]
        public class FilingFolder
        {
            /// <summary>
            /// Date at which the filing folder was added
            /// </summary>
            [DataMember(Name = "change_when")]
            public DateTime ChangeWhen { get; set; }

            /// <summary>
            /// Client type.
            /// </summary>
            [DataMember(Name = "client_type")]
            public int ClientType { get; set; }

            /// <summary>
            /// weldaVo Work database
            /// </summary>
            [DataMember(Name = "database")]
            public string Database { get; set; }

            /// <summary>
            /// false if folder not enabled else "True"
            /// </summary>
            [DataMember(Name = "enabled")]
            public string Enabled { get; set; }

            /// <summary>
            /// Filing Option. "specified_database" is being used by weldaVo Work.
            /// </summary>
            [DataMember(Name = "filing_option")]
            public int FilingOption { get; set; }

            /// <summary>
            /// (optional) List of document filing filters assigned to this folder in the weldaVo Work system.
            /// </summary>
            [DataMember(Name = "filters")]
            public List<int> Filters { get; set; }

            /// <summary>
            /// Unique ID of the folder in weldaVo Work system
            /// </summary>
            [DataMember(Name = "folder_id")]
            public int FolderId { get; set; }

            /// <summary>
            /// Name of the folder in weldaVo Work system.
            /// </summary>
            [DataMember(Name = "folder_name")]
            public string FolderName { get; set; }

            /// <summary>
            /// Locale.
            /// </summary>
            [DataMember(Name = "locale")]
            public string Locale { get; set; }

            /// <summary>
            /// Folder id in the mailbox system.
            /// </summary>
            [DataMember(Name = "mailbox_folder_id")]
            public string MailboxFolderId { get; set; }

            /// <summary>
            /// Mailbox id associated with Filing Folder.
            /// </summary>
            [DataMember(Name = "mailbox_id")]
            public string MailboxId { get; set; }

            /// <summary>
            /// User identifier of the Linked Folder owner. Currently empty for weldaVo Work.
            /// </summary>
            [DataMember(Name = "mailbox_owner")]
            public string MailboxOwner { get; set; }


            /// <summary>
            /// Set of additional attributes as key-value pairs.
            /// </summary>
            [DataMember(Name = "properties")]
            public Dictionary<string, string> Properties { get; set; }


            /// <summary>
            /// Value already stored in the database, Linked folder owner type.
            /// </summary>
            [DataMember(Name = "request_type")]
            public int RequestType { get; set; }

            /// <summary>
            /// weldaVo Work DMS userid
            /// </summary>
            [DataMember(Name = "sid")]
            public int Sid { get; set; }


            /// <summary>
            /// Date on which the mapped folder should be synced 
            /// </summary>
            [DataMember(Name = "sync_when")]
            public DateTime SyncWhen { get; set; }

        }



        /// <summary>
        /// Struct used for POST request to LinkFolders API.
        /// </summary>
        [DataContract]
        public class LinkedFoldersPostData
        {
            /// <summary>
            /// Linked mail folder details in weldaVo Work cloud system.
            /// </summary>
            [DataMember(Name = "source")]
            public LinkedMailFolder Source { get; set; }

            /// <summary>
            /// Work folder that mail from the source folder is filed into.
            /// </summary>
            [DataMember(Name = "target")]
            public LinkedWorkFolder Target { get; set; }

            /// <summary>
            /// Options for the new link. When null, the nullable option flags are not set by the
            /// client.
            /// </summary>
            [DataMember(Name = "options")]
            public LinkedFolderOptions Options { get; set; }

            /// <summary>
            /// This is non-nullable, so it is always serialized and false is sent when the caller
            /// does not set it.
            /// </summary>
            [DataMember(Name = "sync_after")]
            public bool SyncAfter { get; set;}  
            
        }

        /// <summary>
        /// Struct used for Patch request on LinkFolders API with change in target folder.
        /// </summary>
        [DataContract]
        public class LinkedFoldersPatchData
        {
            /// <summary>
            /// Linked mail folder details in weldaVo Work cloud system.
            /// </summary>
            
            [DataMember(Name = "target")]
            public LinkedWorkFolder Target { get; set; }

            /// <summary>
            /// Options to change along with the new target.
            /// </summary>
            [DataMember(Name = "options")]
            public LinkedFolderOptions Options { get; set; }

            /// <summary>
            /// This is always sent and defaults to false, as in the POST body.
            /// </summary>
            [DataMember(Name = "sync_after")]
            public bool SyncAfter { get; set; }

        }

        /// <summary>
        /// Body for LinkedFolders POST when a change has happened at Source.
        /// When a synch happens this will update the folder name if changed, will update childMailFolders of mail folders, 
        /// will file new mails that did not file for some earlier reason, will update Last_sync_date_time, will update Last user,
        /// if a lot of time has passed since the mailbox has been synched then it will call our enroll API which does a bunch of things.
        /// </summary>
        [DataContract]
        public class LinkedFolderPostRequestData
        {
            /// <summary>
            /// This is the only member of the sync request body, so a false value is always sent
            /// when it is not set.
            /// </summary>
            [DataMember(Name = "delay_sync")]
            public bool DelaySync { get; set; }
        }

        /// <summary>
        /// ApiRetryFiling has 2 modes.
		/// "scope":"mailbox_id" will use the mailbox email address as "mailbox_id".
		/// "scope":"work_user_id" will use the Work user id as "mailbox_id". The feature is used to reestablish failed filing from legacy filing assistant.
        /// </summary>
        [DataContract]
        public class RetryFilingPostRequestData
        {
            /// <summary>
            /// Takes "mailbox_id" or "work_user_id". The scope decides how the service reads
            /// Mailbox_id, so the two values must be set to match.
            /// </summary>
            [DataMember(Name = "scope")]
            public string Scope { get; set; }
            /// <summary>
            /// This holds either an email address or a Work user id, depending on Scope.
            /// </summary>
            [DataMember(Name = "mailbox_id")]
            public string Mailbox_id { get; set; }
        }


        #endregion LinkedFolders

        #region SyncLinkedFolders


        /// <summary>
        /// Struct used for Validate LinkFolders API.
        /// </summary>
        [DataContract]
        public class SyncLinkedFoldersGetResponseData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the sync response envelope.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// Validation request result.
            /// </summary>
            [DataMember(Name = "data")]
            public SyncLinkedFoldersGetData Data { get; set; }
        }

        /// <summary>
        /// Struct used for Validate LinkFolders operation.
        /// </summary>
        [DataContract]
        public class SyncLinkedFoldersGetData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the sync payload itself.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// deltaToken: default optional: If deltaToken is not specified, then the API will return all valid LinkedFolders and will return a new deltaToken.
			/// If deltaToken is specified, then the API will start from where deltaToken was defined and return all changes and the new deltaToken.
            /// Because output can be large, any unpublished result is cached for 3 minutes in the server's memory. Pass last deltaToken to continue the fetch.
            /// </summary>
            [DataMember(Name = "delta_token")]
            public string Delta_token { get; set; }

            /// <summary>
            /// Retuns a list of all valid LinkedFolders maintained at the server.
            /// Upserted list of Folders that have been added or modified since since last deltaToken.
            /// </summary>
            [DataMember(Name = "upserted")]
            public LinkedFilingFolder[] Folders { get; set; }

            /// <summary>
            /// Deleted see list of Folders that have been deleted since the last deltaToken.
            /// </summary>
            [DataMember(Name = "deleted")]
            public ChangedLinkedFilingFolder[] DeletedFolders { get; set; }


            /// <summary>
            /// If a linked folder access was revoked or the source folder was deleted, the linked folder is marked broken. 
            /// Once its access has been restored, the link can be reconnected by a call to linked_folders POST.
            /// Otherwise once the data has been rebuilt for broken folders, broken should be set to false for the folder to start its sync routine.
            /// If Broken is set to True, sync continues to respond with this link and the deltaToken won't update. 
            /// The link can be reconnected or deleted. Once the link is deleted, a boolean delete is added to deleted in the response json, the action only happens once.
            /// </summary>
            [DataMember(Name = "broken")]
            public ChangedLinkedFilingFolder[] BrokenFolders { get; set; }

            /// <summary>
            /// Filing of mails in the folder. This informaiton helps cloud infra to determine the folders that are active vs inactive.
            /// </summary>
            [DataMember(Name = "filed")]
            public ChangedLinkedFilingFolder[] FiledFolders { get; set; }

            /// <summary>
            /// Last timestamp at which syncLinkedFolders Api was called. Clients maintain this information. This will be used
            /// by cloud to determine if the enrollment has to be done by the cloud service.
            /// This should be the last_sync_date_time of source mail folder. 
            /// </summary>
            [DataMember(Name = "last_sync_date_time")]
            public string Last_sync_date_time { get; set; }

            /// <summary>
            /// Threshold in days to start with enrollment. -1 if enrollment need not be done. 
            /// Otherwise number of days since last enroll and if it goes above this number then enrollment would happen when SyncLinkedFolders Api is called.
            /// 
            /// </summary>
            [DataMember(Name = "inactive_threshold_in_days")]
            public int Inactive_threshold_in_days { get; set; }
        }



        /// <summary>
        /// used to list changed LinkedFoldersEM
        /// </summary>
        [DataContract]
        public class ChangedLinkedFilingFolder
        {
            /// <summary>
            /// Id of the linked folder that changed.
            /// </summary>
            [DataMember(Name = "id")]
            public string Id { get; set; }

            /// <summary>
            /// Time of the change, kept as the raw server string.
            /// </summary>
            [DataMember(Name = "timestamp")]
            public string Timestamp { get; set; }
        }
        #endregion SyncLinkedFolders

        #region Users and eDOCEM migration

        /// <summary>
        /// Combined power of returning both the enrollment and 
        /// active status of the user.
        /// </summary>
        [DataContract]
        public class RespActivatedUser : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the activated user record.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }
            /// <summary>
            /// Both ids come back so the caller can pair the Work user with its mailbox.
            /// </summary>
            [DataMember(Name = "work_user_id")]
            public string WorkUserId { get; set; }
            [DataMember(Name = "mailbox_id")]
            public string MailboxId { get; set; }
            /// <summary>
            /// work_user_id activated for Automatic Post Profiling.
            /// </summary>
            [DataMember(Name = "migrated")]
            public bool? Migrated { get; set; }
            /// <summary>
            /// work_user_id de-activated for Automatic Post Profiling but retains the embedding.
            /// </summary>
            [DataMember(Name = "deactivated")]
            public bool? Deactivated { get; set; }
        }

        /// <summary>
        /// Aggregated user data.
        /// </summary>
        [DataContract]
        public class UsersData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown members of the users record.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// The Work user id passed in the XML
            /// </summary>
            [DataMember(Name = "id")]
            public string Id { get; protected set; }

            /// <summary>
            /// Partition key. Constant "user" for users resource.
            /// </summary>
            [DataMember(Name = "par_key")]
            public string ParKey { get; set; }

            /// <summary>
            /// Tenant Id of the enrolled user.
            /// </summary>
            [DataMember(Name = "tenant_id")]
            public string TenantId { get; set; }

            /// <summary>
            /// Work tenant data.
            /// </summary>
            [DataMember(Name = "work_tenant")]
            public WorkTenantData WorkTenant { get; set; }

            
            /// <summary>
            /// activated_user will not be set till user is activated
            /// </summary>
            [DataMember(Name = "activated_user")]
            public RespActivatedUser ActivatedUser { get; set; }

            /// <summary>
            /// Created date timestamp in ISO format.
            /// </summary>
            [DataMember(Name = "created_date_time")]
            public string CreatedDateTime { get; set; }

        }

        /// <summary>
        /// Aggregated user status data.
        /// </summary>
        [DataContract]
        public class UserStatusData : IExtensibleDataObject
        {
            /// <summary>
            /// Keeps unknown status members. Every flag is nullable, so "not reported" stays apart
            /// from false.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// User has been enrolled.
            /// </summary>
            [DataMember(Name = "enrolled")]
            public bool? Enrolled { get; set; }

            /// <summary>
            /// User has been activated.
            /// </summary>
            [DataMember(Name = "activated")]
            public bool? Activated { get; set; }
            /// <summary>
            /// work_user_id activated for Automatic Post Profiling.
            /// </summary>
            [DataMember(Name = "migrated")]
            public bool? Migrated { get; set; }
            /// <summary>
            /// work_user_id de-activated for Automatic Post Profiling but retains the embedding.
            /// </summary>
            [DataMember(Name = "disabled")]
            public bool? Disabled { get; set; }

            /// <summary>
            /// If the client initiated enrollment is enabled
            /// </summary>
            [DataMember(Name = "client_initiated_enrollment_enabled")]
            public bool? ClientInitiatedEnrollmentEnrolled { get; set; }

            /// <summary>
            /// Enrollment attributes.
            /// </summary>
            [DataMember(Name = "options")]
            public TenantOptions Options { get; set; }
        }


        #endregion Users

    }
}
