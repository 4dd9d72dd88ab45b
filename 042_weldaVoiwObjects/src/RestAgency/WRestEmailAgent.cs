/*
 * Searches filed e-mails through three routes: the library's documents route with email_only=true,
 * the customer's recent-email route and the library's mailbox-sync route. Each passes its limit,
 * which also decides overflow when the answer has no total_count.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Filed e-mails: the search by criteria, the user's recent e-mails and the mailbox-sync candidates.</summary>
    public class WRestEmailAgent : WRestAgent, IWRestEmailAgent
    {
        public WRestEmailAgent(IWWeldaVoServer server)
            : base(server)
        {
        }

        public IWEmail[] SearchEmails(string database, Dictionary<string, object> filters, int limit, List<string> profileFields, out bool overflow)
        {
            // The flag is added after the filters and limit, so it is sent whatever the filters
            // hold.
            JObject answer = Get(LibraryUrl(database) + "documents", Limited(Query(filters), limit).Add("email_only", "true"));
            overflow = Overflow(answer, limit);
            return ToObjects<IWEmail>(answer);
        }

        public IWEmail[] GetRecentEMails(Dictionary<string, object> filters, int limit, out bool overflow, List<string> profileFields)
        {
            JObject answer = Get(CustomerUrl + "recent-email", Limited(Query(filters), limit));
            overflow = Overflow(answer, limit);
            return ToObjects<IWEmail>(answer);
        }

        /// <summary>Filed e-mails sent to the mailbox after from (if given) up to to, oldest first, at most limit.</summary>
        public IWEmailProfile[] GetMailboxSyncCandidates(string database, DateTime? from, DateTime to, string mailbox, int limit, out bool more)
        {
            // A null from is boxed as null and skipped by Query, so the search has no lower bound.
            // to is always sent, as UTC round-trip text.
            var query = Query(new Dictionary<string, object> { ["mailbox"] = mailbox, ["after"] = from, ["before"] = to });
            JObject answer = Get(LibraryUrl(database) + "email/mailbox-sync", Limited(query, limit));
            more = Overflow(answer, limit);
            return ToObjects<IWEmailProfile>(answer);
        }
    }
}
