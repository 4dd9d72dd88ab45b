/*
 * A filed email is an IWDocument with added read-only message fields: the address lines, the
 * subject, the sent and receive dates, and conversation data.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>A filed email message.</summary>
    public interface IWEmail : IWDocument
    {
        /// <summary>
        /// The address lines (BCC, CC, From, To) are single strings here, not arrays.
        /// </summary>
        string BCC { get; }
        string CC { get; }
        long ConversationCount { get; }
        string ConversationID { get; }
        string ConversationName { get; }
        string DocType { get; }
        string From { get; }
        DateTime ReceiveDate { get; }
        DateTime SentDate { get; }
        string Subject { get; }
        string To { get; }
    }
}
