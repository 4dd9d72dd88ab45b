using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The e-mail part of a filing request: which message (mail store, mail folder, message id)
    /// goes into which server folder or workspace (ProjectID), for whom and how.
    /// </summary>
    public class WEmailFilingProfile : IWEmailProfile
    {
        public int ClientType { get; set; }
        public long DocumentNumber { get; set; }
        public string EmailGuid { get; set; }
        /// <summary>The mail folder's entry id.</summary>
        public string FolderID { get; set; }
        public string FolderPath { get; set; }
        public string Locale { get; set; }
        /// <summary>The mail store's entry id.</summary>
        public string MailboxID { get; set; }
        public string MessageID { get; set; }
        public string Operator { get; set; }
        /// <summary>1 files the message, 2 files and then deletes it.</summary>
        public int Options { get; set; }
        /// <summary>The target folder or workspace; its number is the part after the last '!'.</summary>
        public string ProjectID { get; set; }
        public int RetryCount { get; set; }
        /// <summary>1 files the message as shared, 0 as private.</summary>
        public int SharedAccess { get; set; }
        bool IWEmailProfile.SharedAccess => SharedAccess != 0;
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public DateTime SubmitDate { get; set; }
        public int Type { get; set; }
        public string User { get; set; }
        public int version { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Database { get; set; }
        public string[] From { get; set; }
        public bool HasAttachment { get; set; }
        public string ID { get; set; }
        public string MsgId { get; set; }
        public DateTime SentDate { get; set; }
        public string ServerName { get; set; }
        public string Subject { get; set; }
    }
}
