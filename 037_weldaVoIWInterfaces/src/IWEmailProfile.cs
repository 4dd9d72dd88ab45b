/*
 * The read-only profile of a filed email. It holds filing-queue fields such as status, retry
 * count, submit date, mailbox, folder and project ids, as well as the message's own fields such as
 * sender, subject, sent date and attachment flag. ServerName is the only member that can be set.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Profile of a filed email: for filing requests and for mailbox sync.</summary>
    public interface IWEmailProfile
    {
        int ClientType { get; }
        long DocumentNumber { get; }
        string EmailGuid { get; }
        string FolderID { get; }
        string FolderPath { get; }
        string Locale { get; }
        string MailboxID { get; }
        string MessageID { get; }
        string Operator { get; }
        int Options { get; }
        string ProjectID { get; }
        int RetryCount { get; }
        bool SharedAccess { get; }
        int Status { get; }
        string StatusDescription { get; }
        DateTime SubmitDate { get; }
        int Type { get; }
        string User { get; }
        int version { get; }
        /// <summary>
        /// CreateDate is nullable, unlike SentDate and SubmitDate, so it may be absent.
        /// </summary>
        DateTime? CreateDate { get; }
        string Database { get; }
        /// <summary>
        /// From is an array of strings here, while IWEmail.From is a single string.
        /// </summary>
        string[] From { get; }
        bool HasAttachment { get; }
        string ID { get; }
        string MsgId { get; }
        DateTime SentDate { get; }
        string ServerName { get; set; }
        string Subject { get; }
    }
}
