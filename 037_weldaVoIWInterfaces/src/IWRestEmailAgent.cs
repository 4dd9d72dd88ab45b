/*
 * Declares REST calls on filed emails. Each list call takes a limit and reports further results
 * through an out flag. GetMailboxSyncCandidates takes a nullable from date, so callers may pass
 * null there, but the to date is required.
 */
using System;
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>REST calls on filed emails.</summary>
    public interface IWRestEmailAgent
    {
        string ResponseAsJson { get; }
        IWEmailProfile[] GetMailboxSyncCandidates(string database, DateTime? from, DateTime to, string mailbox, int limit, out bool more);
        IWEmail[] GetRecentEMails(Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields);
        /// <summary>
        /// The order differs from GetRecentEMails: profileFields comes before the out overflow
        /// flag.
        /// </summary>
        IWEmail[] SearchEmails(string database, Dictionary<string, object> filters, int limit, List<string> profileFields, out bool overflow);
    }
}
