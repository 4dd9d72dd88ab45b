using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    /// <summary>
    /// Requests to mark filed messages in the mailbox (and delete them when asked), kept in the
    /// WCS database until they are done.
    /// </summary>
    public interface IMarkingRequestsQueryHandler
    {
        int Add(List<Hashtable> listMarkingRequests);

        int Add(Hashtable htMarkingRequest);

        List<Hashtable> Select(Hashtable htSearchParams);

        bool Delete(List<long> listRequestIds);

        bool MarkForDeletion(List<long> listRequestIds);

        bool UpdateRetryCount(List<long> listRequestIds);
    }
}
